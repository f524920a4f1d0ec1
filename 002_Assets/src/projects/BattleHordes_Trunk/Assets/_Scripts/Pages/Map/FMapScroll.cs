using UnityEngine;

// The world map's scroll area: while it is on the stage its touch interface moves and zooms the map camera,
// and a tap on the map goes to the world map page.
public class FMapScroll : FNode
{
    protected FMapTouchableInterface mTouchInterface;

    public FMapScroll(string name, Camera camera) : base(name)
    {
        mTouchInterface = new FMapTouchableInterface(camera);
    }

    public FMapTouchableInterface TouchInterface
    {
        get { return mTouchInterface; }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        mTouchInterface.StartUpdating();
    }

    public override void HandleRemovedFromStage()
    {
        mTouchInterface.StopUpdating();
        mTouchInterface.ClearMovementFlags();
        base.HandleRemovedFromStage();
    }
}

public class FMapTouchableInterface : FCameraTouchableInterface
{
    public FMapTouchableInterface(Camera camera) : base(camera)
    {
    }

    // the territories ask where the camera looks and how far it is from the map
    public new bool GetLookAtTerrainPoint(out Vector3 terrainPoint, out float distanceCameraToTerrain)
    {
        return base.GetLookAtTerrainPoint(out terrainPoint, out distanceCameraToTerrain);
    }

    protected override void TapHandler(Vector3 screenPos)
    {
        if (FApp.HUD != null && FApp.HUD.PageMetaMap != null && FApp.HUD.PageMetaMap.On)
        {
            FApp.HUD.PageMetaMap.HandleMapPress(screenPos);
        }
    }
}
