// Stand-in for Futile's FScreen: the screen in game points (pixels of UnityEngine.Screen divided by the resolution level's display scale).
using System;
using UnityEngine;

/// <summary>
/// Update remeasures only when Unity's pixel size changes, and it notes an orientation flip that
/// SendChangeSignals reports once.
/// </summary>
public class FScreen
{
	protected FutileParams mParams;
	protected int mPixelWidth;
	protected int mPixelHeight;
	protected bool mWasLandscape;
	protected bool mOrientationChanged;

	public event Action SignalOrientationChange;

	public FScreen(FutileParams futileParams)
	{
		mParams = futileParams;
		Measure();
		mWasLandscape = IsLandscape;
	}

	public FResolutionLevel ResolutionLevel { get; protected set; }
	public float Width { get; protected set; }
	public float Height { get; protected set; }

	public float HalfWidth
	{
		get { return Width * 0.5f; }
	}

	public float HalfHeight
	{
		get { return Height * 0.5f; }
	}

	public float PixelWidth
	{
		get { return mPixelWidth; }
	}

	public float PixelHeight
	{
		get { return mPixelHeight; }
	}

	public float OriginX
	{
		get { return mParams.Origin.x; }
	}

	public float OriginY
	{
		get { return mParams.Origin.y; }
	}

	public bool IsLandscape
	{
		get { return mPixelWidth >= mPixelHeight; }
	}

	public bool IsPortrait
	{
		get { return !IsLandscape; }
	}

	// the first resolution level whose length covers the screen's longer side (else the largest one)
	protected void Measure()
	{
		mPixelWidth = UnityEngine.Screen.width;
		mPixelHeight = UnityEngine.Screen.height;
		float longLength = Mathf.Max(mPixelWidth, mPixelHeight);

		ResolutionLevel = null;
		for (int i = 0; i < mParams.ResolutionLevels.Count; i++)
		{
			ResolutionLevel = mParams.ResolutionLevels[i];
			if (longLength <= ResolutionLevel.MaxLength)
			{
				break;
			}
		}
		if (ResolutionLevel == null)
		{
			// Futile throws when no resolution level is given, but this stub makes a default level
			// with a display scale of 1.
			ResolutionLevel = new FResolutionLevel();
			ResolutionLevel.MaxLength = longLength;
			ResolutionLevel.DisplayScale = 1.0f;
			ResolutionLevel.ResourceScale = 1.0f;
			ResolutionLevel.ResourceSuffix = string.Empty;
		}

		Width = mPixelWidth / ResolutionLevel.DisplayScale;
		Height = mPixelHeight / ResolutionLevel.DisplayScale;
	}

	// returns true if the screen size changed since the last frame
	public bool Update()
	{
		if (mPixelWidth == UnityEngine.Screen.width && mPixelHeight == UnityEngine.Screen.height)
		{
			return false;
		}
		Measure();
		mOrientationChanged = IsLandscape != mWasLandscape;
		mWasLandscape = IsLandscape;
		return true;
	}

	public void SendChangeSignals()
	{
		if (mOrientationChanged)
		{
			mOrientationChanged = false;
			if (SignalOrientationChange != null)
			{
				SignalOrientationChange();
			}
		}
	}
}
