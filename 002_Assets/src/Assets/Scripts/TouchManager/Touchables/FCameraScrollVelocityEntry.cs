using UnityEngine;

// A sample of the camera's look-at velocity while dragging, from which the glide after the drag is averaged.
public class FCameraScrollVelocityEntry
{
	public float Time;
	public Vector3 Velocity;
}
