// a named number the triggers of one manager share: <Variable Name="Kills" Value="0"/>
public class FTriggerVariable
{
	public string Name { get; set; }
	public int Value { get; set; }
}
