/*
 * Shows a 57 by 57 gear sprite centred in this node and turns it as it is poked. Each PokeSpinner
 * call counts up. Every fifth call reduces the rotation modulo 360, adds 5 degrees and returns
 * true; all other calls return false.
 */
using UnityEngine;

//------------------------------------------------------------------------------
// Public Class FUISpinner : FNode
//------------------------------------------------------------------------------
public class FUISpinner : FNode
{
	//----------------------------------
	// Protected Fields
	//----------------------------------
	protected FSprite mSpinner;
	protected float rotationIncrement = 0;
	
	//----------------------------------
	// Public Setters/Getters
	//----------------------------------
	public FSprite Spinner 
	{ 
		get { return mSpinner; } 
	}
	
	//----------------------------------
	// Constructor / Destructor
	//----------------------------------
	public FUISpinner()
	{
		if(mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
		}
		
		mSpinner.AddSimpleConstraintX(57f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ParentIfBigger);
		mSpinner.AddSimpleConstraintY(57f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ParentIfBigger);
		
		AddChild(mSpinner);
	}

	//----------------------------------
	// Public Methods
	//----------------------------------
	public bool PokeSpinner()
	{
		bool rotated = false;
		// Calls 1 to 4 only count; call 5 adds the counter's value of 5 as degrees and resets it
		// to 0.
		rotationIncrement++;
		if(rotationIncrement >= 5)
		{
			// Reducing modulo 360 keeps the stored angle from growing without limit as the spinner
			// turns.
			mSpinner.Rotation %= 360f;
			mSpinner.Rotation += rotationIncrement;		
			rotated = true;
			rotationIncrement = 0;
		}
		
		return rotated;
	}
} // End of file
