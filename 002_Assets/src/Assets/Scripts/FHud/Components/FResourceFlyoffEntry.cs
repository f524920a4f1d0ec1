/*
 * Describes one resource or consumable amount flying between two screen positions, optionally tied
 * to a world position.
 */
using UnityEngine;

public class FResourceFlyoffEntry
{
	public int		ResourceID;
	public int		ConsumableID;
	public int		Amount;
	public Vector2	StartScreenPosition;
	public Vector2	EndScreenPosition;
	public bool		moveWithScreen;
	public Vector3? worldPosition;
}
