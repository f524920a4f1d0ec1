// Stand-in for the Unity engine's Animation, AnimationState and Animator: play state and parameters kept (time is not advanced).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationState
	{
		internal string mName;

		public bool enabled;
		public float time;
		public float speed = 1.0f;
		public float length;
		public WrapMode wrapMode = WrapMode.Default;

		public float normalizedTime
		{
			get { return length > 0.0f ? time / length : 1.0f; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private List<AnimationState> mStates = new List<AnimationState>();

		public AnimationCullingType cullingType = AnimationCullingType.AlwaysAnimate;

		internal override void ResetClone()
		{
			List<AnimationState> states = mStates;
			mStates = new List<AnimationState>();
			foreach (AnimationState state in states)
			{
				AnimationState copy = this[state.mName];
				copy.speed = state.speed;
				copy.length = state.length;
				copy.wrapMode = state.wrapMode;
			}
		}

		/// <summary>
		/// An unknown name adds a new state here, where Unity gives null.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState state in mStates)
				{
					if (state.mName == name)
					{
						return state;
					}
				}
				AnimationState added = new AnimationState();
				added.mName = name;
				mStates.Add(added);
				return added;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in mStates)
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(mStates).GetEnumerator();
		}

		/// <summary>
		/// Always returns true, even for a name with no clip, where Unity returns false.
		/// </summary>
		public bool Play(string animation)
		{
			foreach (AnimationState state in mStates)
			{
				state.enabled = false;
			}
			AnimationState played = this[animation];
			played.enabled = true;
			played.time = 0.0f;
			return true;
		}

		/// <summary>
		/// Switches at once, with no fade, since fadeLength is ignored.
		/// </summary>
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void Stop()
		{
			foreach (AnimationState state in mStates)
			{
				state.enabled = false;
				state.time = 0.0f;
			}
		}

		public void Sample()
		{
			// Poses are not computed: nothing is drawn.
		}
	}

	public class Animator : Behaviour
	{
		private Dictionary<string, object> mParameters = new Dictionary<string, object>();

		internal override void ResetClone()
		{
			mParameters = new Dictionary<string, object>(mParameters);
		}

		public void SetBool(string name, bool value)
		{
			mParameters[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			mParameters[name] = value;
		}

		public void SetInteger(string name, int value)
		{
			mParameters[name] = value;
		}
	}
}
