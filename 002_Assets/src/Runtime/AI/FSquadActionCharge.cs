/*
 * Runs a squad charge toward a target squad or point. Start stores the target and a unit power
 * name, takes the range from the first unit tool found under that name, and starts a straight-line
 * child move with the Charge move type and obstruction checks off. Each Update forwards to that
 * move and copies its success or failure. Otherwise it looks for squads within range inside a
 * forward cone. Each new squad is recorded so it is handled once, enemies get the tool applied and
 * a stun, and hitting an immovable squad ends the charge with Success.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSquadActionCharge : FSquadAction
{
    #region Public Enums

    public enum States
    {
        None = 0,
        Move
    }

    #endregion

    #region Member Variables

    protected FSquadActionTarget mTarget;
    protected FSquadActionMove mMoveAction;
    protected FSquadActionCharge.States mState;
    protected float mRange;
    protected string mUnitPowerName;
    /// <summary>
    /// Squads already handled during this charge, enemies or not; Start clears it and
    /// CollidedWithSquads skips its members.
    /// </summary>
    protected List<FSquad> mSquadsAttacked = new List<FSquad>();

    #endregion

    #region Constructor

    public FSquadActionCharge() : base(Types.Charge)
    {

    }

    #endregion

    #region Public Members

    public static float cChargeDistance = 20.0f;
    /// <summary>
    /// Half-angle of the collision cone in degrees; 70 gives a cosine of about 0.34.
    /// </summary>
    public static float cChargeAttackAngle = 70.0f;
    /// <summary>
    /// Stun length passed to DoStun for each enemy hit.
    /// </summary>
    public static float cChargeStunDuration = 2.0f;

    #endregion

    #region Properties

    public override FSquad TargetSquad
    {
        get
        {
            if(null == mTarget)
                return null;

            return mTarget.Squad;
        }
    }

    public override bool PreventsDamageResponse
    {
        get { return true; }
    }

    #endregion

    #region Methods

    public override void Initialize(FSquad squad)
    {
        base.Initialize(squad);
    }

    public override void Release()
    {
        base.Release();

        if (null != mMoveAction)
        {
            mMoveAction.Release();
            mMoveAction = null;
        }
    }

    /// <summary>
    /// Also stays false after the move completes, because only Release and SetState clear
    /// mMoveAction.
    /// </summary>
    public override bool Stoppable
    {
        get
        {
            // We don't get to change our mind once we are in flight...
            if (null != mMoveAction)
                return false;

            return true;
        }
    }
    // Returns the child move action if it is of type t
    public override FSquadAction HasAction(FSquadAction.Types t, bool countChild = true)
    {
        if ((null != mMoveAction) && (t == mMoveAction.Type))
            return mMoveAction;

        return null;
    }

    /// <summary>
    /// A target squad replaces targetPos with that squad's current position. If no unit carries the
    /// named tool, mRange keeps its previous value, which is 0 on a new action. mActive is already
    /// true if the move then fails to start.
    /// </summary>
    public bool Start(FSquad target, Vector3 targetPos, string unitPowerName)
    {
        if (null != target)
            targetPos = target.Position;

        mUnitPowerName = unitPowerName;

        mActive = true;
        mTarget = new FSquadActionTarget(target, targetPos);

        mSquadsAttacked.Clear();

        FItemType tool = null;
        FUnit unit = null;
        GetCavChargeTool(ref unit, ref tool);

        if (null != tool)
        {
            mRange = tool.MaximumRange;
        }


        return SetState(States.Move);
    }

    /// <summary>
    /// Move releases any existing child and starts a new one. If the new child's Start returns
    /// false, this returns false with mState unchanged and no child held.
    /// </summary>
    protected bool SetState(FSquadActionCharge.States newState)
    {
        switch (newState)
        {
            case FSquadActionCharge.States.Move:
                if (null == mTarget)
                    return false;

                if (null != mMoveAction)
                {
                    mMoveAction.Release();
                    mMoveAction = null;
                }

                FSquadActionMove newMoveAction = new FSquadActionMove();
                newMoveAction.Initialize(mSquad);
                newMoveAction.PathType = FSquadActionMove.PathTypes.StraightLine;
                newMoveAction.CheckObstructions = false;
                if (false == newMoveAction.Start(mTarget.Squad, mTarget.Position, mRange, MoveTypes.Charge))
                    return false;
                mMoveAction = newMoveAction;
                break;
        }

        mState = newState;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete)
            return;

        // The squad AI's LastWorkTime is refreshed on every Update while the charge runs.
        mSquad.AI.LastWorkTime = FApp.World.GameTime;

        switch (mState)
        {
            case FSquadActionCharge.States.Move:
                if (null != mMoveAction)
                {
                    mMoveAction.Update(deltaTime);
                    // The child move's outcome becomes this action's result on the frame it
                    // completes, before any collision check.
                    if (mMoveAction.IsSuccess)
                    {
                        mResult = Results.Success;
                        return;
                    }
                    if (mMoveAction.IsFailed)
                    {
                        mResult = Results.Failure;
                        return;
                    }

                    // Check to see if we ran into anyone while on the move
                    List<FSquad> newCollidedSquads = new List<FSquad>();
                    bool collided = CollidedWithSquads(ref newCollidedSquads);
                    if (collided)
                    {
                        // Every collided squad is recorded and becomes LastAttackedSquadID, but
                        // only enemies of the squad's player are attacked. The loop continues
                        // after an immovable squad sets Success, so the last squad in the list
                        // ends up as LastAttackedSquadID.
                        for (int i = 0; i < newCollidedSquads.Count; i++)
                        {
                            FSquad otherSquad = newCollidedSquads[i];

                            if (mSquad.Player.IsEnemy(otherSquad.PlayerID))
                                AttackSquad(otherSquad);

                            mSquadsAttacked.Add(otherSquad);

                            mSquad.LastAttackedSquadID = otherSquad.ID;

                            if (otherSquad.Moveable == false)
                                mResult = Results.Success;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Hits the target's second unit when it has more than one, otherwise its first. The tool and
    /// its carrier are the first ones GetCavChargeTool finds. The target is then stunned for
    /// cChargeStunDuration, given the flat direction from this squad to it.
    /// </summary>
    protected void AttackSquad(FSquad target)
    {
        if ((null != target) && (null != FApp.World))
        {
            FUnit targetUnit = null;
            int unitIndex = 0;

            if (target.NumberUnits > 1)
                unitIndex = 1;

            targetUnit = target.GetUnitByIndex(unitIndex);

            FItemType tool = null;
            FUnit unit = null;
            GetCavChargeTool(ref unit, ref tool);

            if ((null != tool) && (null != unit) && (null != targetUnit) && (null != FApp.World))
                FApp.World.ApplyTool(tool, targetUnit, Squad.Player, unit, unit.Position);

            Vector3 directionToSquad = target.Position - mSquad.Position;
            directionToSquad.y = 0.0f;
            directionToSquad.Normalize();

            target.AI.DoStun(cChargeStunDuration, true, directionToSquad, -1);
        }
    }

    protected bool CollidedWithSquads(ref List<FSquad> collidedSquads)
    {
        collidedSquads.Clear();

        if (null == mSquad)
            return false;

        if (null == FApp.World)
            return false;

        if (null == mTarget)
            return false;

        // The cone points flat from the charger toward the target position. At that point the
        // vector is zero and Normalize leaves it zero, so every dot product is 0 and no squad
        // passes the cosine test.
        Vector3 myDirection = mTarget.Position - mSquad.Position;
        myDirection.y = 0.0f;
        myDirection.Normalize();

        // Compared with dot products of unit vectors, so a squad counts only within 70 degrees of
        // the charge direction.
        float angle = Mathf.Cos(cChargeAttackAngle * Mathf.Deg2Rad);

        List<FSquad> squadsInArea = new List<FSquad>();
        // The tool range serves both as the move's stop distance and as the collision radius.
        FApp.World.GetSquadsInArea(ref squadsInArea, mSquad.Position, mRange, true);

        bool newCollision = false;
        for (int index = 0; index < squadsInArea.Count; ++index)
        {
            FSquad squad = squadsInArea[index];

            if (mSquad.ID == squad.ID)
                continue;

            if (mSquadsAttacked.Contains(squad))
                continue;

            Vector3 direction = squad.Position - mSquad.Position;

            direction.y = 0.0f;
            direction.Normalize();

            if (Vector3.Dot(direction, myDirection) < angle)
                continue;

            collidedSquads.Add(squad);

            newCollision = true;
        }
        return newCollision;
    }

    /// <summary>
    /// Returns the first unit in squad order whose GetTool call with mUnitPowerName yields a tool;
    /// both outputs stay null when no unit does.
    /// </summary>
    protected void GetCavChargeTool(ref FUnit unitWithTool, ref FItemType tool)
    {
        unitWithTool = null;
        tool = null;

        for (int unitIndex = 0; unitIndex < Squad.Units.Count; unitIndex++)
        {
            FUnit unit = Squad.Units[unitIndex].Unit;

            FItemType itemType = unit.GetTool(mUnitPowerName, null);

            if (itemType != null)
            {
                unitWithTool = unit;
                tool = itemType;
                break;
            }
        }
    }

    /// <summary>
    /// Only replaces the squad; the stored position and the running move keep their old values.
    /// </summary>
    public override void ChangeTarget(FSquad newTarget)
    {
        if (null != mTarget)
            mTarget.Squad = newTarget;
    }
    #endregion
}
