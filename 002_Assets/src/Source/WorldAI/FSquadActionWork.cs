/*
 * Drives a squad toward a target squad or ground position and keeps its units working on it, as an
 * attack or, when the power name is "Build", as construction help. Start picks the power, range
 * and minimum range, then enters Work at once if the target is close enough, or Move if not. Each
 * Update rechecks the target and steps a state machine: Move runs a child FSquadActionMove, Work
 * keeps reissuing unit work, and the two wait states let units end their current action before the
 * squad moves or succeeds. The squad is registered as a worker on the target squad and may hold a
 * surround slot on it. Release returns the child move, the slot, the worker entry, the ongoing
 * effect and the pooled marker objects.
 */
using System;
using UnityEngine;

public class FSquadActionWork : FSquadAction
{
	/// <summary>
	/// Success and Fail are the final states, and both idle the squad's units. The two wait states
	/// hold the action until units whose control action belongs to it have finished.
	/// </summary>
	public enum States
	{
		None,
		Move,
		Work,
		WaitForUnitsToFinish,
		WaitForUnitsToFinishToMove,
		Fail,
		Success
	}

	/// <summary>
	/// When set, Update fails the action as soon as the squad's AutoAttackEnabled turns off.
	/// </summary>
	public bool AutoAttack { get; set; }

	protected FSquadActionTarget mTarget;

	/// <summary>
	/// Set when the target is assigned, replaced or lost, and read by Update to choose a new state.
	/// Every SetState call clears it, including one that returns false.
	/// </summary>
	protected bool mTargetsChanged;

	protected FSquadActionMove mMoveAction;

	protected FSquadActionWork.States mState;

	protected float mRange;

	protected float mMinRange;

	protected FSquadAction.MoveTypes mMoveType;

	protected FActionParams mActionParams;

	protected GameObject mAttackPath;

	protected GameObject mAttackTarget;

	protected FItemType mPrimaryTool;

	protected bool mQuickIdleAfter;

	protected string mAttackPowerName = "Attack";

	protected FPowerEntry mPrimaryPower;

	protected FGameObjectWrapper mOngoingEffect;

	/// <summary>
	/// Index of the surround slot this squad holds on the target squad, or -1 when it holds none.
	/// </summary>
	protected int mReservedSurroundIndex = -1;

	/// <summary>
	/// Armed by DoWork and cleared by the next OnHitEnemy, so the hit effect, cooldown and power
	/// tracking fire once per entry into Work.
	/// </summary>
	protected bool mNeedsPowerEffects;

	protected bool mAssistConstruction;

	/// <summary>
	/// How far, in world units, a target squad may drift from its recorded position before Update
	/// re-records it and starts a new move.
	/// </summary>
	public static float cTargetMovementLimit = 4f;

	/// <summary>
	/// Hysteresis while in Work: the range grows and the minimum range shrinks by this amount. With
	/// range 5, a working squad only leaves Work beyond 5.1.
	/// </summary>
	public static float cTargetInRangeExitFactor = 0.1f;

	public override FSquad TargetSquad
	{
		get
		{
			return (this.mTarget == null) ? null : this.mTarget.Squad;
		}
	}

	public override bool PreventsDamageResponse
	{
		get
		{
			return this.GetDamageResponsePrevented();
		}
	}

	public FSquadAction.MoveTypes MoveType
	{
		get
		{
			return this.mMoveType;
		}
	}

	public FSquadActionMove MoveAction
	{
		get
		{
			return this.mMoveAction;
		}
	}

	public FSquadActionWork.States State
	{
		get
		{
			return this.mState;
		}
	}

	public override bool QuickIdleAfterFinish
	{
		get
		{
			return this.mQuickIdleAfter;
		}
	}

	public bool SquadPowerAttack
	{
		get
		{
			return this.mPrimaryTool != null && this.mPrimaryTool.SquadPowerTool;
		}
	}

