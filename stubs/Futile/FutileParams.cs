// Stand-in for Futile's FutileParams: supported orientations, resolution levels and the screen origin given to Futile.Init.
using System.Collections.Generic;
using UnityEngine;

public class FResolutionLevel
{
	public float MaxLength;
	public float DisplayScale;
	public float ResourceScale;
	public string ResourceSuffix;
}

public class FutileParams
{
	public bool SupportsLandscapeLeft;
	public bool SupportsLandscapeRight;
	public bool SupportsPortrait;
	public bool SupportsPortraitUpsideDown;
	/// <summary>
	/// This stub defaults the origin to the bottom-left corner, while Futile's own parameters
	/// default it to the centre of the screen, (0.5, 0.5).
	/// </summary>
	public Vector2 Origin = Vector2.zero;
	public List<FResolutionLevel> ResolutionLevels = new List<FResolutionLevel>();

	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown)
	{
		SupportsLandscapeLeft = supportsLandscapeLeft;
		SupportsLandscapeRight = supportsLandscapeRight;
		SupportsPortrait = supportsPortrait;
		SupportsPortraitUpsideDown = supportsPortraitUpsideDown;
	}

	public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel();
		level.MaxLength = maxLength;
		level.DisplayScale = displayScale;
		level.ResourceScale = resourceScale;
		level.ResourceSuffix = resourceSuffix;
		ResolutionLevels.Add(level);
		ResolutionLevels.Sort((x, y) => x.MaxLength.CompareTo(y.MaxLength));
		return level;
	}
}
