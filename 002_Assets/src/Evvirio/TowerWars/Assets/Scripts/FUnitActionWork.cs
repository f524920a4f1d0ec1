using UnityEngine;

/// <summary>
/// Action that moves the unit to its squad position if needed, then applies a tool power to the
/// target on a timer. It stops when the target changes or dies, or when a step fails.
/// </summary>
public class FUnitActionWork : FUnitAction
{
	public enum States
	{
		None,

		Move,
		Work,
		FinishAnim,

		Fail,
		Success
	}

	protected float mWorkTimer = -1.0f; // time to wait in between attacks (shooting etc...). only valid while in Work state
	protected float mInitialWorkTimer = -1.0f;

	protected FUnitActionTarget mTarget;
	protected bool mTargetsChanged;

	protected string mAttackPowerName = "Attack";
	protected FUnitActionMove mMoveAction;
	protected States mState = States.None;
	protected FItemType mToolType;

	protected float mRange;                // used for finding whether we are in range
	protected float mMinRange;             // used for finding whether we are in range

	public static float cTargetMovementLimit = 1.0f;    //in squad units
	protected FUnitAction.MoveTypes mMoveType;

	protected int mWorkDoneCount;

	protected bool mOutOfRange;
	protected bool mFinishAfterCurrentAction;
	protected bool mWorkAnimPlayed;  // to prevent from multiple action completion

	protected FSquad mTargetSquad;    // so we can choose another target if target unit dies

	public FUnitActionWork()
		: base(Types.Work) { }

	public States State
	{
		get { return mState; }
	}

	public string AttackPowerName
	{
		get { return mAttackPowerName; }
	}

	public int WorkDoneCount { get { return mWorkDoneCount; } }

	public override FUnit Target
	{
		get
		{
			if (mTarget != null)
			{
				return mTarget.Unit;
			}
			return null;
		}
	}

	public override FItemType Tool
	{
		get { return mToolType; }
	}

	public float WorkTimer {
		get
		{
			return mWorkTimer;
		}

		set
		{
			mWorkTimer = value;
		}
	}

	public float InitialWorkTimer {
		get
		{
			return mInitialWorkTimer;
		}

		set
		{
			mInitialWorkTimer = value;
		}
	}
	
	/// <summary>
	/// Returns false when the transition cannot happen, and mState is then left unchanged. Every
	/// call clears mTargetsChanged, including failed ones.
	/// </summary>
	protected bool SetState(States newState) 
	{
		mTargetsChanged = false;

		switch (newState)
		{
		case States.Move:
			{
				//can't move if you are not moveable
				if (!mUnit.Type.Moveable)
				{
					return false;
				}
				// The previous move action is released before a new one replaces it.
				if (mMoveAction != null)
				{
					mMoveAction.Release();
					mMoveAction = null;
				}

				FUnitActionMove moveAction = new FUnitActionMove();
				moveAction.Initialize(mUnit);
				// The unit moves to its desired squad position, not to the target, with an arrival
				// tolerance of Epsilon.
				if (!moveAction.Start(new FUnitActionTarget(null, mUnit.Squad.GetDesiredPosition(mUnit)), FUtil.Epsilon, mMoveType, false))
				{
					return false;
				}

				mMoveAction = moveAction;
			}
			break;
		case States.Work:
			{
				if (mMoveAction != null)
				{
					mMoveAction.Release();
					mMoveAction = null;
				}

				// Squad power tools remember the target's squad so ValidateTarget can pick another
				// unit from it when the target dies.
				if (mToolType.SquadPowerTool)
				{
					if (mTarget != null && mTarget.Unit != null)
					{
						mTargetSquad = mTarget.Unit.Squad;
					}
				}

				ResetWorkTimer();

				mOutOfRange = false;
				mFinishAfterCurrentAction = false;
				mWorkAnimPlayed = false;
				mUnit.FaceTarget(mTarget);
			}
			break;

		case States.FinishAnim:
			// If no work animation was played there is nothing to wait for. Otherwise Success
			// waits until the unit is back in Idle. The recursive call sets mState itself.
			if (!mWorkAnimPlayed)
			{
				return SetState(States.Success);
			}

			if (mUnit == null || FAnimDefManager.GetAnimTypeByID(mUnit.GetCurrentAnimTypeID()) == "Idle")
			{
				return SetState(States.Success);
			}
			break;

		case States.Fail:
			mResult = FUnitAction.Results.Failure;

			// if results has changed, and weren't suppressed (because of playing an animation), push this unit back to squad update
			if (mUnit.Squad != null && !mFinishAfterCurrentAction)
			{
				mUnit.Squad.ReworkUnit(mUnit, mWorkTimer);
			}
			break;

		case States.Success:
			mResult = FUnitAction.Results.Success;
			// if results has changed, and weren't suppressed (because of playing an animation), push this unit back to squad update
			if (mUnit.Squad != null && !mFinishAfterCurrentAction)
			{
				mUnit.Squad.ReworkUnit(mUnit, mWorkTimer);
			}
			break;
		}

		mState = newState;
		return true;
	}

