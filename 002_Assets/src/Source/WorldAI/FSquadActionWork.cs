using System;
using UnityEngine;

public class FSquadActionWork : FSquadAction
{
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

	public bool AutoAttack { get; set; }

	protected FSquadActionTarget mTarget;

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

	protected int mReservedSurroundIndex = -1;

	protected bool mNeedsPowerEffects;

	protected bool mAssistConstruction;

	public static float cTargetMovementLimit = 4f;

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

	public override FSquadAction HasAction(FSquadAction.Types t, bool countChild = true)
	{
		if (this.mMoveAction != null && t == this.mMoveAction.Type)
		{
			return this.mMoveAction;
		}
		return null;
	}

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
			fsquadActionMove.AttackMove = !this.mAssistConstruction;
			fsquadActionMove.ShowEndMoveMarker = false;
			if (this.mReservedSurroundIndex >= 0)
			{
				fsquadActionMove.SurroundPositionMove = true;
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
		case FSquadActionWork.States.Work:
			if (this.mMoveAction != null)
			{
				this.mMoveAction.Release();
				this.mMoveAction = null;
			}
			this.DoWork();
			break;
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
				FUnit unit2 = this.mSquad.Units[j].Unit;
				if (unit2 != null)
				{
					FUnitAction controlAction2 = unit2.AI.GetControlAction();
					if (controlAction2 != null)
					{
						if (controlAction2.SquadActionID == this.mID)
						{
							controlAction2.FinishAfterCurrentAction();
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
		if (this.AutoAttack && !this.mSquad.AutoAttackEnabled)
		{
			this.SetState(FSquadActionWork.States.Fail);
		}
		bool flag = this.ValidateTarget();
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
		if (this.mTargetsChanged)
		{
			if (this.mTarget == null)
			{
				this.SetState(FSquadActionWork.States.Success);
			}
			else if (flag)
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
			if (flag && (this.mMoveAction == null || !this.mMoveAction.SurroundPositionMove))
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
				Vector3 vector = this.mTarget.Squad.Position - this.mTarget.Position;
				float magnitude = vector.magnitude;
				if (magnitude >= FSquadActionWork.cTargetMovementLimit)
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
			if (!flag)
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
					this.mTarget.Squad.RemoveWorker(this.mSquad);
					if (this.mReservedSurroundIndex >= 0)
					{
						this.mTarget.Squad.UnreserveSurroundOffset(this.GetSurroundPosRange(), this.mReservedSurroundIndex);
					}
				}
				this.mReservedSurroundIndex = -1;
				this.mTarget = null;
			}
			else
			{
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
		if (this.mTarget == null || this.mTarget.Squad == null || !this.mSquad.Selected || (!this.UpdateAttackPath() || this.mSquad.Player != FApp.World.ControlPlayer))
		{
			this.ClearAttackPath();
		}
	}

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
			bool flag = false;
			if (!string.IsNullOrEmpty(powerName))
			{
				flag = this.SetAttackPower(powerName);
			}
			else if (this.mSquad.Charging)
			{
				flag = this.SetAttackPower("Charge");
			}
			else
			{
				flag = this.SetAttackPower("Attack");
			}
			if (!flag)
			{
				return false;
			}
			if (this.mPrimaryPower != null && this.mPrimaryPower.OngoingEffect != null)
			{
				this.mOngoingEffect = this.mPrimaryPower.OngoingEffect.SpawnOnTarget(this.mSquad);
			}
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
		float num = this.mSquad.DistanceToTarget(this.mTarget);
		bool flag2 = false;
		if (num <= this.mMinRange && this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			flag2 = false;
		}
		else if (num <= this.mRange)
		{
			flag2 = this.SetState(FSquadActionWork.States.Work);
		}
		else if (this.mSquad.Type.Moveable)
		{
			flag2 = this.SetState(FSquadActionWork.States.Move);
		}
		if (flag2 && this.mTarget.Squad != null)
		{
			this.mTarget.Squad.AddWorker(this.mSquad);
		}
		return flag2;
	}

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
		}
		this.mNeedsPowerEffects = false;
	}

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
		float num = this.mSquad.DistanceToTarget(this.mTarget);
		float num2 = this.mRange;
		float num3 = this.mMinRange;
		if (this.mState == FSquadActionWork.States.Work)
		{
			num2 += FSquadActionWork.cTargetInRangeExitFactor;
			num3 -= FSquadActionWork.cTargetInRangeExitFactor;
		}
		return num <= num2 && (this.mSquad.Type.Moveable || num >= num3);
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

	public float GetSurroundPosRange()
	{
		return this.mRange + this.mSquad.GetObstructionRadius() - 0.1f;
	}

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

	protected bool UpdateAttackPath()
	{
		if (this.mTarget == null)
		{
			return false;
		}
		Vector3 vector = this.Squad.Position;
		if (this.mState == FSquadActionWork.States.Move)
		{
			if (this.mMoveAction == null)
			{
				return false;
			}
			Vector3 vector2;
			if (this.mMoveAction.CurrentMoveEndpoint(out vector2))
			{
				vector = vector2;
			}
		}
		vector.y = FApp.World.GetTerrainHeight(vector);
		bool flag = false;
		bool flag2 = false;
		if (flag)
		{
			if (this.mAttackPath == null)
			{
				this.mAttackPath = FApp.PrefabPool.GetObject("FXAttackPath");
				this.mAttackPath.transform.parent = FApp.World.gameObject.transform;
			}
			FLineRendererNoBillboard component = this.mAttackPath.GetComponent<FLineRendererNoBillboard>();
			if (component != null)
			{
				component.enabled = true;
				float d = 0f;
				float num = 0f;
				Vector3 normal = Vector3.zero;
				float runSpeed = 1f;
				float num2 = 0f;
				Vector3 position = this.mTarget.Position;
				if (this.mTarget.Squad != null)
				{
					position = this.mTarget.Squad.Position;
				}
				position.y = FApp.World.GetTerrainHeight(position);
				if (this.mPrimaryTool != null)
				{
					Vector3 a = position - vector;
					runSpeed = this.mPrimaryTool.RunSpeed;
					num2 = Mathf.Min(this.mPrimaryTool.ProjectileParabolicHeight + this.mPrimaryTool.ProjectileArcExaggeration, 0.5f * a.magnitude);
					if (this.mPrimaryTool.Melee)
					{
						num2 = 0f;
					}
				}
				FUtil.ComputeProjectileTimeVelocityAndGravity(vector, position, num2, runSpeed, ref d, ref normal, ref num);
				float num3 = 0f;
				int num4 = 10;
				component.SetSegmentCount(num4);
				Vector3 vector3 = Vector3.zero;
				for (int i = 0; i < num4; i++)
				{
					float d2 = d * (float)i / (float)(num4 - 1);
					float x = vector.x + d2 * normal.x;
					float num5 = vector.y + d2 * normal.y - 0.5f * num * d2 * d2;
					float z = vector.z + d2 * normal.z;
					Vector3 vector4 = new Vector3(x, num5, z);
					component.SetSegment(i, vector4);
					if (i > 0)
					{
						num3 += (vector4 - vector3).magnitude;
					}
					vector3 = vector4;
				}
				component.TextureScale = num3;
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
		if (!flag2)
		{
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
