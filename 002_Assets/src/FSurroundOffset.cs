/*
 * Mutable pair of an offset vector and a flag for whether it is used.
 */
using UnityEngine;

public class FSurroundOffset
{
    public FSurroundOffset()
    {
    }

    public Vector3 Offset { get; set; }

    public bool Used { get; set; }
}
