/*
 * Runs a squad's resource-gathering job as a small state machine. Start checks the site and
 * registers the squad as a worker. SetState moves the squad to a reserved slot around the site, or
 * straight to the site, through a child move action. Update then either drains the site over time
 * or loots a cache, hands the carried resources to the player through DoDropOff, and looks for
 * another site when the current one dies or runs out. The site's farm action is told when
 * collecting starts and stops. Release undoes every registration, and the same reserve range is
 * used for reserving and unreserving.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSquadActionCollect : FSquadAction
{
    /// <summary>
    /// Index of the resource this site yields, read from the site in Start; -1 until then.
    /// </summary>
    protected int mResourceID = -1;
    /// <summary>
    /// Current site; the squad is added to its worker list while it is set, and it is also used for
    /// the farm notifications and the targeting marker.
    /// </summary>
    protected FSquad mCollectSiteTarget = null;
    /// <summary>
    /// Child action that walks the squad to the site; only alive during MoveToCollectSite and
    /// released on every state change away from it.
    /// </summary>
    protected FSquadActionMove mMoveAction;

    public enum States
    {
        None,
        MoveToCollectSite,
        Collect,
        FindNewCollectSite,
        Fail,
        Success,
    }

    protected States mState = States.None;
    protected float mRange;
    protected FSquadAction.MoveTypes mMoveType;
    protected FResourceBucket mDropOffResources = new FResourceBucket();
    protected GameObject mGatherPath = null;
    /// <summary>
    /// Last AttackTagFiredCount seen on the units' play-anim actions, so that only a new tag
    /// triggers the farm's harvest animation.
    /// </summary>
    protected int mAttackTagCounter = 0;

    /// <summary>
    /// Index of the slot reserved around the site, or -1 when none is held; it must be unreserved
    /// with the same range it was reserved with.
    /// </summary>
    protected int mReservedSurroundIndex = -1;
	
    private const float cDropOffThresholdSeconds = 3f; // amount of waiting till dropoff


    public FSquadActionCollect() : base(FSquadAction.Types.Collect)
    {
    }

    public States State
    {
        get { return mState; }
    }

    /// <summary>
    /// Undoes what Start and SetState set up: releases the move, frees the slot, drops everything
    /// carried without the flyoff, leaves the worker list, stops the farm and clears the path
    /// marker.
    /// </summary>
    public override void Release()
    {
        base.Release();
        if (mMoveAction != null)
        {
            mMoveAction.Release();
            mMoveAction = null;
        }

        // The slot is released before DoDropOff and RemoveWorker while mCollectSiteTarget is still
        // set.
        if (mReservedSurroundIndex >= 0 && mCollectSiteTarget != null)
        {
            mCollectSiteTarget.UnreserveSurroundOffset(GetSurroundPosRange(), mReservedSurroundIndex);
        }
        mReservedSurroundIndex = -1;

        DoDropOff(true, false);
        if (mCollectSiteTarget != null)
        {
            mCollectSiteTarget.RemoveWorker(mSquad);
        }
        
        NotifyCollectStopped();
        ClearGatherPath();
        mAttackTagCounter = 0;
    }

    /// <summary>
    /// Only the child move action is exposed; any other type, or no move in progress, gives null,
    /// and countChild is not used.
    /// </summary>
    public override FSquadAction HasAction(FSquadAction.Types t, bool countChild = true)
    {
        if (mMoveAction != null && t == mMoveAction.Type)
            return mMoveAction;
        return null;
    }

    public FItemType CollectTargetType
    {
        get
        {
            // Throws if no site has been set, as it reads the site without a null check.
            return mCollectSiteTarget.Type;
        }
    }

    public int ResourceID
    {
        get { return mResourceID; }
    }

    /// <summary>
    /// Each failed check returns false before any field changes. The checks reject a site the squad
    /// can't collect, a site that is neither cache nor collection site, one owned by an enemy, one
    /// that already has other workers, and one with guardians.
    /// </summary>
    public bool Start(FSquad collectSiteTarget, float range, FSquadAction.MoveTypes moveType)
    {
        if (collectSiteTarget == null)
        {
            return false;
        }

        if (!mSquad.CanCollect(collectSiteTarget.Type))
        {
            return false;
        }

        if (FApp.World == null)
        {
            return false;
        }

        if (collectSiteTarget == null)
        {
            return false;
        }

        if (!((collectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache)) ||
            (collectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite))))
        {
            return false;
        }

        if (mSquad.Player.IsEnemy(collectSiteTarget.PlayerID))
        {
            return false;
        }

        if (FApp.World.DoesCollectionSiteHaveWorkers(collectSiteTarget, mSquad))
        {
            return false;
        }
            
        if(collectSiteTarget.HasGuardians)
        {
            return false;
        }


        // From here the squad is registered as a worker even if the move below fails to start.
        mActive = true;

        mCollectSiteTarget = collectSiteTarget;
        if(mCollectSiteTarget != null)
        {
            mResourceID = mCollectSiteTarget.GetCollectionResourceID();
            mCollectSiteTarget.AddWorker(mSquad);
        }
        mRange = range;
        mMoveType = moveType;

        mReservedSurroundIndex = -1;
        bool success = SetState(States.MoveToCollectSite);
        if (success)
        {
            // The site type is stored on the squad so FindNewCollectSite can later ask the AI for
            // another site of the same type.
            mSquad.CollectTargetType = collectSiteTarget.Type;
        }
        mAttackTagCounter = 0;
        return success;
    }

    /// <summary>
    /// Only reports the site while heading to it or collecting, so ValidateMoveToTarget fails in
    /// every other state.
    /// </summary>
    public override FSquad TargetSquad
    {
        get
        {
            if (mState == States.MoveToCollectSite || mState == States.Collect)
                return mCollectSiteTarget;
            return null;
        }   
    }

    public override void ChangeTarget(FSquad newTarget)
    {
        if (mState == States.MoveToCollectSite || mState == States.Collect)
            mCollectSiteTarget = newTarget;
    }

    /// <summary>
    /// Returns false when the state could not be entered, and mState then keeps its old value.
    /// FindNewCollectSite returns early, so mState becomes whatever its nested SetState call chose.
    /// </summary>
    protected bool SetState(States newState)
    {
        switch (newState)
        {
            case States.MoveToCollectSite:
                {
                    // Walking away from the site ends any farm growth this squad started.
                    NotifyCollectStopped();

                    FSquad target = mCollectSiteTarget;
                    if (target == null)
                    {
                        return false;
                    }

                    if (!mSquad.Type.Moveable)
                    {
                        return false;
                    }

                    if (mMoveAction != null)
                    {
                        mMoveAction.Release();
                        mMoveAction = null;
                    }
                    Vector3 directionVector = Vector3.zero;
                    if (target != null)
                    {
                        int index = -1;
                        // A held slot means this is a retry after a failed surround move, so the
                        // slot is given up and the code below falls back to moving toward the site
                        // itself within mRange.
                        if (mReservedSurroundIndex >= 0)
                        {
                            target.UnreserveSurroundOffset(GetSurroundPosRange(), mReservedSurroundIndex);
                            mReservedSurroundIndex = -1;
                        }
                        else
                        {
                            float mySquadRadius = mSquad.GetObstructionRadius();
                            // if reserving closest open spot succeeds - use it
                            if (target.ReserveClosestSurroundOffset(mSquad.Position, GetSurroundPosRange(), mySquadRadius, true, ref directionVector, ref index))
                            {
                                mReservedSurroundIndex = index;
                            }
                            // if that failed try the plain odometer reservation - next guy in line
                            else if (target.ReserveClosestSurroundOffset(mSquad.Position, GetSurroundPosRange(), mySquadRadius, false, ref directionVector, ref index))
                            {
                                mReservedSurroundIndex = index;
                            }
                        }
                    }

                    FSquadActionMove moveAction = new FSquadActionMove();
                    moveAction.Initialize(mSquad);
                    moveAction.CommandID = mCommandID;
                    moveAction.ShowEndMoveMarker = false;
                        
                    if (mReservedSurroundIndex >= 0)
                    {
                        moveAction.SurroundPositionMove = true;
                        // With a slot, the move goes to the vector filled in by the reservation
                        // instead of following the target squad.
                        if (!moveAction.Start(null, directionVector, 0.1f, mMoveType))
                        {
                            return false;
                        }
                    }
                    else if (!moveAction.Start(target, mRange, mMoveType))
                    {
                        return false;
                    }
                    // Stored only on success, so a failed start leaves mMoveAction null and Update
                    // has nothing to advance.
                    mMoveAction = moveAction;
                }
                break;

            case States.Collect:
                {
                    if (mMoveAction != null)
                    {
                        mMoveAction.Release();
                        mMoveAction = null;
                    }

                    // Called after the move is released so the farm starts growing only once the
                    // squad is in place.
                    NotifyCollectStarted();
                  
                    FItemType collectionSiteType = null;
                    if (mCollectSiteTarget != null)
                    {
                        collectionSiteType = mCollectSiteTarget.Type;
                    }

                    // The collect animation is keyed to the site type so different sites can play
                    // different clips.
                    mSquad.DoUnitsPlayAnimForPower(-1f, "Collect", collectionSiteType, true, 1f, mCommandID, mID);

                    // - face collection site
                    if (mCollectSiteTarget != null)
                    {
                        for (int i = 0; i < mSquad.Units.Count; ++i)
                        {
                            FUnit unit = mSquad.Units[i].Unit;
                            if (unit != null)
                            {
                                unit.FacePosition(mCollectSiteTarget.Position);
                            }
                        }
                    }

                    if (mCollectSiteTarget != null)
                    {
                        // Critter spawning is delegated to the site, which is told which squad is
                        // collecting.
                        mCollectSiteTarget.SpawnCritters(mSquad);
                    }
                }
                break;

            case States.FindNewCollectSite:
                {
                    // Returns false with the state left as it was. Update then retries every frame
                    // while the old target stays dead.
                    if (!mSquad.AutoAttackEnabled)
                    {
                        return false;
                    }

                    // Searches for a site of the type stored in Start; when none is found, the job
                    // ends as a Success rather than a Failure.
                    FSquad target = mSquad.AI.FindCollectTarget(mSquad.CollectTargetType);
                    if (target != null)
                    {
                        if (mCollectSiteTarget != null)
                        {
                            // The old site is released before the new one is checked, so a
                            // rejected new site still leaves the squad free of the old one.
                            mCollectSiteTarget.RemoveWorker(mSquad);
                            if (mReservedSurroundIndex >= 0)
                            {
                                mCollectSiteTarget.UnreserveSurroundOffset(GetSurroundPosRange(), mReservedSurroundIndex);
                            }
                        }
                        mReservedSurroundIndex = -1;

                        NotifyCollectStopped();

                        // A site that already has other workers is not shared, and the action
                        // fails outright instead of searching again.
                        if (FApp.World.DoesCollectionSiteHaveWorkers(target, mSquad))
                        {
                            SetState(States.Fail);
                            return false;
                        }

                        mCollectSiteTarget = target;

                        if (mCollectSiteTarget != null)
                        {
                            mCollectSiteTarget.AddWorker(mSquad);
                        }

                        if (!SetState(States.MoveToCollectSite))
                        {
                            SetState(States.Fail);
                        }
                    }
                    else
                    {
                        SetState(States.Success);
                    }
                }
                // mState is not overwritten here, because the nested SetState calls have already
                // set it.
                return true;

            case States.Fail:
                {
                    // Both end states idle the units and record mResult; neither releases the
                    // site, which is left to Release.
                    mSquad.DoIdleUnits();
                    mResult = Results.Failure;
                }
                break;

            case States.Success:
                {
                    mSquad.DoIdleUnits();
                    mResult = Results.Success;
                }
                break;
        }

        mState = newState;

        return true;
    }

    /// <summary>
    /// Runs one frame. A dead site during the move or the collect sends the squad to find a new
    /// one; a cache is looted in a single frame; a collection site is drained over time.
    /// </summary>
    public override void Update(float deltaTime)
    {
        if (IsComplete)
        {
            return;
        }

        switch (mState)
        {
            case States.MoveToCollectSite:
                if (!IsTargetAlive(mCollectSiteTarget))
                {
                    SetState(States.FindNewCollectSite);
                    return;
                }
                UpdateMove(deltaTime);
                break;

            case States.Collect:
                if (!IsTargetAlive(mCollectSiteTarget))
                {
                    SetState(States.FindNewCollectSite);
                    return;
                }
                if ((mCollectSiteTarget != null) && 
                    (mCollectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache)))
                {
                    // Caches are emptied in one go: loot is rolled, the whole load is dropped with
                    // the flyoff, and the squad looks for the next site.
                    DoCollectFromCache();
                    DoDropOff(true, true);
                    SetState(States.FindNewCollectSite);
                    return;
                }
                else if ((mCollectSiteTarget != null) && 
                         (mCollectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite)))
                {
                    UpdateCollect(deltaTime);
                }
                else
                {
                    // A site that is neither cache nor collection site ends the action as a
                    // failure.
                    SetState(States.Fail);
                }
                break;
        }

        // Update path
        if ((mCollectSiteTarget == null) || (mSquad == null) || (mSquad.Selected == false) || (UpdateGatherPath() == false))
        {
            // The targeting marker and path are kept only while a site exists, the squad is
            // selected and UpdateGatherPath succeeds.
            ClearGatherPath();
        }
    }

    protected void UpdateMove(float deltaTime)
    {
        // check if we are already at our goal positon and skip the move state as long as its still a valid target
        bool currentTargetValid = ValidateMoveToTarget();
        // Skipping ahead is only allowed without a held slot. A squad with a slot keeps walking
        // until its move succeeds, even if it is already within mRange.
        if(currentTargetValid && mReservedSurroundIndex < 0)
        {
            SetState(States.Collect);
            return;
        }

        if (mMoveAction != null)
        {
            mMoveAction.Update(deltaTime);
            if (mMoveAction.IsSuccess)
            {
                SetState(States.Collect);
            }
            else if (mMoveAction.IsFailed)
            {
                // A failed slot move gets one retry: SetState drops the slot and moves straight at
                // the site, and if that move also fails the action ends with Fail.
                if(mReservedSurroundIndex >= 0)
                {
                    if (!SetState(States.MoveToCollectSite))
                    {
                        SetState(States.Fail);
                    }
                }
                else
                {
                    SetState(States.Fail);
                }

            }
        }
    }

    /// <summary>
    /// Moves resources from the site into the squad at a per-second rate per resource slot. The
    /// squad type's infinite rate is used on infinite sites and its normal rate otherwise, and the
    /// rate defaults to 1 when the table is missing.
    /// </summary>
    protected void UpdateCollect(float deltaTime)
    {
        FPlayer player = mSquad.Player;

        if (player == null)
        {
            return;
        }

        FResourceBucket squadResourceCapacity = mSquad.Type.ResourceCapacity;
        if (squadResourceCapacity == null)
        {
            SetState(States.Fail);
            return;
        }
        
        FResourceBucket resources = null;
        bool infinite = false;
        if (mCollectSiteTarget != null)
        {
            resources = mCollectSiteTarget.Resources;
            infinite = mCollectSiteTarget.Type.InfiniteResources;
        }
        
        if (resources == null)
        {
            SetState(States.Fail);
            return;
        }

        // Stays true only if every slot has either nothing left at the site or a rate near zero.
        // It is measured before this frame's withdrawal, so a site drained this frame counts as
        // empty on the next update.
        bool siteEmpty = true;
        for (int i = 0; i < resources.NumberResources; i++)
        {
            float generationRate = 1.0f;
            float infiniteGenerationRate = 1.0f;
            if (mSquad.Type.InfiniteResourceGenerationRate != null)
            {
                infiniteGenerationRate = mSquad.Type.InfiniteResourceGenerationRate.GetAmount(i);
            }
            if (mSquad.Type.ResourceGenerationRate != null)
            {
                generationRate = mSquad.Type.ResourceGenerationRate.GetAmount(i);
            }
            float activeGenerationAmount = 0;
            if (infinite)
            {
                activeGenerationAmount = infiniteGenerationRate;
            }
            else
            {
                activeGenerationAmount = generationRate;
            }

            // verify site has resources to give anything to us
            float siteAvailableAmount = resources.GetAmount(i);

            // is the site still resourceful
            if ((siteAvailableAmount > FUtil.Epsilon) && 
                (activeGenerationAmount > FUtil.Epsilon))
            {
                siteEmpty = false;
            }

            // calculate how much to increase the resources by
            if (activeGenerationAmount < FUtil.Epsilon)
            {
                continue;
            }
            // Example: a rate of 2 with a deltaTime of 0.5 asks for 1, but a site holding 0.4
            // gives only 0.4.
            float resourceGain = activeGenerationAmount * deltaTime;
            if (siteAvailableAmount < resourceGain)
            {
                resourceGain = siteAvailableAmount;
            }
            if (resourceGain < FUtil.Epsilon)
            {
                continue;
            }

            // get our current amount of resource
            float squadMyResourceAmount = mSquad.GetResources(i);
            // Adjust squad amount by resourceGain
            mSquad.SetResources(i, squadMyResourceAmount + resourceGain);

            // Adjust site amount by the amount we actually got
            float newMyResourceAmount = mSquad.GetResources(i);
            // The squad's value is read back after the set, so the site loses only what the squad
            // actually kept. Infinite sites never lose anything.
            float actualResourceGain = newMyResourceAmount - squadMyResourceAmount;
            if (!infinite)
            {
                float newAmount = resources.GetAmount(i) - actualResourceGain;
                resources.SetAmount(i, newAmount);
            }
        }

        // HACK -- play residentSquads attack on harvest
        if (mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad) && mCollectSiteTarget != null && !mCollectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache))
        {
            // Set when any unit's play-anim action has fired a new attack tag since the last
            // check, so each swing can trigger one harvest animation on the farm.
            bool needHookTag = false;
            for (int i = 0; i < mSquad.Units.Count; ++i)
            {
                FUnitActionPlayAnim playAction = mSquad.Units[i].Unit.AI.GetActionByType(FUnitAction.Types.PlayAnim) as FUnitActionPlayAnim;
                if (playAction != null && playAction.AttackTagFiredCount != mAttackTagCounter)
                {
                    needHookTag = true;
                    mAttackTagCounter = playAction.AttackTagFiredCount;
                }
            }

            FSquadActionFarm farmAction = mCollectSiteTarget.AI.GetActionByType(FSquadAction.Types.Farm, 0, true) as FSquadActionFarm;

            if (farmAction != null && needHookTag)
            {
                farmAction.PlayHarvestAnimation();
            }
        }
        
        // An empty finite site has its units killed, the squad looks for another site, and
        // everything carried is dropped. Otherwise only the amounts above the threshold are
        // dropped.
        if (siteEmpty && !infinite)
        {
            mCollectSiteTarget.KillUnits(null, null);
            SetState(States.FindNewCollectSite);
            DoDropOff(true, true);
        }
        else
        {
            DoDropOff(false, true);
		}
    }

    /// <summary>
    /// True only when the site is still the reported target, is alive and not dying, and lies
    /// within mRange of the squad.
    /// </summary>
    protected bool ValidateMoveToTarget()
    {
        FSquad target = TargetSquad;

        if (target == null)
        {
            return false;
        }

        if (target != null)
        {
            if ((target.Dying == true) || 
                (target.Alive == false))
            {
                return false;
            }
        }

        float distance = mSquad.DistanceToSquad(target);
        if (distance > mRange)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Null, dying and dead targets all count as not alive.
    /// </summary>
    protected bool IsTargetAlive(FSquad target)
    {
        if (target == null)
        {
            return false;
        }

        if (target != null)
        {
            if ((target.Dying == true) || 
                (target.Alive == false))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rolls the cache's loot table for the player. Each resource item adds exactly 1 to the
    /// squad's carried amount of that resource, and each placeable squad item is spawned at the
    /// cache for the player. The cache is then flagged as looted and killed.
    /// </summary>
    protected void DoCollectFromCache()
    {
        FPlayer player = mSquad.Player;
        if (player == null)
        {
            return;
        }

        if ((mCollectSiteTarget == null) || (!mCollectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache)))
        {
            return;
        }

        if (mSquad == null)
        {
            return;
        }

        if (FUtil.Valid(mCollectSiteTarget.Type.LootTable))
        {
            List<FItemType> items = FApp.ItemTypeManager.RollItems(player, FApp.LootTableManager.GetLootTable(mCollectSiteTarget.Type.LootTable));
            if (items == null)
            {
                // A null roll returns before the cache is killed or flagged, so the cache stays
                // alive.
                return;
            }

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].IsResource)
                {
                    int resourceID = FApp.ResourceManager.GetID(items[i].Resource);
                    float oldResourceAmount = mSquad.GetResources(resourceID);
                    mSquad.SetResources(resourceID, oldResourceAmount + 1);
                }
                else if ((items[i].Placeable) && (items[i].IsSquad) && (FApp.World != null))
                {
                    FApp.World.CreateSquad(items[i], mCollectSiteTarget.Position, player);
                }
            }
        }

        // Reached also when the cache has no valid loot table, so such a cache is still killed
        // with nothing given.
        mCollectSiteTarget.SpawnedLoot = true;
        mCollectSiteTarget.Kill(player);
        ClearGatherPath();
    }

    /// <summary>
    /// Moves carried resources from the squad to the player. With dropOffAllResources false, a
    /// resource is only moved once the squad holds at least three seconds' worth at its gather
    /// rate; showFlyoff adds HUD flyoffs for the controlling player.
    /// </summary>
    protected void DoDropOff(bool dropOffAllResources, bool showFlyoff)
    {
        if (mSquad == null)
        {
            return;
        }

        FPlayer player = mSquad.Player;
        if (player == null)
        {
            return;
        }

        if (mSquad.Resources == null)
        {
            return;
        }

        bool siteInfinite = false;
        if (mCollectSiteTarget != null)
        {
            siteInfinite = mCollectSiteTarget.Type.InfiniteResources;
        }
        
        // The bucket is reused between calls, so it is cleared first to hold only this drop.
        mDropOffResources.ClearAmounts();
        for (int i = 0; i < mSquad.Resources.NumberResources; i++)
        {
            int resourceID = i;
            float resourceAmount = mSquad.Resources.GetAmount(resourceID);

            bool dropResource = true;
            if (!dropOffAllResources)
            {
                float resourceGenerationRate = 1.0f;

                if ((siteInfinite) && (mSquad.Type.InfiniteResourceGenerationRate != null))
                {
                    resourceGenerationRate = mSquad.Type.InfiniteResourceGenerationRate.GetAmount(resourceID);
                }
                else if (mSquad.Type.ResourceGenerationRate != null)
                {
                    resourceGenerationRate = mSquad.Type.ResourceGenerationRate.GetAmount(resourceID);
                }
                // Example: a rate of 2 per second gives a threshold of 6, so a squad carrying 5
                // keeps it and one carrying 6 drops all 6.
                float minDropOffAmount = (resourceGenerationRate * cDropOffThresholdSeconds);
                if (resourceAmount < minDropOffAmount)
                {
                    dropResource = false;
                }
            }

            if(dropResource)
            {
                mDropOffResources.AdjustAmount(resourceID, resourceAmount);
                // Whatever is moved is zeroed on the squad, so the same amount can't be handed
                // over twice.
                mSquad.Resources.SetAmount(resourceID, 0);            
            }
        }

        int x = 0;
        for (int i = 0; i < mDropOffResources.GetNumberNonZeroResources(); i++)
        {
            int resourceID;
            float amount;
            mDropOffResources.GetNonZeroResource(i, out resourceID, out amount);
            
            // The player is credited with the raw amount, while the flyoff label shows that amount
            // scaled by the player's ResourceHandicap and rounded down.
            player.AdjustResourceAmount(resourceID, amount, true);

            if (showFlyoff && player == FApp.World.ControlPlayer &&
                mCollectSiteTarget != null)
            {
                Vector2 startPos = mCollectSiteTarget.GetScreenPosition();

                Vector2 endPos = startPos;
                // Each resource's flyoff lands 96 further right than the last one, so with two
                // resources they end 96 and 192 to the right of the site's screen position.
                endPos.x += 96 * (i + 1);
                FApp.HUD.PageGame.QueueFlyoffResource(resourceID, -1, Mathf.FloorToInt(amount * player.ResourceHandicap), startPos, endPos, false, mSquad.Position);
                FApp.HUD.PageGame.UpdateResources = true;
                x++;
            }

        }
    }

    /// <summary>
    /// Seeds mAttackTagCounter from the units' current tag counts so that tags fired before
    /// collecting began don't trigger a harvest animation, then registers this squad with the
    /// site's farm action.
    /// </summary>
    protected void NotifyCollectStarted()
    {
        if ((mCollectSiteTarget == null) ||  (mCollectSiteTarget.AI == null))
        {
            return;
        }

        if (mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad) && mCollectSiteTarget != null && !mCollectSiteTarget.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache))
        {
            for (int i = 0; i < mSquad.Units.Count; ++i)
            {
                FUnitActionPlayAnim playAction = mSquad.Units[i].Unit.AI.GetActionByType(FUnitAction.Types.PlayAnim) as FUnitActionPlayAnim;
                if (playAction != null)
                {
                    mAttackTagCounter = playAction.AttackTagFiredCount;
                }
            }
        }

        FSquadActionFarm farmAction = mCollectSiteTarget.AI.GetActionByType(FSquadAction.Types.Farm, 0, true) as FSquadActionFarm;
        if (farmAction != null)
        {
            farmAction.AddCollectingSquadID(mSquad.ID);
        }
    }

    /// <summary>
    /// Resets the tag counter and removes this squad from the site's farm action. A farm with no
    /// collectors left goes back to idle.
    /// </summary>
    protected void NotifyCollectStopped()
    {
        if ((mCollectSiteTarget == null) || (mCollectSiteTarget.AI == null))
        {
            return;
        }

        mAttackTagCounter = 0;
        FSquadActionFarm farmAction = mCollectSiteTarget.AI.GetActionByType(FSquadAction.Types.Farm, 0, true) as FSquadActionFarm;
        if (farmAction != null)
        {
            farmAction.RemoveCollectingSquadID(mSquad.ID);
        }
    }

    /// <summary>
    /// Example: a range of 2 and an obstruction radius of 0.5 give 2.4. The same computation is
    /// used when reserving and when unreserving a slot.
    /// </summary>
    protected float GetSurroundPosRange()
    {
        return mRange + mSquad.GetObstructionRadius() - 0.1f;            
    }

    /// <summary>
    /// Returns the path object to the pool and removes the squad from the site's targeting list; it
    /// is safe to call repeatedly.
    /// </summary>
    protected void ClearGatherPath()
    {
        if (mGatherPath != null)
        {
            FApp.PrefabPool.ReleaseObject(mGatherPath);
        }
        mGatherPath = null;
        if (mCollectSiteTarget != null)
        {
            mCollectSiteTarget.RemoveTargetingSquad(mSquad);
        }
    }

    /// <summary>
    /// Returns false when there is no site, or when the squad is in the move state with no move
    /// action. Otherwise it keeps the squad registered as targeting the site with the
    /// FXGatherTarget marker.
    /// </summary>
    protected bool UpdateGatherPath()
    {
        if (mCollectSiteTarget == null)
        {
            return false;
        }

        Vector3 srcPos = Squad.Position;
        // While moving, the path starts from the move's endpoint instead of the squad's current
        // position.
        if (mState == States.MoveToCollectSite)
        {
            if (mMoveAction == null)
            {
                return false;
            }

            Vector3 movePos;
            if (mMoveAction.CurrentMoveEndpoint(out movePos))
            {
                srcPos = movePos;
            }
        }

        // The start point is snapped to the terrain height.
        srcPos.y = FApp.World.GetTerrainHeight(srcPos);
        bool showPath = false;
        bool showReticle = false;

        if (showPath)
        {
            if (mGatherPath == null)
            {
                mGatherPath = FApp.PrefabPool.GetObject("FXGatherPath");
                mGatherPath.transform.parent = FApp.World.gameObject.transform;
            }
            FLineRendererNoBillboard lr = mGatherPath.GetComponent<FLineRendererNoBillboard>();
            if (lr != null)
            {
                lr.enabled = true;

                float projectileDuration = 0f;
                float projectileGravity = 0f;
                Vector3 projectileVelocity = Vector3.zero;
                float projectileMinSpeed = 1f;
                float projectileMinY = 0f;
                FUtil.ComputeProjectileTimeVelocityAndGravity(srcPos, mCollectSiteTarget.Position, projectileMinY, projectileMinSpeed, ref projectileDuration, ref projectileVelocity, ref projectileGravity);

                float totalDistance = 0f;
                int numSegments = 10;
                lr.SetSegmentCount(numSegments);
                Vector3 lastPoint = Vector3.zero;
                for (int i = 0; i < numSegments; i++)
                {
                    // The samples are spread evenly over the flight time, from 0 at the first
                    // point to the full duration at the last.
                    float deltaTime = (projectileDuration * i) / (numSegments - 1);

                    float px = srcPos.x + deltaTime * projectileVelocity.x;
                    float py = srcPos.y + (deltaTime * projectileVelocity.y) - (0.5f * projectileGravity * deltaTime * deltaTime);
                    float pz = srcPos.z + deltaTime * projectileVelocity.z;
                    Vector3 point = new Vector3(px, py, pz);
                    lr.SetSegment(i, point);

                    if (i > 0)
                    {
                        totalDistance += (point - lastPoint).magnitude;
                    }
                    lastPoint = point;
                }
                // The texture is scaled by the arc's total length so its pattern keeps the same
                // spacing on short and long paths.
                lr.TextureScale = totalDistance;
            }
        }
        else
        {
            if (mGatherPath != null)
            {
                FApp.PrefabPool.ReleaseObject(mGatherPath);
            }
            mGatherPath = null;
        }

        if (!showReticle)
        {
            mCollectSiteTarget.AddTargetingSquad(mSquad, "FXGatherTarget");
        }

        return true;      
    }
}