	public bool SingleUseAttack
	{
		get
		{
			return this.mPrimaryTool != null && this.mPrimaryTool.SingleUse;
		}
	}

	public FSquadActionWork() : base(FSquadAction.Types.Work)
	{
		this.AutoAttack = false;
	}

	/// <summary>
	/// Only the child move action is reported. countChild is ignored.
	/// </summary>
	public override FSquadAction HasAction(FSquadAction.Types t, bool countChild = true)
	{
		if (this.mMoveAction != null && t == this.mMoveAction.Type)
		{
			return this.mMoveAction;
		}
		return null;
	}

	/// <summary>
	/// Runs the entry work for newState and then stores it. It returns false only when Move cannot
	/// start, and in that case mState is left unchanged so the caller can fall back to Fail.
	/// </summary>
	protected bool SetState(FSquadActionWork.States newState)
	{
		this.mTargetsChanged = false;
		switch (newState)
		{
		case FSquadActionWork.States.Move:
		{
			if (this.mTarget == null)
			{
				return false;
			}
			if (!this.mSquad.Type.Moveable)
			{
				return false;
			}
			if (this.mMoveAction != null)
			{
				this.mMoveAction.Release();
				this.mMoveAction = null;
			}
			Vector3 destPosition = Vector3.zero;
			if (this.mTarget.Squad != null)
			{
				int index = -1;
				// If a slot is already held, it is given up and the new move heads straight for
				// the target squad at mRange. Update uses this path to retry after a failed slot
				// move. If no slot is held, the closest free slot is reserved.
				if (this.mReservedSurroundIndex >= 0)
				{
					this.mTarget.Squad.UnreserveSurroundOffset(this.GetSurroundPosRange(), this.mReservedSurroundIndex);
					this.mReservedSurroundIndex = -1;
				}
				else
				{
					float obstructionRadius = this.mSquad.GetObstructionRadius();
					if (this.mTarget.Squad.ReserveClosestSurroundOffset(this.mSquad.Position, this.GetSurroundPosRange(), obstructionRadius, this.mAssistConstruction, ref destPosition, ref index))
					{
						this.mReservedSurroundIndex = index;
					}
				}
			}
			else
			{
				this.mReservedSurroundIndex = -1;
			}
			FSquadActionMove fsquadActionMove = new FSquadActionMove();
			fsquadActionMove.Initialize(this.mSquad);
			fsquadActionMove.SquadCommandID = this.SquadCommandID;
			fsquadActionMove.CommandID = this.mCommandID;
			// Construction help moves without attack-move behaviour.
			fsquadActionMove.AttackMove = !this.mAssistConstruction;
			fsquadActionMove.ShowEndMoveMarker = false;
			if (this.mReservedSurroundIndex >= 0)
			{
				fsquadActionMove.SurroundPositionMove = true;
				// A slot move aims for the slot point itself with a 0.05 tolerance, not for the
				// target at full range.
				if (!fsquadActionMove.Start(null, destPosition, 0.05f, this.mMoveType))
				{
					return false;
				}
			}
			else if (this.mTarget.Squad != null)
			{
				if (!fsquadActionMove.Start(this.mTarget.Squad, this.mRange, this.mMoveType))
				{
					return false;
				}
			}
			else if (!fsquadActionMove.Start(null, this.mTarget.Position, this.mRange, this.mMoveType))
			{
				return false;
			}
			this.mMoveAction = fsquadActionMove;
			break;
		}
		// Work replaces the move: the child move is released before the units are told to work.
		case FSquadActionWork.States.Work:
			if (this.mMoveAction != null)
			{
				this.mMoveAction.Release();
				this.mMoveAction = null;
			}
			this.DoWork();
			break;
		// Both wait states tell each unit whose control action carries this action's ID to finish
		// after its current action. They differ only in what Update does once UnitActionsDone
		// reports true.
		case FSquadActionWork.States.WaitForUnitsToFinishToMove:
		{
			for (int i = 0; i < this.mSquad.Units.Count; i++)
			{
				FUnit unit = this.mSquad.Units[i].Unit;
				if (unit != null)
				{
					FUnitAction controlAction = unit.AI.GetControlAction();
					if (controlAction != null)
					{
						if (controlAction.SquadActionID == this.mID)
						{
							controlAction.FinishAfterCurrentAction();
						}
					}
				}
			}
			break;
		}
		case FSquadActionWork.States.WaitForUnitsToFinish:
		{
			for (int j = 0; j < this.mSquad.Units.Count; j++)
			{
				FUnit unit = this.mSquad.Units[j].Unit;
				if (unit != null)
				{
					FUnitAction controlAction = unit.AI.GetControlAction();
					if (controlAction != null)
					{
						if (controlAction.SquadActionID == this.mID)
						{
							controlAction.FinishAfterCurrentAction();
						}
					}
				}
			}
			break;
		}
		case FSquadActionWork.States.Fail:
			this.mSquad.DoIdleUnits();
			this.mResult = FSquadAction.Results.Failure;
			break;
		case FSquadActionWork.States.Success:
			this.mSquad.DoIdleUnits();
			this.mResult = FSquadAction.Results.Success;
			break;
		}
		this.mState = newState;
		return true;
	}

