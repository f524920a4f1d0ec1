// One drag sample of FScrollNode: when it was taken and the drag velocity then (the release velocity is their weighted mean).
using UnityEngine;

/// <summary>
/// One drag sample; Time and Velocity are read together as a pair.
/// </summary>
public class FVelocityEntry
{
    public float Time;
    public Vector2 Velocity;
}
