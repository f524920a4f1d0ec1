/*
 * Shows a debug frame-time graph. Enable creates a single component on a GameObject that persists
 * across scene loads, switches it on or off, and attaches or detaches its line on the HUD debug
 * page. Each Update records real time since the last frame into a ring of recent samples and
 * rebuilds the points and colours of the line.
 */
using UnityEngine;
using System;
using System.IO;

public class FFPSGraph : MonoBehaviour {
	/// <summary>
	/// Ring of recent frame times, sized by cFrameHistory.
	/// </summary>
	protected CircularBuffer<float> mFrameTimes = new CircularBuffer<float>(cFrameHistory, true);
	protected float mLastTime = 0.0f;
	private FLineNode mGraph;


	// ------- Static Interface ---------

	static public FFPSGraph Instance {
		get {
			return msFPSGraph;
		}
	}

	static public void Enable(bool enable) {
		if (enable && msFPSGraph == null) {
			GameObject go = new GameObject("zzzzzzFPSGraph");
			UnityEngine.Object.DontDestroyOnLoad(go);

			go.layer = FPhysicsLayers.UIIndex;
			msFPSGraph = go.AddComponent<FFPSGraph>();
		}

		if (msFPSGraph != null) {
			msFPSGraph.gameObject.SetActive(enable);
		
			if (FApp.HUD != null) {
				// Re-runs the attach or detach step so the page matches the new active state.
				PageDebugInit(FApp.HUD.PageDebug);
			}
		}
	}

	static public void PageDebugInit(FPageDebug page) {
		// Does nothing until Start has created the graph, so the first Enable call does not attach
		// it.
		if (page != null && Instance != null && Instance.Graph != null) {
			// Puts the graph origin at the bottom-left corner of the screen.
			Instance.Graph.x = -Futile.Screen.HalfWidth;
			Instance.Graph.y = -Futile.Screen.HalfHeight;

			if (msFPSGraph.gameObject.activeSelf) {
				page.AddChild(Instance.Graph);
			}
			else {
				page.RemoveChild(Instance.Graph);
			}
		}
	}



	public FLineNode Graph {
		get {
			return mGraph;
		}
	}

	private void Start() {
		mGraph = new FLineNode(cLineWidth);
		// Real time is used, so the time scale does not affect the measured frame times.
		mLastTime = Time.realtimeSinceStartup;
	}

	private void Update() {
		float frameTime = Time.realtimeSinceStartup - mLastTime;
		mLastTime = Time.realtimeSinceStartup;

		float clampedFrameTime = frameTime;

		mFrameTimes.Put(clampedFrameTime);

		mGraph.Points.Clear();
		mGraph.Colors.Clear();
		int index = 0;
		foreach (float entry in mFrameTimes) {
			// Only the plot is capped at 0.2 s, which makes 400 the maximum height. Colours use
			// the raw time. Example: 25 ms plots at y = 50 and is yellow, or blue in colour-blind
			// mode.
			float graphedFrameTime = Mathf.Min(cMaxFrameTime, entry);
			mGraph.Points.Add(new Vector2(index * 4.0f, graphedFrameTime * 2000.0f));

			// Frames over 34 ms are red. Frames over 18 ms are yellow, or blue in colour-blind
			// mode. The rest are green, or white in colour-blind mode.
			if (entry > cWarningFrameTime) {
				mGraph.Colors.Add(Color.red);
			}
			else if (entry > cTargetFrameTime) {
				if (FConfig.ColorBlindFPSGraph) {
					mGraph.Colors.Add(Color.blue);
				}
				else {
					mGraph.Colors.Add(Color.yellow);
				}
			}
			else if (FConfig.ColorBlindFPSGraph) {
				mGraph.Colors.Add(Color.white);
			}
			else {
				mGraph.Colors.Add(Color.green);
			}

			index++;
		}

		// Called after the points and colours are rebuilt each frame.
		mGraph.Invalidate();
	}




	protected const int cFrameHistory = 100;
	protected const float cMaxFrameTime = 0.2f;
	protected const float cTargetFrameTime = 0.018f;
	protected const float cWarningFrameTime = 0.034f;
	protected const float cLineWidth = 2f;
	protected const float cWidth = 400f;
	protected const float cHeight = 400f;

	/// <summary>
	/// The single instance, created by the first Enable(true).
	/// </summary>
	protected static FFPSGraph msFPSGraph;
}
