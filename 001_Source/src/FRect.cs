/*
 * Axis-aligned rectangle on the XZ plane, held as Min and Max corners with y zeroed.
 */
using UnityEngine;

public class FRect
{
	public Vector3 Min;
	public Vector3 Max;
	
	public FRect()
	{
		Min = Vector3.zero;
		Max = Vector3.zero;
	}

	public FRect(Vector3 position, Vector3 size)
	{
		// Size (4,2,6) at the origin gives Min (-2,0,-3) and Max (2,0,3).
		Min = position - size*0.5f;
		Min.y = 0;
		Max = position + size*0.5f;
		Max.y = 0;
	}

	public Vector3 MinXMinZ { get { return Min; } }
	public Vector3 MinXMaxZ { get { return new Vector3(Min.x, 0, Max.z); } }
	public Vector3 MaxXMaxZ { get { return Max; } }
	public Vector3 MaxXMinZ { get { return new Vector3(Max.x, 0, Min.z); } }
}