	public override void Update(float deltaTime)
	{
		if (this.IsComplete)
		{
			return;
		}
		// This does not return, so the checks below still run in the same frame.
		if (this.AutoAttack && !this.mSquad.AutoAttackEnabled)
		{
			this.SetState(FSquadActionWork.States.Fail);
		}
		// ValidateTarget may clear mTarget if the target squad is dying or dead.
		bool targetInRange = this.ValidateTarget();
		// With no target left, a working squad passes through WaitForUnitsToFinish and ends with a
		// quick idle. Any other state succeeds at once.
		if (this.mTarget == null)
		{
			if (this.mState == FSquadActionWork.States.Work)
			{
				this.SetState(FSquadActionWork.States.WaitForUnitsToFinish);
			}
			else if (this.mState == FSquadActionWork.States.WaitForUnitsToFinish)
			{
				if (this.UnitActionsDone())
				{
					this.mQuickIdleAfter = true;
					this.SetState(FSquadActionWork.States.Success);
				}
			}
			else
			{
				this.SetState(FSquadActionWork.States.Success);
			}
			return;
		}
		// A newly set or changed target chooses its state here. An immobile squad that is out of
		// range fails, and so does a move that cannot start.
		if (this.mTargetsChanged)
		{
			if (this.mTarget == null)
			{
				this.SetState(FSquadActionWork.States.Success);
			}
			else if (targetInRange)
			{
				this.SetState(FSquadActionWork.States.Work);
			}
			else if (!this.mSquad.Type.Moveable)
			{
				this.SetState(FSquadActionWork.States.Fail);
			}
			else if (!this.SetState(FSquadActionWork.States.Move))
			{
				this.SetState(FSquadActionWork.States.Fail);
			}
			return;
		}
		this.mSquad.AI.LastWorkTime = FApp.World.GameTime;
		switch (this.mState)
		{
		case FSquadActionWork.States.Move:
			// A slot move keeps going even once the target is in range, so units end up spread
			// around the target instead of stopping at first reach.
			if (targetInRange && (this.mMoveAction == null || !this.mMoveAction.SurroundPositionMove))
			{
				this.SetState(FSquadActionWork.States.Work);
				return;
			}
			if (this.mMoveAction != null)
			{
				this.mMoveAction.Update(deltaTime);
				if (this.mMoveAction.IsSuccess)
				{
					this.SetState(FSquadActionWork.States.Work);
				}
				else if (this.mMoveAction.IsFailed)
				{
					// A failed slot move retries through SetState(Move), which drops the slot and
					// moves straight to the squad. A failed direct move fails the action.
					if (this.mReservedSurroundIndex >= 0)
					{
						this.SetState(FSquadActionWork.States.Move);
					}
					else
					{
						this.SetState(FSquadActionWork.States.Fail);
					}
					return;
				}
			}
			else if (this.mTarget.Squad != null)
			{
				// If the target squad has moved at least cTargetMovementLimit from its recorded
				// position, the position is updated and a new move is started.
				if ((this.mTarget.Squad.Position - this.mTarget.Position).magnitude >= FSquadActionWork.cTargetMovementLimit)
				{
					this.mTarget.Position = this.mTarget.Squad.Position;
					this.mTargetsChanged = true;
					if (!this.SetState(FSquadActionWork.States.Move))
					{
						this.SetState(FSquadActionWork.States.Fail);
					}
					break;
				}
			}
			break;
		case FSquadActionWork.States.Work:
			// Leaving range while working lets the current unit actions finish before moving
			// again. An immobile squad fails instead.
			if (!targetInRange)
			{
				if (this.mSquad.Type.Moveable)
				{
					this.SetState(FSquadActionWork.States.WaitForUnitsToFinishToMove);
				}
				else
				{
					this.SetState(FSquadActionWork.States.Fail);
				}
			}
			else if (this.mPrimaryTool != null && this.mPrimaryTool.SingleUse)
			{
				this.SetState(FSquadActionWork.States.WaitForUnitsToFinish);
				if (this.mTarget != null && this.mTarget.Squad != null)
				{
					this.mSquad.LastAttackedSquadID = this.mTarget.Squad.ID;
				}
				this.ReleaseTarget();
			}
			else
			{
				// Work is reissued every frame. AI-owned squads may also fire a random power at
				// the target.
				this.mSquad.DoWorkUnits(this.mTarget, this.mCommandID, this.mID, this.mMoveType, this.mActionParams, true, false);
				if (this.mSquad.Player.IsAI)
				{
					this.mSquad.UseRandomPower(this.mTarget);
				}
			}
			break;
		case FSquadActionWork.States.WaitForUnitsToFinishToMove:
			if (this.UnitActionsDone())
			{
				if (!this.mSquad.Type.Moveable)
				{
					this.SetState(FSquadActionWork.States.Fail);
				}
				else if (!this.SetState(FSquadActionWork.States.Move))
				{
					this.SetState(FSquadActionWork.States.Fail);
				}
			}
			break;
		}
		// Because of short-circuiting, UpdateAttackPath runs only when there is a target squad and
		// the squad is selected. Markers are kept only if it returns true and the squad belongs to
		// the controlling player. Otherwise they are cleared.
		if (this.mTarget == null || this.mTarget.Squad == null || !this.mSquad.Selected || (!this.UpdateAttackPath() || this.mSquad.Player != FApp.World.ControlPlayer))
		{
			this.ClearAttackPath();
		}
	}

