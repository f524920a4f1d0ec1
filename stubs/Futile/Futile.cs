// Stand-in for Futile's Futile component: the stages, screen, managers and per-frame signals; it draws nothing but keeps every node's state up to date.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity's Update remeasures the screen and resets stage extents on a resize, then raises
/// SignalEarlyUpdate, polls touches and raises SignalUpdate; LateUpdate then redraws the stages in
/// order, each one carrying on the node depth where the one before stopped.
/// </summary>
public class Futile : MonoBehaviour
{
	protected static Futile mInstance;
	protected static List<FStage> mStages = new List<FStage>();
	protected static List<Rect> mClippingRects = new List<Rect>();

	public event Action SignalEarlyUpdate;
	public event Action SignalUpdate;

	public static Futile Instance
	{
		get { return mInstance; }
	}

	public static Futile instance
	{
		get { return mInstance; }
	}

	public static FScreen Screen { get; protected set; }
	public static FTouchManager TouchManager { get; protected set; } = new FTouchManager();
	public static FAtlasManager AtlasManager { get; protected set; } = new FAtlasManager();
	public static FSpriteAnimManager SpriteAnimManager { get; protected set; } = new FSpriteAnimManager();
	public static float DisplayScale { get; protected set; } = 1.0f;
	public static float DisplayScaleInverse { get; protected set; } = 1.0f;
	public static bool IsCameraClearing { get; protected set; } = true;

	public static bool IsOpenGL
	{
		// This is fixed at true here, while Futile sets it from the graphics device version.
		get { return true; }
	}

	public static List<FStage> Stages
	{
		get { return mStages; }
	}

	protected void Awake()
	{
		mInstance = this;
		PlayerHost.ScreenPrinter = FScreenPrinter.Print;
	}

	public void Init(FutileParams futileParams)
	{
		Screen = new FScreen(futileParams);
		UpdateDisplayScale();
	}

	protected void UpdateDisplayScale()
	{
		DisplayScale = Screen.ResolutionLevel.DisplayScale;
		DisplayScaleInverse = 1.0f / DisplayScale;
	}

	protected void Update()
	{
		if (Screen == null)
		{
			return;
		}
		if (Screen.Update())
		{
			UpdateDisplayScale();
			for (int i = 0; i < mStages.Count; i++)
			{
				mStages[i].SetExtentsToScreen();
			}
			Screen.SendChangeSignals();
		}

		if (SignalEarlyUpdate != null)
		{
			SignalEarlyUpdate();
		}

		TouchManager.Update();

		if (SignalUpdate != null)
		{
			SignalUpdate();
		}
	}

	protected void LateUpdate()
	{
		RedrawStages();
	}

	// Updates the depth, matrices and alpha of every node, stage after stage (a later stage is on top)
	public static void RedrawStages()
	{
		int depth = 0;
		mClippingRects.Clear();
		List<FStage> stages = new List<FStage>(mStages);
		for (int i = 0; i < stages.Count; i++)
		{
			stages[i].NextNodeDepth = depth;
			stages[i].Redraw(false, true);
			depth = stages[i].NextNodeDepth;
		}
	}

	public static void AddStage(FStage stage)
	{
		AddStageAtIndex(stage, mStages.Count);
	}

	public static void AddStageAtIndex(FStage stage, int index)
	{
		if (mStages.Contains(stage))
		{
			mStages.Remove(stage);
		}
		mStages.Insert(Math.Min(Math.Max(index, 0), mStages.Count), stage);
		stage.SetExtentsToScreen();
		stage.HandleAddedToStage();
	}

	public static FStage GetStage(string name)
	{
		for (int i = 0; i < mStages.Count; i++)
		{
			if (mStages[i].Name == name)
			{
				return mStages[i];
			}
		}
		return null;
	}

	public static void RemoveStage(FStage stage)
	{
		if (stage != null && mStages.Remove(stage))
		{
			stage.HandleRemovedFromStage();
		}
	}

	// camera clearing is the renderer's; it is kept as state only
	public static void EnableCameraClearing(bool enable)
	{
		IsCameraClearing = enable;
	}

	public static Vector2 ConvertScreenPosToTouchPosition(Vector2 screenPos)
	{
		return new Vector2((screenPos.x - Screen.OriginX * Screen.PixelWidth) * DisplayScaleInverse,
			(screenPos.y - Screen.OriginY * Screen.PixelHeight) * DisplayScaleInverse);
	}

	public static Vector3 ConvertTouchToScreenPos(FTouch touch)
	{
		return new Vector3(touch.Position.x * DisplayScale + Screen.OriginX * Screen.PixelWidth,
			touch.Position.y * DisplayScale + Screen.OriginY * Screen.PixelHeight, 0.0f);
	}

	// The clipping rectangles of the nodes being redrawn (ClipToExtents), each one within the one before
	public static void StartRedraw()
	{
		// no rectangle of its own: the node is clipped by the one of its parents, if any
	}

	public static void StartRedraw(float startX, float startY, float endX, float endY)
	{
		Rect rect = new Rect(Mathf.Min(startX, endX), Mathf.Min(startY, endY), Mathf.Abs(endX - startX), Mathf.Abs(endY - startY));
		if (mClippingRects.Count > 0)
		{
			rect = Intersect(rect, mClippingRects[mClippingRects.Count - 1]);
		}
		mClippingRects.Add(rect);
	}

	public static Rect Intersect(Rect a, Rect b)
	{
		float xMin = Mathf.Max(a.xMin, b.xMin);
		float yMin = Mathf.Max(a.yMin, b.yMin);
		return new Rect(xMin, yMin, Mathf.Max(0.0f, Mathf.Min(a.xMax, b.xMax) - xMin), Mathf.Max(0.0f, Mathf.Min(a.yMax, b.yMax) - yMin));
	}

	public static void StopRedraw(bool wasClipping)
	{
		if (wasClipping && mClippingRects.Count > 0)
		{
			mClippingRects.RemoveAt(mClippingRects.Count - 1);
		}
	}

	public static bool GetTopClippingRect(out Rect rect)
	{
		if (mClippingRects.Count == 0)
		{
			rect = new Rect();
			return false;
		}
		rect = mClippingRects[mClippingRects.Count - 1];
		return true;
	}
}
