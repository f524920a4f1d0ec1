/*
 * Holds an ordered list of world-space waypoints for one move, with edits at either end, copying,
 * shifting all points at once and removal by index, plus a flag recording whether the start was
 * moved off an obstructed tile. FPather fills it by prepending waypoints and then shifting them
 * all by a tile-center offset. The class also owns the scene objects that display the route: an
 * end-of-move marker created by MakeMesh and a path mesh object. ClearMesh destroys both and must
 * run before they are replaced or dropped.
 */
using System.Collections.Generic;
using UnityEngine;


public class FPath
{
    public FPath()
    {
        // Create waypoints

        mWaypoints = new List<FPathWaypoint>();
        // The end marker is shown by default, and Copy carries this flag over.
        ShowEndMoveMarker = true;
    }



    public List<FPathWaypoint> Waypoints
    {
        get { return mWaypoints; }
    }

    public int Length
    {
        get
        {
            if (mWaypoints.Count < 1) return 0;

            return mWaypoints.Count;
        }
    }

    public FPathWaypoint FirstWaypoint
    {
        get
        {
            if (mWaypoints.Count > 0)
            {
                return mWaypoints[0];
            }
            else
            {
                return null;
            }
        }
    }
    public FPathWaypoint LastWaypoint
    {
        get
        {
            if (mWaypoints.Count > 0)
            {
                return mWaypoints[mWaypoints.Count - 1];
            }
            else
            {
                return null;
            }
        }
    }

    public bool StartObstructed
    {
        get { return mStartObstructed; }
        set { mStartObstructed = value; }
    }

    public bool ShowEndMoveMarker
    {
        get;
        set;
    }

    /// <summary>
    /// Clear runs first, so copying from null leaves an empty path with this path's flags
    /// unchanged. Waypoints are rebuilt through AddWaypoint, so the copy gets new FPathWaypoint
    /// objects built from the source's positions. Display objects are not copied.
    /// </summary>
    public void Copy(FPath pathToCopy)
    {
        Clear();
        if (pathToCopy != null)
        {
            for (int waypointIndex = 0; waypointIndex < pathToCopy.mWaypoints.Count; waypointIndex++)
            {
                AddWaypoint(pathToCopy.mWaypoints[waypointIndex].Waypoint);
            }
            mStartObstructed = pathToCopy.mStartObstructed;
            ShowEndMoveMarker = pathToCopy.ShowEndMoveMarker;
        }
    }

    public void AddWaypoint(Vector3 newWaypoint)
    {
        mWaypoints.Add(new FPathWaypoint(newWaypoint));
    }

    public void AddWaypointAtStart(Vector3 newWaypoint)
    {
        mWaypoints.Insert(0, new FPathWaypoint(newWaypoint));
    }

    /// <summary>
    /// Indexes outside 0..Count-1 are ignored instead of throwing.
    /// </summary>
    public void RemoveWaypoint(int index)
    {
        if (index < 0 || index >= mWaypoints.Count)
            return;

        mWaypoints.RemoveAt(index);
    }

    /// <summary>
    /// Shifts every waypoint in place; FPather passes (0.5, 0.5, 0.5) to move tile-corner
    /// coordinates to tile centers.
    /// </summary>
    public void Offset(Vector3 offset)
    {
        for (int i = 0; i < mWaypoints.Count; i++)
        {
            mWaypoints[i].Waypoint += offset;
        }
    }

    public void Clear()
    {
        mWaypoints.Clear();
    }

    /// <summary>
    /// Requires at least one waypoint, because LastWaypoint is null on an empty path.
    /// </summary>
    public void UpdateLastWaypoint(Vector3 p)
    {
        LastWaypoint.Waypoint = p;
    }

    /// <summary>
    /// Replaces any existing display objects. The marker is spawned from a Resources prefab,
    /// parented to the world object and placed on the final waypoint. It is skipped for an empty
    /// path or when ShowEndMoveMarker is false.
    /// </summary>
    public void MakeMesh()
    {
        ClearMesh();

        if (ShowEndMoveMarker && mWaypoints.Count > 0)
        {
            mEndMoveMarker = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FX/FXMoveTarget"));
            mEndMoveMarker.transform.parent = FApp.World.gameObject.transform;
            mEndMoveMarker.transform.position = mWaypoints[mWaypoints.Count - 1].Waypoint;
        }
    }
    public void ClearMesh()
    {
        if (mPathMeshObject != null)
        {
            mPathMeshObject.Destroy();
            mPathMeshObject = null;
        }

        if (mEndMoveMarker != null)
        {
            GameObject.Destroy(mEndMoveMarker);
            mEndMoveMarker = null;
        }
    }
    /// <summary>
    /// Passes a position to the mesh object so it can trim the segments already passed; does
    /// nothing when there is no mesh object.
    /// </summary>
    public void UpdateMeshSegment(Vector3 pos)
    {
        if (mPathMeshObject != null)
        {
            mPathMeshObject.RemoveSegment(pos);
        }
    }

    public bool GetPathMeshObjectVisibity()
    {
        if (mPathMeshObject != null)
        {
            return mPathMeshObject.GetVisibility();
        }
        return false;
    }

    /// <summary>
    /// Toggles both the mesh and the end marker, either of which may be absent.
    /// </summary>
    public void SetPathMeshObjectVisibity(bool visible)
    {
        if (mPathMeshObject != null)
        {
            mPathMeshObject.SetVisibility(visible);
        }

        if (mEndMoveMarker != null)
        {
            mEndMoveMarker.SetActive(visible);
        }
    }



    protected List<FPathWaypoint> mWaypoints;    
    protected FPathMeshObject mPathMeshObject;
    protected bool mStartObstructed;    // true if the unit's position is obstructed and the path start has been modified
    protected GameObject mEndMoveMarker;
}
