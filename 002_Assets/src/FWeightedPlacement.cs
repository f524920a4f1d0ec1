/*
 * Mutable pair of a position and a float weight, both set by the constructor.
 */
using UnityEngine;

public class FWeightedPlacement
{
    public FWeightedPlacement(Vector3 p, float w)
    {
        Position = p;
        Weight = w;
    }

    public Vector3 Position { get; set; }
    public float Weight { get; set; }
}
