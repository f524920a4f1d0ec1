// Actions that an FNode runs each frame (FNode.AddAction): sequences, parallel spawns, repeats, delays, method calls and anim plays.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An action starts with Start and ends in one of two ways: a subclass calls Finish when its work
/// is done, or a caller cancels it with Stop. Finish reports to the parent container if there is
/// one, otherwise it removes the action from its target node.
/// </summary>
public abstract class FNodeAction
{
	/// <summary>
	/// Set through SetTarget; containers pass their target on to every child.
	/// </summary>
	protected FNode mTarget;
	/// <summary>
	/// Set by FNodeActionContainer.AddAction. While it is non-null, ending the action is left to
	/// the parent, and the action does not remove itself from the node.
	/// </summary>
	protected FNodeActionContainer mParent;
	protected bool mIsRunning;
	protected bool mIsDone;
	/// <summary>
	/// Only stored and exposed here; the FNodeActionPlayAnimType constructor sets it.
	/// </summary>
	protected bool mIgnoreStopOnDamage;
	
	public FNode Target
	{
		get {return mTarget;}
	}
	
	public FNodeActionContainer Parent
	{
		get {return mParent;}
		set {mParent = value;}
	}
	
	public bool IsRunning
	{
		get {return mIsRunning;}
	}
	
	public bool IsDone
	{
		get {return mIsDone;}
	}
	
	public bool IgnoreStopOnDamage
	{
		get {return mIgnoreStopOnDamage;}
		set {mIgnoreStopOnDamage = value;}
	}
	
	public virtual void SetTarget(FNode target)
	{
		mTarget = target;
	}
	
	public virtual void Start()
	{
		mIsRunning = true;
		mIsDone = false;
	}
	
	public abstract void Update(float deltaTime);
	
	//cancels the action: it is not finished, only taken off its node
	public virtual void Stop()
	{
		mIsRunning = false;
		
		// Only a top-level action removes itself from its node; a child stays in its container's
		// list.
		if(mParent == null && mTarget != null)
		{
			mTarget.RemoveAction(this);
		}
	}
	
	protected void Finish()
	{
		// This guard makes Finish run once per Start. A second call, or a call after Stop, does
		// nothing, so a parent never counts the same child twice.
		if(!mIsRunning) return;
		
		mIsRunning = false;
		mIsDone = true;
		
		// The flags are cleared before the parent is told, because the parent may start this
		// action again right away (FNodeActionRepeat). That Start sets mIsRunning back to true.
		if(mParent != null)
		{
			mParent.HandleActionFinished(this);
		}
		else if(mTarget != null)
		{
			mTarget.RemoveAction(this);
		}
	}
}

/// <summary>
/// Every child gets Parent = this and the container's target. Children report back through
/// HandleActionFinished instead of removing themselves from the node.
/// </summary>
public abstract class FNodeActionContainer : FNodeAction
{
	protected List<FNodeAction> mActions = new List<FNodeAction>();
	
	public FNodeActionContainer(FNodeAction[] actions)
	{
		if(actions == null) return;
		
		for(int i = 0; i < actions.Length; i++)
		{
			AddAction(actions[i]);
		}
	}
	
	public List<FNodeAction> Actions
	{
		get {return mActions;}
	}
	
	public virtual void AddAction(FNodeAction action)
	{
		if(action == null) return;
		
		action.Parent = this;
		// If the target is not known yet, a later SetTarget passes it on to all children.
		if(mTarget != null)
		{
			action.SetTarget(mTarget);
		}
		mActions.Add(action);
	}
	
	public override void SetTarget(FNode target)
	{
		base.SetTarget(target);
		
		for(int i = 0; i < mActions.Count; i++)
		{
			mActions[i].SetTarget(target);
		}
	}
	
	public abstract void HandleActionFinished(FNodeAction action);
}

//runs its actions one after the other
public class FNodeActionSequence : FNodeActionContainer
{
	/// <summary>
	/// -1 before the first child starts; it equals the child count once the sequence has finished.
	/// </summary>
	protected int mCurrentIndex;
	
	public FNodeActionSequence(params FNodeAction[] actions) : base(actions)
	{
	}
	
	public override void Start()
	{
		base.Start();
		
		// StartNextAction raises -1 to 0. With no children, 0 >= 0, so the sequence finishes
		// inside Start.
		mCurrentIndex = -1;
		StartNextAction();
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		if(mCurrentIndex >= 0 && mCurrentIndex < mActions.Count)
		{
			mActions[mCurrentIndex].Update(deltaTime);
		}
	}
	
