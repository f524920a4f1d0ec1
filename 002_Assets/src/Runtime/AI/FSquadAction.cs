/*
 * Runs the common lifecycle of squad-level AI actions. A subclass is built with its type, then
 * Initialize binds it to a squad and takes a new ID from a static counter. Start checks that the
 * squad is present and living, and Update runs each tick until mResult leaves None. mResult backs
 * IsComplete, IsSuccess and IsFailed, while subclasses use mActive and mPaused to gate updates.
 * UnitActionsDone finds unit-level control actions tagged with this action's ID. Two static
 * helpers map move types between the squad and unit enums.
 */
using UnityEngine;

/// <summary>
/// Pairs an optional target squad with a world position; the squad may be null when only a point
/// matters.
/// </summary>
public class FSquadActionTarget
{
    public FSquad Squad;
    public Vector3 Position;

    public FSquadActionTarget(FSquad t, Vector3 p)
    {
        Squad = t;
        Position = p;
    }
}

public class FSquadAction
{
    #region Public Enums

    /// <summary>
    /// None means still running; Success or Failure makes IsComplete true.
    /// </summary>
    public enum Results
    {
        None = 0,
        Success,
        Failure
    }

    public enum Types
    {
        None = 0,
        Idle,
        Move,
        Work,
        Train,
        AutoGather,
        Farm,
        Catapult,
        Charge,
        Stun,
        Shield,
        SuperShot,
        PlayAnim,
        Collect,
        CollectionSite,
        Bird
    }

    public enum MoveTypes
    {
        Walk = 0,
        Run,
        Charge
    }

    #endregion

    #region Static
    /// <summary>
    /// Shared by every action of every subclass; Initialize reads and then increments it, so each
    /// initialization gets the next ID, starting at 0.
    /// </summary>
    protected static int mNextID = 0;

