/*
 * Mutable pair of a position and a color, both set by the constructor.
 */
using UnityEngine;

public class FDebugPoint
{
    public FDebugPoint(Vector3 p, Color c)
    {
        Position = p;
        Color = c;
    }

    public Vector3 Position { get; set; }
    public Color Color { get; set; }
}
