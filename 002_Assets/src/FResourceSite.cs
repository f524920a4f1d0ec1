/*
 * Groups collection-site and cache squads into resource sites by resource ID and by distance on
 * the ground plane, then answers the AI's questions about each site. CreateSites scans the squads
 * once. It adds each one to the first existing site with the same resource whose running center
 * lies within cSiteRadius, or it starts a new site with it. ExampleSquad, Active, CanAssignWorker
 * and GetResourceAmount look only at members that are alive and not dying, and share
 * CanSquadTakeWorker for the worker limit.
 */
using System.Collections.Generic;
using UnityEngine;

// A group of nearby collection sites and caches giving the same resource, which the AI sends its gatherers to.
public class FResourceSite
{
    public static float cSiteRadius = 8.0f;
    /// <summary>
    /// GetResourceAmount returns this instead of a sum when any living member has infinite
    /// resources.
    /// </summary>
    public static float cInfiniteAmount = 100000.0f;

    protected List<FSquad> mSquads = new List<FSquad>();
    protected int mResourceID = -1;
    protected bool mRandomResource = false;
    protected Vector3 mCenter = Vector3.zero;

    public FResourceSite(FSquad squad)
    {
        // The site's resource comes from its first squad. CreateSites matches later squads to the
        // site by their own resource ID.
        mResourceID = squad.GetCollectionResourceID();
        mRandomResource = squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache) && FUtil.Valid(squad.Type.LootTable);
        AddSquad(squad);
    }

    // groups the map's collection sites and caches into sites
    public static List<FResourceSite> CreateSites(List<FSquad> squads)
    {
        List<FResourceSite> sites = new List<FResourceSite>();
        for (int i = 0; i < squads.Count; i++)
        {
            FSquad squad = squads[i];
            if (squad == null || !IsResourceSquad(squad))
                continue;

            FResourceSite site = null;
            for (int j = 0; j < sites.Count; j++)
            {
                // Squads are matched against the current mean center, which drifts as squads join.
                // A squad at (0,0,0) and then one at (6,0,0) give center (3,0,0); a third at
                // (10,0,0) is 7 away and joins, although it is 10 from the first.
                if (sites[j].ResourceID == squad.GetCollectionResourceID() && sites[j].DistanceToPoint(squad.Position) <= cSiteRadius)
                {
                    site = sites[j];
                    break;
                }
            }

            if (site == null)
                sites.Add(new FResourceSite(squad));
            else
                site.AddSquad(squad);
        }
        return sites;
    }

    public static bool IsResourceSquad(FSquad squad)
    {
        return squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite) || squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache);
    }

    public List<FSquad> Squads
    {
        // Returns the internal list itself, so adding to it directly skips the center update that
        // AddSquad does.
        get { return mSquads; }
    }

    public int ResourceID
    {
        get { return mResourceID; }
    }

    public bool RandomResource
    {
        get { return mRandomResource; }
    }

    public bool Active
    {
        get { return ExampleSquad != null; }
    }

    // a living squad of the site, one that can still take a worker if there is one
    public FSquad ExampleSquad
    {
        get
        {
            FSquad alive = null;
            for (int i = 0; i < mSquads.Count; i++)
            {
                FSquad squad = mSquads[i];
                if (!squad.Alive || squad.Dying)
                    continue;
                // Prefers a member with room for a worker, falls back to the first living member,
                // and gives null when none is alive, which makes Active false.
                if (CanSquadTakeWorker(squad, null))
                    return squad;
                if (alive == null)
                    alive = squad;
            }
            return alive;
        }
    }

    public Vector3 Position
    {
        get
        {
            FSquad example = ExampleSquad;
            // With no living member the stored center is returned, so callers still get a point.
            return (example != null) ? example.Position : mCenter;
        }
    }

    public void AddSquad(FSquad squad)
    {
        if (squad == null || mSquads.Contains(squad))
            return;

        mSquads.Add(squad);
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < mSquads.Count; i++)
            sum += mSquads[i].Position;
        // Averages the positions the members have at this moment; later movement is not reflected
        // until the next add.
        mCenter = sum / mSquads.Count;
    }

    public bool ContainsSquad(FSquad squad)
    {
        return squad != null && mSquads.Contains(squad);
    }

    public bool CanAssignWorker(FSquad worker)
    {
        for (int i = 0; i < mSquads.Count; i++)
        {
            FSquad squad = mSquads[i];
            if (squad.Alive && !squad.Dying && CanSquadTakeWorker(squad, worker))
                return true;
        }
        return false;
    }

    public float GetResourceAmount()
    {
        if (mResourceID < 0)
            return 0;

        float amount = 0;
        for (int i = 0; i < mSquads.Count; i++)
        {
            FSquad squad = mSquads[i];
            if (!squad.Alive || squad.Dying)
                continue;
            // One living infinite member makes the whole site infinite, and the rest of the sum is
            // skipped.
            if (squad.Type.InfiniteResources)
                return cInfiniteAmount;
            amount += squad.GetResources(mResourceID);
        }
        return amount;
    }

    public float DistanceToPoint(Vector3 point)
    {
        Vector3 d = mCenter - point;
        d.y = 0;
        return d.magnitude;
    }

    protected bool CanSquadTakeWorker(FSquad squad, FSquad worker)
    {
        if (squad.HasGuardians)
            return false;
        // A WorkerLimit of zero or less is read as one worker. A squad with guardians takes none.
        int limit = (squad.Type.WorkerLimit > 0) ? squad.Type.WorkerLimit : 1;
        return squad.GetNumberCollectionWorkers(worker) < limit;
    }
}
