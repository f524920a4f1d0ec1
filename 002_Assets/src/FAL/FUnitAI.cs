/*
 * Keeps each unit's ordered list of actions and runs them every frame. Most Do* methods first
 * clear the current non-persistent actions (a forced stop, or one that CanStopActions allows),
 * then build a new action, Initialize it with the unit, start it and append it only if the start
 * succeeds. Update runs one-time setup on the first frame, pulls the unit back toward its squad's
 * desired position, refreshes the animation speed, ticks each action and drops those that
 * finished, and falls back to idle when no non-persistent action is left. Persistent actions
 * survive ordinary stops, and the first non-persistent action in list order acts as the control
 * action for animation speed, fighting status and leash checks. Animation tags reach actions
 * either by action ID or by offering them to each action in turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUnitAI
{
    /// <summary>
    /// Horizontal distance from the leash point beyond which Update sends the unit running back; it
    /// is static, so every unit AI uses the same value.
    /// </summary>
    public static float cLeashDistance = 4f;

    protected FUnit mUnit;
    /// <summary>
    /// List order matters: GetControlAction and the tag dispatchers take the first matching action.
    /// </summary>
    protected List<FUnitAction> mActions = new List<FUnitAction>();
    protected List<FUnit> mSearchItems = new List<FUnit>();
    /// <summary>
    /// Cached result of the last CalculateAnimationSpeed, so the unit is only told about a new
    /// speed when it differs by more than FUtil.Epsilon.
    /// </summary>
    protected float mAnimationSpeed = 1.0f;
    /// <summary>
    /// Multiplied into every computed speed; DoSetAnimationSpeedModifier sets it, and it takes
    /// effect on the next UpdateAnimationSpeed.
    /// </summary>
    protected float mAnimationSpeedModifier = 1.0f;
    /// <summary>
    /// Set by SetLeashPoint and FirstUpdate and cleared at the end of each Update, so it means the
    /// leash point moved since the previous frame.
    /// </summary>
    protected bool mLeashPointChanged = false;
    protected Vector3 mLeashPoint = Vector3.zero;
    /// <summary>
    /// Stays true until FirstUpdate has run; Initialize sets it again.
    /// </summary>
    protected bool mFirstUpdate = true;

    public List<FUnitAction> Actions
    {
        get { return mActions; }
    }
    public bool IsMoving
    {
        get { return (GetActionCountByType(FUnitAction.Types.Move) > 0); }
    }
    public bool IsIdle
    {
        // An empty action list also counts as idle.
        get { return (GetActionCountByType(FUnitAction.Types.Idle) > 0) ||
                     (mActions.Count == 0); }
    }
    public bool IsDead
    {
        get { return (mUnit.Alive == false || mUnit.Dying == true); }
    }
    public bool IsWorking
    {
        get { return (GetActionCountByType(FUnitAction.Types.Work) > 0); }
    }
    public bool IsFighting
    {
        // Looks only at the control action, not at every Work action in the list.
        get { return CalculateIsFighting(); }
    }
    public bool IsRooted
    {
        get { return (GetActionCountByType(FUnitAction.Types.Root) > 0); }
    }
    public bool IsStunned
    {
        get { return (GetActionCountByType(FUnitAction.Types.Stun) > 0); }
    }
    public float AnimationSpeed
    {
        get { return mAnimationSpeed; }
    }
    public bool FullyInitialized
    {
        get { return (mFirstUpdate == false); }
    }

    /// <summary>
    /// Must run before Update, which does nothing while mUnit is null. It leaves mActions as they
    /// are and makes the next Update run FirstUpdate again.
    /// </summary>
    public void Initialize(FUnit u)
    {
        mUnit = u;
        mFirstUpdate = true;
    }

    /// <summary>
    /// With countPersistent false only non-persistent actions count. For example, a list of [AOE
    /// (persistent), Move] gives 1 for false and 2 for true.
    /// </summary>
    public int GetActionCount(
           bool countPersistent)
    {
        int count = 0;

        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( (mActions[index].Persistent == false) || (countPersistent == true) )
            {
                count++;
            }
        }

        return (count);
    }

    /// <summary>
    /// The control action is the first non-persistent action in list order. The result is null when
    /// the list is empty or holds only persistent actions.
    /// </summary>
    public FUnitAction GetControlAction()
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].Persistent == false )
            {
                return (mActions[index]);
            }
        }

        return (null);
    }

    public FUnitAction GetActionByID(
           int id)
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ID == id )
            {
                return (mActions[index]);
            }
        }

        return (null);
    }

    public int GetActionCountByType(
           FUnitAction.Types type)
    {
        int count = 0;

        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].Type == type )
            {
                count++;
            }
        }

        return (count);
    }

    /// <summary>
    /// The index is zero-based among actions of this type only. For example, with [DOT a, Move, DOT
    /// b], index 1 returns b, and index 2 returns null.
    /// </summary>
    public FUnitAction GetActionByType(
           FUnitAction.Types type,
           int index = 0)
    {
        int count = 0;

        for ( int actionIndex = 0 ; actionIndex < mActions.Count ; actionIndex++ )
        {
            if ( mActions[actionIndex].Type == type )
            {
                if ( count == index )
                {
                    return (mActions[actionIndex]);
                }
                count++;
            }
        }

        return (null);
    }

    /// <summary>
    /// Appends to the end without checking for duplicates, so an action added after others never
    /// becomes the control action ahead of them.
    /// </summary>
    protected bool AddAction(
           FUnitAction newAction)
    {
        if ( newAction == null )
        {
            return (false);
        }
        mActions.Add(newAction);
        return (true);
    }

    protected bool RemoveAction(
           FUnitAction action)
    {
        if ( action == null )
        {
            return (false);
        }
        // Release runs before the action leaves the list, so its cleanup happens while it is still
        // listed.
        action.Release();
        mActions.Remove(action);
        return (true);
    }

    /// <summary>
    /// Removes only non-persistent actions unless persistent is true, releasing each one first. The
    /// index-- makes up for RemoveAt shifting the next entry into the current slot.
    /// </summary>
    protected void RemoveAllActions(
           bool persistent = false)
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( (mActions[index].Persistent == false) || (persistent == true) )
            {
                mActions[index].Release();
                mActions.RemoveAt(index);
                index--;
            }
        }
    }

    /// <summary>
    /// The first action that returns true consumes the tag. The base FUnitAction plays the sound
    /// and returns true whenever the tag and unit are non-null, so unless an override declines, the
    /// first action in the list plays it.
    /// </summary>
    public bool ProcessSoundTag(FAnimTagSound tag)
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessSoundTag(tag) == true )
            {
                return (true);
            }
        }

        return (false);
    }

    public bool ProcessAttackTag()
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessAttackTag() == true )
            {
                return (true);
            }
        }

        return (false);
    }

    public bool ProcessDataTag(FAnimTagData tag)
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessDataTag(tag) == true )
            {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// A non-negative ID sends the tag only to that action and reports it handled even if no such
    /// action remains. A negative ID offers the tag to each action in turn until one accepts it.
    /// </summary>
    public bool ProcessEndTag(int actionID)
    {
        if ( actionID >= 0 )
        {
            FUnitAction action = GetActionByID(actionID);
            if ( action != null )
            {
                action.ProcessEndTag();
            }
            return (true);
        }
            
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessEndTag() == true )
            {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// Routes a loop tag in the same way as ProcessEndTag: by ID when actionID is non-negative,
    /// otherwise to the first action that accepts it.
    /// </summary>
    public bool ProcessLoopTag(int actionID)
    {
        if ( actionID >= 0 )
        {
            FUnitAction action = GetActionByID(actionID);
            if ( action != null )
            {
                action.ProcessLoopTag();
            }
            return (true);
        }
            
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessLoopTag() == true )
            {
                return (true);
            }
        }

        return (false);
    }
    /// <summary>
    /// Routes a fade-out tag in the same way as ProcessEndTag.
    /// </summary>
    public bool ProcessFadeOutTag(int actionID)
    {
        if ( actionID >= 0 )
        {
            FUnitAction action = GetActionByID(actionID);
            if ( action != null )
            {
                action.ProcessFadeOutTag();
            }
            return (true);
        }
            
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].ProcessFadeOutTag() == true )
            {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// Does nothing without a world or while the unit is missing or no longer alive. Otherwise it
    /// runs setup, leashing, the animation speed update, action ticks and the idle fallback, in
    /// that order.
    /// </summary>
    public virtual void Update(
           float deltaTime)
    {
        if ( FApp.World == null )
        {
            return;
        }

        if ( (mUnit == null) || (mUnit.Alive == false) )
        {
            return;
        }

        // Captured before FirstUpdate clears the flag, so leashing is skipped on the very first
        // frame, when the leash point has just been set to the unit's own position.
        bool firstUpdate = mFirstUpdate;

        if ( mFirstUpdate == true )
        {
            FirstUpdate(deltaTime);
        }

        FUnitAction action = GetControlAction();

        // Leashing applies only to units in a squad that are not dying.
        if ( (mUnit.Dying == false) && (mUnit.Squad != null) && (firstUpdate == false) )
        {
            SetLeashPoint(mUnit.Squad.GetDesiredPosition(mUnit));

            FUnitActionMove moveAction = (action as FUnitActionMove);
            // While the squad is moving or working and this unit is running a squad move, a
            // changed leash point retargets that move in place instead of restarting it.
            if ( ( (mUnit.Squad.AI.IsMoving == true) ||
                   (mUnit.Squad.AI.IsWorking == true) ) &&
                 (mLeashPointChanged == true) &&
                 (moveAction != null) && (moveAction.SquadAction == true) )
            {
                moveAction.UpdateSquadMove(mLeashPoint, moveAction.CommandID,
                                           moveAction.MoveType);
            }
            else
            {
                // Distance is measured on the horizontal plane. For example, with the unit at
                // (5,2,0) and the leash point at (0,0,0), diff becomes (5,0,0) and dist is 5,
                // which exceeds 4 and triggers the return move unless the unit is stunned or
                // rooted.
                Vector3 diff = (mUnit.Position - mLeashPoint);
                diff.y = 0;
                float dist = diff.magnitude;
                if ( (dist > cLeashDistance) && (IsStunned == false) && (IsRooted == false) )
                {
                    if ( (moveAction == null) || (moveAction.IsMovingTo(mLeashPoint) == false) )
                    {
                        // The forced stop leaves only persistent actions, which CanStopActions
                        // skips, so the non-forced stop inside DoMove then succeeds.
                        DoStop(true, -1, false);
                        DoMove(mLeashPoint, -1, false, -1, FUnitAction.MoveTypes.Run,
                               false);
                    }
                }
            }
        }

        // The speed comes from the control action as it stands before this frame's ticks, so an
        // action that completes this frame still sets the speed.
        UpdateAnimationSpeed(true);

        // A completed action is released and removed in the same frame it finishes, and index--
        // keeps the loop from skipping the entry that moved into its slot.
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            FUnitAction currAction = mActions[index];
            currAction.Update(deltaTime);
            if ( currAction.IsComplete == true )
            {
                currAction.Release();
                mActions.Remove(currAction);
                index--;
            }
        }

        // Persistent actions are not counted, so a unit holding only an AOE aura still falls back
        // to idle if its type has an idle action.
        int count = GetActionCount(false);
        if ( (mUnit.Type.HasIdleAction == true) && (count <= 0) && (mUnit.Dying == false) )
        {
            DoIdle();
        }

        // Cleared last so that only SetLeashPoint calls made between frames count as a change on
        // the next frame.
        mLeashPointChanged = false;
    }

    /// <summary>
    /// Puts the leash at the spawn position and starts the persistent AOE entries from the unit
    /// type; entries of any other action type are ignored. DoBirth then does a non-forced stop,
    /// which skips the persistent AOE actions, so they stay.
    /// </summary>
    protected void FirstUpdate(float deltaTime)
    {
        mLeashPoint = mUnit.Position;
        mLeashPointChanged = true;

        if ( mUnit.Type.PersistentUnitActions != null )
        {
            for ( int index = 0 ; index < mUnit.Type.PersistentUnitActions.Count ; index++ )
            {
                FPersistentUnitActionEntry entry = mUnit.Type.PersistentUnitActions[index];
                FUnitAction.Types actionType = entry.ActionType;
                if ( actionType == FUnitAction.Types.AOE )
                {
                    DoAOE(entry.GetToolType(mUnit.Player), entry.Duration);
                }
            }
        }

        if ( mUnit.Type.HasBirthAction == true )
        {
            DoBirth();
        }

        mFirstUpdate = false;
    }

    /// <summary>
    /// True only when the control action is a Work action in its Work state; moving toward a target
    /// or any other state gives false.
    /// </summary>
    public bool CalculateIsFighting()
    {
        FUnitAction action = GetControlAction();
        if ( action == null )
        {
            return (false);
        }
        if ( action.Type != FUnitAction.Types.Work )
        {
            return (false);
        }
        FUnitActionWork work = (action as FUnitActionWork);
        if ( work == null )
        {
            return (false);
        }
        if ( work.State == FUnitActionWork.States.Work )
        {
            return (true);
        }
        return (false);
    }

    /// <summary>
    /// With setIt false only the cache is updated. Because later calls compare against this cache,
    /// a repeated call with the same speed will not push it to the unit either.
    /// </summary>
    public void UpdateAnimationSpeed(
           bool setIt)
    {
        if ( mUnit == null )
        {
            return;
        }
        float animationSpeed = CalculateAnimationSpeed();
        if ( Mathf.Abs(animationSpeed - mAnimationSpeed) > FUtil.Epsilon )
        {
            if ( setIt == true )
            {
                mUnit.SetAnimationSpeed(animationSpeed);
            }
            mAnimationSpeed = animationSpeed;
        }
    }

    /// <summary>
    /// Speed is the world game speed times the control action's speed times the modifier, for
    /// example 2 × 0.5 × 1.5 = 1.5. It is 0 when the world is paused or over. FApp.World is used
    /// without a null check; Update has already checked it.
    /// </summary>
    protected float CalculateAnimationSpeed()
    {
        if ( FApp.World.PausedOrOver == true )
        {
            return (0.0f);
        }
        float animationSpeed = FApp.World.GameSpeed;
        FUnitAction action = GetControlAction();
        if ( action != null )
        {
            animationSpeed *= action.AnimationSpeed;
        }
        return (animationSpeed * mAnimationSpeedModifier);
    }

    /// <summary>
    /// Persistent actions are skipped. A stop is refused if any other action is not stoppable,
    /// belongs to a command (CommandID 0 or more) while the new request has no command, or is a
    /// squad action while the new request is not. For example, a squad move with command 3 blocks a
    /// default DoIdle() but not another squad command.
    /// </summary>
    public bool CanStopActions(
           int newCommandID,
           bool newSquadAction)
    {
        for ( int index = 0 ; index < mActions.Count ; index++ )
        {
            if ( mActions[index].Persistent == true )
            {
                continue;
            }
            if ( mActions[index].Stoppable == false )
            {
                return (false);
            }
            if ( (mActions[index].CommandID >= 0) && (newCommandID < 0) )
            {
                return (false);
            }
            if ( (mActions[index].SquadAction == true) && (newSquadAction == false) )
            {
                return (false);
            }
        }
        return (true);
    }

    /// <summary>
    /// force skips the checks; either way only non-persistent actions are removed.
    /// </summary>
    public bool DoStop(
           bool force,
           int newCommandID,
           bool newSquadAction)
    {
        if ( (force == false) && (CanStopActions(newCommandID, newSquadAction) == false) )
        {
            return (false);
        }

        RemoveAllActions();
        return (true);
    }

    /// <summary>
    /// If Start fails after the stop, the unit is left with only its persistent actions. This holds
    /// for every Do* method that stops first.
    /// </summary>
    public bool DoIdle(
           bool force = false,
           int newCommandID = -1,
           bool newSquadAction = false)
    {
        if ( DoStop(force, newCommandID, newSquadAction) == false )
        {
            return (false);
        }

        FUnitActionIdle action = new FUnitActionIdle();
        action.Initialize(mUnit);
        if ( action.Start() == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    public bool DoBirth(
           bool force = false,
           int newCommandID = -1,
           bool newSquadAction = false)
    {
        if ( DoStop(force, newCommandID, newSquadAction) == false )
        {
            return (false);
        }

        FUnitActionBirth action = new FUnitActionBirth();
        action.Initialize(mUnit);
        if ( action.Start() == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    public bool DoDeath(
           Vector3? killerPosition,
           string deathSequence = null,
           float capParticleLifetime = -1.0f)
    {
        // Death always forces the stop, so unstoppable actions such as Birth are cleared;
        // persistent actions remain.
        if ( DoStop(true, -1, false) == false )
        {
            return (false);
        }

        FUnitActionDeath action = new FUnitActionDeath(killerPosition, deathSequence,
                                                       capParticleLifetime);
        action.Initialize(mUnit);
        if ( action.Start() == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// actionParams is read for AttackPowerName, so it must not be null. The target's current
    /// position is taken as a snapshot in the FUnitActionTarget.
    /// </summary>
    public bool DoWork(
           FUnit target,
           int commandID,
           bool squadAction,
           int squadActionID,
           FUnitAction.MoveTypes moveType,
           FActionParams actionParams)
    {
        if ( target == null )
        {
            return (false);
        }

        if ( DoStop(false, commandID, squadAction) == false )
        {
            return (false);
        }

        FUnitActionWork action = new FUnitActionWork();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = squadAction;
        action.SquadActionID = squadActionID;
        action.ActionParams = actionParams;
        if ( action.StartWork(new FUnitActionTarget(target, target.Position), moveType,
                              actionParams.AttackPowerName) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Unlike DoWork, this only checks that a stop is allowed and removes the old actions after
    /// StartAttack succeeds, so on failure the current actions keep running unless idleIfUnable
    /// forces an idle.
    /// </summary>
    public bool DoAttack(
           FUnit target,
           int commandID,
           bool squadAction,
           int squadActionID,
           FUnitAction.MoveTypes moveType,
           FActionParams actionParams,
           bool idleIfUnable,
           float initialWorkTimer = -1.0f)
    {
        if ( target == null )
        {
            return (false);
        }

        if ( CanStopActions(commandID, squadAction) == false )
        {
            return (false);
        }

        FUnitActionTarget t = new FUnitActionTarget(target, target.Position);

        if ( FUnitActionWork.CanStartAttack(mUnit, actionParams, t) == false )
        {
            if ( idleIfUnable == true )
            {
                DoIdle(true);
            }
            return (false);
        }

        FUnitActionWork action = new FUnitActionWork();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = squadAction;
        action.SquadActionID = squadActionID;
        action.ActionParams = actionParams;
        action.InitialWorkTimer = initialWorkTimer;
        if ( action.StartAttack(t, moveType) == false )
        {
            if ( idleIfUnable == true )
            {
                DoIdle(true);
            }
            return (false);
        }

        // Removal happens after StartAttack, so anything StartAttack did to the unit took place
        // while the previous actions were still listed.
        RemoveAllActions();
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Attacks a ground point: the target has no unit, only the position. Unlike DoAttack, it stops
    /// the current actions before trying to start.
    /// </summary>
    public bool DoGroundAttack(
           Vector3 pt,
           int commandID,
           bool squadAction,
           int squadActionID,
           FUnitAction.MoveTypes moveType,
           FActionParams actionParams,
           bool idleIfUnable,
           float initialWorkTimer = -1.0f)
    {
        if ( DoStop(false, commandID, squadAction) == false )
        {
            return (false);
        }

        FUnitActionWork action = new FUnitActionWork();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = squadAction;
        action.SquadActionID = squadActionID;
        action.ActionParams = actionParams;
        action.InitialWorkTimer = initialWorkTimer;
        if ( action.StartAttack(new FUnitActionTarget(null, pt), moveType) == false )
        {
            if ( idleIfUnable == true )
            {
                DoIdle(true);
            }
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// If the control action is already a squad move, it is retargeted in place and keeps its own
    /// SquadActionID; the squadActionID passed in is not applied. Otherwise the current actions are
    /// stopped as for a squad request and a new move starts without pathing.
    /// </summary>
    public bool DoSquadMove(
           Vector3 point,
           int commandID,
           int squadActionID,
           FUnitAction.MoveTypes moveType)
    {
        if ( mUnit.Type.Moveable == false )
        {
            return (false);
        }
        FUnitAction controlAction = GetControlAction();
        if ( controlAction != null )
        {
            FUnitActionMove subMoveAction = (controlAction as FUnitActionMove);
            if ( (subMoveAction == null) || (subMoveAction.SquadAction == false) )
            {
                if ( DoStop(false, commandID, true) == false )
                {
                    return (false);
                }
            }
            if ( (subMoveAction != null) && (subMoveAction.SquadAction == true) )
            {
                subMoveAction.UpdateSquadMove(point, commandID, moveType);
                return (true);
            }
        }

        FUnitActionMove action = new FUnitActionMove();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = true;
        action.SquadActionID = squadActionID;
        if ( action.Start(new FUnitActionTarget(null, point), 0.0f, moveType, false) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Fails for unmovable unit types before touching any actions.
    /// </summary>
    public bool DoMove(
           Vector3 point,
           int commandID,
           bool squadAction,
           int squadActionID,
           FUnitAction.MoveTypes moveType,
           bool doPathing)
    {
        if ( mUnit.Type.Moveable == false )
        {
            return (false);
        }

        if ( DoStop(false, commandID, squadAction) == false )
        {
            return (false);
        }

        FUnitActionMove action = new FUnitActionMove();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = squadAction;
        action.SquadActionID = squadActionID;
        if ( action.Start(new FUnitActionTarget(null, point), 0.0f, moveType, doPathing) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Runs on the projectile unit's own AI. ownerUnit is the shooter, and no existing actions are
    /// stopped.
    /// </summary>
    public bool DoProjectile(
           FUnit ownerUnit,
           FUnitActionTarget target,
           FActionParams actionParams)
    {
        if ( target == null )
        {
            return (false);
        }

	    FUnitActionProjectile action = new FUnitActionProjectile();
	    action.Initialize(mUnit);
        action.ActionParams = actionParams;
	    if ( action.Start(ownerUnit, target) == false )
        {
            return (false);
        }
	    AddAction(action);

        return (true);
    }

    /// <summary>
    /// Spawns the projectile unit for the shooter's player at the shooter's position. It then moves
    /// the projectile to the launch bone if one is found, otherwise to the type's launch offset.
    /// </summary>
    public FUnit DoShootProjectile(
           FUnitActionTarget target,
           FItemType projectileType,
           FActionParams actionParams)
    {
        if ( (projectileType == null) || (projectileType.Projectile == false) )
        {
            return (null);
        }

        FUnit projectileUnit = FApp.World.CreateUnit(projectileType, mUnit.Position, mUnit.Player, null);
        if ( projectileUnit == null )
        {
            return (null);
        }

        GameObject launchBone = null;
        if ( mUnit.GO != null )
        {
            launchBone = mUnit.GO.FindFirstRecursive(mUnit.Type.ProjectileLaunchBone);
        }
        if ( launchBone != null )
        {
            projectileUnit.SetPosition(launchBone.transform.position, false);
        }
        else
        {
            projectileUnit.SetPosition(mUnit.Position + mUnit.Type.ProjectileLaunchOffset, false);
        }

        // If the projectile cannot start, the spawned unit is queued for destruction and the
        // caller gets null.
        if ( projectileUnit.AI.DoProjectile(mUnit, target, actionParams) == false )
        {
            FApp.World.QueueForDestroy(projectileUnit);
            return (null);
        }

        return (projectileUnit);
    }

    /// <summary>
    /// Stuns always force the stop and are marked as squad actions, so a later non-squad request
    /// cannot stop them without force.
    /// </summary>
    public bool DoStun(
           float duration,
           bool knockback,
           float knockbackDuration,
           Vector3 knockbackOffset,
           int commandID,
           int squadActionID)
    {
        if ( DoStop(true, commandID, true) == false )
        {
            return (false);
        }

        FUnitActionStun action = new FUnitActionStun();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = true;
        action.SquadActionID = squadActionID;
        if ( action.Start(duration, knockback, knockbackDuration, knockbackOffset) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Forces the stop like DoStun, but SquadAction keeps the false set by Initialize.
    /// </summary>
    public bool DoRoot(
           float duration,
           int commandID)
    {
        if ( DoStop(true, commandID, true) == false )
        {
            return (false);
        }

        FUnitActionRoot action = new FUnitActionRoot();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        if ( action.Start(duration) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    public bool DoDOT(
           FItemType tool)
    {
        // Proceeds only when the roll does not exceed DOTChance. For example, a DOTChance of 0.25
        // with a roll of 0.3 adds nothing.
        float randomValue = FRandom.Generic.RangeFloat(0.0f, 0.99f);
        if ( randomValue > tool.DOTChance )
        {
            return (false);
        }

        // A DOT from the same tool has its duration refreshed instead of being stacked; DOTs from
        // different tools coexist. Other actions are not stopped.
        int actionCount = GetActionCountByType(FUnitAction.Types.DOT);
        for ( int index = 0 ; index < actionCount ; index++ )
        {
            FUnitActionDOT action = (FUnitActionDOT)GetActionByType(FUnitAction.Types.DOT, index);
            if ( action == null )
            {
                continue;
            }
            if ( action.ToolType == tool )
            {
                action.SetRemainingDuration(tool.DOTDuration);
                return (true);
            }
        }

        FUnitActionDOT newAction = new FUnitActionDOT();
        newAction.Initialize(mUnit);
        if ( newAction.Start(tool) == false )
        {
            return (false);
        }
        AddAction(newAction);

        return (true);
    }

    /// <summary>
    /// Nothing is stopped here; the AOE action is persistent and runs alongside the others.
    /// </summary>
    public bool DoAOE(
           FItemType tool,
           float duration)
    {
        FUnitActionAOE action = new FUnitActionAOE();
        action.Initialize(mUnit);
        if ( action.Start(tool, duration) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Uses a non-forced stop with no command and no squad flag, so any command or squad action
    /// blocks it.
    /// </summary>
    public bool DoOrb(float order, Vector3 spawnPosition, FPlayer targetPlayer, FSquad preferredSquad)
    {
        if (DoStop(false, -1, false) == false)
        {
            return (false);
        }

        FUnitActionOrb action = new FUnitActionOrb();
        action.Initialize(mUnit);
        if (action.Start(mUnit, order, spawnPosition, targetPlayer, preferredSquad) == false)
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Changes smaller than FUtil.Epsilon are ignored, so mLeashPointChanged flips only on real
    /// movement, and a squad move is not retargeted every frame.
    /// </summary>
    public void SetLeashPoint(Vector3 p)
    {
        if ( (mLeashPoint - p).magnitude < FUtil.Epsilon )
        {
            return;
        }
        mLeashPoint = p;
        mLeashPointChanged = true;
    }

    /// <summary>
    /// Only the first Move action is checked, and it is removed only if it is stoppable, belongs to
    /// the squad and carries this command ID.
    /// </summary>
    public void StopMoveActionsFromSquad(int commandID)
    {
        FUnitAction action = GetActionByType(FUnitAction.Types.Move);
        if ( (action != null) && (action.Stoppable == true) &&
             (action.SquadAction == true) && (action.CommandID == commandID) )
        {
            RemoveAction(action);
        }
    }

    /// <summary>
    /// Starts a shield as a squad action after a non-forced stop requested as a squad action.
    /// </summary>
    public bool DoRaiseShield(
           int commandID,
           int squadActionID)
    {
        if ( DoStop(false, commandID, true) == false )
        {
            return (false);
        }

        FUnitActionShield action = new FUnitActionShield();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = true;
        action.SquadActionID = squadActionID;
        if ( action.Start() == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Plays an animation by ID as a squad action, following the same stop rules as DoRaiseShield.
    /// </summary>
    public bool DoPlayAnim(
           float duration,
           int animID,
           bool holdOrLoopAtEnd,
           float animSpeedMultiplier,
           int commandID,
           int squadActionID)
    {
        if ( DoStop(false, commandID, true) == false )
        {
            return (false);
        }

        FUnitActionPlayAnim action = new FUnitActionPlayAnim();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = true;
        action.SquadActionID = squadActionID;
        if ( action.Start(duration, animID, holdOrLoopAtEnd, animSpeedMultiplier) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    /// <summary>
    /// Same as the ID overload, but the animation is chosen by name.
    /// </summary>
    public bool DoPlayAnim(
           float duration,
           string animName,
           bool holdOrLoopAtEnd,
           float animSpeedMultiplier,
           int commandID,
           int squadActionID)
    {
        if ( DoStop(false, commandID, true) == false )
        {
            return (false);
        }

        FUnitActionPlayAnim action = new FUnitActionPlayAnim();
        action.Initialize(mUnit);
        action.CommandID = commandID;
        action.SquadAction = true;
        action.SquadActionID = squadActionID;
        if ( action.Start(duration, animName, holdOrLoopAtEnd, animSpeedMultiplier) == false )
        {
            return (false);
        }
        AddAction(action);

        return (true);
    }

    public bool DoSetAnimationSpeedModifier(float animSpeedModifier)
    {
        mAnimationSpeedModifier = animSpeedModifier;

        return (true);
    }

    /// <summary>
    /// Walks the per-type indices from highest to lowest, so removing one DOT does not shift the
    /// lower indices still to be visited. For example, with three DOTs it removes indices 2, 1,
    /// then 0.
    /// </summary>
    public void StopDOTActions()
    {
        int dotCount = GetActionCountByType(FUnitAction.Types.DOT);
        for ( int index = dotCount - 1 ; index >= 0 ; index-- )
        {
            FUnitAction action = GetActionByType(FUnitAction.Types.DOT, index);
            if ( action != null )
            {
                RemoveAction(action);
            }
        }
    }
}
