/*
 * PlayAnim picks an entry from the def's set, starts its clip on the game object and replaces
 * mState with a fresh state. Update advances that state each frame and fires the tags it has
 * reached. A looping anim then wraps: its tags restart and FireLoopTag is called. Any other anim
 * ends once, with FireEndTag. Responder callbacks may start a new anim, and the mState == state
 * checks stop work on a state that has been replaced.
 */
using UnityEngine;

// plays the anims of an anim def on its game object and tells the responder about tags, wraps and ends
public class FAnimRunner : MonoBehaviour
{
	protected FAnimState mState;
	protected bool mEnded;

	public FAnimDef AnimDef { get; set; }
	public IAnimTagResponder TagResponder { get; set; }

	// entryIndex -1 chooses a clip of the type by weight; null when the anim def has no such anim
	public FAnimState PlayAnim(int animTypeID, int entryIndex, float speed, int actionID, bool recursive)
	{
		if (AnimDef == null)
		{
			return null;
		}
		FAnimSet set = AnimDef.GetAnimSet(animTypeID);
		if (set == null)
		{
			return null;
		}
		FAnimEntry entry = entryIndex >= 0 ? set.GetEntry(entryIndex) : set.Select();
		if (entry == null)
		{
			return null;
		}
		// Speeds at or below Epsilon fall back to 1, which also keeps the division below from
		// reaching zero.
		if (speed <= FUtil.Epsilon)
		{
			speed = 1.0f;
		}

		float lastAnimTime;
		float clipLength = recursive ? gameObject.PlayAnimRecursive(entry.Name, out lastAnimTime, speed)
			: gameObject.PlayAnim(entry.Name, out lastAnimTime, speed);

		FAnimState state = new FAnimState();
		state.AnimTypeID = animTypeID;
		state.ActionID = actionID;
		state.Entry = entry;
		state.Speed = speed;
		// The clip's own length wins when positive. Otherwise the XML Length is scaled: Length 3
		// at speed 2 gives 1.5 seconds.
		state.Duration = clipLength > FUtil.Epsilon ? clipLength : entry.Length / speed;
		state.Loop = entry.Loop;
		mState = state;
		mEnded = false;
		return state;
	}

	public int GetCurrentAnimTypeID()
	{
		return mState != null ? mState.AnimTypeID : -1;
	}

	public int GetCurrentAnimActionID()
	{
		return mState != null ? mState.ActionID : -1;
	}

	public void SetCurrentAnimActionID(int actionID)
	{
		if (mState != null)
		{
			mState.ActionID = actionID;
		}
	}

	public float GetCurrentAnimDuration()
	{
		return mState != null ? mState.Duration : 0.0f;
	}

	public void Update()
	{
		FAnimState state = mState;
		if (state == null || mEnded)
		{
			return;
		}
		state.Time += Time.deltaTime;
		FireTagsUpTo(state, state.Time);
		// Stops here if a tag callback started another anim or this play has not yet finished.
		if (mState != state || state.Time < state.Duration)
		{
			return;
		}

		if (state.Loop && state.Duration > FUtil.Epsilon)
		{
			// Frames longer than a cycle drop whole cycles: with Duration 1 and Time 2.3, Time
			// becomes 0.3, and FireLoopTag is still called once.
			while (state.Time >= state.Duration)
			{
				state.Time -= state.Duration;
			}
			state.NextTag = 0;
			if (TagResponder != null)
			{
				TagResponder.FireLoopTag(state.ActionID);
			}
			FireTagsUpTo(state, state.Time);
		}
		else
		{
			// Clamped so that time queries after the end read exactly Duration.
			state.Time = state.Duration;
			mEnded = true;
			if (TagResponder != null)
			{
				TagResponder.FireEndTag(state.ActionID);
			}
		}
	}

	// tag times are clip seconds, played Speed times faster
	protected void FireTagsUpTo(FAnimState state, float time)
	{
		while (mState == state && state.NextTag < state.Entry.Tags.Count
			&& state.Entry.Tags[state.NextTag].Time <= time * state.Speed)
		{
			FAnimTag tag = state.Entry.Tags[state.NextTag];
			state.NextTag++;
			if (TagResponder != null)
			{
				TagResponder.FireTag(tag);
			}
		}
	}
}
