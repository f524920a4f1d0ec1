/// <summary>
/// Holds a path point and an optional marker object; setting a new marker destroys the old one.
/// </summary>
public class FPathWaypoint
{
	public UnityEngine.Vector3 Waypoint;
	
	protected UnityEngine.GameObject mMarker;

	public FPathWaypoint()
	{
		Waypoint = UnityEngine.Vector3.zero;
	}
	public FPathWaypoint( UnityEngine.Vector3 wp ) {
		Waypoint = wp;
	}
	
	public UnityEngine.GameObject Marker
	{
		get { return mMarker; }
	}

	public void SetMarker(UnityEngine.GameObject m)
	{
		if (mMarker != null)
		{
			RemoveMarker();
		}
		
		mMarker = m;
	}
	
	public void RemoveMarker()
	{
		if (mMarker != null)
		{
			// Object.Destroy runs at the end of the current frame, and mMarker is cleared at once.
			UnityEngine.Object.Destroy(mMarker);
			mMarker = null;
		}
	}
}
