/// <summary>
/// Map placement and display data for a campaign territory: position, names, visuals and story
/// flags. The constructor sets zero position, an empty name, null visuals, a 221 by 260 size and
/// all flags false. FCampaignLevelBase.LoadTerritoryData sets every property except Size from XML.
/// </summary>
public class FTerritoryData
{
    public FTerritoryData()
    {
        XPos = 0f;
        YPos = 0f;
        TerritoryName = string.Empty;
        GOName = null;
        GOVisual = null;
        CorruptedGOVisual = null;
        Size = new UnityEngine.Vector2(221f, 260f);
        StoryLevel = false;
        FauxVP = false;
        StoryTownHybrid = false;
    }

    public float XPos
    {
        get;
        set;
    }

    public float YPos
    {
        get;
        set;
    }

    public string TerritoryName
    {
        get;
        set;
    }

    public string GOName
    {
        get;
        set;
    }

    public string GOVisual
    {
        get;
        set;
    }

    public string CorruptedGOVisual
    {
        get;
        set;
    }

    public UnityEngine.Vector2 Size
    {
        get;
        set;
    }

    public bool StoryLevel
    {
        get;
        set;
    }

    public bool FauxVP
    {
        get;
        set;
    }

    public bool StoryTownHybrid
    {
        get;
        set;
    }
}
