/*
 * Runs one squad's behaviour as an ordered list of action objects, plus helpers that pick targets
 * for automatic behaviour. Update ticks every action, drops finished ones, keeps the squad near a
 * leash point, and starts an idle action when no non-persistent controlling action is left. Most
 * Do* methods follow one pattern: DoStop clears the interruptible actions, a new action is
 * created, Initialize is called with the squad, then Start. The action is added only if Start
 * succeeds. The search helpers share one scratch list: they fill it from the world by tag, narrow
 * it with in-place filters, then pick the nearest match. Initialize must set the squad first,
 * because Update does nothing while mSquad is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FSquadAI
{
    /// <summary>
    /// Owning squad, set by Initialize. Most members use it without a null check, so they need
    /// Initialize to have run first.
    /// </summary>
    protected FSquad   mSquad                   = null;

    /// <summary>
    /// Active actions in insertion order. The order decides which action GetControlAction returns
    /// and how the index argument of GetActionByType and RemoveTrainAction counts.
    /// </summary>
    protected List<FSquadAction> mActions       = new List<FSquadAction>();
    /// <summary>
    /// Scratch list that DoSearchAutoAttack, PickBestHealTarget, FindCollectTarget and
    /// FindHerdTarget reuse. Each search clears it first and the filters shrink it in place, so its
    /// contents hold only until the next search.
    /// </summary>
    protected List<FSquad>      mSearchSquads   = new List<FSquad>();
    /// <summary>
    /// Anchor for the leash check in Update and for FilterSquadsByLeash. It is set on the first
    /// update, while a commanded control action runs, and by UpdateLeashToCurrentPosition.
    /// </summary>
    protected Vector3           mLeashPoint     = Vector3.zero;

    /// <summary>
    /// Makes Update call FirstUpdate once. Initialize sets it again.
    /// </summary>
    protected bool              mFirstUpdate    = true;

    public List<FSquadAction> Actions {
        get { return mActions; }
    }

    public bool IsIdle {
        // Looks for Idle only among top-level actions. A list holding only other actions, even
        // persistent ones, is not idle.
        get { return HasAction(FSquadAction.Types.Idle, false) || (mActions.Count <= 0); }
    }

    public bool IsMoving {
        // Unlike the other flags, this one also counts a Move nested as a child of another action.
        get { return HasAction(FSquadAction.Types.Move, true); }
    }

    public bool IsWorking {
        get { return HasAction(FSquadAction.Types.Work, false); }
    }

    public bool IsTraining {
        get { return HasAction(FSquadAction.Types.Train, false); }
    }

    public bool IsCollecting {
        get { return HasAction(FSquadAction.Types.Collect, false); }
    }

    public bool IsResearching {
        get
        {
            // Checks every train action, not just the first, so research queued behind other
            // training still counts.
            for (int i = 0; i < mActions.Count; ++i)
            {
                FSquadActionTrain tra = mActions[i] as FSquadActionTrain;
                if ((tra != null) && tra.IsResearching)
                    return true;
            }
            return false;
        }
    }

    public bool IsUpgrading {
        get
        {
            for (int i = 0; i < mActions.Count; ++i)
            {
                FSquadActionTrain tra = mActions[i] as FSquadActionTrain;
                if ((tra != null) && tra.IsUpgrading)
                    return true;
            }
            return false;
        }
    }

    public bool IsActuallyMoving {
        get 
        {
            // Finds the first Move action, children included (the default), and reports true only
            // in the Move state. A move that is waiting to repath is excluded, and IsMovePaused
            // reports that case instead.
            FSquadActionMove mov = (FSquadActionMove)GetActionByType(FSquadAction.Types.Move);
            if (mov != null && mov.State == FSquadActionMove.States.Move)
            {
                return true;
            }
            return false;
        }
    }

    public bool IsMovePaused {
        get
        {
            FSquadActionMove mov = (FSquadActionMove)GetActionByType(FSquadAction.Types.Move);
            if (mov != null && mov.State == FSquadActionMove.States.WaitForRepath)
            {
                return true;
            }
            return false;
        }
    }

    public bool IsActuallyWorking {
        get
        {
            // Same pattern as IsActuallyMoving: a Work action still approaching its target is not
            // in the Work state and reports false.
            FSquadActionWork wor = (FSquadActionWork)GetActionByType(FSquadAction.Types.Work);
            if (wor != null && wor.State == FSquadActionWork.States.Work)
            {
                return true;
            }
            return false;
        }
    }

    public float LastMoveTime {
        get;
        set;
    }

    public float LastWorkTime {
        get;
        set;
    }

    /// <summary>
    /// Set to the world's GameTime by DamageTaken.
    /// </summary>
    public float LastDamageTime {
        get;
        set;
    }

    /// <summary>
    /// Game time of the last squad power use. Together with NextSquadPowerTimer it gates
    /// CanUseSquadPower.
    /// </summary>
    public float LastSquadPowerTime {
        get;
        set;
    }

    /// <summary>
    /// Randomised cooldown length written by TrackSquadPowerUse. It starts at 0, so the first power
    /// use is allowed at once.
    /// </summary>
    public float NextSquadPowerTimer {
        get;
        set;
    }

    public FSquadAI()
    {
    }

    /// <summary>
    /// Binds the squad and resets the timers and the first-update flag. Existing entries in
    /// mActions are left as they are.
    /// </summary>
    public void Initialize(FSquad s)
    {
        mSquad = s;
        mFirstUpdate = true;
        LastMoveTime = 0;
        LastWorkTime = 0;
        LastDamageTime = 0;
        LastSquadPowerTime = 0;
        NextSquadPowerTimer = 0;
    }

    /// <summary>
    /// Persistent actions are ignored. The first action that requires control wins outright;
    /// otherwise the first non-control action is returned. For the list [P persistent, A
    /// non-control, B control] the result is B, and for [P, A] it is A. An empty list, or one with
    /// only persistent actions, gives null.
    /// </summary>
    public FSquadAction GetControlAction()
    {
        if (mActions == null)
            return null;

        FSquadAction nonController = null;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Persistent)
                continue;

            if (mActions[i].RequiresControl)
            {
                return mActions[i];
            }
            else
            {
                if (nonController == null)
                    nonController = mActions[i];
            }
        }
        return nonController;
    }

    /// <summary>
    /// Target of whatever GetControlAction picks, so it is null when there is no such action or it
    /// has no target.
    /// </summary>
    public FSquad GetTargetSquad()
    {
        FSquadAction action = GetControlAction();
        if (action == null)
            return null;

        return action.TargetSquad;
    }

    public FSquadAction GetActionByID(int id)
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].ID == id)
                return mActions[i];
        }
        return null;
    }

    /// <summary>
    /// Each flag lets one category back into the count. Update calls it with (false, false), which
    /// counts only non-persistent actions that require control.
    /// </summary>
    public int GetActionCount(bool countPersistent, bool countNonControl)
    {
        int count = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Persistent && !countPersistent)
                continue;

            if (!mActions[i].RequiresControl && !countNonControl)
                continue;

            ++count;
        }
        return count;
    }

    public int GetActionCountByType(FSquadAction.Types type)
    {
        int count = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type == type)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// The index walks matches in list order. Each top-level action adds itself if its type
    /// matches, and then the one child its own HasAction returns. With [Move, Work holding a child
    /// Move], index 0 gives the top-level Move and index 1 gives the Work's child Move. Past the
    /// last match the result is null.
    /// </summary>
    public FSquadAction GetActionByType(FSquadAction.Types type, int index = 0, bool countChild = true)
    {
        int sIndex = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type == type)
            {
                if (sIndex == index)
                {
                    return mActions[i];
                }
                ++sIndex;
            }

            if (countChild)
            {
                FSquadAction child = mActions[i].HasAction(type, true);
                if (child != null)
                {
                    if (sIndex == index)
                    {
                        return child;
                    }
                    ++sIndex;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Only appends. It stops nothing, which is why the Do* methods call DoStop before building
    /// their action.
    /// </summary>
    protected bool AddAction(FSquadAction newAction)
    {
        if (newAction == null)
            return false;

        mActions.Add(newAction);

        return true;
    }

    /// <summary>
    /// Cancel runs only on request, but Release always runs. The result is true for any non-null
    /// action, even one that was not in the list.
    /// </summary>
    public bool RemoveAction(FSquadAction action, bool cancelAction)
    {
        if (action == null)
            return false;

        if (cancelAction)
            action.Cancel();

        action.Release();
        mActions.Remove(action);
        return true;
    }

    /// <summary>
    /// An action is removed only if it passes all three guards, so each false flag shields one
    /// category. Removed actions are released but not cancelled. Decrementing i re-checks the entry
    /// that moved into the freed slot.
    /// </summary>
    public void RemoveAllActions(bool includePersistent, bool includeNonControl, bool includePostGamePersistent)
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Persistent && !includePersistent)
                continue;

            if (!mActions[i].RequiresControl && !includeNonControl)
                continue;

            if (mActions[i].PostGamePersistent && !includePostGamePersistent)
                continue;

            mActions[i].Release();
            mActions.RemoveAt(i);
            --i;
        }
    }

    /// <summary>
    /// Cancels on request, releases and removes every Train action. Decrementing i keeps adjacent
    /// train actions from being skipped.
    /// </summary>
    public void RemoveAllTrainActions(bool cancelAction)
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type != FSquadAction.Types.Train)
                continue;

            if (cancelAction)
                mActions[i].Cancel();

            mActions[i].Release();
            mActions.RemoveAt(i);
            --i;
        }
    }

    /// <summary>
    /// The index counts Train actions only. With [Train A, Move, Train B], index 1 removes B. It
    /// returns false when there are fewer train actions than the index needs.
    /// </summary>
    public bool RemoveTrainAction(int index, bool cancelAction)
    {
        int trainIndex = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type != FSquadAction.Types.Train)
                continue;

            if (trainIndex == index)
            {
                if (cancelAction)
                    mActions[i].Cancel();

                mActions[i].Release();
                mActions.RemoveAt(i);
                return true;
            }

            ++trainIndex;
        }

        return false;
    }

    /// <summary>
    /// Clears every category of action without cancelling any of them.
    /// </summary>
    public void Release()
    {
        RemoveAllActions(true, true, true);
    }

    /// <summary>
    /// Child lookup is delegated to each action's own HasAction, and countChild is passed down.
    /// </summary>
    public bool HasAction(FSquadAction.Types t, bool countChild = true)
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type == t)
                return true;

            if (countChild)
            {
                FSquadAction child = mActions[i].HasAction(t, countChild);
                if (child != null)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every filter below follows this shape: it does nothing if there is no world, no squad or no
    /// list, and it removes rejected entries in place, decrementing i after each RemoveAt.
    /// </summary>
    public void FilterSquadsByAlive(List<FSquad> squads)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            if (!squads[i].Alive)
            {
                squads.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// With keepLessThan true, entries at exactly the given distance stay. With false, only entries
    /// at or beyond it stay.
    /// </summary>
    public void FilterSquadsByDistance(List<FSquad> squads, float distance, bool keepLessThan = true)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            float dist = (float)mSquad.DistanceToSquad(squads[i]);
            if (keepLessThan)
            {
                if (dist > distance)
                {
                    squads.RemoveAt(i);
                    --i;
                }
            }
            else
            {
                if (dist < distance)
                {
                    squads.RemoveAt(i);
                    --i;
                }
            }
        }
    }

    /// <summary>
    /// Keeps a squad only when this squad has a primary "Attack" tool against it and the distance
    /// is at least that tool's MinimumRange. Squads with no such tool are removed.
    /// </summary>
    public void FilterSquadsByMinimumRange(List<FSquad> squads)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            bool inRange = false;

            FItemType primaryTool = mSquad.GetPrimaryTool(squads[i], "Attack");
            if(primaryTool != null)
            {
                float dist = (float)mSquad.DistanceToSquad(squads[i]);
                if (dist >= primaryTool.MinimumRange)
                {
                    inRange = true;
                }
            }

            if (!inRange)
            {
                squads.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Distance is measured from the leash point, not the squad, and the allowed reach is
    /// LeashDistance plus the range against that target. With a LeashDistance of 10 and a range of
    /// 3, a target 12 away stays and one 14 away is removed. toolName selects which tool's range is
    /// used.
    /// </summary>
    public void FilterSquadsByLeash(List<FSquad> squads, string toolName = null)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            float dist = (float)mSquad.DistanceToSquad(squads[i], mLeashPoint);
            float squadRange = 0;
            if (!string.IsNullOrEmpty(toolName))
            {
                squadRange = mSquad.CalculateRangeForTarget(squads[i], toolName);
            }
            else
            {
                squadRange = mSquad.CalculateRangeForTarget(squads[i]);
            }

            if (dist > (mSquad.Type.LeashDistance + squadRange))
            {
                squads.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// True keeps only squads that the squad's player treats as allies. False keeps every squad for
    /// which IsAlly is false.
    /// </summary>
    public void FilterSquadsByAlliance(List<FSquad> squads, bool allies)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            bool ally = mSquad.Player.IsAlly(squads[i].PlayerID);
            if(ally != allies)
            {
                squads.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// False keeps every squad that IsEnemy does not flag. FindCollectTarget uses this to drop
    /// enemy-owned sites.
    /// </summary>
    public void FilterSquadsByEnemyAlliance(List<FSquad> squads, bool enemies)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        for (int i = 0; i < squads.Count; ++i)
        {
            bool enemy = mSquad.Player.IsEnemy(squads[i].PlayerID);
            if(enemy != enemies)
            {
                squads.RemoveAt(i);
                --i;
            }
        }
    }

    public void FilterOutSelf(List<FSquad> squads)
    {
        if (FApp.World == null || mSquad == null)
            return;

        if (squads == null)
            return;

        // should only be 1... return after.
        for (int i = 0; i < squads.Count; ++i)
        {
            // Compares IDs rather than references and stops at the first match, so a second entry
            // with the same ID would remain.
            if(squads[i].ID == mSquad.ID)
            {
                squads.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// The first entry sets the baseline and later ones replace it only on a strictly smaller (or
    /// larger) distance, so ties keep the earlier squad. An empty list gives null.
    /// </summary>
    public FSquad FindSquadByDistance(List<FSquad> squads, bool closest)
    {
        if (FApp.World == null || mSquad == null)
            return null;

        if (squads == null)
            return null;

        FSquad squad = null;
        float dist = 0;
        for (int i = 0; i < squads.Count; ++i)
        {
            float tDist = (float)mSquad.DistanceToSquad(squads[i]);
            if (squad == null)
            {
                squad = squads[i];
                dist = tDist;
            }
            else
            {
                if ((closest && tDist < dist) ||
                    (!closest && tDist > dist))
                {
                    squad = squads[i];
                    dist = tDist;
                }
            }
        }

        return squad;
    }

    /// <summary>
    /// Skips squads CanHealSquad rejects. The power returned always comes from the same check as
    /// the squad chosen, and it is null when nothing qualifies.
    /// </summary>
    public FSquad FindHealableSquadByDistance(List<FSquad> squads, bool closest, out FPowerEntry healPower)
    {
        healPower = null;
        if (FApp.World == null || mSquad == null)
            return null;

        if (squads == null)
            return null;

        FSquad squad = null;
        float dist = 0;

        for (int i = 0; i < squads.Count; ++i)
        {
            FPowerEntry trialPower;
            if(!mSquad.CanHealSquad(squads[i], out trialPower))
                continue;

            float tDist = (float)mSquad.DistanceToSquad(squads[i]);
            if (squad == null)
            {
                squad = squads[i];
                dist = tDist;
                healPower = trialPower;
            }
            else
            {
                if ((closest && tDist < dist) ||
                    (!closest && tDist > dist))
                {
                    squad = squads[i];
                    dist = tDist;
                    healPower = trialPower;
                }
            }
        }

        return squad;
    }

    /// <summary>
    /// Skips sites that the world reports as already having workers for this squad, then picks by
    /// distance with the same tie rule as FindSquadByDistance.
    /// </summary>
    public FSquad FindCollectableSquadByDistance(List<FSquad> squads, bool closest)
    {
        if (FApp.World == null || mSquad == null)
            return null;

        if (squads == null)
            return null;

        FSquad squad = null;
        float dist = 0;
        for (int i = 0; i < squads.Count; ++i)
        {
            if (FApp.World.DoesCollectionSiteHaveWorkers(squads[i], mSquad))
                continue;

            float tDist = (float)mSquad.DistanceToSquad(squads[i]);
            if (squad == null)
            {
                squad = squads[i];
                dist = tDist;
            }
            else
            {
                if ((closest && tDist < dist) ||
                    (!closest && tDist > dist))
                {
                    squad = squads[i];
                    dist = tDist;
                }
            }
        }

        return squad;
    }

    /// <summary>
    /// Per-tick driver, with steps in this order: first-update setup, leash enforcement, ticking
    /// actions with removal of completed ones, then idle fallback. A dead squad or a missing world
    /// skips everything, including cleanup of finished actions.
    /// </summary>
    public virtual void Update(float deltaTime)
    {
        if (FApp.World == null)
            return;

        if(mSquad == null || mSquad.Alive == false)
            return;

        bool firstUpdate = false;
        if (mFirstUpdate)
        {
            firstUpdate = true;
            FirstUpdate(deltaTime);
        }

        // While a commanded control action runs (CommandID >= 0), the anchor follows the squad.
        // Otherwise, leaving the leash radius forces a stop and a run back. The check ignores
        // height: with a LeashDistance of 8, an anchor at the origin and a position of (6,3,7),
        // the distance is sqrt(36+49) ≈ 9.2, so the squad returns.
        if (mSquad.Alive && mSquad.Type.HasLeash)
        {
            FSquadAction cont = GetControlAction();
            if(cont != null && cont.CommandID >= 0)
            {
                mLeashPoint = mSquad.Position;
            }
            else
            {
                Vector3 leashDiff = mSquad.Position - mLeashPoint;
                leashDiff.y = 0;
                float leashDist = leashDiff.magnitude;
                if(leashDist > mSquad.Type.LeashDistance)
                {
                    DoStop(true, -1);
                    DoMove(mLeashPoint, -1, 0, FSquadAction.MoveTypes.Run);
                }
            }
        }

        // update actions and remove complete ones
        bool quickIdle = false;
        // Actions are ticked in list order. Completed ones are released and removed right after
        // their own tick, and any one of them asking for a quick idle makes the later idle quick.
        for (int i = 0; i < mActions.Count; ++i)
        {
            FSquadAction action = mActions[i];
            action.Update(deltaTime);
            if(action.IsComplete)
            {
                if(action.QuickIdleAfterFinish)
                    quickIdle = true;

                action.Release();
                mActions.Remove(action);
                --i;
            }
        }

        // Only non-persistent controlling actions count here, so persistent background actions do
        // not block idling. The very first update always idles quickly.
        int actionCount = GetActionCount(false, false);
        if (mSquad.Type.HasIdleAction && actionCount <= 0 && mSquad.Alive)
        {
            if(firstUpdate)
                quickIdle = true;

            DoIdle(quickIdle);
        }
    }

    /// <summary>
    /// The branches are exclusive. A non-null Productions list wins even when it is empty, in which
    /// case no auto action starts and the farm and bird checks never run. The leash point is taken
    /// before any action is added.
    /// </summary>
    protected void FirstUpdate(float deltaTime)
    {
        mLeashPoint = mSquad.Position;

        if(mSquad.Type.Productions != null)
        {
            for(int i = 0; i < mSquad.Type.Productions.Count; ++i)
            {
                FProductionEntry prod = mSquad.Type.Productions[i];
                DoAutoGather(prod.LootTable, prod.Frequency);
            }
        }
        else if(mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding) ||
                mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite))
        {
            DoAutoFarm();
        }
        else if(mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Birds))
        {
            DoAutoBird();
        }

        mFirstUpdate = false;
    }


    /// <summary>
    /// Persistent actions never block. Any non-stoppable action blocks. A commanded action
    /// (CommandID &gt;= 0) blocks automatic requests (newCommandID &lt; 0) but not other commands.
    /// For example, a Work with CommandID 5 refuses DoStop(false, -1) and allows DoStop(false, 7).
    /// </summary>
    public bool CanStopActions(int newCommandID)
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            if(mActions[i].Persistent)
                continue;

            if(!mActions[i].Stoppable)
                return false;

            if(mActions[i].CommandID >= 0 && newCommandID < 0)
                return false;
        }
        return true;
    }

    public void UpdateLeashToCurrentPosition()
    {
        if(mSquad != null)
            mLeashPoint = mSquad.Position;
    }

    /// <summary>
    /// Force skips CanStopActions. Either way, only non-persistent, control-requiring,
    /// non-post-game-persistent actions are removed, and they are not cancelled.
    /// </summary>
    public bool DoStop(bool force, int newCommandID)
    {
        if (!force && !CanStopActions(newCommandID))
            return false;

        RemoveAllActions(false, false, false);
        return true;
    }

    /// <summary>
    /// Uses command ID -1, so any commanded action makes it fail.
    /// </summary>
    public bool DoIdle(bool quickIdle)
    {
        // stop current action
        if (!DoStop(false, -1))
            return false;

        FSquadActionIdle action = new FSquadActionIdle();
        action.Initialize(mSquad);
        if (!action.Start(quickIdle))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// The stop happens before Start, so when Start returns false the earlier actions are already
    /// gone. Nothing replaces them until Update's idle check.
    /// </summary>
    public bool DoWork(FSquad target, int squadCommandID, int commandID, string powerName, bool autoAttack = false)
    {
        if (target == null)
            return false;

        // stop current action
        if (!DoStop(false, commandID))
            return false;

        FSquadActionWork action = new FSquadActionWork();
        action.Initialize(mSquad);
        action.SquadCommandID = squadCommandID;
        action.CommandID = commandID;
        action.AutoAttack = autoAttack;
        if (!action.Start(target, FSquadAction.MoveTypes.Run, powerName))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// The range comes from the squad's "Collect" tool. The resource ID is read only after a
    /// successful Start and stays -1 on every failure path.
    /// </summary>
    public bool DoCollect(FSquad target, int squadCommandID, int commandID, out int collectionResourceID)
    {
        collectionResourceID = -1;

        if (target == null)
            return false;

        // stop current action
        if (!DoStop(false, commandID))
            return false;

        FSquadActionCollect action = new FSquadActionCollect();
        action.Initialize(mSquad);
        action.SquadCommandID = squadCommandID;
        action.CommandID = commandID;
        float tRange = mSquad.CalculateRangeForTarget(target, "Collect");
        if (!action.Start(target, tRange, FSquadAction.MoveTypes.Run))
            return false;

        collectionResourceID = action.ResourceID;
        AddAction(action);
        return true;
    }

    public bool DoMove(Vector3 point, int squadCommandID, int commandID, FSquadAction.MoveTypes moveType)
    {
        // This returns before DoStop, so an unmovable squad keeps its current actions.
        if (!mSquad.Moveable)
            return false;

        // stop current action
        if (!DoStop(false, commandID))
            return false;

        FSquadActionMove action = new FSquadActionMove();
        action.Initialize(mSquad);
        action.SquadCommandID = squadCommandID;
        action.CommandID = commandID;
        if (!action.Start(null, point, 0, moveType))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Automatic wander with command ID -1, so a commanded action blocks it. A WanderDistance below
    /// FUtil.Epsilon turns it off.
    /// </summary>
    public bool DoAutoWander()
    {
        if (!mSquad.Moveable)
            return false;

        float wanderDist = mSquad.Type.WanderDistance;
        if (wanderDist < FUtil.Epsilon)
            return false;

        // stop current action
        if (!DoStop(false, -1))
            return false;

        // Offset from RangeVector3 with bounds ±wanderDist. Y is flattened before the squad
        // position is added, so with a squad at (10,0,20) an offset of (3,y,-4) aims at (13,0,16)
        // before snapping to the closest passable tile.
        Vector3 p = FApp.World.Random.RangeVector3(-wanderDist, wanderDist);
        p.y = 0;
        p += mSquad.Position;

        FPoint2 tile = new FPoint2(p);
        FPoint2 fTile = FApp.World.Terrain.FindClosestPassableTile(tile, mSquad.Type);

        FSquadActionMove action = new FSquadActionMove();
        action.Initialize(mSquad);
        action.CommandID = -1;
        if (!action.Start(null, fTile.ToVector3(), 0, FSquadAction.MoveTypes.Run))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// No DoStop call: the gather action runs alongside whatever is already in the list.
    /// </summary>
    public bool DoAutoGather(string lootTable, int frequency)
    {
        FSquadActionAutoGather action = new FSquadActionAutoGather();
        action.Initialize(mSquad);
        if (!action.Start(lootTable, frequency))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Queues an upgrade train. When the squad is one of the three site types, it is first swapped
    /// through World.UpgradeSquad into a construction type chosen by the player's civ, and the
    /// train is attached to the squad that comes back. Any other squad, or a site whose
    /// construction type is not found, trains on itself.
    /// </summary>
    public bool DoUpgrade(FItemType newItemType, FPlayer player)
    {
        // build new site needed?
        FSquad newBuildSite = this.mSquad;
        if ((this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBuildSite) == true) ||
            (this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBuildSiteLoose) == true) ||
            (this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadControlPoint) == true))
        {
            FItemType newBuildType = null;
            // are we corrupted? 
            if (player.Civ.Name == "Corrupted")
            {
                GetCorruptedBuildingItemType(newItemType, player, out newBuildType);
            }
            else
            {
                GetRealmBuildingItemType(newItemType, player, out newBuildType);
            }

            if (newBuildType != null)
            {
                string strResult = null;
                bool result = FApp.World.UpgradeSquad(this.mSquad, newBuildType, player,
                                                      true, // add as action upgrade
                                                      true, // cancel actions
                                                      false, // ignore cost
                                                      false, // ignore prereqs
                                                      out strResult, // result text, unused
                                                       out newBuildSite); // the new squad

                if (result == false)
                    return false;
            }
        }

        // The action is initialized on and added to newBuildSite's AI, which is this squad when no
        // swap took place.
        FSquadActionTrain trainAction = new FSquadActionTrain();
        trainAction.Initialize(newBuildSite);
        if (!trainAction.StartUpgrade(newItemType, player))
            return false;

        newBuildSite.AI.AddAction(trainAction);
        return true;
    }

    /// <summary>
    /// Research is refused for a null type, for a second train when queuing is off, during an
    /// upgrade, and when the active research forbids queues.
    /// </summary>
    public bool DoResearch(FResearch researchType)
    {
        if (researchType == null)
        {
            return false;
        }
        if (!mSquad.Type.AllowQueuedTrains &&
            (this.GetActionCountByType(FSquadAction.Types.Train) > 0))
        {
            return false;
        }
        if (IsUpgrading == true)
        {
            return false;
        }
        if (mSquad.AI.IsResearching)
        {
            FResearch activeResearch = GetFirstActiveResearch();
            // if it's no - queues, we cant train
            if ((activeResearch != null) && (activeResearch.AllowQueues == false))
            {
                return false;
            }
        }

        FSquadActionTrain action = new FSquadActionTrain();
        action.Initialize(mSquad);
        if (!action.Start(researchType))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Sums the counts from every train action for the given type and player. A null argument gives
    /// 0.
    /// </summary>
    public int GetItemTrainingCount(FItemType it, FPlayer trainingPlayer)
    {
        if (it == null || trainingPlayer == null)
            return 0;

        int count = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            if (mActions[i].Type != FSquadAction.Types.Train)
                continue;

            FSquadActionTrain trainAction = mActions[i] as FSquadActionTrain;
            if (trainAction == null)
                continue;

            count += trainAction.GetNumberOfTrainsForTypeAndPlayer(it, trainingPlayer);
        }

        return count;
    }

    /// <summary>
    /// Wraps one type in a list so single and batch training share one path.
    /// </summary>
    public bool DoTrain(FItemType trainType, FSquad heroSquad)
    {
        List<FItemType> trainList = new List<FItemType>();
        trainList.Add(trainType);

        return DoTrains(trainList, heroSquad);
    }

    public bool DoTrains(List<FItemType> trainTypes, FSquad heroSquad)
    {
        if (!mSquad.Type.HasTrains())
        {
            return false;
        }
        // only 1 train action at a time unless queued trains are allowed
        if (!mSquad.Type.AllowQueuedTrains && 
            (this.GetActionCountByType(FSquadAction.Types.Train) > 0))
        {
            return false;
        }
        // Research and upgrades block new training even when queued trains are allowed.
        if (IsResearching || IsUpgrading)
        {
            return false;
        }

        FSquadActionTrain action = new FSquadActionTrain();
        action.Initialize(mSquad);
        if (!action.Start(trainTypes, heroSquad))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Unlike DoTrains, this ignores AllowQueuedTrains and HasTrains: any existing Train action
    /// refuses it. InstaTrain and IgnoreCost are set on the new action before Start.
    /// </summary>
    public bool DoHeroTrain(FItemType trainType, FSquad heroSquad, bool instaTrain)
    {
        // only 1 train action at a time
        if (this.GetActionCountByType(FSquadAction.Types.Train) > 0)
        {
            return false;
        }

        List<FItemType> trainList = new List<FItemType>();
        trainList.Add(trainType);

        FSquadActionTrain action = new FSquadActionTrain();
        action.InstaTrain = instaTrain;
        action.IgnoreCost = true;
        action.Initialize(mSquad);
        if (!action.Start(trainList, heroSquad))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Filter order: non-allies, alive, within line of sight, minimum range for immobile squads,
    /// then within leash reach. Immobile squads need the minimum-range pass because they cannot
    /// close distance themselves.
    /// </summary>
    public bool DoSearchAutoAttack()
    {
        if (!mSquad.AutoAttackEnabled)
            return false;

        if (FApp.World == null)
            return false;

        mSearchSquads.Clear();
        FApp.World.GetMapSquads("AutoAttackable", mSearchSquads);

        FilterSquadsByAlliance(mSearchSquads, false);
        FilterSquadsByAlive(mSearchSquads);
        FilterSquadsByDistance(mSearchSquads, mSquad.Type.LOS);
        
        //if can't move
        if(!mSquad.Type.Moveable)
        {
            // minimum check!
            FilterSquadsByMinimumRange(mSearchSquads);
        }

        FilterSquadsByLeash(mSearchSquads);

        if(mSearchSquads.Count <= 0)
            return false;

        FSquad squad = null;
        // The last attacked squad is preferred if it survived the filters. The stored ID is
        // cleared whether or not it was found, so the preference lasts one search.
        if (mSquad.LastAttackedSquadID != -1)
        {
            // found last attacked
            for (int i = 0; i < mSearchSquads.Count; ++i)
            {
                if (mSearchSquads[i].ID == mSquad.LastAttackedSquadID)
                {
                    squad = mSearchSquads[i];
                    break;
                }
            }
            mSquad.LastAttackedSquadID = -1;
        }

        if (squad == null)
        {
            // units will prefer to stay with their builders...
            if (mSquad.Workers.Count > 0)
            {
                bool found = false;
                for(int i = 0; i < mSearchSquads.Count; ++i)
                {
                    if (mSquad.Workers.Contains(mSearchSquads[i]))
                    {
                        found = true;
                        break;
                    }
                }
                
                if (found)
                {
                    for (int i = 0; i < mSearchSquads.Count; ++i)
                    {
                        if (!mSquad.Workers.Contains(mSearchSquads[i]))
                        {
                            mSearchSquads.RemoveAt(i);
                            --i;
                        }
                    }
                }
            }

            // no prev attack find close.
            squad = FindSquadByDistance(mSearchSquads, true);
        }

        if (squad != null)
        {
            // Empty power name, IDs of -1 and autoAttack true make this an automatic work action
            // that later automatic requests may interrupt.
            return DoWork(squad, -1, -1, string.Empty, true);
        }
        return false;
    }

    /// <summary>
    /// Tries unit targets first, then buildings. The previous LastHealedSquadID is used inside
    /// PickBestHealTarget before being reset here, and it is set again only once a heal tool has
    /// been resolved.
    /// </summary>
    public bool DoAutoHeal()
    {
        if (FApp.World == null)
            return false;

        FSquad squad;
        FPowerEntry powerEntry;

        bool didFind = false;
        didFind = PickBestHealTarget("AutoHealable", out squad, out powerEntry);
        if(!didFind)
            didFind = PickBestHealTarget("AutoHealableBuilding", out squad, out powerEntry);

        mSquad.LastHealedSquadID = -1;
        if (didFind && squad != null && powerEntry != null)
        {
            FItemType healToolType = powerEntry.GetToolType(this.mSquad.Player);
            if (healToolType == null)
                return false;

            mSquad.LastHealedSquadID = squad.ID;

            // get num healers:
            float numHealers = 0;
            // Counts units with a heal power, with a floor of 1. Three units of which two can heal
            // give 2, and none gives 1.
            for (int i = 0; i < mSquad.Units.Count; ++i)
            {
                if (mSquad.Units[i].Unit.Type.HasHealPower())
                    ++numHealers;
            }
            numHealers = Mathf.Max(numHealers, 1);

            // When DoHealUnits succeeds, each healer plays "Heal" and faces the target, and the
            // heal timer restarts at the tool's AttackDelay.
            if (squad.DoHealUnits(healToolType, numHealers))
            {
                for (int i = 0; i < mSquad.Units.Count; ++i)
                {
                    FUnit healerUnit = mSquad.Units[i].Unit;
                    if(healerUnit.Type.HasHealPower())
                    {
                        healerUnit.AI.DoPlayAnim(1.0f, "Heal", false, 1, -1, -1);
                        healerUnit.FacePosition(squad.Position);
                    }
                }
        
                mSquad.HealTimer = healToolType.AttackDelay;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches allies within line of sight and leash reach. The last healed squad is kept only
    /// while it is still healable. Otherwise workers are preferred in the same way as in
    /// DoSearchAutoAttack, and the nearest healable squad wins. Returns true only with both a squad
    /// and a power.
    /// </summary>
    public bool PickBestHealTarget(string searchTag, out FSquad targetSquad, out FPowerEntry healPower)
    {
        targetSquad = null;
        healPower = null;

        mSearchSquads.Clear();
        FApp.World.GetMapSquads(searchTag, mSearchSquads);
        
        FilterSquadsByAlliance(mSearchSquads, true);
        FilterSquadsByAlive(mSearchSquads);
        FilterSquadsByDistance(mSearchSquads, mSquad.Type.LOS);
        FilterSquadsByLeash(mSearchSquads);

        if (mSearchSquads.Count <= 0)
            return false;

        if(mSquad.LastHealedSquadID != -1)
        {
            // found last healed
            for(int i = 0; i < mSearchSquads.Count; ++i)
            {
                if(mSearchSquads[i].ID == mSquad.LastHealedSquadID)
                {
                    if (mSquad.CanHealSquad(mSearchSquads[i], out healPower) && healPower != null)
                    {
                        targetSquad = mSearchSquads[i];
                        return true;
                    }
                }
            }
        }

        // heal attacking workers first
        if (mSquad.Workers.Count > 0)
        {
            bool found = false;
            for(int i = 0; i < mSearchSquads.Count; ++i)
            {
                if(mSquad.Workers.Contains(mSearchSquads[i]))
                {
                    found = true;
                    break;
                }
            }

            if(found)
            {
                for(int i = 0; i < mSearchSquads.Count; ++i)
                {
                    if(!mSquad.Workers.Contains(mSearchSquads[i]))
                    {
                        mSearchSquads.RemoveAt(i);
                        --i;
                    }
                }
            }
        }

        targetSquad = FindHealableSquadByDistance(mSearchSquads, true, out healPower);
        return (targetSquad != null && healPower != null);
    }

    public FSquad FindCollectTarget(FItemType overrideTargetType)
    {
        if (FApp.World == null)
            return null;

        mSearchSquads.Clear();
        
        // use override target type
        if (overrideTargetType != null)
        {
            // these are aggregate searches so they are at top
            if (overrideTargetType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache))
            {
                FApp.World.GetMapSquads(mSquad.Player.Civ.CacheType, mSearchSquads);
            }
            else if(FUtil.Valid(overrideTargetType.ResourceSiteType))
            {
                FApp.World.GetMapSquads(overrideTargetType.ResourceSiteType, mSearchSquads);
            }
            else
            {
                FApp.World.GetMapSquads(overrideTargetType.Name, mSearchSquads);
            }
        }
        else // search target types
        {
            List<string> searchedTypes = new List<string>();
            // Collects each distinct TargetType from the units' Collect powers. The searchedTypes
            // check keeps a shared type from being searched twice.
            for(int i = 0; i < mSquad.Units.Count; ++i)
            {
                FPowerEntry collectPower = mSquad.Units[i].Unit.Type.HasPower(FPowerEntry.Actions.Collect, null);
                if(collectPower != null && FUtil.Valid(collectPower.TargetType))
                {
                    bool alreadySearched = false;
                    for(int j = 0; j < searchedTypes.Count; ++j)
                    {
                        if(searchedTypes[j] == collectPower.TargetType)
                        {
                            alreadySearched = true;
                            break;
                        }
                    }

                    if (!alreadySearched)
                    {
                        FApp.World.GetMapSquads(collectPower.TargetType, mSearchSquads);
                        searchedTypes.Add(collectPower.TargetType);
                    }
                }
            }

            // no unique powers... use cache/collectable
            if(searchedTypes.Count == 0)
            {
                FApp.World.GetMapSquads("Cache", mSearchSquads);
                FApp.World.GetMapSquads("Collectable", mSearchSquads);
            }
        }

        // Enemy-owned sites are dropped, and the leash check uses the "Collect" tool's range.
        FilterSquadsByAlive(mSearchSquads);
        FilterSquadsByEnemyAlliance(mSearchSquads, false);
        FilterSquadsByDistance(mSearchSquads, mSquad.Type.LOS);
        FilterSquadsByLeash(mSearchSquads, "Collect");

        if (mSearchSquads.Count <= 0)
        {
            return null;
        }

        FSquad squad = FindCollectableSquadByDistance(mSearchSquads, true);

        return squad;
    }

    /// <summary>
    /// Also gated by AutoAttackEnabled. It takes a fresh command ID from the world, so the
    /// resulting collect counts as commanded and automatic (-1) stops cannot interrupt it.
    /// </summary>
    public bool DoAutoCollect()
    {
        if (!mSquad.AutoAttackEnabled)
            return false;

        FSquad collectSquad = FindCollectTarget(mSquad.CollectTargetType);
        if(collectSquad != null)
        {
            int rID = -1;
            return DoCollect(collectSquad, -1, FApp.World.GetNextCommandID(), out rID);
        }
        return false;
    }

    public FItemType GetCollectingItemType()
    {
        // Includes collect actions nested inside other actions, because the lookup counts children
        // by default.
        FSquadActionCollect action = GetActionByType(FSquadAction.Types.Collect) as FSquadActionCollect;
        if (action == null)
            return null;

        return action.CollectTargetType;
    }

    public int GetCollectingResourceID()
    {
        FSquadActionCollect action = GetActionByType(FSquadAction.Types.Collect) as FSquadActionCollect;
        if(action == null)
            return -1;

        return action.ResourceID;
    }

    /// <summary>
    /// Unlike the other searches, this measures a fixed radius from the squad and applies no leash
    /// or alliance filter.
    /// </summary>
    public FSquad FindHerdTarget()
    {
        if (FApp.World == null)
            return null;

        mSearchSquads.Clear();
        FApp.World.GetMapSquads("HerdDestination", mSearchSquads);

        FilterSquadsByAlive(mSearchSquads);
        FilterSquadsByDistance(mSearchSquads, 7.5f); // 3 x 3 - 1

        if (mSearchSquads.Count <= 0)
            return null;

        FSquad squad = FindSquadByDistance(mSearchSquads, true);
        if (squad != null)
            return squad;

        return null;
    }

    /// <summary>
    /// Reacts only while idle and with auto attack on. The worker must be within both leash reach
    /// (measured from the squad here, not the leash point) and line of sight, and be attackable.
    /// The stop is forced, so it needs no stop permission.
    /// </summary>
    public void NotifyWorker(FSquad workerSquad)
    {
        if (workerSquad == null)
            return;

        if (!IsIdle)
            return;

        if (mSquad.CanAttack() && mSquad.AutoAttackEnabled)
        {
            float distance = (float)mSquad.DistanceToSquad(workerSquad);
            float range = mSquad.CalculateRangeForTarget(workerSquad);

            if ((distance > (mSquad.Type.LeashDistance + range)) ||
                distance > mSquad.Type.LOS)
                return;

            if (!workerSquad.IsAttackableType())
                return;

            DoStop(true, -1);
            DoWork(workerSquad, -1, -1, string.Empty, true);
            return;

        }
    }

    /// <summary>
    /// Records the hit time and always reports the hit to the player exactly once per call. The
    /// flag is true only when a counterattack starts, and fleeing is reported as false.
    /// </summary>
    public void DamageTaken(FSquad attackingSquad)
    {
        if (mSquad == null || mSquad.Player == null)
            return;

        if (attackingSquad == null)
            return;

        FSquadAction containerAction = GetControlAction();
        LastDamageTime = FApp.World.GameTime;

        // A busy human-owned squad never reacts on its own. A busy AI squad keeps a commanded
        // non-work action, and a commanded work against a non-building. A commanded work against a
        // building falls through to the counterattack.
        if (!IsIdle)
        {
            if (mSquad.Player.IsHuman)
            {
                mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                return;
            }
            else
            {
                if (containerAction != null)
                {
                    if (containerAction.CommandID >= 0) // command work
                    {
                        if(containerAction.Type != FSquadAction.Types.Work)
                        {
                            mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                            return;
                        }
                        else if(containerAction.TargetSquad != null)
                        {
                            // AI doing command... we allow it to attack units
                            if(!containerAction.TargetSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
                            {
                                mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // For an automatic control action, a squad already targeting its attacker,
                        // or an action that sets PreventsDamageResponse, stays as it is.
                        if (containerAction.TargetSquad == attackingSquad)
                        {
                            mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                            return;
                        }
                        else if (containerAction.PreventsDamageResponse)
                        {
                            mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                            return;
                        }
                    }
                }
            }
        }

        // do not interrupt commands or multiple work!
        if (mSquad.CanAttack())
        {
            // The counterattack needs an enemy or neutral attacker within LeashDistance plus range
            // of the squad, and an attackable type. The stop is forced so the attack replaces
            // whatever was running.
            if (mSquad.Player.IsEnemy(attackingSquad.Player.ID) ||
                mSquad.Player.IsNeutral(attackingSquad.Player.ID))
            {
                if (mSquad.AutoAttackEnabled)
                {
                    float distance = (float)mSquad.DistanceToSquad(attackingSquad);
                    float range = mSquad.CalculateRangeForTarget(attackingSquad);

                    if (distance > (mSquad.Type.LeashDistance + range))
                    {
                        mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                        return;
                    }

                    // cant attack it!
                    if (!attackingSquad.IsAttackableType())
                    {
                        mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
                        return;
                    }

                    DoStop(true, -1);
                    DoWork(attackingSquad, -1, -1, string.Empty, true);

                    mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, true);
                    return;
                }
            }
        }

        mSquad.Player.NotifyDamageTaken(mSquad, attackingSquad, false);
        // Flees 10 units straight away from the attacker on the ground plane. With the squad at
        // the origin and the attacker at (3,0,4), the direction is (-0.6,0,-0.8) and the goal is
        // (-6,0,-8). Equal horizontal positions normalize to a zero vector, so the goal becomes
        // the squad's own position.
        if (mSquad.CanWander())
        {
            Vector3 p = mSquad.Position - attackingSquad.Position;
            p.y = 0;
            p.Normalize();
            p *= 10; // 10m away
            p += mSquad.Position;

            DoStop(true, -1);
            DoMove(p, -1, 0, FSquadAction.MoveTypes.Run);
        }
    }

    /// <summary>
    /// Like DoAutoGather and DoAutoBird, this adds the action without stopping anything.
    /// FirstUpdate starts it.
    /// </summary>
    public bool DoAutoFarm()
    {
        FSquadActionFarm action = new FSquadActionFarm();
        action.Initialize(mSquad);
        if (!action.Start())
            return false;

        AddAction(action);
        return true;
    }

    public bool DoAutoBird()
    {
        FSquadActionBird action = new FSquadActionBird();
        action.Initialize(mSquad);
        if (!action.Start())
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Moves a fixed FSquadActionCharge.cChargeDistance along the flattened direction. A direction
    /// of (3,5,4) and a distance of 6 give (0.6,0,0.8)·6 = (3.6,0,4.8) added to the position. A
    /// zero direction leaves the target at the current position.
    /// </summary>
    public bool DoCharge(Vector3 direction, 
                         int commandID, 
                         string unitPowerName)
    {
        if (!mSquad.Moveable)
            return false;

        // stop current action
        if (!DoStop(false, commandID))
            return false;

        Vector3 to = mSquad.Position;
        Vector3 dir = direction;
        dir.y = 0;
        dir.Normalize();

        float cDist = FSquadActionCharge.cChargeDistance;
        dir.Scale(new Vector3(cDist, 0, cDist));
        to = to + dir;

        FSquadActionCharge action = new FSquadActionCharge();
        action.Initialize(mSquad);
        action.CommandID = commandID;
        if (!action.Start(null, to, unitPowerName))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// The forced stop overrides commanded actions, but an unmovable squad is refused before
    /// anything is stopped.
    /// </summary>
    public bool DoStun(float duration,
                       bool knockback,
                       Vector3 knockbackDir,
                       int commandID)
    {

        if (!mSquad.Moveable)
            return false;

        // stop current action
        if (!DoStop(true, commandID))
            return false;

        FSquadActionStun action = new FSquadActionStun();
        action.Initialize(mSquad);
        action.CommandID = commandID;
        if (!action.Start(duration, knockback, knockbackDir))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// The forced stop cannot fail, so this always returns true. Rooting is handed to the squad's
    /// units and no action is added.
    /// </summary>
    public bool DoRoot(float duration, int commandID)
    {
        // stop current action
        if (!DoStop(true, commandID))
            return false;

        mSquad.DoRootUnits(duration, commandID);
        return true;
    }

    /// <summary>
    /// Uses a normal, non-forced stop, so a commanded action refuses an animation requested with a
    /// negative command ID.
    /// </summary>
    public bool DoPlayAnim(float duration, string animName, int squadCommandID, int commandID, bool holdOrLoopAtEnd = false)
    {
        // stop current action
        if (!DoStop(false, commandID))
            return false;

        FSquadActionPlayAnim action = new FSquadActionPlayAnim();
        action.Initialize(mSquad);
        action.SquadCommandID = squadCommandID;
        action.CommandID = commandID;
        if (!action.Start(duration, animName, holdOrLoopAtEnd))
            return false;

        AddAction(action);
        return true;
    }

    /// <summary>
    /// Adds up NumberTrainItems across train actions. The action whose ID matches ignoreActionID is
    /// left out of the sum.
    /// </summary>
    public int GetNumberTrainingItems(int ignoreActionID)
    {
        int active = 0;
        for (int i = 0; i < mActions.Count; ++i)
        {
            FSquadActionTrain action = mActions[i] as FSquadActionTrain;
            if (action == null)
                continue;

            if (action.ID == ignoreActionID)
                continue;

            active += action.NumberTrainItems;
        }

        return active;
    }

    /// <summary>
    /// Stun tools need a Stunnable target, and squad-power tools cannot target buildings. Any other
    /// non-null pair passes.
    /// </summary>
    public bool CanDoAttack(FSquad targetSquad, FItemType primaryItem)
    {
        if (targetSquad == null)
            return false;

        if (primaryItem == null)
            return false;

        if(primaryItem.DoesStun && 
            !targetSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Stunnable))
        {
            return false;
        }

        if(primaryItem.SquadPowerTool && 
           targetSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
        {
            return false;
        }

        return true;
    }

    public bool CanUseSquadPower()
    {
        if (FApp.World == null)
            return false;

        // Elapsed time since the last use is compared with the randomised cooldown. A last use at
        // 100 with a timer of 12 allows the next use from 112.
        float gameTime = FApp.World.GameTime - LastSquadPowerTime;
        if (gameTime < NextSquadPowerTimer)
            return false;

        return true;
    }

    public void TrackSquadPowerUse(FPowerEntry p)
    {
        if (FApp.World == null)
            return;

        if (p == null)
            return;

        // The next cooldown is the tool's Cooldown times a factor from RangeFloat(1.1, 1.3). A
        // factor of 1.2 turns a cooldown of 10 into 12.
        FItemType tool = p.GetToolType(this.mSquad.Player);

        LastSquadPowerTime = FApp.World.GameTime;
        NextSquadPowerTimer = tool.Cooldown * FApp.World.Random.RangeFloat(1.1f, 1.3f);
    }

    // replaces a pending target in the control action chain... useful for replacing a target after
    //  a unit death caused a make site to be hopped to.
    public void ReplaceTarget(FSquad oldTarget, FSquad newTarget)
    {
        if (oldTarget == null || newTarget == null)
            return;

        FSquadAction containerAction = GetControlAction();
        // Only the control action's direct target is compared and swapped.
        if (containerAction != null && containerAction.TargetSquad == oldTarget)
        {
            containerAction.ChangeTarget(newTarget);
        }
    }

    /// <summary>
    /// Maps the requested building to the matching corrupted construction site. Names not listed
    /// fall back to the generic build site. The out value is always assigned, and the result says
    /// whether the player could resolve it.
    /// </summary>
    protected bool GetCorruptedBuildingItemType(FItemType newItemType, FPlayer player, out FItemType newIT)
    {
        switch (newItemType.Name)
        {
        case "SquadForge":
            newIT = player.GetItemType("CorruptedSquadControlPointConstruction");
            break;
        case "SquadCorruptedRange":
            newIT = player.GetItemType("CorruptedSquadRangeSiteConstruction");
            break;
        case "SquadCorruptedTower1":
        case "SquadCorruptedTowerMagic":
        case "SquadCorruptedFireTower":
            newIT = player.GetItemType("CorruptedSquadTowerSiteConstruction");
            break;
        case "SquadFarmSouls":
            newIT = player.GetItemType("CorruptedSquadGraveyardSiteConstruction");
            break;
        case "SquadSpire":
            newIT = player.GetItemType("CorruptedSquadControlPointConstruction");
            break;
        case "SquadFarmPower":
            newIT = player.GetItemType("CorruptedSquadShrineSiteConstruction");
            break;
        default:
            newIT = player.GetItemType("SquadBuildSiteConstruction");
            break;
        }
        return (newIT != null);
    }

    /// <summary>
    /// Realm counterpart of the corrupted mapping, with the same generic fallback and the same
    /// result meaning.
    /// </summary>
    protected bool GetRealmBuildingItemType(FItemType newItemType, FPlayer player, out FItemType newIT)
    {
        switch (newItemType.Name)
        {
        case "SquadBarracks":
            newIT = player.GetItemType("RealmSquadBarracksSiteConstruction");
            break;
        case "SquadCastle":
            newIT = player.GetItemType("RealmSquadControlPointConstruction");
            break;
        case "SquadTower":
        case "SquadCatapultTower":
        case "SquadFreezeTower":
            newIT = player.GetItemType("RealmSquadTowerSiteConstruction");
            break;
        case "SquadFarmFood":
            newIT = player.GetItemType("RealmSquadFarmSiteConstruction");
            break;
        case "SquadFarmWood":
            newIT = player.GetItemType("RealmSquadSawMillSiteConstruction");
            break;
        case "SquadFarmStone":
            newIT = player.GetItemType("RealmSquadQuarrySiteConstruction");
            break;
        case "SquadShrine":
        case "SquadSanctum":
            newIT = player.GetItemType("RealmSquadShrineSiteConstruction");
            break;
        default:
            newIT = player.GetItemType("SquadBuildSiteConstruction");
            break;
        }
        return (newIT != null);
    }

    /// <summary>
    /// Returns the research of the first researching train action in list order, or null when none
    /// is researching.
    /// </summary>
    public FResearch GetFirstActiveResearch()
    {
        for (int i = 0; i < mActions.Count; ++i)
        {
            FSquadActionTrain tra = mActions[i] as FSquadActionTrain;
            if ((tra != null) && tra.IsResearching)
                return tra.ResearchType;
        }

        return null;
    }
}