	/// <summary>
	/// Returns false for a null target, for a non-allied target when the squad cannot attack, when
	/// the power cannot be used on the target, or when the target is neither in range nor
	/// reachable.
	/// </summary>
	public bool Start(FSquad target, FSquadAction.MoveTypes moveType, string powerName)
	{
		if (target == null)
		{
			return false;
		}
		if (powerName != "Build")
		{
			if (target != null && !this.mSquad.Player.IsAlly(target.PlayerID) && !this.mSquad.CanAttack())
			{
				return false;
			}
			this.mActive = true;
			this.mTarget = new FSquadActionTarget(target, target.Position);
			bool powerSet = false;
			// Power choice: the given name if one is passed, "Charge" while the squad is charging,
			// and "Attack" otherwise.
			if (!string.IsNullOrEmpty(powerName))
			{
				powerSet = this.SetAttackPower(powerName);
			}
			else if (this.mSquad.Charging)
			{
				powerSet = this.SetAttackPower("Charge");
			}
			else
			{
				powerSet = this.SetAttackPower("Attack");
			}
			if (!powerSet)
			{
				return false;
			}
			if (this.mPrimaryPower != null && this.mPrimaryPower.OngoingEffect != null)
			{
				this.mOngoingEffect = this.mPrimaryPower.OngoingEffect.SpawnOnTarget(this.mSquad);
			}
			// Tools that target a location drop the squad, so the action works on the recorded
			// position only.
			if (this.mPrimaryTool != null && this.mPrimaryTool.TargetLocation)
			{
				this.mTarget.Squad = null;
			}
		}
		else
		{
			this.mTarget = new FSquadActionTarget(target, target.Position);
			if (this.mActionParams == null)
			{
				this.mActionParams = new FActionParams();
				this.mActionParams.InitAttack(powerName, 1f);
			}
			if (this.mSquad != null && this.mTarget != null)
			{
				// Range here comes from the current mAttackPowerName ("Attack" unless set
				// earlier), not from powerName.
				this.mRange = this.mSquad.CalculateRangeForTarget(this.mTarget.Squad, this.mAttackPowerName);
				this.mMinRange = this.mSquad.CalculateMinimumRangeForTarget(this.mTarget.Squad, this.mAttackPowerName);
			}
			else
			{
				this.mRange = 1f;
				this.mMinRange = 0f;
			}
			this.mAssistConstruction = true;
		}
		this.mTargetsChanged = true;
		this.mMoveType = moveType;
		this.mReservedSurroundIndex = -1;
		float distance = this.mSquad.DistanceToTarget(this.mTarget);
		bool started = false;
		// Example with range 6 and min range 2: a building at distance 1.5 does not start,
		// distance 4 enters Work, and distance 9 enters Move only if the squad is moveable.
		if (distance <= this.mMinRange && this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			started = false;
		}
		else if (distance <= this.mRange)
		{
			started = this.SetState(FSquadActionWork.States.Work);
		}
		else if (this.mSquad.Type.Moveable)
		{
			started = this.SetState(FSquadActionWork.States.Move);
		}
		// The squad is registered as a worker only when the start succeeded.
		if (started && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.AddWorker(this.mSquad);
		}
		return started;
	}

