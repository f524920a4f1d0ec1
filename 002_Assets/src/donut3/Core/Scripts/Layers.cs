// The physics layers the game uses, by their layer names (FPhysicsLayers looks up each name's index).
public enum Layers
{
    Default,
    TransparentFX,
    IgnoreRaycast,
    Water,
    UI,
    Ground,
    Hero
}