    /// <summary>
    /// Maps by matching name; any value outside the three cases falls back to Walk.
    /// </summary>
    public static FUnitAction.MoveTypes ConvertSquadMoveTypeToUnitMoveType(FSquadAction.MoveTypes squadMoveType)
    {
        FUnitAction.MoveTypes toReturn = FUnitAction.MoveTypes.Walk;

        switch (squadMoveType)
        {
            case FSquadAction.MoveTypes.Walk:
                toReturn = FUnitAction.MoveTypes.Walk;
                break;

            case FSquadAction.MoveTypes.Run:
                toReturn = FUnitAction.MoveTypes.Run;
                break;

            case FSquadAction.MoveTypes.Charge:
                toReturn = FUnitAction.MoveTypes.Charge;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Inverse of the mapping above; an unmatched unit move type also yields Walk.
    /// </summary>
    public static FSquadAction.MoveTypes ConvertUnitMoveTypeToSquadMoveType(FUnitAction.MoveTypes unitMoveType)
    {
        FSquadAction.MoveTypes toReturn = FSquadAction.MoveTypes.Walk;

        switch (unitMoveType)
        {
            case FUnitAction.MoveTypes.Walk:
                toReturn = FSquadAction.MoveTypes.Walk;
                break;

            case FUnitAction.MoveTypes.Run:
                toReturn = FSquadAction.MoveTypes.Run;
                break;

            case FUnitAction.MoveTypes.Charge:
                toReturn = FSquadAction.MoveTypes.Charge;
                break;
        }

        return toReturn;
    }

    #endregion

    #region Member Variables
    private const float cDefaultTargetMarkerHeight = 2.5f;
    /// <summary>
    /// Every action starts with 2.5; subclasses can change the protected field.
    /// </summary>
    protected float mTargetMarkerHeight = cDefaultTargetMarkerHeight;

    protected FSquadAction.Types mType;
    protected FSquadAction.Results mResult;
    protected FSquad mSquad;
    /// <summary>
    /// Stays -1 until Initialize assigns one; UnitActionsDone compares unit actions' SquadActionID
    /// against it.
    /// </summary>
    protected int mID = -1;
    /// <summary>
    /// Initialize resets this to -1; otherwise only the CommandID setter changes it.
    /// </summary>
    protected int mCommandID = -1;
    protected int mSquadCommandID = -1;
    protected FSquadAI mSquadAI;
    protected bool mPersistent;
    protected bool mPostGamePersistent;
    protected bool mActive = false;
    protected bool mPaused = false;
    protected GameObject mTargetMarker;
    #endregion

    #region Constructor
    public FSquadAction(Types type)
    {
        mType = type;
    }
    #endregion

    #region Properties
    public string Name
    {
        get { return mType.ToString(); }
    }

    public int ID
    {
        get { return mID; }
    }

    /// <summary>
    /// Type name followed by ID; for example, a Move action with ID 7 gives Move7.
    /// </summary>
    public string LogName
    {
        get { return Name + ID; }
    }

	public int CommandID {
		get { return mCommandID; }
		set { mCommandID = value; }
	}
    

    public int SquadCommandID {
		get { return mSquadCommandID; }
		set { mSquadCommandID = value; }
	}
    

    public Types Type
    {
        get { return mType; }
    }

    public FSquad Squad
    {
        get { return mSquad; }
    }

    public bool IsComplete
    {
        get { return mResult != Results.None; }
    }

    public bool IsSuccess
    {
        get { return mResult == Results.Success; } 
    }

    public bool IsFailed
    {
        get { return mResult == Results.Failure; }
    }

    public bool IsActive
    {
        get { return mActive; }
    }

    public bool IsPaused
    {
        get { return mPaused; }
    }

    public bool Persistent
    {
        get { return mPersistent; }
    }

    public bool PostGamePersistent
    {
        get { return mPostGamePersistent; }
    }

    public virtual bool Stoppable
    {
        get { return true; }
    }

    public virtual bool RequiresControl
    {
        get { return true; }
    }

    public virtual FSquad TargetSquad
    {
        get { return null; }
    }
    
    /// <summary>
    /// Returns (-1, -1, -1) unless a subclass overrides it.
    /// </summary>
    public virtual Vector3 TargetPosition
    {
        get { return new Vector3(-1, -1, -1); }
    }

    public virtual bool PreventsDamageResponse
    {
        get { return false; }
    }

    public virtual void ChangeTarget(FSquad newTarget) { }
    #endregion

    #region Virtual Properties

    public virtual bool QuickIdleAfterFinish
    {
        get { return false; }
    }

    #endregion

    #region Virtual Methods
    /// <summary>
    /// Must run before Start, because Start and the helpers test mSquad. A null squad throws here
    /// when squad.AI is read. It also clears result, active and paused, so reinitializing an action
    /// gives it a fresh state and a new ID.
    /// </summary>
    public virtual void Initialize(FSquad squad)
    {
        mID = mNextID;
        mCommandID = -1;
        ++mNextID;
        mResult = Results.None;
        mActive = false;
        mPaused = false;
        mSquad = squad;
        mSquadAI = squad.AI;
    }

    /// <summary>
    /// A plain action has no children and returns null; composite actions override this to return a
    /// child of type t.
    /// </summary>
    public virtual FSquadAction HasAction(FSquadAction.Types t, bool countChild = true)
    {
        return null;
    }

    public virtual void Release() { }

    public virtual void Cancel() { }

    /// <summary>
    /// Fails for a missing, dying or dead squad; subclasses call it first and return false when it
    /// does.
    /// </summary>
    public virtual bool Start()
    {
        if (mSquad == null)
            return false;

        if (mSquad.Dying)
            return false;

        if (!mSquad.Alive)
            return false;

        return true;
    }

    public virtual void Update(float deltaTime) { }
    #endregion

    #region Protected Interface

    /// <summary>
    /// Returns true when no unit in the squad has a control action tagged with this action's ID. A
    /// missing squad or unit list counts as done. Entries with no unit or no control action are
    /// skipped.
    /// </summary>
    protected bool UnitActionsDone()
    {
        if (null == mSquad || null == mSquad.Units)
            return true;

        for (int i = 0; i < mSquad.Units.Count; i++)
        {
            FUnit unit = mSquad.Units[i].Unit;
            if (null == unit) continue;

            FUnitAction action = unit.AI.GetControlAction();
            if (null == action) continue;

            if (action.SquadActionID == mID)
                return false;
        }
        return true;
    }

    #endregion
}
