/// <summary>
/// Pairs a card name with a level, and the constructor sets both.
/// </summary>
public class FRequiredCard { public string Name = string.Empty; public int Level = 1;
    public FRequiredCard(string name, int level) { Name = name; Level = level; }
}
