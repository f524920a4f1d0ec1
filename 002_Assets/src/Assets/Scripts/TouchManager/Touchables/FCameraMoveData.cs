using UnityEngine;

// One leg of a scripted camera flight: where to look (a point, or the squad with a trigger name), how long to fly
// and wait at either end, and the camera distance (Zoom > 0) or a flight straight to the point.
public class FCameraMoveData
{
	public Vector3 TargetPosition;
	public string TargetTriggerName = string.Empty;
	public float Duration;
	public float WaitAtStartDuration;
	public float WaitAtEndDuration;
	public bool CalculateStartPercent;
	public bool ZoomDirectlyToPoint;
	public float Zoom;

	public FCameraMoveData()
	{
	}

	public FCameraMoveData(FCameraMoveData other)
	{
		TargetPosition = other.TargetPosition;
		TargetTriggerName = other.TargetTriggerName;
		Duration = other.Duration;
		WaitAtStartDuration = other.WaitAtStartDuration;
		WaitAtEndDuration = other.WaitAtEndDuration;
		CalculateStartPercent = other.CalculateStartPercent;
		ZoomDirectlyToPoint = other.ZoomDirectlyToPoint;
		Zoom = other.Zoom;
	}
}