	public void ResetWorkTimer() 
	{
		// A non-negative InitialWorkTimer overrides the delay once and is then cleared to -1.
		// After that the tool's AttackDelay is used, or 1 second when there is no tool or the
		// delay is near zero.
		if (mInitialWorkTimer >= 0)
		{
			mWorkTimer = mInitialWorkTimer;
			mInitialWorkTimer = -1;
		}
		else if (mToolType == null || mToolType.AttackDelay < FUtil.Epsilon)
		{
			mWorkTimer = 1.0f;
		}
		else
		{
			mWorkTimer = mToolType.AttackDelay; 
		}
	}

	public override void Update(float deltaTime)
	{
		FAnimDef animDef = mUnit.GetAnimDef();
		int curAnimType = mUnit.GetCurrentAnimTypeID();

		if (IsComplete)
		{
			return;
		}

		switch (mState)
		{
		case States.Move:
			{
				if (mMoveAction != null)
				{
					mMoveAction.Update(deltaTime);
					if (mMoveAction.IsSuccess)
					{
						//movement has finished so we can apply tool now
						bool moveResults = MoveToSquadPositionOrWork();
						if (!moveResults)
						{
							SetState(States.Fail);
							return;
						}
					}
					else if (mMoveAction.IsFailed)
					{
						SetState(States.Fail);
						return;
					}
				}
			}
			break;
		case States.Work:
			{
				ValidateTarget();

				//if the target died or changed, stop working
				if (mTargetsChanged || mTarget == null)
				{
					SetState(States.FinishAnim);
					return;
				}

				//we might have shifted the position since last update
				if (!IsTargetInRange())
				{
					if (mUnit.Type.Moveable)
					{
						mOutOfRange = true;
					}
					else
					{
						mOutOfRange = true;
					}
				}

				// The timer can go below zero while out of range, so the next attack starts as
				// soon as the target is in range again.
				mWorkTimer -= deltaTime;
				FPowerEntry power = mUnit.Type.GetPower(mAttackPowerName);
				if (power == null)
				{
					SetState(States.Fail);
				}
				else
				{
					if (mWorkTimer <= 0.0f && !mOutOfRange)
					{
						// AnimationType -1 means the power has no animation and the work is
						// applied at once. Otherwise the work is applied by ProcessAttackTag when
						// the animation reaches its attack tag.
						if (power.AnimationType != -1)
						{
							int animType = power.AnimationType;
							if (!animDef.HasAnim(animType))
							{
								//go to regular attack anim if power anim is not found
								animType = FAnimDefManager.GetAnimTypeID("Attack");
							}

							if (animDef.HasAnim(animType))
							{
								// Plays again only if another animation is running or none has
								// been played since entering Work.
								if ((curAnimType != animType) || (!mWorkAnimPlayed))
								{
									// only play the anim once, and don't replay the anim if we're at squad positon
									int animEntryIndex = -1;
									float animSpeed = 1.0f;
									float animDuration = 1.0f;

									// only speed anim up if we have an Attack Speed modifier
									if (mToolType != null && mToolType.AttackDelay > FUtil.Epsilon)
									{
										ChooseAnimEntryAndSpeed(animDef, animType, mToolType.AttackDelay, out animEntryIndex, out animSpeed, out animDuration);
									}
									mAnimationSpeed = animSpeed;
									if (!mUnit.PlayAnimation(animType, animEntryIndex, mUnit.GetAnimationSpeed(), mID, true))
									{
										SetState(States.Fail);
									}

									mWorkAnimPlayed = true;
									ResetWorkTimer();
								}
								else
								{
									//keep the action ID tagged on the entry action
									mUnit.SetCurrentAnimActionID(mID);
								}
							}
						}
						else
						{
							//for immediate effects
							DoActualWork();
							mAnimationSpeed = 1;
							ResetWorkTimer();
						}
					}

					//always face target, so we aim at it even if we're not shooting yet
					if (mToolType != null && mToolType.Projectile)
					{
						mUnit.FacePosition(
							PredictTargetPosition(mTarget, mToolType.RunSpeed, mToolType.ProjectilePositionPrediction)
							);
					}
					else
					{
						mUnit.FaceItem(mTarget.Unit);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// A non-empty AttackPowerName must be a power the unit has against this target. The default
	/// "Attack" is checked only through the tool lookup. Range is checked now only when the unit is
	/// already at its squad position; otherwise the unit just has to be moveable.
	/// </summary>
	public static bool CanStartAttack(FUnit unit, FActionParams actionParams, FUnitActionTarget target)
	{
		string attackPowerName = "Attack"; // default name if none is supplied
		if (actionParams != null
		    && actionParams.AttackPowerName != null
		    && !string.IsNullOrEmpty(actionParams.AttackPowerName))
		{
			attackPowerName = actionParams.AttackPowerName;
			//validate the target being attacked is in our power/skill list
			if (unit.GetPower(attackPowerName, target.Unit) == null)
			{
				return false;
			}
		}

		FItemType toolType = unit.GetTool(attackPowerName, target.Unit);
		if (toolType == null)
		{
			//Can't attack anything without a tool
			return false;
		}

		if (unit.IsAtSquadPosition())
		{
			//check distance from the squads Position is less than the weapon range
			if (!IsTargetInRange(unit, target, toolType.MaximumRange, toolType.MinimumRange))
			{
				return false;
			}
		}
		else if (!unit.Type.Moveable)
		{
			//can't ever start the attack, if we have to move for it, but we aren't moveable
			return false;
		}

		return true;
	}

	public bool StartAttack(FUnitActionTarget target, FUnitAction.MoveTypes moveType)
	{
		if (mActionParams != null
		    && mActionParams.AttackPowerName != null
		    && !string.IsNullOrEmpty(mActionParams.AttackPowerName))
		{
			mAttackPowerName = mActionParams.AttackPowerName;
		}

		return InternalStart(target, moveType);
	}

	public bool StartWork(FUnitActionTarget target, FUnitAction.MoveTypes moveType, string powerName)
	{
		mAttackPowerName = powerName;
		return InternalStart(target, moveType);
	}

	protected bool InternalStart(FUnitActionTarget target, FUnitAction.MoveTypes moveType)
	{
		mTarget = target;
		mTargetsChanged = true;
		mMoveType = moveType;
		mWorkDoneCount = 0;
		mWorkAnimPlayed = false;

		// Resolves mToolType and the ranges. A null tool means the unit lacks the power or tool,
		// and the start fails.
		SetAttackPower(mAttackPowerName);

		if (mToolType == null)
		{
			return false;
		}

		FPowerEntry power = mUnit.Type.GetPower(mAttackPowerName);
		if (power != null && power.StartEffect != null)
		{
			power.StartEffect.SpawnAtPosition(mUnit.Position);
		}

		bool moveToSquadPosResult = MoveToSquadPositionOrWork();
		return moveToSquadPosResult;
	}

	public void SetAttackPower(string powerName)
	{
		mAttackPowerName = powerName;

		FUnit target = null;
		if (mTarget != null)
		{
			target = mTarget.Unit;
		}

		// When the power is missing, only the tool is cleared, and mRange and mMinRange keep their
		// previous values.
		if (mUnit.GetPower(mAttackPowerName, target) == null)
		{
			mToolType = null;
			return;
		}

		if (mActionParams != null)
		{
			mActionParams.AttackPowerName = mAttackPowerName;
		}

		if (mUnit != null)
		{
			mToolType = mUnit.GetTool(mAttackPowerName, target);
		}
		else
		{
			mToolType = null;
		}

		if (mToolType != null)
		{
			mRange = mToolType.MaximumRange;
			mMinRange = mToolType.MinimumRange;
		}
		else
		{
			// Without a tool the range shrinks to Epsilon.
			mRange = FUtil.Epsilon;
			mMinRange = 0.0f;
		}
	}

	// if we move to squad position and are in range move 
	// to the worker state else start to move
	protected bool MoveToSquadPositionOrWork()
	{
		// At the squad position the unit either works or fails; it never steps closer to the
		// target.
		if (mUnit.IsAtSquadPosition())
		{
			// will use the desired tool
			if (!IsTargetInRange())
			{
				return false;
			}

			return SetState(States.Work);
		}
		else
		{
			// we are not at squad position
			if (mUnit.Type.Moveable)
			{
				return SetState(States.Move);
			}
			else
			{
				return false;
			}
		}
	}

	public override bool ProcessAttackTag()
	{
		// this handler is used to release bow arrows or other spring tools... 
		// it will be called by the unit when the current anim has a [ATTACK] tag
		if (mState != States.Work)
		{
			return false;
		}

		if (mTarget == null)
		{
			return false;
		}

		// still playing work animation, so apply the tool
		if (!DoActualWork())
		{
			SetState(States.Fail);
			return true;
		}

		return true;
	}

	/// <summary>process an animation loop tag. This is the move out tag, needed for outOfRange actions</summary>
	public override bool ProcessLoopTag()
	{
		return FinishAnimation();
	}

	/// <summary>process an animation END tag. This is the end reversal tag, needed for outOfRange actions</summary>
	public override bool ProcessEndTag()
	{
		return FinishAnimation();
	}

	protected bool FinishAnimation()
	{
		// After FinishAfterCurrentAction, the end of the animation completes the action. Because
		// the flag is set, SetState does not call ReworkUnit.
		if (mFinishAfterCurrentAction)
		{
			SetState(States.Success);
			return true;
		}

		// anim finished, if we are out of range we need to move some more
		if (mOutOfRange && !IsTargetInRange())
		{
			if (!mUnit.IsAtSquadPosition() && mUnit.Type.Moveable)
			{
				SetState(States.Move);
			}
			else
			{
				SetState(States.Fail);
			}
			return true;
		}

		// check if we still have the tool...
		if (mToolType != null && mToolType.SingleUse && mResult == Results.None)
		{
			mResult = FUnitAction.Results.Success;
		}

		//if we're not successful, then go back into idle
		if (mState == States.FinishAnim)
		{
			SetState(States.Success);
		}

		// Still working: return to Idle between attacks until the timer fires again.
		if (mResult == Results.None && mState == States.Work)
		{
			mUnit.PlayAnimation("Idle", mUnit.GetAnimationSpeed(), mID, true);
		}

		return true;
	}

	protected bool DoActualWork()
	{
		ValidateTarget();
		if (mTarget == null)
		{
			return false;
		}

		if (mToolType == null)
		{
			return false;
		}

		//get power for any special effects
		FPowerEntry power = null;
		if (mActionParams != null)
		{
			power = mUnit.Type.GetPower(mActionParams.AttackPowerName);
		}
		else
		{
			power = mUnit.Type.GetPower(mAttackPowerName);
		}
		
		// Berzerk is added, not multiplied: WorkMultiplier 1.5 plus berzerk 0.5 gives 2.
		float berzerkMultiplier = mUnit.BerzerkMultiplier(mToolType);
		
		if (mToolType.Projectile)
		{
			FActionParams actionParams = new FActionParams();
			if (mActionParams != null)
			{
				actionParams.InitAttack(mActionParams.AttackPowerName, mActionParams.WorkMultiplier + berzerkMultiplier);
			}
			else
			{
				actionParams.InitAttack("Attack", 1 + berzerkMultiplier);
			}
			// At least one projectile is fired, even when ProjectileCount is zero or negative.
			int count = Mathf.Max(1, mToolType.ProjectileCount);
			for (int i = 0; i < count; ++i)
			{
				//shoot a projectile
				if (mTarget.Unit != null)
				{
					mUnit.AI.DoShootProjectile(
						new FUnitActionTarget(
							mTarget.Unit,
							PredictTargetPosition(mTarget, mToolType.RunSpeed, mToolType.ProjectilePositionPrediction)),
						mToolType, actionParams
						);
				}
				else
				{
					// A target without a unit is fired at its stored position, with no prediction.
					mUnit.AI.DoShootProjectile(mTarget, mToolType, mActionParams);
				}
			}
			//spawn effect, if we have one		
			if (power != null && power.LaunchEffect != null)
			{
				power.LaunchEffect.SpawnAtPosition(mUnit.Position);
			}

			//play sound if we have one
			if( FUtil.Valid(mToolType.AttackDelaySound ) )
			{
				FApp.SoundManager.PlaySoundSetAtPoint(mToolType.AttackDelaySound, mUnit.Position, 1.0f, 1.0f, false, true );
			}
		}
		else if ((mToolType.Melee && mTarget.Unit != null) || mToolType.DoesAOEDamage)
		{

			if (power != null && power.ImpactEffect != null)
			{
				power.ImpactEffect.SpawnAtPosition(mUnit.Position);
			}
			
			//apply tool to enemy
			float multiplier = 1;
			if (mActionParams != null)
			{
				multiplier = mActionParams.WorkMultiplier;
			}

			FApp.World.ApplyTool(mToolType, mTarget.Unit, mUnit.Player, mUnit, mUnit.Position, multiplier + berzerkMultiplier);
		}

		//Hit notifications...
		if (mUnit.Squad != null)
		{
			FSquadAction squadAction = mUnit.Squad.AI.GetActionByID(mSquadActionID);
			if (squadAction != null && squadAction.Type == FSquadAction.Types.Work)
			{
				FSquadActionWork squadWork = (FSquadActionWork)squadAction;
				squadWork.OnHitEnemy(mTarget.Unit);
			}
		}

		mWorkDoneCount++;

		//if we did damage, we're attacking, so track that time
		if (mToolType.Damage > FUtil.Epsilon)
		{
			mUnit.Player.LastAttackTime = FApp.World.GameTime;
		}

		return true;
	}

	protected void ValidateTarget()
	{
		if (mTarget == null)
		{
			return;
		}

		if (mTarget.Unit != null)
		{
			// On death the same target object gets a new unit from the remembered squad, without
			// flagging a change, so Work continues.
			if (mTarget.Unit.Dying || !mTarget.Unit.Alive)
			{
				//try to find a new target if target Unit has Died
				if (mTargetSquad != null)
				{
					FUnit newTarget = mTargetSquad.GetDesiredTarget(null, null);
					if (newTarget != null)
					{
						mTarget.Unit = newTarget;
						//not really changed in a way that matters
						return;
					}
				}

				mTarget = null;
				mTargetsChanged = true;
			}
			else if (mTarget.Unit.Squad != null)
			{
				FUnit newTarget = mTarget.Unit.Squad.GetDesiredTarget(null, null);
				if (newTarget != null && newTarget != mTarget.Unit)
				{
					mTarget = null;
					mTargetsChanged = true;
				}
			}
		}
	}

	protected bool IsTargetInRange()
	{
		return IsTargetInRange(mUnit,mTarget,mRange,mMinRange);
	}

	public static bool IsTargetInRange(FUnit unit, FUnitActionTarget target, float range, float minRange)
	{
		if (target == null || unit == null)
		{
			return false;
		}

		// Distance is measured squad to squad, or squad to point, not unit to unit.
		float d = float.MaxValue;
		if (target.Unit == null)
		{
			// it is not efficient, we are going to calculate the distance again when we choose
			d = unit.Squad.DistanceToPoint(target.Position);
		}
		else
		{
			if (target.Unit.Squad == null)
			{
				return false;
			}

			d = unit.Squad.DistanceToSquad(target.Unit.Squad);
		}

		// Both bounds allow Epsilon of slack. Minimum range is enforced only for non-moveable
		// units.
		if (d > (range + FUtil.Epsilon))
		{
			return false;
		}

		// if it is working immobilized, then get back a little bit to the 
		// original distance(from the squad center)
		if (d + FUtil.Epsilon < minRange && !unit.Type.Moveable)
		{
			return false;
		}

		return true;
	}

	public override void Release()
	{
		base.Release();		
		if (	mMoveAction != null )
		{
			mMoveAction.Release();
			mMoveAction = null;
		}
	}

	protected void ChooseAnimEntryAndSpeed(FAnimDef animDef, int animID, float duration, out int animEntryIndex, out float animSpeed, out float animDuration)
	{
		//initialize outs to defaults (in case something below doesn't make it to the end)
		animEntryIndex = -1;
		animSpeed = 1.0f;
		animDuration = 1.0f;

		if(animDef == null) 
		{ 
			return; 
		}

		if (duration < FUtil.Epsilon)
		{
			return;
		}
		if (mUnit == null)
		{
			return;
		}
		if (mUnit.GOW == null)
		{
			return;
		}

		FAnimSet set = animDef.GetAnimSet(animID);
		if (set == null)
		{
			return;
		}
		FAnimEntry entry = set.Select();
		if (entry == null)
		{
			return;
		}
		//can't have an animation length of 0...
		float entryLength = mUnit.GOW.GetAnimLength(entry.Name, true);
		if (entryLength < FUtil.Epsilon)
		{
			return;
		}

		animDuration = entryLength;

		// A clip longer than the delay is sped up to fit: a 2s clip with a 0.5s delay plays at
		// speed 4 and lasts 0.5s. Shorter clips play at speed 1 for their own length.
		if (entryLength > duration)
		{
			//speed up anim
			animSpeed = entryLength / duration;
			animDuration = duration;
		}

		animEntryIndex = set.GetIndexForAnimEntry(entry);
	}

	public override bool FinishAfterCurrentAction()
	{
		mFinishAfterCurrentAction = true;
		return true;
	}

	protected Vector3 PredictTargetPosition(FUnitActionTarget target, float projectileSpeed, float lerpT = 1.0f)
	{
		if (target == null)
			return Vector3.zero;

		if (target.Unit == null || target.Unit.Squad == null)
			return target.Position;

		if (projectileSpeed <= FUtil.Epsilon)
			return target.Position;

		Vector3 targetPosition = target.Unit.Position;
		Vector3 targetVelocity = target.Unit.Velocity;
		// A target with speed below about 0.32 (sqrMagnitude 0.1) is aimed at directly.
		if (targetVelocity.sqrMagnitude < 0.1f)
			return targetPosition;

		Vector3 targetDistance = targetPosition - mUnit.Position;
		// A single estimate from the current distance. At 10 units away with projectile speed 20,
		// the lead time is 0.5s. A velocity of (2,0,0) then aims 1 unit ahead, and lerpT 0.5
		// halves that.
		float approxExpectedTimeBeforeProjectileReachesTarget = (targetDistance.magnitude / projectileSpeed);

		Vector3 approxTargetPositionAfterTransit = targetPosition + targetVelocity * approxExpectedTimeBeforeProjectileReachesTarget;

		// Set the predict target position, with lerp for quick and dirty leading control
		return Vector3.Lerp(targetPosition, approxTargetPositionAfterTransit, lerpT);
	}
}