	/// <summary>
	/// An empty name falls back to "Attack", which uses null action params. Other names get params
	/// set up with a factor of 1. mTarget must already be set, because the power and tool lookups
	/// read mTarget.Squad. Returns false if the squad AI rejects this tool against the target
	/// squad.
	/// </summary>
	public bool SetAttackPower(string powerName)
	{
		this.mAttackPowerName = powerName;
		if (string.IsNullOrEmpty(this.mAttackPowerName))
		{
			this.mAttackPowerName = "Attack";
		}
		if (this.mAttackPowerName == "Attack")
		{
			this.mActionParams = null;
		}
		else
		{
			if (this.mActionParams == null)
			{
				this.mActionParams = new FActionParams();
			}
			this.mActionParams.InitAttack(this.mAttackPowerName, 1f);
		}
		if (this.mSquad != null && this.mTarget != null)
		{
			this.mRange = this.mSquad.CalculateRangeForTarget(this.mTarget.Squad, this.mAttackPowerName);
			this.mMinRange = this.mSquad.CalculateMinimumRangeForTarget(this.mTarget.Squad, this.mAttackPowerName);
		}
		this.mPrimaryPower = this.mSquad.GetPrimaryPower(this.mTarget.Squad, this.mAttackPowerName);
		this.mPrimaryTool = this.mSquad.GetPrimaryTool(this.mTarget.Squad, this.mAttackPowerName);
		if (this.mTarget != null && this.mTarget.Squad != null && !this.mSquadAI.CanDoAttack(this.mTarget.Squad, this.mPrimaryTool))
		{
			return false;
		}
		// Single-use tools make the squad idle quickly after the action finishes.
		if (this.mPrimaryTool != null && this.mPrimaryTool.SingleUse)
		{
			this.mQuickIdleAfter = true;
		}
		else
		{
			this.mQuickIdleAfter = false;
		}
		return true;
	}

