using UnityEngine;

// A sprite of which only a pie slice shows: percentage of a full turn, from baseAngle (degrees), clockwise or not
public class FRadialWipeSprite : FSprite
{
	protected bool mIsClockwise;
	protected float mBaseAngle;
	protected float mPercentage;

	public FRadialWipeSprite(string elementName, bool isClockwise, float baseAngle = 0.0f, float percentage = 1.0f) : base(elementName)
	{
		mIsClockwise = isClockwise;
		mBaseAngle = baseAngle;
		this.percentage = percentage;
	}

	public float percentage
	{
		get { return mPercentage; }
		set { mPercentage = Mathf.Clamp01(value); }
	}
}
