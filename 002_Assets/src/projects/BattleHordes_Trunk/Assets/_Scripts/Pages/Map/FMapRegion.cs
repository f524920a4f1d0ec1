/*
 * Ties one world-map region to a UI node. InitRegion stores the region data and its 3D object and
 * looks up the tower. SyncUIPosition places the node over that object's screen point, TowerCollide
 * tests a ray against the tower's colliders, and HandleTowerButton opens the tower dialog. Pages
 * opened this way stay in mOpenPages until DisablePopup removes the ones still on.
 */
using System.Collections.Generic;
using UnityEngine;

// A region (kingdom) of the world map: it follows its 3D node on the screen, knows whether its territories are
// occupied or still corrupted, and opens the tower dialog when its tower (the region's level marked IsTower) is tapped.
public class FMapRegion : FNode
{
    /// <summary>
    /// Size of the node that SyncUIPosition centres on the region's screen point.
    /// </summary>
    public static Vector2 cRegionSize = new Vector2(100.0f, 100.0f);

    protected FRegion mRegion;
    protected GameObject mRegionGO;
    protected FCampaignLevel mTowerLevel;
    protected GameObject mTowerGO;
    protected List<FUIPage> mOpenPages = new List<FUIPage>();

    public FMapRegion() : base("MapRegion")
    {
    }

    public FRegion Region
    {
        get { return mRegion; }
    }

    // true while an opponent occupies one of the region's territories
    public bool IsOccupied
    {
        get
        {
            // Without region data or levels the region counts as not occupied.
            if (mRegion == null || mRegion.Levels == null)
            {
                return false;
            }
            foreach (FCampaignLevel level in mRegion.Levels)
            {
                if (level != null && level.Occupied)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // true until the player owns one of the region's territories
    public bool IsCorrupted
    {
        get
        {
            // Missing data gives false here too, so a region with no levels is not corrupted even
            // though it owns no territory.
            if (mRegion == null || mRegion.Levels == null)
            {
                return false;
            }
            foreach (FCampaignLevel level in mRegion.Levels)
            {
                if (level != null && level.Owned)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool InitRegion(FRegion region, GameObject regionGO)
    {
        if (region == null || regionGO == null)
        {
            return false;
        }

        mRegion = region;
        mRegionGO = regionGO;
        Name = "MapRegion" + region.Name;
        sortZ = 100.0f;

        mTowerLevel = null;
        mTowerGO = null;
        if (region.Levels != null)
        {
            foreach (FCampaignLevel level in region.Levels)
            {
                // The first level marked IsTower whose territory names a game object becomes the
                // tower, and later tower levels are ignored. When none qualifies the tower stays
                // null, and the tower methods then do nothing.
                if (level != null && level.IsTower && level.TerritoryData != null && FUtil.Valid(level.TerritoryData.GOName))
                {
                    mTowerLevel = level;
                    // The tower object is searched for by that name below the region's own object.
                    mTowerGO = regionGO.FindFirstRecursive(level.TerritoryData.GOName);
                    break;
                }
            }
        }
        return true;
    }

    public void SyncUIPosition(Camera cam)
    {
        if (cam == null || mRegionGO == null || Container == null)
        {
            return;
        }
        // The region object's world position is projected to pixels, then mapped into the
        // container's coordinates, and the node is centred there. The node follows the camera only
        // as often as this method is called.
        Vector3 screenPoint = cam.WorldToScreenPoint(mRegionGO.transform.position);
        Vector2 localPos = Container.ScreenToLocal(new Vector2(screenPoint.x, screenPoint.y));
        AddSimpleConstraintX(cRegionSize.x, null, FNode.Sides.Center, FNode.Sides.Center, localPos.x);
        AddSimpleConstraintY(cRegionSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, localPos.y);
    }

    public bool TowerCollide(Ray worldRay)
    {
        if (mTowerGO == null || !mTowerGO.activeInHierarchy)
        {
            return false;
        }
        RaycastHit hitInfo;
        // Every collider under the tower is tried up to 1000 units along the ray, and the first
        // hit answers true. A tower inactive in the hierarchy never collides.
        foreach (Collider collider in mTowerGO.GetComponentsInChildren<Collider>())
        {
            if (collider.Raycast(worldRay, out hitInfo, 1000.0f))
            {
                return true;
            }
        }
        return false;
    }

    public void HandleTowerButton()
    {
        if (mTowerLevel == null)
        {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageTowerDialog page = FApp.HUD.PageTowerDialog;
        // The dialog learns the tower through the level's AlternateKey. A page is tracked only
        // when PushPage accepted it, so DisablePopup removes only pages this region actually
        // opened.
        page.TowerName = mTowerLevel.AlternateKey;
        if (FApp.HUD.PushPage(page))
        {
            mOpenPages.Add(page);
        }
    }

    // closes what the region opened
    public void DisablePopup()
    {
        foreach (FUIPage page in mOpenPages)
        {
            // Pages already closed are skipped, and the list is emptied either way.
            if (page != null && page.On)
            {
                FApp.HUD.RemovePage(page);
            }
        }
        mOpenPages.Clear();
    }
}
