/*
 * Accumulates elapsed time for one tap hint node and reports each time a full RepeatTime interval
 * has passed.
 */
using UnityEngine;

public class FRepeatingTeachTap
{
	public FRepeatingTeachTap()
	{

	}
	public string Name { get; set; }
	public FNode Node { get; set; }
	public float RepeatTime { get; set; }
	public float CurrentTime { get; set; }

	public bool UpdateTime( float deltaTime )
	{
		CurrentTime += deltaTime;
		if ( CurrentTime >= RepeatTime )
		{
			// Keeps the overshoot, so the rhythm doesn't drift: RepeatTime 2 and CurrentTime 2.5
			// leave 0.5.
			CurrentTime = CurrentTime % RepeatTime;
			return true;
		}
		return false;
	}
}
