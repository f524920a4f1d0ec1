/*
 * Defines the base unit action that FUnitAI runs, the target holder it uses, and two concrete
 * actions. An action gets its type from its constructor. Initialize gives it a new ID from a
 * shared counter and resets its state, and FUnitAI then starts it, calls Update each frame, and
 * calls Release and drops it once its result leaves None. Virtual tag handlers let animation
 * events reach actions, and the base handlers decline all tags except sound. The AOE action is a
 * persistent aura that tracks squads inside its radius, hits each newcomer with its tool, and sets
 * DOT and root durations as squads enter and leave; Birth plays an animation and finishes on its
 * end tag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FUnitAction
{
    /// <summary>
    /// FUnitAI counts and looks up actions by these values.
    /// </summary>
    public enum Types
    {
        None,
        Idle,
        Move,
        Work,
        Death,
        Projectile,
        Stun,
        Shield,
        PlayAnim,
        DOT,
        AOE,
        Birth,
        Root,
        Orb
    };

    /// <summary>
    /// None means still running. Any other value makes IsComplete true, and FUnitAI removes the
    /// action on its next Update.
    /// </summary>
    public enum Results
    {
        None,
        Success,
        Failure
    };

    public enum MoveTypes
    {
        Walk,
        Run,
        Charge
    };

    /// <summary>
    /// Shared by all actions; each Initialize takes the current value and advances it.
    /// </summary>
    protected static int mNextID = 0;

    protected bool mSquadAction;
    protected Types mType;
    protected Results mResult;
    protected FUnit mUnit;
    protected bool mActive;
    protected bool mPaused;
    /// <summary>
    /// Set only by subclass constructors; Initialize does not reset it. Persistent actions are
    /// skipped by non-persistent stops, control-action lookup and CanStopActions.
    /// </summary>
    protected bool mPersistent;
    protected FActionParams mActionParams;
    protected int mID = -1;
    /// <summary>
    /// -1 means no command; CanStopActions treats 0 or more as belonging to a command.
    /// </summary>
    protected int mCommandID = -1;
    protected int mSquadActionID = -1;
    /// <summary>
    /// Multiplied into the unit's animation speed while this action is the control action.
    /// </summary>
    protected float mAnimationSpeed = 1.0f;

    public string Name
    {
        get { return mType.ToString(); }
    }
    public string LogName
    {
        // Type name followed by the ID, for example "Move12".
        get { return(mType.ToString() + mID.ToString()); }
    }
    public int ID
    {
        get { return (mID); }
    }
    public int CommandID
    {
        get { return (mCommandID); }
        set { mCommandID = value; }
    }
    public bool SquadAction
    {
        get { return (mSquadAction); }
        set { mSquadAction = value; }
    }
    public int SquadActionID
    {
        get { return (mSquadActionID); }
        set { mSquadActionID = value; }
    }
    public Types Type
    {
        get { return (mType); }
    }
    public FUnit Unit
    {
        get { return (mUnit); }
    }
    public bool IsComplete
    {
        get { return (mResult != Results.None); }
    }
    public bool IsSuccess
    {
        get { return (mResult == Results.Success); }
    }
    public bool IsFailed
    {
        get { return (mResult == Results.Failure); }
    }
    public bool IsActive
    {
        get { return (mActive); }
    }
    public bool IsPaused
    {
        get { return (mPaused); }
    }
    public bool Persistent
    {
        get { return (mPersistent); }
    }
    public float AnimationSpeed
    {
        get { return (mAnimationSpeed); }
    }
    /// <summary>
    /// Returning false makes CanStopActions refuse every non-forced stop while this action is
    /// listed.
    /// </summary>
    public virtual bool Stoppable
    {
        get { return (true); }
    }
    public FActionParams ActionParams
    {
        get { return (mActionParams); }
        set { mActionParams = value; }
    }
    public virtual FUnit Target
    {
        get { return (null); }
    }
    public virtual Vector3 TargetPosition
    {
        get { return (Vector3.zero); }
    }
    public virtual FItemType Tool
    {
        get { return (null); }
    }

    public FUnitAction(Types type)
    {
        mType = type;
    }

    /// <summary>
    /// Clears ActionParams along with the other fields, so callers must set CommandID, SquadAction
    /// and ActionParams after this call, as FUnitAI does.
    /// </summary>
    public virtual void Initialize(
           FUnit unit)
    {
        mID = mNextID;
        mCommandID = -1;
        mSquadAction = false;
        mSquadActionID = -1;
        mNextID++;
        mResult = Results.None;
        mActive = false;
        mPaused = false;
        mAnimationSpeed = 1.0f;
	    mUnit = unit;
        mActionParams = null;
    }

    public virtual void Release()
    {
    }

    /// <summary>
    /// Calls are dropped from callers unless a conditional symbol named FALSE is defined, so their
    /// arguments are not evaluated either.
    /// </summary>
    [System.Diagnostics.Conditional("FALSE")]
    public virtual void Log(string text)
    {
    }

    public virtual bool Start()
    {
        return (true);
    }

    public virtual void Update(float deltaTime)
    {
    }

    /// <summary>
    /// Handles every non-null tag by playing its sound set at the unit's position, so FUnitAI stops
    /// offering the tag to later actions.
    /// </summary>
    public virtual bool ProcessSoundTag(FAnimTagSound tag)
    {
        if ( (tag == null) || (mUnit == null) )
        {
            return (false);
        }

        FApp.SoundManager.PlaySoundSetAtPoint(tag.SoundSetName, mUnit.Position, 1.0f, 1.0f, false, true);
        return (true);
    }

    /// <summary>
    /// The base declines; a false result lets FUnitAI offer the tag to the next action.
    /// </summary>
    public virtual bool ProcessAttackTag()
    {
        return (false);
    }

    public virtual bool ProcessDataTag(FAnimTagData tag)
    {
        return (false);
    }

    public virtual bool ProcessEndTag()
    {
        return (false);
    }

    public virtual bool ProcessLoopTag()
    {
        return (false);
    }

    public virtual bool ProcessFadeOutTag()
    {
        return (false);
    }

    public virtual bool FinishAfterCurrentAction()
    {
        return (false);
    }
}

/// <summary>
/// Unit is null for ground targets. Position is the value given at construction and does not follow
/// the unit.
/// </summary>
public class FUnitActionTarget
{
    public FUnit Unit;
    public Vector3 Position;

    public FUnitActionTarget(FUnit t, Vector3 p)
    {
        Unit = t;
        Position = p;
    }
}

/// <summary>
/// Persistent, unstoppable damage aura centred on its owner unit.
/// </summary>
public class FUnitActionAOE : FUnitAction
{
    protected FItemType mToolType;
    protected float mTimeElapsed = 0.0f;
    /// <summary>
    /// Squads inside the radius as of the last Update; each index matches a visited bit built
    /// during the next Update.
    /// </summary>
    protected List<FSquad> mSquadsInArea = new List<FSquad>();
    /// <summary>
    /// Multiplies the tool's radius; for example, a radius of 3 with Scale 2 gives 6.
    /// </summary>
    protected float mScale = 1.0f;
    /// <summary>
    /// A value at or below FUtil.Epsilon means the aura has no time limit.
    /// </summary>
    protected float mDuration = -1.0f;

    public float Scale
    {
        get { return (mScale); }
        set { mScale = value; }
    }
    public override bool Stoppable
    {
        get { return (false); }
    }

    public FUnitActionAOE()
       : base(Types.AOE)
    {
        mPersistent = true;
    }

    /// <summary>
    /// Gives every tracked squad the exit treatment, so its units' DOT and root actions get the
    /// tool's durations back when the aura ends.
    /// </summary>
    public override void Release()
    {
        for ( int index = 0 ; index < mSquadsInArea.Count ; index++ )
        {
            FSquad squad = mSquadsInArea[index];
            SquadExitedDamageArea(squad);
        }
        base.Release();
    }

    /// <summary>
    /// Fails when the tool is null, does no AOE damage or has a radius below FUtil.Epsilon; Failure
    /// marks the action as complete.
    /// </summary>
    public bool Start(FItemType tool, float duration)
    {
        if ( (tool == null) || (tool.DoesAOEDamage == false) ||
             (tool.DamageAOERadius < FUtil.Epsilon) )
        {
            mResult = Results.Failure;
            return (false);
        }

        mToolType = tool;
        mDuration = duration;
        mTimeElapsed = 0.0f;
        return (true);
    }

    public override void Update(float deltaTime)
    {
        // If the owner is dead or dying, the aura ends with Success and is removed.
        if ( (mUnit.Alive == false) || (mUnit.Dying == true) )
        {
            mResult = Results.Success;
            return;
        }

        if ( IsComplete == true )
        {
            return;
        }

        mTimeElapsed += deltaTime;
        // A timed aura kills its owner when it expires. For example, with a duration of 5 and a
        // deltaTime of 0.5, elapsed reaches 5.0 after 10 updates, which is not yet over, so the
        // 11th update, at 5.5, ends it.
        if ( (mDuration > FUtil.Epsilon) && (mTimeElapsed > mDuration) )
        {
            mResult = Results.Success;
            mUnit.AI.DoDeath(mUnit.Position);
            return;
        }

        float radius = mToolType.DamageAOERadius * mScale;

        // This next gnarly bit of code will add the squads in-range to mSquadsInArea. 
        // It will also not change the indices of existing squads in mSquadsInArea. It's 
        // unneeded memory alloc/dealloc churn, and there's probably a better 
        // way to do this, but here it is.
        BitArray squadVisited = new BitArray(mSquadsInArea.Count, false);
        List<FSquad> squadsInRange = new List<FSquad>(); // More memory churn
        FApp.World.GetSquadsInArea(ref squadsInRange, mUnit.Position, radius, true,
                                   mUnit.PlayerID, false);
        for ( int index = 0 ; index < squadsInRange.Count ; index++ )
        {
            FSquad squadInRange = squadsInRange[index];

            bool squadInList = false;

            int squadIndex = mSquadsInArea.IndexOf(squadInRange);
            // Only squads present before this pass have a bit; squads appended during this pass
            // are not marked and are not checked for removal.
            if ( squadIndex >= 0 && squadIndex < squadVisited.Count )
            {
                squadInList = true;
                squadVisited[squadIndex] = true;
            }

            if ( squadInList == false )
            {
                SquadEnteredDamageArea(squadInRange, mUnit);
                mSquadsInArea.Add(squadInRange);
            }
        }

        // Removes from the highest index down so the lower indices stay valid. For example, with
        // [A,B,C] and bits [true,false,false], C goes first, then B.
        for ( int index = squadVisited.Count - 1 ; index >= 0 ; index-- )
        {
            if ( squadVisited[index] == false )
            {
                SquadExitedDamageArea(mSquadsInArea[index]);
                mSquadsInArea.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Applies the tool once to this squad alone, from the attacker's position, with a multiplier
    /// of 1 plus the owner's berzerk bonus. It then sets the first DOT and root action of each unit
    /// to -1; on exit these are replaced with the tool's durations.
    /// </summary>
    protected void SquadEnteredDamageArea(FSquad squad, FUnit attacker)
    {
        List<FSquad> squadsInRange = new List<FSquad>();
        squadsInRange.Add(squad);
        FApp.World.ApplyTool(mToolType, null, squadsInRange, mUnit.Player, attacker,
                             attacker.Position, 1.0f + mUnit.BerzerkMultiplier(mToolType));

        // Squads with no units get the tool application but skip the duration changes.
        if ( squad.Units.Count <= 0 )
        {
            return;
        }

        if ( mToolType.DoesDOT || mToolType.DoesRoot )
        {
            for ( int index = 0 ; index < squad.Units.Count ; index++ )
            {
                FUnit unit = squad.Units[index].Unit;
                FUnitActionDOT dotAction = (unit.AI.GetActionByType(Types.DOT, 0) as FUnitActionDOT);
                if ( dotAction != null )
                {
                    dotAction.SetRemainingDuration(-1.0f);
                }
                FUnitActionRoot rootAction = (unit.AI.GetActionByType(Types.Root, 0) as FUnitActionRoot);
                if ( rootAction != null )
                {
                    rootAction.SetRemainingDuration(-1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Restores the tool's DOT and root durations on each unit's first DOT and root action,
    /// whichever tool created those actions.
    /// </summary>
    protected void SquadExitedDamageArea(FSquad squad)
    {
        if ( (mToolType.DoesDOT == true) || (mToolType.DoesRoot == true) )
        {
            for ( int index = 0 ; index < squad.Units.Count ; index++ )
            {
                FUnit unit = squad.Units[index].Unit;
                FUnitActionDOT dotAction = (unit.AI.GetActionByType(Types.DOT, 0) as FUnitActionDOT);
                if ( dotAction != null )
                {
                    dotAction.SetRemainingDuration(mToolType.DOTDuration);
                }
                FUnitActionRoot rootAction = (unit.AI.GetActionByType(Types.Root, 0) as FUnitActionRoot);
                if ( rootAction != null )
                {
                    rootAction.SetRemainingDuration(mToolType.RootDuration);
                }
            }
        }
    }
}

/// <summary>
/// Unstoppable, so only forced stops such as death can cut the birth animation short.
/// </summary>
public class FUnitActionBirth : FUnitAction
{
    public override bool Stoppable
    {
        get { return (false); }
    }

    public FUnitActionBirth()
       : base(Types.Birth)
    {
    }

    public override bool Start()
    {
        if ( base.Start() == false )
        {
            return (false);
        }

        // If the Birth animation cannot play, Start fails and DoBirth adds nothing.
        if ( mUnit.PlayAnimation("Birth", mUnit.GetAnimationSpeed(), mID, true) == false )
        {
            return (false);
        }

        mActive = true;

        return (true);
    }

    /// <summary>
    /// Any end tag that reaches this action marks it successful, and FUnitAI drops it on the next
    /// Update.
    /// </summary>
    public override bool ProcessEndTag()
    {
        mResult = Results.Success;
        return (true);
    }
}
