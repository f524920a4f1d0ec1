// Stand-in for Futile's touches: FTouch, FSingleTouchableInterface and FTouchManager (the mouse of UnityEngine.Input as finger 0).
using System.Collections.Generic;
using UnityEngine;

// Position is in stage (global) coordinates: game points from the screen origin (FutileParams.Origin)
public struct FTouch
{
	public Vector2 Position;
	public TouchPhase Phase;
	public int FingerId;
}

public interface FSingleTouchableInterface
{
	int TouchPriority { get; }
	FNode SingleTouchableNode { get; }
	bool HandleSingleTouchBegan(FTouch touch);
	void HandleSingleTouchMoved(FTouch touch);
	void HandleSingleTouchEnded(FTouch touch);
	void HandleSingleTouchCanceled(FTouch touch);
}

public class FTouchManager
{
	protected List<FSingleTouchableInterface> mTargets = new List<FSingleTouchableInterface>();
	protected Vector2 mLastPosition;

	// the touchable that took the current touch's Began: it gets the rest of the touch
	public FSingleTouchableInterface TheSingleTouchable { get; set; }

	public void AddSingleTouchTarget(FSingleTouchableInterface target)
	{
		if (!mTargets.Contains(target))
		{
			mTargets.Add(target);
		}
	}

	public void RemoveSingleTouchTarget(FSingleTouchableInterface target)
	{
		mTargets.Remove(target);
		if (TheSingleTouchable == target)
		{
			TheSingleTouchable = null;
		}
	}

	/// <summary>
	/// Futile's manager reads every touch in Input.touches on a device; this stub reads only the
	/// left mouse button as finger 0, so it never reports a second finger or a Canceled phase, and
	/// it sends Moved only when the position has changed since the last Began or Moved.
	/// </summary>
	public void Update()
	{
		FTouch touch = new FTouch();
		Vector3 mouse = Input.mousePosition;
		touch.Position = Futile.ConvertScreenPosToTouchPosition(new Vector2(mouse.x, mouse.y));
		touch.FingerId = 0;

		if (Input.GetMouseButtonDown(0))
		{
			touch.Phase = TouchPhase.Began;
			mLastPosition = touch.Position;
			TheSingleTouchable = null;
			List<FSingleTouchableInterface> candidates = GetCandidates(null, null);
			for (int i = 0; i < candidates.Count; i++)
			{
				if (candidates[i].HandleSingleTouchBegan(touch))
				{
					TheSingleTouchable = candidates[i];
					break;
				}
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			touch.Phase = TouchPhase.Ended;
			if (TheSingleTouchable != null)
			{
				TheSingleTouchable.HandleSingleTouchEnded(touch);
			}
			TheSingleTouchable = null;
		}
		else if (Input.GetMouseButton(0) && TheSingleTouchable != null && touch.Position != mLastPosition)
		{
			touch.Phase = TouchPhase.Moved;
			mLastPosition = touch.Position;
			TheSingleTouchable.HandleSingleTouchMoved(touch);
		}
	}

	// Passes a touch on: to TheSingleTouchable by its phase, or (a Began) to the first touchable under root, except the one given, that takes it
	public FSingleTouchableInterface ProcessSingleTouch(FTouch touch, FSingleTouchableInterface except, FNode root, bool useTheSingleTouchable = false)
	{
		if (useTheSingleTouchable)
		{
			FSingleTouchableInterface target = TheSingleTouchable;
			if (target == null)
			{
				return null;
			}
			switch (touch.Phase)
			{
			case TouchPhase.Began:
				target.HandleSingleTouchBegan(touch);
				break;
			case TouchPhase.Moved:
				target.HandleSingleTouchMoved(touch);
				break;
			case TouchPhase.Ended:
				target.HandleSingleTouchEnded(touch);
				break;
			case TouchPhase.Canceled:
				target.HandleSingleTouchCanceled(touch);
				break;
			}
			return target;
		}

		List<FSingleTouchableInterface> candidates = GetCandidates(except, root);
		for (int i = 0; i < candidates.Count; i++)
		{
			if (candidates[i].HandleSingleTouchBegan(touch))
			{
				return candidates[i];
			}
		}
		return null;
	}

	// The registered targets and the touchable nodes of the visible stage trees, highest priority (topmost) first
	protected List<FSingleTouchableInterface> GetCandidates(FSingleTouchableInterface except, FNode root)
	{
		List<FSingleTouchableInterface> found = new List<FSingleTouchableInterface>();
		List<FStage> stages = Futile.Stages;
		for (int i = 0; i < stages.Count; i++)
		{
			// Futile offers touches only to the targets added with AddSingleTouchTarget; this stub
			// also collects every node that implements the interface, registered or not, skipping
			// invisible nodes and everything under them.
			CollectTouchables(stages[i], found);
		}
		for (int i = 0; i < mTargets.Count; i++)
		{
			if (!found.Contains(mTargets[i]))
			{
				found.Add(mTargets[i]);
			}
		}

		List<KeyValuePair<int, FSingleTouchableInterface>> ordered = new List<KeyValuePair<int, FSingleTouchableInterface>>();
		for (int i = 0; i < found.Count; i++)
		{
			FSingleTouchableInterface touchable = found[i];
			if (touchable == except)
			{
				continue;
			}
			if (root != null)
			{
				FNode node = touchable.SingleTouchableNode;
				if (node == null || (node != root && !node.HasParentInHierarchy(root)))
				{
					continue;
				}
			}
			ordered.Add(new KeyValuePair<int, FSingleTouchableInterface>(i, touchable));
		}
		ordered.Sort((x, y) =>
		{
			int byPriority = y.Value.TouchPriority.CompareTo(x.Value.TouchPriority);
			return byPriority != 0 ? byPriority : y.Key.CompareTo(x.Key);
		});

		List<FSingleTouchableInterface> result = new List<FSingleTouchableInterface>(ordered.Count);
		for (int i = 0; i < ordered.Count; i++)
		{
			result.Add(ordered[i].Value);
		}
		return result;
	}

	protected void CollectTouchables(FNode node, List<FSingleTouchableInterface> found)
	{
		if (!node.Visible)
		{
			return;
		}
		FSingleTouchableInterface touchable = node as FSingleTouchableInterface;
		if (touchable != null)
		{
			found.Add(touchable);
		}
		for (int i = 0; i < node.GetChildCount(); i++)
		{
			CollectTouchables(node.GetChildAt(i), found);
		}
	}
}
