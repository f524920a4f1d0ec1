// Stand-in for the Unity engine's coroutine types: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;

		public WaitForSeconds(float seconds)
		{
			mSeconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal bool mDone;
		private object mWaitFor;
		private int mYieldFrame;
		private float mResumeTime;
		private Coroutine mParent;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, bool done)
		{
			mOwner = owner;
			mRoutine = routine;
			mDone = done;
		}

		internal void Stop()
		{
			mDone = true;
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (mWaitFor is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (mWaitFor is Coroutine)
			{
				return false;
			}
			if (mWaitFor is WaitForSeconds)
			{
				return Time.time >= mResumeTime;
			}
			if (mWaitFor is WWW)
			{
				return ((WWW)mWaitFor).isDone;
			}
			return Time.frameCount > mYieldFrame;
		}

		internal void Step()
		{
			if (mDone)
			{
				return;
			}
			bool more;
			try
			{
				more = mRoutine.MoveNext();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				Finish();
				return;
			}
			mWaitFor = mRoutine.Current;
			mYieldFrame = Time.frameCount;
			if (mWaitFor is WaitForSeconds)
			{
				mResumeTime = Time.time + ((WaitForSeconds)mWaitFor).mSeconds;
			}
			else if (mWaitFor is IEnumerator)
			{
				mWaitFor = PlayerHost.StartCoroutine(mOwner, (IEnumerator)mWaitFor);
			}
			Coroutine child = mWaitFor as Coroutine;
			if (child != null)
			{
				if (child.mDone)
				{
					Step();
				}
				else
				{
					child.mParent = this;
				}
			}
		}

		private void Finish()
		{
			mDone = true;
			if (mParent != null && mParent.mWaitFor == this)
			{
				mParent.mWaitFor = null;
				mParent.Step();
			}
		}
	}
}
