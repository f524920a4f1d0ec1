/*
 * Runs one squad's queue of item types to train, one research to apply, or one squad upgrade,
 * counting a timer down in Update and acting when it reaches zero. Each Start overload checks its
 * input, calls base.Start and enters a working state through SetState, which charges the cost up
 * front and reserves future population. The Fail, Canceled and Release paths give back what is
 * still held. Update advances an action only if the squad AI reports no other train action as
 * active. On completion it spawns units or squads, applies the research, or swaps the squad for
 * its upgrade, and it toggles the units' active-building flag around the work.
 */
using System;
using System.Collections.Generic;
using ValviLix;
using UnityEngine;

public class FSquadActionTrain : FSquadAction
{
	/// <summary>
	/// Train, Research and Upgrade are the working states. None is a pause after a failed payment
	/// while items remain, so the next Update retries Train with the next item.
	/// </summary>
	public enum States
	{
		None,
		Train,
		Research,
		Upgrade,
		Done,
		Canceled,
		Fail,
	}
	
	/// <summary>
	/// Seconds of inactivity after which a non-building squad gets cIdleTrainFactor. It has no
	/// initializer, so it starts at 0.
	/// </summary>
	public static float cIdleTrainTimeout;
	/// <summary>
	/// Multiplier on elapsed time. Buildings always get it, and other squads get it once idle long
	/// enough. With a factor of 2 and a deltaTime of 0.1, the timer drops by 0.2.
	/// </summary>
	public static float cIdleTrainFactor = 1.0f;
	
	public bool IsDone					{ get{ return this.mState == States.Done; } }
	
	public bool InstaTrain				{ get; set; }
	public bool IgnoreCost				{ get; set; }
	
	public override bool RequiresControl	{ get { return false; } }
	
	/// <summary>
	/// Counts the items still queued, because finished items are removed from the front.
	/// </summary>
	public int NumberTrainItems			{ get{ return (this.mTrainTypes != null) ? this.mTrainTypes.Count : 0; } }
	public List<FItemType> TrainTypes	{ get{ return this.mTrainTypes; } }
	public FResearch ResearchType		{ get{ return mResearchType; } }
	
	/// <summary>
	/// The amount charged for the current work, kept so it can be refunded. It is null when there
	/// is nothing to refund.
	/// </summary>
	public FResourceBucket CostPaid		{ get{ return mCostPaid; } }
	
	public bool IsTraining							{ get{ return mState == States.Train; } }
	public bool IsResearching						{ get{ return mState == States.Research; } }
	public bool IsUpgrading							{ get{ return mState == States.Upgrade; } }

	/// <summary>
	/// Front-first queue. Index 0 is the item in progress.
	/// </summary>
	protected List<FItemType> mTrainTypes;
	protected FResearch mResearchType;
	
	/// <summary>
	/// Seconds left on the current item. mInitialTrainTime holds the full duration used for
	/// progress and rescaling.
	/// </summary>
	protected float mTimer;
	protected float mInitialTrainTime;
	
	protected FResourceBucket mCostPaid;
	protected States mState;
	
	/// <summary>
	/// Optional receiver of trained units. Training fails if this squad dies or fills up.
	/// </summary>
	protected FSquad mHeroSquad;
	
	/// <summary>
	/// Set only by StartUpgrade. When non-null it pays for the work and receives refunds instead of
	/// the squad's own player.
	/// </summary>
	protected FPlayer mUpgradePlayer;
	/// <summary>
	/// Population added to the player's FuturePopCount for the current item. It is subtracted again
	/// on completion, on failure or on Release.
	/// </summary>
	protected int mFuturePopAddition;
	protected bool mPlayingConstructionSound;
	
	/// <summary>
	/// Guard that makes TurnOn/TurnOffActiveBuilding loop over the units only when the flag
	/// actually changes.
	/// </summary>
	protected bool mPlayingActiveBuilding;
	
	/// <summary>
	/// Reused buffer, cleared before each fill during an upgrade.
	/// </summary>
	protected List<FSquad> mEmpowerSquads = new List<FSquad>();
	
	public FSquadActionTrain() 
	: base( FSquadAction.Types.Train ) 
	{
		this.InstaTrain = false;
		this.IgnoreCost = false;
	}
	