	/// <summary>
	/// Entry work for the Work state: it arms the per-entry hit effects and gives the units their
	/// first work order.
	/// </summary>
	protected bool DoWork()
	{
		if (this.mTarget == null)
		{
			return false;
		}
		this.mNeedsPowerEffects = true;
		this.mSquad.DoWorkUnits(this.mTarget, this.mCommandID, this.mID, this.mMoveType, this.mActionParams, false, true);
		return true;
	}

	/// <summary>
	/// Only the first call after DoWork has any effect. It spawns the power's target effect on the
	/// hit squad, starts the tool cooldown, counts squad-power use, and releases the target for
	/// single-use tools.
	/// </summary>
	public void OnHitEnemy(FUnit enemy)
	{
		if (!this.mNeedsPowerEffects)
		{
			return;
		}
		if (this.mPrimaryPower != null)
		{
			if (this.mPrimaryPower.TargetEffect != null)
			{
				if (enemy != null)
				{
					if (enemy.Squad != null)
					{
						this.mPrimaryPower.TargetEffect.SpawnOnTarget(enemy.Squad);
					}
				}
			}
		}
		if (this.mPrimaryTool != null)
		{
			if (this.mPrimaryTool.Cooldown > 0f)
			{
				this.mSquad.TriggerCooldown(this.mPrimaryTool.Cooldown);
			}
			if (this.mPrimaryTool.SquadPowerTool)
			{
				this.mSquad.Player.TrackPowerUse(this.mPrimaryTool.Name, 1);
			}
			if (this.mPrimaryTool.SingleUse)
			{
				this.ReleaseTarget();
			}
		}
		this.mNeedsPowerEffects = false;
	}

	/// <summary>
	/// Removes the worker entry and any slot reservation, then clears the target, which Update
	/// treats as a finished target.
	/// </summary>
	protected void ReleaseTarget()
	{
		if (this.mTarget != null && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.RemoveWorker(this.mSquad);
			if (this.mReservedSurroundIndex >= 0)
			{
				this.mTarget.Squad.UnreserveSurroundOffset(this.GetSurroundPosRange(), this.mReservedSurroundIndex);
			}
		}
		this.mReservedSurroundIndex = -1;
		this.mTarget = null;
	}

	/// <summary>
	/// Returns whether the target is within range. A dying or dead target squad is cleared and
	/// flagged as changed. Example in Work with range 5 and min range 1: the accepted band is 0.9
	/// to 5.1.
	/// </summary>
	protected bool ValidateTarget()
	{
		if (this.mTarget == null)
		{
			return false;
		}
		if (this.mTarget.Squad != null && (this.mTarget.Squad.Dying || !this.mTarget.Squad.Alive))
		{
			this.mTarget = null;
			this.mTargetsChanged = true;
			return false;
		}
		float distance = this.mSquad.DistanceToTarget(this.mTarget);
		float range = this.mRange;
		float minRange = this.mMinRange;
		if (this.mState == FSquadActionWork.States.Work)
		{
			range += FSquadActionWork.cTargetInRangeExitFactor;
			minRange -= FSquadActionWork.cTargetInRangeExitFactor;
		}
		// The minimum range applies only to squads that cannot move.
		return distance <= range && (this.mSquad.Type.Moveable || distance >= minRange);
	}

