/// <summary>
/// Holds a buildable type name and its level, set directly or copied from an FLevelInfo's
/// AggregateBuildableType and BuildableLevel, with both constructors going through Initialize.
/// </summary>
public class FBuildingInfo
{
    public FBuildingInfo(string buildableType, int level)
    {
        Initialize(buildableType, level);
    }

    public FBuildingInfo(FLevelInfo info)
    {
        Initialize(info.AggregateBuildableType, info.BuildableLevel);
    }

    public int BuildableLevel { get; set; }
    public string AggregateBuildableType { get; set; }

    protected void Initialize(string buildableType, int level)
    {
        BuildableLevel = level;
        AggregateBuildableType = buildableType;
    }
}
