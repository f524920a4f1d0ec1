/*
 * Holds the nodes, ID, name, squad and focus point for one off-screen arrow, with -1 values
 * marking each of them as unset.
 */
using UnityEngine;

public class FOffScreenArrowData 
{
	public FOffScreenArrowData()
	{
		ID = -1;
		Name = string.Empty;

		MainNode = null;
		RotationNode = null;
		InverseRotationNode = null;

		SquadID = -1;
		FocusPosition = new Vector2( -1.0f, -1.0f );
	}

	public int ID { get; set; }
	public string Name { get; set; }

	public FNode MainNode { get; set; }
	public FNode RotationNode { get; set; }
	public FNode InverseRotationNode { get; set; }

	public int SquadID { get; set; }
	public Vector3 FocusPosition { get; set; }

	/// <summary>
	/// Valid only when x and z are both non-negative; the default Vector2 (-1, -1) becomes (-1, -1,
	/// 0) and fails on x.
	/// </summary>
	public bool IsFocusPositionValid()
	{
		if( FocusPosition.x < 0.0f || FocusPosition.z < 0.0f )
		{
			return false;
		}
		return true;
	}
}