	public override void Stop()
	{
		if(mIsRunning)
		{
			mIsRunning = false;
			// mIsRunning is cleared first, so HandleActionFinished ignores any child that reports
			// during this loop. The current child and every later child are stopped; the index is
			// clamped so -1 never reads outside the list.
			for(int i = Math.Max(mCurrentIndex, 0); i < mActions.Count; i++)
			{
				mActions[i].Stop();
			}
		}
		
		base.Stop();
	}
	
	public override void HandleActionFinished(FNodeAction action)
	{
		if(!mIsRunning) return;
		// Only a report from the current child moves the sequence on; any other report is ignored.
		if(mCurrentIndex < 0 || mCurrentIndex >= mActions.Count || mActions[mCurrentIndex] != action) return;
		
		// This runs inside the child's Finish, so children that finish in their own Start chain on
		// at once. Sequence(CallMethod a, Delay 0, CallMethod b) calls a and b during the
		// sequence's Start.
		StartNextAction();
	}
	
	protected void StartNextAction()
	{
		mCurrentIndex++;
		
		if(mCurrentIndex >= mActions.Count)
		{
			Finish();
			return;
		}
		
		mActions[mCurrentIndex].Start();
	}
}

//runs its actions side by side, finishes when all have finished
public class FNodeActionSpawn : FNodeActionContainer
{
	protected int mNumberFinished;
	
	public FNodeActionSpawn(params FNodeAction[] actions) : base(actions)
	{
	}
	
	public override void Start()
	{
		base.Start();
		
		mNumberFinished = 0;
		// With no children, no report would ever come, so the spawn finishes here.
		if(mActions.Count == 0)
		{
			Finish();
			return;
		}
		
		// The mIsRunning check stops the loop once the spawn has ended during it. Two CallMethod
		// children finish in their Starts, so the count reaches 2 and the spawn finishes before
		// the loop ends.
		for(int i = 0; i < mActions.Count && mIsRunning; i++)
		{
			mActions[i].Start();
		}
	}
	
	public override void Update(float deltaTime)
	{
		// Finished children stay in the list but are no longer updated.
		for(int i = 0; i < mActions.Count && mIsRunning; i++)
		{
			if(mActions[i].IsRunning)
			{
				mActions[i].Update(deltaTime);
			}
		}
	}
	
	public override void Stop()
	{
		if(mIsRunning)
		{
			mIsRunning = false;
			for(int i = 0; i < mActions.Count; i++)
			{
				if(!mActions[i].IsDone)
				{
					mActions[i].Stop();
				}
			}
		}
		
		base.Stop();
	}
	
	public override void HandleActionFinished(FNodeAction action)
	{
		if(!mIsRunning) return;
		
		mNumberFinished++;
		// Correct only because Finish lets each child report once per Start.
		if(mNumberFinished >= mActions.Count)
		{
			Finish();
		}
	}
}

//runs its action a number of times, or forever if the count is negative
public class FNodeActionRepeat : FNodeActionContainer
{
	/// <summary>
	/// A negative count repeats forever; 0 finishes at once in Start.
	/// </summary>
	protected int mRepeatCount;
	protected int mTimesDone;
	/// <summary>
	/// True while the child's Start runs, so HandleActionFinished can tell that the child finished
	/// at once.
	/// </summary>
	protected bool mStartingAction;
	protected bool mRestartPending;
	
	public FNodeActionRepeat(int repeatCount, FNodeAction action) : base(new FNodeAction[]{action})
	{
		mRepeatCount = repeatCount;
	}
	
	public override void Start()
	{
		base.Start();
		
		mTimesDone = 0;
		mRestartPending = false;
		if(mActions.Count == 0 || mRepeatCount == 0)
		{
			Finish();
			return;
		}
		
		StartAction();
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		// A deferred restart uses up this frame: the child is started but gets no Update until the
		// next frame.
		if(mRestartPending)
		{
			mRestartPending = false;
			StartAction();
			return;
		}
		
		mActions[0].Update(deltaTime);
	}
	
	public override void Stop()
	{
		if(mIsRunning)
		{
			mIsRunning = false;
			if(mActions.Count > 0 && mActions[0].IsRunning)
			{
				mActions[0].Stop();
			}
		}
		
		base.Stop();
	}
	
	public override void HandleActionFinished(FNodeAction action)
	{
		if(!mIsRunning) return;
		
		mTimesDone++;
		// With a count of 3, the third report makes mTimesDone 3, and the repeat finishes instead
		// of restarting.
		if(mRepeatCount > 0 && mTimesDone >= mRepeatCount)
		{
			Finish();
			return;
		}
		
		//an action that finishes as soon as it starts is run again next frame, not in a loop now
		if(mStartingAction)
		{
			mRestartPending = true;
		}
		else
		{
			// The child finished during its own Update, so it is started again right away.
			StartAction();
		}
	}
	