	public override void Release()
	{
		base.Release();
		if (this.mTarget != null && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.RemoveWorker(this.mSquad);
		}
		if (this.mMoveAction != null)
		{
			this.mMoveAction.Release();
			this.mMoveAction = null;
		}
		// The slot is handed back only while the target squad is still known. The index is reset
		// either way.
		if (this.mReservedSurroundIndex >= 0 && this.mTarget != null && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.UnreserveSurroundOffset(this.GetSurroundPosRange(), this.mReservedSurroundIndex);
		}
		this.mReservedSurroundIndex = -1;
		if (this.mOngoingEffect != null)
		{
			this.mOngoingEffect.Dispose();
		}
		this.mOngoingEffect = null;
		this.ClearAttackPath();
	}

	/// <summary>
	/// True only when the target is a squad whose player is an enemy of this squad's player.
	/// </summary>
	public bool IsAttack()
	{
		if (this.mTarget == null || this.mTarget.Squad == null)
		{
			return false;
		}
		if (this.mSquad == null || this.mSquad.Player == null)
		{
			return false;
		}
		return this.mSquad.Player.IsEnemy(this.mTarget.Squad.PlayerID);
	}

	/// <summary>
	/// Distance used to reserve and unreserve surround slots. Example: range 3 and obstruction
	/// radius 0.5 give 3.4. The same value must be passed to both calls, so changing mRange between
	/// them changes which ring is addressed.
	/// </summary>
	public float GetSurroundPosRange()
	{
		return this.mRange + this.mSquad.GetObstructionRadius() - 0.1f;
	}