	/// <summary>
	/// Undoes bookkeeping if the action is dropped mid-work. mCostPaid is not cleared after
	/// success, so the state check is what keeps a Done or Fail action from being refunded again.
	/// </summary>
	public override void Release()
	{
		base.Release();
		
		if (this.mFuturePopAddition > 0)
		{
			this.mSquad.Player.FuturePopCount -= this.mFuturePopAddition;
			this.mFuturePopAddition = 0;
		}
		
		if (this.mPlayingConstructionSound)
		{
			FApp.SoundManager.StopExistSoundAtPoint("BldConstruction", this.mSquad.Position);
			this.mPlayingConstructionSound = false;
		}
		
		if (this.mCostPaid != null)
		{
			if (mState == States.Train || mState == States.Research || mState == States.Upgrade)
			{
				if (this.mUpgradePlayer != null)
				{
					this.mUpgradePlayer.RefundResources(this.mCostPaid);
				}
				else
				{
					this.mSquad.Player.RefundResources(this.mCostPaid);
				}
				this.mCostPaid = null;
			}
		}
		
		this.TurnOffActiveBuilding();
	}
	
	/// <summary>
	/// Goes through SetState, which still sees the previous state because mState is assigned last.
	/// </summary>
	public override void Cancel()
	{
		this.SetState(States.Canceled);
	}
	
	/// <summary>
	/// The whole batch is rejected if any item is null or untrainable. Hero types skip the squad
	/// type's CanTrain check but still need the player's. A false is passed where StartUpgrade
	/// passes checkCost, and the cost itself is charged later in SetState.
	/// </summary>
	public bool Start(List<FItemType> trainTypes, FSquad heroSquad)
	{
		if (trainTypes == null || trainTypes.Count == 0)
			return false;
		
		if (this.mSquad == null || this.mSquad.Player == null || this.mSquad.Type == null) return false;
		if (!base.Start()) return false;
		
		if (heroSquad != null)
		{
			// A hero squad must have at least one free slot to receive the trained units.
			if (heroSquad.IsFull() || heroSquad.GetNumberAvailableSlots(-1) <= 0) return false;
		}
		this.mHeroSquad = heroSquad;
		
		this.mTrainTypes = new List<FItemType>();
		for (int i = 0; i < trainTypes.Count; i++)
		{
			// Every item must be trainable by the squad.
			if (trainTypes[i] == null) return false;
			if (!this.mSquad.Type.CanTrain(trainTypes[i]) && !trainTypes[i].IsType(FApp.ItemTypeManager.AbstractTypeIDs.Hero)) return false;
			string detail;
			if (!this.mSquad.Player.CanTrain( trainTypes[i], this.mSquad, null, false, -1, out detail)) return false;
			this.mTrainTypes.Add(trainTypes[i]);
		}
		if (this.mTrainTypes.Count == 0) return false;
		
		this.SetState(States.Train);
		// SetState can end in Fail, for an empty list or an unaffordable last item. If only the
		// first of several items can't be paid, the state is None and true is returned. For
		// example, with [A, B] where A is unaffordable, A is dropped and B enters Train on the
		// next Update.
		if (this.mState == States.Fail) return false;
			
		return true;
	}
	
	/// <summary>
	/// Queues exactly one item and checks the player's ability to train it with checkCost set. That
	/// player pays in SetState.
	/// </summary>
	public bool StartUpgrade( FItemType itemType, FPlayer player )
	{
		if (itemType == null || player == null) return false;
		if (!base.Start()) return false;
		
		bool checkCost = true;
		string detail = string.Empty;
		if (!player.CanTrain(itemType, null, null, checkCost, -1, out detail)) return false;
		
		this.mTrainTypes = new List<FItemType>();
		this.mTrainTypes.Add(itemType);
		this.mUpgradePlayer = player;
		
		this.SetState(States.Upgrade);
		if (this.mState == States.Fail) return false;

		return true;
	}
	
	/// <summary>
	/// Requires the squad type to list the research. The cost is charged on entering Research.
	/// </summary>
	public bool Start( FResearch researchType )
	{
		if (!base.Start()) return false;
		
		if (!this.mSquad.Type.HasResearch(researchType)) return false;
		
		this.mResearchType = researchType;
		
		this.SetState(States.Research);
		if (this.mState == States.Fail) return false;

		return true;
	}
	
