// A sprite of a map file placed on the grid like MapLevelGridSprite; the map gives it the level it belongs to.
public class FMapLevelSprite : FMapLevelGridSprite
{
    public FMapLevelSprite()
    {
        Name = "MapLevelSprite";
    }

    public string LevelName { get; set; }
}
