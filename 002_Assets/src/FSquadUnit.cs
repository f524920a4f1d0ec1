/*
 * Mutable record pairing a unit with its desired offset and position, a work timer that starts at
 * -1, and Rework and New flags.
 */
using UnityEngine;

public class FSquadUnit
{
    public FSquadUnit(FUnit u)
    {
        Unit = u;
        DesiredOffset = Vector3.zero;
        DesiredPosition = Vector3.zero;
        InitialWorkTimer = -1;
        Rework = false;
        New = false;
    }

    public FUnit Unit { get; set; }

    public Vector3 DesiredOffset { get; set; }
    public Vector3 DesiredPosition { get; set; }
    public float InitialWorkTimer { get; set; }

    public bool Rework { get; set; }
    public bool New { get; set; }
}