	/// <summary>
	/// Does the entry work for newState and only then assigns mState, so the Canceled case can read
	/// the prior state. Every recursive call is followed by a return, so the nested state (Fail or
	/// None) stays in place.
	/// </summary>
	protected void SetState( States newState )
	{
		switch (newState)
		{
			case States.None: 
				this.mCostPaid = null;
				this.mFuturePopAddition = 0;
				break;
			case States.Train:

				if (this.mTrainTypes == null || this.mTrainTypes.Count <= 0)
				{
					this.SetState(States.Fail);
					return;
				}
				
				// Timer and duration come from the item at the front of the queue.
				this.mTimer = this.mTrainTypes[0].TrainTime;
				this.mInitialTrainTime = this.mTimer;
				// Pay the cost.
				if (!IgnoreCost && this.mTrainTypes[0].Cost != null)
				{
					this.mCostPaid = this.mTrainTypes[0].Cost.DeepCopy();
					// On a failed payment nothing is kept to refund, the unaffordable item is
					// dropped, and the action pauses in None or fails.
					if (!this.mSquad.Player.PayResourceAmount(this.mCostPaid))
					{
						this.mCostPaid = null;
						this.mTrainTypes.RemoveAt(0);
						if (this.mTrainTypes.Count > 0)
						{
							this.SetState(States.None);
						}
						else
						{
							this.SetState(States.Fail);
						}
						return;
					}
				}
				// Future Pops
				if (this.mTrainTypes[0].PopCount > 0)
				{
					// Reserves the item's population in advance so other code can see the pending
					// count.
					this.mSquad.Player.FuturePopCount += this.mTrainTypes[0].PopCount;
					this.mFuturePopAddition = this.mTrainTypes[0].PopCount;
				}
				
				// InstaTrain still charges the cost but lets the item finish on the next Update.
				if(this.InstaTrain) this.mTimer = 0.0f;
				
				this.mActive = true;
				break;
			case States.Research:

				if (this.mResearchType == null)
				{
					this.SetState(States.Fail);
					return;
				}
				
				this.mTimer = this.mResearchType.TrainTime;
				this.mInitialTrainTime = this.mTimer;
				// Pay the cost.
				if (!IgnoreCost && this.mResearchType.Cost != null)
				{
					this.mCostPaid = this.mResearchType.Cost.DeepCopy();
					if (!this.mSquad.Player.PayResourceAmount(this.mCostPaid))
					{
						this.mCostPaid = null;
						this.SetState(States.Fail);
						return;
					}
				}
				
				if (this.InstaTrain) this.mTimer = 0.0f;
				
				this.mActive = true;
				break;
			case States.Upgrade:

				if (this.mTrainTypes == null || this.mTrainTypes.Count <= 0)
				{
					this.SetState(States.Fail);
					return;
				}
				
				this.mTimer = this.mTrainTypes[0].TrainTime;
				this.mInitialTrainTime = this.mTimer;
				// Pay the cost.
				if (!IgnoreCost && this.mTrainTypes[0].Cost != null)
				{
					this.mCostPaid = this.mTrainTypes[0].Cost.DeepCopy();
					// An upgrade is charged to mUpgradePlayer, not to the squad's player.
					if (!this.mUpgradePlayer.PayResourceAmount(this.mCostPaid))
					{
						this.mCostPaid = null;
						this.mTrainTypes.RemoveAt(0);
						if (this.mTrainTypes.Count > 0)
						{
							this.SetState(States.None);
						}
						else
						{
							this.SetState(States.Fail);
						}
						return;
					}
				}
				
				if(this.InstaTrain) this.mTimer = 0.0f;
				
				
				// Construction sound.
				if(this.mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Constructing))
				{
					FApp.SoundManager.PlayExistSoundAtPoint("BldConstruction", this.mSquad.Position);
					this.mPlayingConstructionSound = true;
				}
				
				this.mActive = true;
				break;
			case States.Done:
				this.TurnOffActiveBuilding();
				if (FApp.World != null && FApp.World.ControlPlayer == this.mSquad.Player)
				{
					// The HUD reset runs only for the player currently in control.
					FApp.HUD.PageGame.ForceHeroSelectionPanelReset(this.mResearchType);
				}
				this.mResult = FSquadAction.Results.Success;
				break;
			// Returns both the held cost and the reserved population, to mUpgradePlayer if set and
			// otherwise to the squad's player.
			case States.Fail:
				this.TurnOffActiveBuilding();
				if (this.mCostPaid != null)
				{
					if (this.mUpgradePlayer != null)
					{
						this.mUpgradePlayer.RefundResources(this.mCostPaid);
					}
					else
					{
						this.mSquad.Player.RefundResources(this.mCostPaid);
					}
					this.mCostPaid = null;
				}
				if (this.mFuturePopAddition > 0)
				{
					this.mSquad.Player.FuturePopCount -= this.mFuturePopAddition;
					this.mFuturePopAddition = 0;
				}
				this.mResult = FSquadAction.Results.Failure;
				break;
			// Refunds only if cancelled from a working state. The population reservation is left
			// for Release to return.
			case States.Canceled:
				this.TurnOffActiveBuilding();
				if (this.mCostPaid != null)
				{
					if (mState == States.Train || mState == States.Research || mState == States.Upgrade)
					{
						if (this.mUpgradePlayer != null)
						{
							this.mUpgradePlayer.RefundResources(this.mCostPaid);
						}
						else
						{
							this.mSquad.Player.RefundResources(this.mCostPaid);
						}
						this.mCostPaid = null;
					}
				}
				this.mResult = FSquadAction.Results.Failure;
				break;
		}
		this.mState = newState;
	}
	
	/// <summary>
	/// Runs checks in order: hero squad dead or full leads to Fail, an empty queue with no research
	/// leads to Done, and then the wait behind another active train action.
	/// </summary>
	public override void Update( float deltaTime )
	{
		if( !this.mActive || this.mPaused ) return;
		
		if (this.mHeroSquad != null)
		{
			if (this.mHeroSquad.Dying || !this.mHeroSquad.Alive)
			{
				this.SetState(States.Fail);
				return;
			}
		}
		
		if (this.mHeroSquad != null && this.mHeroSquad.IsFull())
		{
			this.SetState(States.Fail);
			return;
		}
		
		// In research mode mTrainTypes is null but mResearchType is set, so the action continues.
		if ((this.mTrainTypes == null || this.mTrainTypes.Count <= 0) && this.mResearchType == null)
		{
			this.SetState(States.Done);
			return;
		}
		
		// Only the train action the AI reports as active advances. Any others wait without their
		// timers moving.
		FSquadActionTrain activeAction = (this.mSquad.AI.GetActionByType(FSquadAction.Types.Train, 0, true) as FSquadActionTrain);
		if (activeAction != null && activeAction != this) return;
		
		
		switch (this.mState)
		{
			// Resumes after a failed payment by trying the new front item.
			case States.None:
				if (this.mTrainTypes.Count > 0)
				{
					this.SetState(States.Train);
				}
				else
				{
					this.SetState(States.Fail);
				}
				break;
			case States.Train:
			
				this.TurnOnActiveBuilding();
				
				bool isBuilding = this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
				
				// Rescales the remaining time if the item's TrainTime changed. For example, with
				// initial 10, timer 4 and a new TrainTime of 20, the ratio is 0.4 and the timer
				// becomes 8. A new time at or below Epsilon finishes the item now.
				if (this.mTrainTypes != null && this.mTrainTypes[0] != null && this.mInitialTrainTime != this.mTrainTypes[0].TrainTime)
				{
					if (this.mTrainTypes[0].TrainTime > FUtil.Epsilon)
					{
						float ratio = this.mTimer / this.mInitialTrainTime;
						this.mInitialTrainTime = this.mTrainTypes[0].TrainTime;
						this.mTimer = ratio * this.mInitialTrainTime;
					}
					else
					{
						this.mTimer = 0.0f;
					}
				}
			
				// Buildings do not increase out of combat time, because they just sit there and can't attack.
				float adjustedDeltaTime = deltaTime;
				if (!isBuilding)
				{
					// Stunned non-building squads freeze their training timer.
					if (this.mSquad.Stunned) return;
					
					float inactiveTime = this.mSquad.GetTimeInactive();
					if (inactiveTime >= cIdleTrainTimeout)
					{
						adjustedDeltaTime *= cIdleTrainFactor;
					}
				}
				else
				{
					adjustedDeltaTime *= FSquadActionTrain.cIdleTrainFactor;
				}

				this.mTimer -= adjustedDeltaTime;
				if (this.mTimer <= 0.0f)
				{
					// The reservation is returned before the spawn whatever the outcome, and
					// mFuturePopAddition is zeroed so Fail doesn't subtract it twice.
					if (this.mFuturePopAddition > 0)
					{
						this.mSquad.Player.FuturePopCount -= this.mFuturePopAddition;
						this.mFuturePopAddition = 0;
					}
					
					FItemType trainType = this.mTrainTypes[0];
					Vector3 spawnPos = Vector3.zero;
					bool farm = false;
					// Farm items are placed through the squad's farm placement, and other items
					// through a world spawn search. No space means Fail, which refunds mCostPaid.
					if (trainType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding))
					{
						if (!this.mSquad.FindFarmPlacement(trainType, out spawnPos))
						{
							// Can't find space.
							this.SetState(States.Fail);
							break;
						}
						farm = true;
					}
					else
					{
						bool findSpawnPos = FApp.World.FindSpawnLocationInWorld(this.mSquad, trainType, out spawnPos);
						if (!findSpawnPos)
						{
							// Can't find space.
							this.SetState(States.Fail);
							break;
						}
					}

					if (trainType.IsSquad)
					{
						string detail;
						// A trained farm squad is registered with the training squad.
						FSquad squad2 = this.mSquad.Player.TrainSquad(trainType, spawnPos, 0.0f, this.mSquad, null, true, false, this.ID, out detail);
						if (squad2 == null)
						{
							this.SetState(States.Fail);
							break;
						}
						if (farm)
						{
							this.mSquad.AddFarm(squad2);
						}
					}
					else if (trainType.IsUnit)
					{
						string detail;
						// Trained units go to mHeroSquad when one was given.
						FUnit unit = this.mSquad.Player.TrainUnit(trainType, spawnPos, this.mHeroSquad, this.mSquad, null, true, false, this.ID, out detail);
						if (unit == null)
						{
							this.SetState(States.Fail);
							break;
						}
					}

					// Dequeues the finished item. The next one starts with a fresh timer and no
					// new charge in this branch.
					this.mTrainTypes.RemoveAt(0);
					if (this.mTrainTypes.Count <= 0)
					{
						this.SetState(States.Done);
					}
					else
					{
						this.mTimer = this.mTrainTypes[0].TrainTime;
						this.mInitialTrainTime = this.mTimer;
					}
					
				}
				break;
			case States.Research:
			
				this.TurnOnActiveBuilding();
			
				bool isBuild = this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
				
				if (this.mResearchType != null && this.mInitialTrainTime != this.mResearchType.TrainTime)
				{
					if (this.mResearchType.TrainTime > FUtil.Epsilon)
					{
						float ratio = this.mTimer / this.mInitialTrainTime;
						this.mInitialTrainTime = this.mResearchType.TrainTime;
						this.mTimer = ratio * this.mInitialTrainTime;
					}
					else
					{
						this.mTimer = 0.0f;
					}
				}
			
				// Buildings do not increase out of combat time, because they just sit there and can't attack.
				float adjustedDelta = deltaTime;
				if (!isBuild)
				{
					float inactiveTime = this.mSquad.GetTimeInactive();
					if (inactiveTime >= FSquadActionTrain.cIdleTrainTimeout)
					{
						adjustedDelta *= FSquadActionTrain.cIdleTrainFactor;
					}
				}
				else
				{
					adjustedDelta *= FSquadActionTrain.cIdleTrainFactor;
				}
				
				this.mTimer -= adjustedDelta;
				if (this.mTimer <= 0.0f)
				{
					// For mutually exclusive research, the previous research is unapplied before
					// the new one is applied, and the new one is recorded after Done.
					if( this.mSquad.Type.ResearchesMutuallyExclusive &&
						this.mSquad.ActiveMutuallyExclusiveResearch != null )
					{
						this.mSquad.ActiveMutuallyExclusiveResearch.Unapply();
						this.mSquad.ActiveMutuallyExclusiveResearch = null;
					}
					
					this.mResearchType.Apply();
					this.SetState(States.Done);
					
					if( this.mSquad.Type.ResearchesMutuallyExclusive ) this.mSquad.ActiveMutuallyExclusiveResearch = this.mResearchType;
				}
				break;
			case States.Upgrade:
			
				this.TurnOnActiveBuilding();
					
				bool isBuild2 = this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
			
				float adjustedDelta2 = deltaTime;
				if (!isBuild2)
				{
					float inactiveTime2 = this.mSquad.GetTimeInactive();
					if (inactiveTime2 >= FSquadActionTrain.cIdleTrainTimeout)
					{
						adjustedDelta2 *= FSquadActionTrain.cIdleTrainFactor;
					}
				}
				else
				{
					adjustedDelta2 *= FSquadActionTrain.cIdleTrainFactor;
					// Upgrades of buildings are also sped up by the squad's worker empower factor.
					adjustedDelta2 *= this.mSquad.GetWorkerEmpowerFactor();
				}

				this.mTimer -= adjustedDelta2;
				if (this.mTimer <= 0.0f)
				{
					// Done is set before the swap, so the upgrade runs with the action already
					// marked successful.
					this.SetState(States.Done);
					
					// Get a list of the squads to empower after the swap.
					this.mEmpowerSquads.Clear();
					this.mSquad.GetSquadsTaskedOn(this.mEmpowerSquads, "VillagerSquad");
					
					// Upgrade!
					string detail = string.Empty;
					FSquad squad = null;
					bool alignRosterSizesHead = this.mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
					FApp.World.UpgradeSquad( this.mSquad, this.mTrainTypes[0], this.mUpgradePlayer, true, true, false, alignRosterSizesHead, out detail, out squad );
					
					if(squad != null && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite) && this.mEmpowerSquads.Count > 0)
					{
						FApp.World.CommandSquads(this.mEmpowerSquads, squad, true, string.Empty);
					}
				}
				break;
		}		
	}
	
	public FItemType GetCurrentTrainType()
	{
		// Returns the front item only in Train or Upgrade. Otherwise it returns null.
		if (this.mState != States.Train && this.mState != States.Upgrade) return null;
		if (this.mTrainTypes == null || this.mTrainTypes.Count <= 0) return null;
		return this.mTrainTypes[0];
	}
	
	public FResearch GetCurrentResearchType()
	{
		if (this.mState != States.Research) return null;
		if (this.mResearchType == null) return null;
		return this.mResearchType;
	}
	
	/// <summary>
	/// Returns the fraction of the duration elapsed. For example, initial 10 and timer 2.5 give
	/// 0.75. A duration below Epsilon reads as 1, and states that aren't working read as 0.
	/// </summary>
	public float GetCurrentTrainProgress()
	{
		if (this.mState == States.Train || this.mState == States.Upgrade)
		{
			if (this.mTrainTypes == null || this.mTrainTypes.Count <= 0) return 0.0f;
			if (this.mInitialTrainTime < FUtil.Epsilon) return 1.0f;
			float leftTime = this.mInitialTrainTime - this.mTimer;
			return leftTime / this.mInitialTrainTime;
		}
		else if (this.mState == States.Research)
		{
			if (this.mResearchType == null) return 0.0f;
			if (this.mInitialTrainTime < FUtil.Epsilon) return 1.0f;
			float leftTime = this.mInitialTrainTime - this.mTimer;
			return leftTime / this.mInitialTrainTime;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// Counts queue entries equal to the given type. The player must match the squad's player in
	/// Train or mUpgradePlayer in Upgrade. In other states no player filter applies.
	/// </summary>
	public int GetNumberOfTrainsForTypeAndPlayer(FItemType it, FPlayer player)
	{
		if (this.mState == States.Train)
		{
			if (this.mSquad.Player != player) return 0;
		}
		else if (this.mState == States.Upgrade)
		{
			if (this.mUpgradePlayer != player) return 0;
		}
		
		if (this.mTrainTypes == null || this.mTrainTypes.Count <= 0) return 0;
		int count = 0;
		for (int n = 0; n < this.mTrainTypes.Count; n++)
		{
			if (it == this.mTrainTypes[n])
			{
				++count;
			}
		}
		return count;
	}
	
	public bool GetResearchProgress(FResearch researchType, out float progress)
	{
		progress = 0.0f;
		// Reports progress only for the research currently running. Otherwise it gives false with
		// progress 0.
		if (this.mState == States.Research && this.mResearchType == researchType)
		{
			progress = this.GetCurrentTrainProgress();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Enables active-building on every unit in the squad once per working period.
	/// TurnOffActiveBuilding reverses it on Done, Fail, Canceled or Release.
	/// </summary>
	protected void TurnOnActiveBuilding()
	{
		if (this.mPlayingActiveBuilding) return;
		
		for (int i = 0; i < this.mSquad.Units.Count; i++)
		{
			this.mSquad.Units[i].Unit.EnableActiveBuilding(true);
		}
		
		this.mPlayingActiveBuilding = true;
	}
	
	protected void TurnOffActiveBuilding()
	{
		if (!this.mPlayingActiveBuilding) return;
		
		for (int i = 0; i < this.mSquad.Units.Count; i++)
		{
			this.mSquad.Units[i].Unit.EnableActiveBuilding(false);
		}
		
		this.mPlayingActiveBuilding = false;
	}
}
