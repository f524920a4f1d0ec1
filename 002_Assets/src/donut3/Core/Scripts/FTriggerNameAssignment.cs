/// <summary>
/// Pairs an item type ID with a trigger name.
/// </summary>
public class FTriggerNameAssignment
{
    public FTriggerNameAssignment()
    {

    }

    public int ItemTypeID
    {
        get;
        set;
    }
    public string TriggerName
    {
        get;
        set;
    }
}