	/// <summary>
	/// Squad-power tools always prevent a damage response. Otherwise it is prevented only when the
	/// target squad is not an ally and is itself targeting this squad.
	/// </summary>
	public bool GetDamageResponsePrevented()
	{
		if (this.mPrimaryTool != null && this.mPrimaryTool.SquadPowerTool)
		{
			return true;
		}
		if (this.mTarget == null || this.mTarget.Squad == null)
		{
			return false;
		}
		if (this.mSquad == null || this.mSquad.Player == null)
		{
			return false;
		}
		if (this.mSquad.Player.IsAlly(this.mTarget.Squad.PlayerID))
		{
			return false;
		}
		if (this.mTarget.Squad.AI.GetTargetSquad() != this.mSquad)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only enemy squads are accepted, and anything else fails the action. The worker registration
	/// moves to the new squad, and the changed flag makes Update pick a new state. With no current
	/// target, nothing changes.
	/// </summary>
	public override void ChangeTarget(FSquad newTarget)
	{
		if (newTarget == null || newTarget.Player == null || !newTarget.Player.IsEnemy(this.mSquad.PlayerID))
		{
			this.SetState(FSquadActionWork.States.Fail);
			return;
		}
		if (this.mTarget != null)
		{
			if (this.mTarget.Squad != null)
			{
				this.mTarget.Squad.RemoveWorker(this.mSquad);
			}
			this.mTarget.Squad = newTarget;
			this.mTarget.Squad.AddWorker(this.mSquad);
			this.mTargetsChanged = true;
		}
	}

	/// <summary>
	/// Removes this squad's marker from the target squad and returns both pooled marker objects.
	/// </summary>
	protected void ClearAttackPath()
	{
		if (this.mTarget != null && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.RemoveTargetingSquad(this.mSquad);
		}
		if (this.mAttackTarget != null)
		{
			FApp.PrefabPool.ReleaseObject(this.mAttackTarget);
		}
		this.mAttackTarget = null;
		if (this.mAttackPath != null)
		{
			FApp.PrefabPool.ReleaseObject(this.mAttackPath);
		}
		this.mAttackPath = null;
	}

	/// <summary>
	/// Places markers for the current target. During Move the line starts from the end of the
	/// current move, set to terrain height.
	/// </summary>
	protected bool UpdateAttackPath()
	{
		if (this.mTarget == null)
		{
			return false;
		}
		Vector3 srcPos = this.Squad.Position;
		if (this.mState == FSquadActionWork.States.Move)
		{
			if (this.mMoveAction == null)
			{
				return false;
			}
			Vector3 movePos;
			if (this.mMoveAction.CurrentMoveEndpoint(out movePos))
			{
				srcPos = movePos;
			}
		}
		srcPos.y = FApp.World.GetTerrainHeight(srcPos);
		bool showPath = false;
		bool showReticle = false;
		if (showPath)
		{
			if (this.mAttackPath == null)
			{
				this.mAttackPath = FApp.PrefabPool.GetObject("FXAttackPath");
				this.mAttackPath.transform.parent = FApp.World.gameObject.transform;
			}
			FLineRendererNoBillboard lr = this.mAttackPath.GetComponent<FLineRendererNoBillboard>();
			if (lr != null)
			{
				lr.enabled = true;
				float projectileDuration = 0f;
				float projectileGravity = 0f;
				Vector3 projectileVelocity = Vector3.zero;
				float runSpeed = 1f;
				float projectileHeight = 0f;
				Vector3 position = this.mTarget.Position;
				if (this.mTarget.Squad != null)
				{
					position = this.mTarget.Squad.Position;
				}
				position.y = FApp.World.GetTerrainHeight(position);
				if (this.mPrimaryTool != null)
				{
					Vector3 toTarget = position - srcPos;
					runSpeed = this.mPrimaryTool.RunSpeed;
					// The arc height is capped at half the straight-line distance and is zero for
					// melee tools.
					projectileHeight = Mathf.Min(this.mPrimaryTool.ProjectileParabolicHeight + this.mPrimaryTool.ProjectileArcExaggeration, 0.5f * toTarget.magnitude);
					if (this.mPrimaryTool.Melee)
					{
						projectileHeight = 0f;
					}
				}
				FUtil.ComputeProjectileTimeVelocityAndGravity(srcPos, position, projectileHeight, runSpeed, ref projectileDuration, ref projectileVelocity, ref projectileGravity);
				float totalDistance = 0f;
				int numSegments = 10;
				lr.SetSegmentCount(numSegments);
				Vector3 lastPoint = Vector3.zero;
				// Ten points are sampled at even times from 0 to the full flight time, using
				// i/(n-1) so the last point lands at the target. The summed length sets the
				// texture scale.
				for (int i = 0; i < numSegments; i++)
				{
					float deltaTime = projectileDuration * (float)i / (float)(numSegments - 1);
					float px = srcPos.x + deltaTime * projectileVelocity.x;
					float py = srcPos.y + deltaTime * projectileVelocity.y - 0.5f * projectileGravity * deltaTime * deltaTime;
					float pz = srcPos.z + deltaTime * projectileVelocity.z;
					Vector3 point = new Vector3(px, py, pz);
					lr.SetSegment(i, point);
					if (i > 0)
					{
						totalDistance += (point - lastPoint).magnitude;
					}
					lastPoint = point;
				}
				lr.TextureScale = totalDistance;
			}
		}
		else
		{
			if (this.mAttackPath != null)
			{
				FApp.PrefabPool.ReleaseObject(this.mAttackPath);
			}
			this.mAttackPath = null;
		}
		if (!showReticle)
		{
			// A target squad gets its marker through AddTargetingSquad. A ground target gets a
			// pooled projector of size 2 placed at the target position.
			if (this.mTarget.Squad != null)
			{
				this.mTarget.Squad.AddTargetingSquad(this.mSquad, "FXAttackTarget");
			}
			else
			{
				if (this.mAttackTarget == null)
				{
					this.mAttackTarget = FApp.PrefabPool.GetObject("FXAttackTarget");
					this.mAttackTarget.transform.parent = FApp.World.gameObject.transform;
					this.mAttackTarget.GetComponent<Projector>().orthographicSize = 2f;
				}
				this.mAttackTarget.transform.position = this.mTarget.Position;
			}
		}
		else
		{
			if (this.mAttackTarget != null)
			{
				FApp.PrefabPool.ReleaseObject(this.mAttackTarget);
			}
			this.mAttackTarget = null;
		}
		return true;
	}
}