	protected void StartAction()
	{
		mStartingAction = true;
		mActions[0].Start();
		mStartingAction = false;
	}
}

public class FNodeActionDelay : FNodeAction
{
	protected float mDuration;
	protected float mElapsed;
	
	public FNodeActionDelay(float duration)
	{
		mDuration = duration;
	}
	
	public override void Start()
	{
		base.Start();
		
		mElapsed = 0.0f;
		// A duration of zero or less finishes in Start, so inside a sequence the delay takes no
		// frame.
		if(mDuration <= 0.0f)
		{
			Finish();
		}
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		mElapsed += deltaTime;
		// Any overshoot is dropped: with a duration of 0.5 and steps of 0.3, the delay finishes on
		// the second Update at 0.6.
		if(mElapsed >= mDuration)
		{
			Finish();
		}
	}
}

public class FNodeActionDelayFrame : FNodeAction
{
	protected int mFrames;
	protected int mFramesPassed;
	
	public FNodeActionDelayFrame(int frames)
	{
		mFrames = frames;
	}
	
	public override void Start()
	{
		base.Start();
		
		mFramesPassed = 0;
		if(mFrames <= 0)
		{
			Finish();
		}
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		mFramesPassed++;
		// With 2 frames, the action finishes on the second Update after Start.
		if(mFramesPassed >= mFrames)
		{
			Finish();
		}
	}
}

//calls a method when it starts; if it is stopped before that, calls it anyway when invokeOnCanceled is set
public class FNodeActionCallMethod : FNodeAction
{
	protected Action mMethod;
	protected bool mInvokeOnCanceled;
	protected bool mHasInvoked;
	
	public FNodeActionCallMethod(Action method, bool invokeOnCanceled = false)
	{
		mMethod = method;
		mInvokeOnCanceled = invokeOnCanceled;
	}
	
	public override void Start()
	{
		base.Start();
		
		// The action calls the method and finishes in Start, so Update never has anything to do.
		Invoke();
		Finish();
	}
	
	public override void Update(float deltaTime)
	{
	}
	
	public override void Stop()
	{
		// Stop calls the method only if Start has not already called it.
		if(mInvokeOnCanceled && !mHasInvoked)
		{
			Invoke();
		}
		
		base.Stop();
	}
	
	protected void Invoke()
	{
		mHasInvoked = true;
		if(mMethod != null)
		{
			mMethod();
		}
	}
}

//plays an anim type on the node, and lasts as long as the anim if waitForAnim is set
public class FNodeActionPlayAnimType : FNodeAction
{
	protected int mAnimType;
	protected float mAnimSpeed;
	protected bool mRecursive;
	protected IAnimTagResponder mResponder;
	protected bool mWaitForAnim;
	protected float mTimeLeft;
	
	public FNodeActionPlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder, bool waitForAnim, bool ignoreStopOnDamage)
	{
		mAnimType = animType;
		mAnimSpeed = animSpeed;
		mRecursive = recursive;
		mResponder = responder;
		mWaitForAnim = waitForAnim;
		mIgnoreStopOnDamage = ignoreStopOnDamage;
	}
	
	public FNodeActionPlayAnimType(Enum animType, float animSpeed, bool recursive, IAnimTagResponder responder, bool waitForAnim, bool ignoreStopOnDamage)
		: this(Convert.ToInt32(animType), animSpeed, recursive, responder, waitForAnim, ignoreStopOnDamage)
	{
	}
	
	public override void Start()
	{
		base.Start();
		
		// The target must be set before Start, because the anim is played on it right away.
		FAnimState animState = mTarget.PlayAnimType(mAnimType, mAnimSpeed, mRecursive, mResponder);
		// The action only waits when waitForAnim is set and a state came back; otherwise 0 makes
		// it finish at once.
		mTimeLeft = (mWaitForAnim && animState != null) ? (float)animState.Duration : 0.0f;
		if(mTimeLeft <= 0.0f)
		{
			Finish();
		}
	}
	
	public override void Update(float deltaTime)
	{
		if(!mIsRunning) return;
		
		// With a Duration of 1.2 and steps of 0.5, the time left reaches -0.3 on the third Update,
		// and the action finishes.
		mTimeLeft -= deltaTime;
		if(mTimeLeft <= 0.0f)
		{
			Finish();
		}
	}
}
