// One layout constraint of an FNode: which of its sides is tied to which side of another node (or its container), and by what offset.
using System;

public class FConstraint
{
	public FNode.Sides Side { get; set; }
	public FNode Constraint { get; set; }
	public FNode.Sides ConstraintSide { get; set; }
	public float ConstraintOffset { get; set; }
	public FNode.ScaleControls ScaleControl { get; set; }
	
	public FConstraint()
	{
		Side = FNode.Sides.None;
		ConstraintSide = FNode.Sides.None;
		ScaleControl = FNode.ScaleControls.ScaleRelativeXY;
	}
}
