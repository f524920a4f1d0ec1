/*
 * Drives one territory marker on the meta map. It owns the 3D model placed under a named map
 * object, a Futile button that follows that model on screen, and the bubbles, timers and popups
 * drawn over it. Every frame, HandleTerritoryUpdate reads the player's level info and decides what
 * to show: a collect or build bubble, a countdown, the upgrade sign or the occupied fire. Taps
 * reach HandlePress, which routes to story steps, boat recharges or ShowPopup. The popups lead on
 * to building, upgrading, collecting, gem skips or starting the level. Those actions change
 * FLevelInfo state, resync the visuals through Refresh and RefreshModel, and save player data,
 * going through the server when it is enabled.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Implements IAnimTagResponder so the model's animations report back here. FireEndTag uses this to
/// move the story book from its opening animation into its open loop.
/// </summary>
public class FMapTerritory : FUIButton, IAnimTagResponder {
	/// <summary>
	/// Region this territory sits in. An occupied region blocks collecting. Outside battleground
	/// levels it also blocks popups, hides timers and bubbles, and lights the occupied fire.
	/// </summary>
	protected FMapRegion mMapRegion;
	/// <summary>
	/// Key for most player-data lookups in this class. The LevelName setter also renames the node
	/// and reloads the campaign level.
	/// </summary>
	protected string mLevelName;
	protected FSlicedSprite mSmithTimerBG;
	protected FLabel mSmithTimer;
	/// <summary>
	/// Fetched again from the campaign manager on every Refresh. It is null when the name has no
	/// matching level, and most entry points return early in that case.
	/// </summary>
	protected FCampaignLevel mCampaignLevel;
	/// <summary>
	/// Map object found by the territory's GO name in InitTerritory. The model and the occupied
	/// effect are parented under it, and RefreshModel does nothing while it is null.
	/// </summary>
	protected UnityEngine.GameObject mParentGO;
	/// <summary>
	/// Current model instance. RefreshModel destroys and rebuilds it whenever the chosen visual
	/// name changes. Bubbles, ray tests, screen position and effects all read its base object.
	/// </summary>
	protected FGOTreeInstance mTerritoryGO;
	/// <summary>
	/// Animation wrapper around the current model, replaced on each rebuild. It plays the book,
	/// boat, idle and harvest animations, with this territory as the tag responder.
	/// </summary>
	protected FGameObjectWrapper mTerritoryGOW;
	/// <summary>
	/// EnableUpgradeTimer creates the countdown node, background and label together, and
	/// DisableUpgradeTimer releases all three. A null label therefore means no countdown is
	/// showing.
	/// </summary>
	protected FNode mUpgradeTimerNode;
	protected FSlicedSprite mUpgradeTimerBG;
	protected FLabel mUpgradeTimer;
	
	/// <summary>
	/// Gear spinner shown while a newly started work order waits for the server to return its
	/// timer.
	/// </summary>
	protected FNode mUpgradeSpinnerNode;
	protected FSlicedSprite mUpgradeSpinnerBG;
	protected FSprite mUpgradeSpinner;
	
	/// <summary>
	/// Main bubble over the model. It is reused between frames and repainted with new icons and
	/// actions, and it is null whenever no action is offered.
	/// </summary>
	protected FActionBubble mActionBubble;
	/// <summary>
	/// Second bubble, treated like the action bubble for hiding, animating, input toggling and
	/// clearing the occupied look.
	/// </summary>
	protected FActionBubble mTributeBubble;
	
	/// <summary>
	/// Root of the larger popup. Whether it exists decides what DisableTopPopup closes: this popup,
	/// or the mini options popup.
	/// </summary>
	protected FNode mPopup;
	/// <summary>
	/// Compact options popup for owned buildings. If it is open when Build runs, Build re-opens it
	/// in refresh mode so its contents match the new state.
	/// </summary>
	protected FMiniOptionsPopup mMiniOptionsPopup;
	protected FSlicedSprite mPopupBG;
	protected FSlicedSprite mPopupRewardsBG;
	protected FLabel mPopupLockedText;
	protected FLabel mPopupUnlockInstructions;
	protected FLabel mPopupRewardsTitle;
	protected FLabel mPopupTitle;
	protected FLabel mPopupDescription;
	protected FUIButton mPopupButton;
	protected FUIButton mRansomButton;
	protected FUIPipsProgressBar mPopupWinProgress;
	protected FUIButton mUpgradeButton;
	protected FSprite mPopupAvatar;
	protected FSlicedSprite mPopupAvatarBorder;
	protected FSprite mGuildAvatar;
	protected FSprite mLevelIcon;
	protected FUIButton mGuildInvite;
	protected FSprite mDragon;
	protected FNode mPopupNodeBox;
	protected FNode mPopupEntriesNode;
	protected FUIIconAndTextButton mPopupIconAndTextDescription;
	protected FUIIconAndTextButton mFancyGemSkipButton;
	/// <summary>
	/// While this flag is set, HandleTerritoryUpdate counts mTapTimer down. Each time it runs out,
	/// a tap hint appears on mTapPage at mTapPos relative to mTapParent, and the timer restarts at
	/// cTimeBetweenTaps.
	/// </summary>
	protected bool mDoTutorialTap;
	protected FUIPage mTapPage;
	protected FNode mTapParent;
	protected float mTapTimer;
	/// <summary>
	/// Set through IgnoreInput. HandlePress and ShowPopup return at once while it is true.
	/// </summary>
	protected bool mIgnoreInput;
	/// <summary>
	/// Screen-sized collider, enabled only while the play zoom runs. It swallows other touches
	/// until the level starts; if the start fails, it is disabled again.
	/// </summary>
	private FUICollider mFullScreenCollider;
	
	/// <summary>
	/// Set by HandlePlayButton and cleared when the comic or the level starts. While set,
	/// EnableActionBubble returns at once, so the per-frame update cannot bring a bubble back
	/// during the zoom.
	/// </summary>
	protected bool mIsZooming;
	
	/// <summary>
	/// Highlight spawned on a territory this one requires. DisablePopupOld fades it out
	/// mParticleDelayDecayTime seconds later instead of removing it at once.
	/// </summary>
	protected FImpactEffect mObjectHighlight;
	protected FGameObjectWrapper mObjectHighlightWrapper;
	protected float mParticleDelayDecayTime;
	
	/// <summary>
	/// Sign shown when the next upgrade is affordable. It is built once, then only shown or hidden,
	/// and it is dropped whenever the model is rebuilt.
	/// </summary>
	private FGameObjectWrapper mUpgradeSignGOW;
	
	/// <summary>
	/// Removed from their containers and cleared at the start of every Refresh.
	/// </summary>
	protected List<FNode> mFriendNodes = new List<FNode>();
	
	/// <summary>
	/// Visual name of the model currently built. RefreshModel compares the new name against it, so
	/// an unchanged visual is never rebuilt.
	/// </summary>
	protected string mModelName = string.Empty;
	protected List<TributeData> mTributes = new List<TributeData>();
	
	/// <summary>
	/// Entry backgrounds added by EnablePopupOld; DisablePopupOld cleans them up as a group.
	/// </summary>
	protected List<FSlicedSprite> mPopupEntries = new List<FSlicedSprite>();
	protected UnityEngine.GameObject mOccupiedGO;
	
	protected UnityEngine.Vector2 mTapPos = UnityEngine.Vector2.zero;
	/// <summary>
	/// Dialogs opened from this territory. Any that are still on screen are removed when the
	/// territory leaves the stage.
	/// </summary>
	protected List<FUIPage> mOpenPages = new List<FUIPage>();
	
	/// <summary>
	/// Width of the smith timer strip; the label inside uses 90 percent of it.
	/// </summary>
	protected static UnityEngine.Vector2 cTowerSize = new UnityEngine.Vector2(90.0f, 90.0f);
	protected static UnityEngine.Vector2 cBubblePointerSize = new UnityEngine.Vector2(32.0f, 32.0f);
	protected static UnityEngine.Vector2 cUpgradeTimerSize = new UnityEngine.Vector2(100.0f, 30.0f);
	protected static float cUpgradeTimerPtSize = 24.0f;
	
	protected static float cBuildOffset = 0.08f;
	
	protected static float cBubbleIconSize = 42.0f;
	protected static float cCollectableIconSize = FHUD.DefaultButtonHeight * 0.75f;
	
	protected static float cPopupTitleHeight = 81.0f;
	protected static float cPopupTitlePtSize = 36.0f;
	protected static float cButtonYOffset = 7.0f;
	/// <summary>
	/// Share of capacity that must be ready before a mine offers collection and before a popup tap
	/// collects automatically. With a capacity of 40, that is 10 units.
	/// </summary>
	protected static float cCollectMinFactor = 0.25f;

	protected static UnityEngine.Vector2 cPopupSize = new UnityEngine.Vector2(300.0f, 175.0f);
	protected static UnityEngine.Vector2 cPopupButtonSize = new UnityEngine.Vector2(150.0f, 50.0f);
	protected static UnityEngine.Vector2 cPipSize = new UnityEngine.Vector2(38.0f, 38.0f);
	/// <summary>
	/// Seconds between repeated tutorial tap hints.
	/// </summary>
	protected static float cTimeBetweenTaps = 3.0f;

	/// <summary>
	/// Derived from cPopupSize: 300 × 0.9 = 270 wide and 82 high; used for each row of the locked
	/// popup.
	/// </summary>
	protected static UnityEngine.Vector2 cPopupEntrySize = new UnityEngine.Vector2(cPopupSize.x*0.9f, 82.0f);
	/// <summary>
	/// Derived from cPopupSize: 300 wide and 175 × 1.5 = 262.5 high.
	/// </summary>
	protected static UnityEngine.Vector2 cBigPopupSize = new UnityEngine.Vector2(cPopupSize.x, cPopupSize.y*1.5f);	
	
	/// <summary>
	/// Taps are handled on release. Removing the handler before adding it guarantees a single
	/// subscription even if it was added before.
	/// </summary>
	public FMapTerritory() : base("MapTerritory") {
		HandleRelease -= HandlePress;
		HandleRelease += HandlePress;
		SnapPosition = false;
		
		Refresh();
	}
	
	/// <summary>
	/// Raised with the level name at the end of every ShowPopup call that gets past the null and
	/// ignore-input checks.
	/// </summary>
	public event System.Action<string> ShowPopupEvent;
	
	public bool IsStoryLevel() {
		if (mCampaignLevel != null) {
			return mCampaignLevel.IsStoryLevel;
		}
		return false;
	}
	
    /// <summary>
    /// The level's AlternateKey, or an empty string when no campaign level is loaded. HandlePress
    /// and DoRansom use this key for player data instead of mLevelName.
    /// </summary>
    public string CampaignName
    {
        get {
			if (mCampaignLevel != null) {
				return mCampaignLevel.AlternateKey;
			}
			return string.Empty;
		}
    }
	
    /// <summary>
    /// Setting the name renames the node to MapTerritory plus the name and reloads the campaign
    /// level. It does not call Refresh, so the visuals catch up on the next Refresh.
    /// </summary>
    public string LevelName
    {
	    get { return mLevelName; }
        set { 
			mLevelName = value;
			Name = "MapTerritory" + mLevelName;
			
			SetCampaignLevel(FApp.CampaignManager.GetLevel(mLevelName));
		}
    }

    public FCampaignLevel CampaignLevel
    {
	    get { return mCampaignLevel; }
    }
	
	protected void SetCampaignLevel(FCampaignLevel level) {
		mCampaignLevel = level;
	}
	
    public FMapRegion MapRegion
    {
	    get { return mMapRegion; }
        set { mMapRegion = value; }
    }

    /// <summary>
    /// Map object name from the territory data. Empty when the campaign level or its territory data
    /// is missing.
    /// </summary>
    public string BoneName
    {
        get {
			if (mCampaignLevel != null && mCampaignLevel.TerritoryData != null) {
            	return mCampaignLevel.TerritoryData.GOName;
			} else {
				return string.Empty;
			}
		}
    }
	
	/// <summary>
	/// Hides the bubble and countdown and attaches the per-frame update; unsubscribing first avoids
	/// a double subscription when the node is added again. It relies on InitTerritory having
	/// created the full-screen collider.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		DisableActionBubble();
		DisableUpgradeTimer();
		mFullScreenCollider.Enabled = false;
		Futile.Instance.SignalUpdate -= HandleTerritoryUpdate;
		Futile.Instance.SignalUpdate += HandleTerritoryUpdate;
	}
	
	/// <summary>
	/// Detaches the per-frame update and closes the popups. Dialogs this territory opened that are
	/// still on screen are removed, and then the list is emptied.
	/// </summary>
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		mFullScreenCollider.Enabled = false;
		Futile.Instance.SignalUpdate -= HandleTerritoryUpdate;
		DisableAllPopups();
		foreach (FUIPage page in mOpenPages) {
			if (page != null && page.On) {
				FApp.HUD.RemovePage(page);
			}
		}
		mOpenPages.Clear();
	}
	
	/// <summary>
	/// Projects the model's world position through the camera to screen pixels, converts that into
	/// the container's local space and centres a 100 by 100 button there. Nothing changes when the
	/// camera or the model is missing.
	/// </summary>
	public void SyncUIPosition(UnityEngine.Camera cam) {
		if (cam != null && mTerritoryGO != null && mTerritoryGO.Base != null) {
			UnityEngine.Vector3 screenPoint = cam.WorldToScreenPoint(mTerritoryGO.Base.transform.position);
			UnityEngine.Vector2 localPos = Container.ScreenToLocal(new UnityEngine.Vector2(screenPoint.x, screenPoint.y));
			AddSimpleConstraintX(100.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, localPos.x, FNode.ScaleControls.SIZE);
			AddSimpleConstraintY(100.0f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, localPos.y, FNode.ScaleControls.SIZE);
		}
	}
	
	/// <summary>
	/// Runs every frame while on stage. The branches are tried in order: pending story events, an
	/// occupied level, an occupied region outside battlegrounds, an empty site, then a placed
	/// building. Only the first match sets the bubble and timers. The occupied fire, tutorial tap
	/// hints and drag-to-close checks then run in every case.
	/// </summary>
	protected void HandleTerritoryUpdate() {
		bool occupied = false;
		UnityEngine.Camera cam = FApp.HUD.PageMetaMap.MapCamera;
		if (cam != null) {
			FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
			if (levelInfo != null) {
				FLevelInfo.StoryType popupType;
				// A pending story event takes precedence and shows a bubble that calls
				// HandlePress, which triggers the tutorial.
				if (levelInfo.GetWantToShowStoryEvents(out popupType)) {
					EnableActionBubble(null, "QuinnIcon.png", HandlePress, "MMCircleDialogArrow.png", null);
					if (mActionBubble != null) {
						mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintX(35, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
						mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintY(39, null, FNode.Sides.TOP, FNode.Sides.TOP, -5.0f, FNode.ScaleControls.SIZE);
					}
				} else if (levelInfo.Occupied) {
					occupied = true;
					DisableUpgradeTimer();
				} else if (MapRegion != null && MapRegion.IsOccupied && !mCampaignLevel.IsBattlegroundLevel) {
					DisableUpgradeTimer();
					DisableActionBubble();
					occupied = true;
				} else if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.None) {
					if (levelInfo.Owned && mCampaignLevel != null && !mCampaignLevel.IsStoryLevel && !mCampaignLevel.TerritoryData.FauxVP) {
						EnableActionBubble(null, "MetaMapUpgrade.png", null, "MMCircleDialogArrow.png", null);
						if (mActionBubble != null) {
							mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintX(35, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
							mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintY(39, null, FNode.Sides.TOP, FNode.Sides.TOP, -5.0f, FNode.ScaleControls.SIZE);
						}
						
					} else if (levelInfo.Unlocked && mCampaignLevel != null && mCampaignLevel.TerritoryData.FauxVP) {
						// Recharge is fixed at 1800 seconds here. For example, a timer set 600
						// seconds ago leaves 1200 seconds, which shows as a countdown with the
						// bubble hidden. At zero or below, the countdown is removed.
						System.TimeSpan upgradeElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
						const float rechargeTime = 1800.0f;
						
						float timeReady = (float) (rechargeTime - upgradeElapsedTime.TotalSeconds);
						if (timeReady > 0.0f) {
							EnableUpgradeTimer(timeReady);
							DisableActionBubble();
						} else {
							DisableUpgradeTimer();
						}
					}
				} else {
					// A building exists. First, the upgrade sign shows whether the next level is
					// affordable. Then the upgrade state chooses between the construction
					// countdown and collection. An unknown buildable type ends the update here for
					// this frame, before the occupied fire and tutorial steps.
					FBuildable buildable = null;
					if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
						return;
					}
					int cost = 0;
					string failString = string.Empty;
					// Evaluated left to right, so the cost and gold checks run only when the
					// requirements pass.
					if (buildable.CheckRequirements(FApp.PlayerData.HumanPlayer, levelInfo.BuildableLevel+1, out failString)
						&& buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true)
						&& FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost)) {
						ShowUpgradeSign();
					} else {
						HideUpgradeSign();
					}
					
					System.TimeSpan upgradeElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
					// Construction is finished from this loop. With a build time of 300 seconds,
					// 320 seconds elapsed calls Build, which switches the site to Building; 120
					// seconds elapsed shows a countdown of 180 seconds.
					if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction) {
						float buildTime = 0.0f;
						if (!buildable.GetBuildTime(levelInfo.BuildableLevel, out buildTime)) {
							return;
						}
						
						if (upgradeElapsedTime.TotalSeconds >= buildTime) {
							DisableUpgradeTimer();
							Build();
						} else {
							double remainingTime = buildTime-upgradeElapsedTime.TotalSeconds;
							EnableUpgradeTimer((float)remainingTime);
						}
					} else if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.Building) {
						// Work orders take priority over passive production. Only when neither
						// reports an action does the refinery check run or the bubble go away.
						bool hasAction = false;
						if (levelInfo.GetWorkOrderCount() > 0) {
							hasAction = HandleWorkOrderUpdate(buildable, levelInfo);
						} else {
							hasAction = HandleProductionUpdate(buildable, levelInfo, upgradeElapsedTime);
						}
						
						if (!hasAction) {
							// A refinery with nothing to collect offers a build bubble when any
							// recipe it can make has at least one ingredient in stock in the
							// required amount. The inner break leaves the ingredient loop, and the
							// hasIngredients check then stops the recipe loop.
							if (buildable.BuildingType.Equals("Refinery")) {
								List<FRecipe> refineryRecipes = FApp.RecipeManager.GetRecipesForBuilding(levelInfo);
								
								 bool hasIngredients = false;
								foreach (FRecipe recipe in refineryRecipes) {
									foreach (KeyValuePair<string,int> kvp in recipe.Items) {
										FRecipe ingredientRecipe = FApp.RecipeManager.GetRecipe(kvp.Key);
										if (ingredientRecipe == null) {
											
										} else {
											int ingredientAmount = 0;
											FApp.PlayerData.Inventory.TryGetValue(ingredientRecipe.Name, out ingredientAmount);
											if (ingredientAmount >= kvp.Value) {
												hasIngredients = true;
												break;
											}
										}
									}
									if (hasIngredients) {
										EnableActionBubble(null, "UIBuild.png", null, "MMCircleDialogArrow.png", null);
										if (mActionBubble != null && mActionBubble.GetBubbleButton() != null && mActionBubble.GetBubbleButton().GetForeground2() != null) {
											mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintX(35, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
											mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintY(39, null, FNode.Sides.TOP, FNode.Sides.TOP, -5.0f, FNode.ScaleControls.SIZE);
										}
										break;
									}
								}
								if (!hasIngredients) {
									// Hide Bubble
									DisableActionBubble();	
								}
                            } else {
								DisableActionBubble();
							}
                        }
                    }
                }
            }
        }
		
		// Follows the occupied flag set above. Clearing the fire also clears the second bubble's
		// occupied look.
		if (occupied) {
			EnableOccupiedFX();
		} else {
			DisableOccupiedFX();
			if (mTributeBubble != null) {
				mTributeBubble.DisableOccupied();
			}
		}
		
		// Tutorial tap hint: the timer counts down by frame time and is reset to cTimeBetweenTaps
		// each time a tap is shown.
		if (mDoTutorialTap) {
			mTapTimer -= UnityEngine.Time.deltaTime;
			if (mTapTimer <= 0.0f) {
				mTapTimer = cTimeBetweenTaps;
				mTapPage.ShowTap(mTapPos, mTapParent, true);
			}
		}
		
		// Dragging the map closes this territory's popups, except while the story popup is on.
		if (FApp.HUD.PageStoryPopup.On == false && FApp.HUD.PageMetaMap.MapScroll.TouchInterface.IsDragging() == true) {
			DisableAllPopups();
		}
	}
	
	/// <summary>
	/// Scans work orders in dictionary order. An order whose timer still holds the year 1
	/// placeholder from StartBuildingWork is waiting for the server and is skipped. The first ready
	/// order shows a collect bubble with its recipe icon and ends the scan. Otherwise, the first
	/// pending order's remaining time fills the countdown. It returns false only for null inputs,
	/// so once orders exist the caller never reaches the refinery check.
	/// </summary>
	protected bool HandleWorkOrderUpdate(FBuildable buildable, FLevelInfo levelInfo) {
		bool hasWork = false;
		if (buildable == null || levelInfo == null) {
			return hasWork;
		}
		
		// Makes sure only the first pending order drives the countdown.
		bool showSpinner = true;
		Dictionary<string, System.DateTime> workOrders = levelInfo.GetAllWorkOrders();
		FRecipe recipe = null;
		double timeReady = 0.0f;

		foreach (System.Collections.Generic.KeyValuePair<string, System.DateTime> kvp in workOrders) {
			hasWork = true;
			if (kvp.Value.Year == 1) {
				continue;
			}
			
			// For orders that are not ready, the same call reports the seconds left through
			// timeReady.
			if (levelInfo.IsWorkOrderReady(kvp, out timeReady)) {
				recipe = FApp.RecipeManager.GetRecipe(kvp.Key);
				if (recipe == null) {
					continue;
				}
				
				string spriteName = string.Empty;
				string backgroundImage = string.Empty;
				string resourceType = string.Empty;
				UnityEngine.Vector2 nudge = new UnityEngine.Vector2(-2.0f, -4.0f);
				spriteName = recipe.Icon;
				backgroundImage = "MMCircleDialogArrow.png";
				resourceType = "Inventory";
				
				EnableActionBubble(null, spriteName, delegate() { Collect(0); }, backgroundImage, null);
				if (mActionBubble != null && mActionBubble.GetBubbleButton() != null && mActionBubble.GetBubbleButton().GetForeground2() != null) {
					FSprite fg2Sprite = mActionBubble.GetBubbleButton().GetForeground2();
					
					fg2Sprite.AddSimpleConstraintX(38, null, FNode.Sides.CENTER, FNode.Sides.CENTER, nudge.x, FNode.ScaleControls.SIZE);
					fg2Sprite.AddSimpleConstraintY(38, null, FNode.Sides.TOP, FNode.Sides.TOP, nudge.y, FNode.ScaleControls.SIZE);
				}
				
				// When the collected resource is already at its maximum, the bubble takes the hex
				// colour given, matching Collect, which refuses in that case; otherwise it stays
				// white.
				if (mActionBubble != null) {
					if (FApp.PlayerData.GetResourceAmount(resourceType) >= FApp.PlayerData.GetResourceMax(resourceType)) {
						mActionBubble.SetBubbleColor("FD2F21");
					} else {
						mActionBubble.SetBubbleColor(UnityEngine.Color.white);
					}
				}
				
				DisableUpgradeTimer();
				break;
			} else {
				if (showSpinner && hasWork) {
					EnableUpgradeTimer((float)timeReady);
					showSpinner = false;
				}
			}
		}

		return true;
	}
	
	/// <summary>
	/// productionRate is seconds per unit. The ready amount is elapsed seconds divided by the rate,
	/// rounded, then capped at capacity. Mines need a quarter of capacity before offering
	/// collection; other buildings need one unit. It returns true only when a collect bubble was
	/// set.
	/// </summary>
	protected bool HandleProductionUpdate(FBuildable buildable, FLevelInfo levelInfo, System.TimeSpan elapsedTime) {
		if (buildable == null || levelInfo == null) {
			return false;
		}
		
		float productionRate = 0.0f;
		if (!buildable.GetProductionRate(levelInfo.BuildableLevel, out productionRate)) {
			return false;
		}
		
		if (productionRate > 0.0f && elapsedTime.TotalSeconds >= productionRate) {
			int capacity = 0;
			if (!buildable.GetCapacity(levelInfo.BuildableLevel, out capacity)) {
				return false;
			}
			// we have enough to collect
			int collectAmount = UnityEngine.Mathf.RoundToInt((float)elapsedTime.TotalSeconds/productionRate);
			collectAmount = UnityEngine.Mathf.Min(collectAmount, capacity);
			
			float collectMin = 1.0f;
			if (string.Equals(buildable.BuildingType, "Mine")) {
				collectMin = capacity * cCollectMinFactor;
			}
			
			if (collectAmount >= collectMin) {
				string spriteName = string.Empty;
				string backgroundImage = string.Empty;
				string resourceType = string.Empty;
				UnityEngine.Vector2 nudge = new UnityEngine.Vector2(-2.0f, -4.0f);
				// Factories pick their icon from the loot the buildable returns: the first recipe
				// name in the combined loot supplies the sprite and a lower nudge. If there is no
				// loot or no matching recipe, the generic inventory icon stays.
				if (buildable.BuildingType == "Factory") {
					spriteName = FApp.ResourceManager.GetResourceIcon("Inventory"); // default in case we didnt get a loot item
					backgroundImage = "MMCircleDialogArrow.png";
					FLootContext context = new FLootContext();
					List<string> lootItems = buildable.GetLootItems(context, levelInfo);
					if (lootItems.Count > 0) {
						FMatchLootCollection combinedLoot = new FMatchLootCollection();
						combinedLoot.AddLootList(lootItems);
							
						FRecipe outputRecipe = FApp.RecipeManager.GetRecipe(combinedLoot.GetFirstRecipeName());
						if (outputRecipe != null) {
							spriteName = outputRecipe.Icon;
							nudge = new UnityEngine.Vector2(0.0f, -8.0f); // nudge for item
						}
					}
					resourceType = "Inventory";
				} else {
					spriteName = FApp.ResourceManager.GetResourceIcon(buildable.ResourceType,true);
					backgroundImage = "MMCircleDialogArrow.png";
					resourceType = buildable.ResourceType;
				}
				
				EnableActionBubble(null, spriteName, delegate() { Collect(0); }, backgroundImage, null);
				if (mActionBubble != null && mActionBubble.GetBubbleButton() != null && mActionBubble.GetBubbleButton().GetForeground2() != null) {
					FSprite fg2Sprite = mActionBubble.GetBubbleButton().GetForeground2();
					fg2Sprite.AddSimpleConstraintX(38, null, FNode.Sides.CENTER, FNode.Sides.CENTER, nudge.x, FNode.ScaleControls.SIZE);
					fg2Sprite.AddSimpleConstraintY(38, null, FNode.Sides.TOP, FNode.Sides.TOP, nudge.y, FNode.ScaleControls.SIZE);
				}
				
				if (mActionBubble != null) {	
					if (FApp.PlayerData.GetResourceAmount(resourceType) >= FApp.PlayerData.GetResourceMax(resourceType)) {
				
						mActionBubble.SetBubbleColor("FD2F21");
					} else {
						mActionBubble.SetBubbleColor(UnityEngine.Color.white);
					}
				}
			} else {
				return false;
			}
		} else {
			return false;
		}
		return true;
	}

    /// <summary>
    /// Button release adapter; the button and touch are not used.
    /// </summary>
    public void HandlePress(FUIButton button, FTouch touch) {
		HandlePress();
	}
	
	/// <summary>
	/// Routes a tap on the territory. While the story popup is on, the tap only goes through when
	/// that popup expects this territory's object and can advance. Shift cycles the territory's
	/// test state, refreshes and saves. Control does nothing on non-story levels. After that,
	/// pending story events, occupation, boat recharge and the plain popup are tried in that order.
	/// </summary>
	public void HandlePress() {
		if (mCampaignLevel == null || mIgnoreInput) {
			return;
		}

		// Looked up by AlternateKey, whereas most other methods look up by mLevelName.
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mCampaignLevel.AlternateKey);
		if (FApp.HUD.PageStoryPopup.On == true ) {
			if (FApp.HUD.PageStoryPopup.IsMatchingGOInput(mCampaignLevel.TerritoryData.GOName) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				return;
			}
		}
		FLevelInfo.StoryType popupType = FLevelInfo.StoryType.StoryEvent;
		if (FApp.HUD.IsShiftDown) { // debug
			FApp.PlayerData.TestNextTerritoryState(mCampaignLevel);
			FApp.HUD.PageMetaMap.SpecialRefresh();
			DisableAllPopups();
			FApp.PlayerData.Save(false);
		} else if (FApp.HUD.IsControlDown && !mCampaignLevel.IsStoryLevel) {
		} else if (levelInfo != null && levelInfo.GetWantToShowStoryEvents(out popupType)) {
			FApp.HUD.PageMetaMap.TriggerTutorial(popupType, mCampaignLevel);
			Refresh();
		} else if (mCampaignLevel.Occupied) {
			ShowPopup();
		} else if (mCampaignLevel.TerritoryData.FauxVP) {
			if (levelInfo != null) {
				// Seconds left on the boat recharge, using the player-variable recharge time. With
				// 900 seconds of recharge and 300 elapsed, 600 seconds remain and are priced in
				// gems. A boat with no time left goes straight to the popup.
				System.TimeSpan upgradeElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
				int timeReady = (int) (FApp.PlayerVariables.FVPBoatRechargeTime - (float)upgradeElapsedTime.TotalSeconds);
				if (timeReady > 0) {
					int gemCost = FApp.ResourceManager.GetGemCostForTime(timeReady);
					// Without enough gems, a dialog offering the gem store opens and the tap ends.
					if (gemCost > FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gems)) {
						mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), delegate() {
								FApp.HUD.PageStore.OpenToTab("Gems");
							},
							FPageOkDialog.Styles.Normal, 
							FUIPage.TransitionStyles.Top,
							FPageOkDialog.AndroidBackButtonType.Button0));
						return;
					}
					
					// The boat slot comes from the level name. A name containing 002 through 006
					// maps to that slot and any other name to 1; the first matching check wins.
					// The server call later receives the slot minus one.
					int boatSlot = 0;
					if (LevelName != null) {
						if (LevelName.Contains("002")) {
							boatSlot = 2;
						} else if (LevelName.Contains("003")) {
							boatSlot = 3;
						} else if (LevelName.Contains("004")) {
							boatSlot = 4;
						} else if (LevelName.Contains("005")) {
							boatSlot = 5;
						} else if (LevelName.Contains("006")) {
							boatSlot = 6;
						} else {
							boatSlot = 1;
						}
					}
					mOpenPages.Add(FApp.HUD.OpenYesNoDialog(FLoc.GetString("FVPBoat.Recharge.Title"), 
						FLoc.Format("FVPBoat.Recharge.Body", gemCost), 
						FLoc.GetString("FVPBoat.Recharge.Recharge"), delegate() {
							HandleBoatRecharge(levelInfo, boatSlot, gemCost);
						},
						FLoc.GetString("NoButton"), null,
						FPageOkDialog.Styles.Normal, 
						FUIPage.TransitionStyles.Fade,
						FPageOkDialog.AndroidBackButtonType.Button1, null, true));
				} else {
					ShowPopup();
				}
			} else {
				ShowPopup();
			}
		} else {
			ShowPopup();
		}
	}
	
	/// <summary>
	/// Moves the recharge timer back by the full recharge time, so the next check finds no time
	/// left. Then it spends the gems locally, reports the zero-based slot to the server and saves.
	/// </summary>
	public void HandleBoatRecharge(FLevelInfo levelInfo, int boatSlot, int gemCost) {
		levelInfo.UpgradeTimer = FApp.UtcNow.AddSeconds(-FApp.PlayerVariables.FVPBoatRechargeTime);
		FApp.PlayerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
		
		Valleza.Server.FServer.Player.RechargeFVPBoat(boatSlot-1, gemCost, null);
		FApp.PlayerData.Save(false);
	}
	

    /// <summary>
    /// Unlocked boat sites open the pre-game page, started from this node's screen position, but
    /// only once the server connection is established; otherwise an offline message shows. Every
    /// other territory closes its popups and opens a fresh one. In all cases a select or locked
    /// sound plays and ShowPopupEvent is raised.
    /// </summary>
    public void ShowPopup() {
		if (mCampaignLevel == null || mIgnoreInput) {
			return;
		}
		
		if (mCampaignLevel.TerritoryData.FauxVP && FApp.PlayerData.IsLevelUnlocked(mLevelName)) {
			bool tempSkip = false;
			if (Valleza.Server.FServer.HaveEstablished == true || tempSkip == true) {
				FApp.HUD.PageFVPPreGame.TransitionOutPosition = new UnityEngine.Vector2(ScreenConcatenatedMatrix.tx, ScreenConcatenatedMatrix.ty);
				FApp.HUD.PageFVPPreGame.LevelName = mLevelName;
				FApp.HUD.PushPage(FApp.HUD.PageFVPPreGame);
			} else {
				FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("FVP.Offline"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			}
		} else {
			DisableAllPopups();
			EnablePopup(false);
			
		}
		
		if (FApp.PlayerData.IsLevelUnlocked(mLevelName)) {
			FApp.SoundManager.PlaySoundSet("UI_Map_Level_Select");
		} else {
			FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
		}
		
		if (ShowPopupEvent != null) {
			ShowPopupEvent(mLevelName);
		}
	}
	
	/// <summary>
	/// Binds the marker to the map. It searches the whole map object for the parent named in the
	/// territory data and builds the model there. It returns false, with setup unfinished, when
	/// that parent is missing or the visual name is invalid. If the map object itself is missing,
	/// the model step is skipped and the rest still runs. The button's own collider is turned off,
	/// and the screen-sized collider is created once and left disabled.
	/// </summary>
	public bool InitTerritory(FNodeMap map, FTerritoryData tData, FMapRegion mapRegion) {
		sortZ = 200.0f;
		
		UnityEngine.GameObject metaMapGO = FApp.HUD.PageMetaMap.MapGO;
		if (metaMapGO != null) {
			mParentGO = FGameObjectExtensions.FindFirstRecursive(metaMapGO, tData.GOName);
			if (mParentGO == null || FUtil.Valid(tData.GOVisual) == false)
				return false;
			RefreshModel(tData.GOVisual);
			
		}
		
		mCollider.Enabled = false;
		
		if (mFullScreenCollider == null) {
			mFullScreenCollider = new FUICollider("FullScreenCollider");
			mFullScreenCollider.SetSize(UnityEngine.Mathf.FloorToInt(Futile.Screen.Width), UnityEngine.Mathf.FloorToInt(Futile.Screen.Height));
			mFullScreenCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mFullScreenCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			AddChild(mFullScreenCollider);
			mFullScreenCollider.Enabled = false;
		}
		
		MapRegion = mapRegion;
		
		Refresh();
		return true;
	}
	
	/// <summary>
	/// Chooses the visual name, rebuilds the model only when that name has changed, then restarts
	/// the building's animation. The buildable's visual for its level replaces the argument, with
	/// Cage appended while under construction. If the result is invalid, it falls back to the
	/// corrupted visual for a level neither owned nor occupied, and otherwise to the default
	/// visual.
	/// </summary>
	protected void RefreshModel(string name = "") {
		if (mParentGO == null) {
			return;
		}
		
		string goVisual = name;
		FBuildable buildable = null;
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			if (string.IsNullOrEmpty(levelInfo.AggregateBuildableType)) {
			} else {
				if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
					// An unknown buildable type stops here, before any model change.
					return;
				}
				
				if (buildable.GetGOVisual(levelInfo.BuildableLevel, out goVisual)) {
					if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction) {
						goVisual += "Cage";
					}
				}
			}
		}
		if (!FUtil.Valid(goVisual) && mCampaignLevel != null && mCampaignLevel.TerritoryData != null) {
			if (!mCampaignLevel.Owned && !mCampaignLevel.Occupied && FUtil.Valid(mCampaignLevel.TerritoryData.CorruptedGOVisual)) {
				goVisual = mCampaignLevel.TerritoryData.CorruptedGOVisual;
			} else {
				goVisual = mCampaignLevel.TerritoryData.GOVisual;
			}
		}
		// Rebuild: detach and destroy the old model, then build the new one under the parent at
		// zero local position with its map rotation and scale, and wrap it for animation. The
		// upgrade sign is dropped so ShowUpgradeSign builds it again.
		if (FUtil.Valid(goVisual) && string.Equals(mModelName, goVisual) == false) {
			if (mTerritoryGO != null && mTerritoryGO.Base != null) {
				mTerritoryGO.Base.transform.parent = null;
				UnityEngine.Object.Destroy(mTerritoryGO.Base);
			}
			mTerritoryGO = FGOTreeManager.Build(goVisual);
			mModelName = goVisual;
			if (mTerritoryGO != null) {
				mTerritoryGO.Base.transform.parent = mParentGO.transform;
				mTerritoryGO.Base.transform.localPosition = UnityEngine.Vector3.zero;
				mTerritoryGO.Base.transform.localEulerAngles = mTerritoryGO.MetaMapRotation;
				mTerritoryGO.Base.transform.localScale = mTerritoryGO.MetaMapScale;
				mTerritoryGO.Base.SetActive(true);
				mTerritoryGOW = new FGameObjectWrapper(mTerritoryGO.Base, false, mTerritoryGO.BasePrefab);
				mTerritoryGOW.AnimDef = mTerritoryGO.AnimDef;
			}
			
			DestroyUpgradeSign();
		}
		
		// Only placed buildings animate here. Owned mines play Harvest; every other placed
		// building plays Idle. The animation definition is loaded by visual name when the wrapper
		// lacks one.
		if (mTerritoryGO != null && levelInfo != null && buildable != null && levelInfo.UpgradeState != FLevelInfo.LevelUpgradeState.None) {
    		float time = 1.0f;
            if (mTerritoryGOW.AnimDef == null) {
              	mTerritoryGOW.AnimDef = FAnimDefManager.GetAnimDef(goVisual);
            }
			
			string animName = "Idle";
			if (string.Equals(buildable.BuildingType, "Mine") && mCampaignLevel.Owned) {
				animName = "Harvest";
			}
			
			int animID = FAnimDefManager.GetAnimTypeID(animName);
            mTerritoryGOW.PlayAnimType(animID,-1, time, animID, false, this);
		}
	}

	/// <summary>
	/// Layout path for territories defined in XML; it fails unless the parent is an FNodeMap. The
	/// position is the grid coordinates times the cell size plus the origin offset. For example, GX
	/// 3 and GY 2 with 64-unit cells and an offset of (10, 20) give (202, 148). The level name
	/// becomes Auto, and the node is named after it when no name was given.
	/// </summary>
	protected override bool ParseXmlAttributes(FNode parent, System.Xml.XmlElement xmlNode) {
		bool success = base.ParseXmlAttributes(parent, xmlNode);
		
		if (!success) {
			return false;
		}
		
		FNodeMap map = parent as FNodeMap;
		if (map == null) {
			return false;
		}
		
		mLevelName = "Auto";
		sortZ = 200.0f;
		
		float gridX = xmlNode.GetAttrib("GX", 0.0f);
		float gridY = xmlNode.GetAttrib("GY", 0.0f);
		
		UnityEngine.Vector2 pos = new UnityEngine.Vector2(gridX * map.GridCellSize.x, gridY * map.GridCellSize.y);
		pos += map.GridOriginOffset;
		
		AddSimpleConstraintX(Width, null, FNode.Sides.LEFT, FNode.Sides.CENTER, pos.x, FNode.ScaleControls.SIZE);
		AddSimpleConstraintY(Height, null, FNode.Sides.TOP, FNode.Sides.MIDDLE, pos.y, FNode.ScaleControls.SIZE);
		
		if (!FUtil.Valid(Name)) {
			Name = "MapTerritory" + mLevelName;
		}
		
		Refresh();
		
		return true;
	}
		
	/// <summary>
	/// When the label already exists, only its text changes, which keeps the per-frame call cheap.
	/// Otherwise it builds the node under the marker, a half-transparent black background and the
	/// label, and calls Refresh once when the label is created. A first build shows the label's
	/// initial text until the next call updates it.
	/// </summary>
	protected void EnableUpgradeTimer(float time) {
		if (mUpgradeTimer != null) {
			mUpgradeTimer.Text = FUtil.TimeIntervalToDHMS((time), true);
			return;
		}
		
		if (mUpgradeTimerNode == null) {
			mUpgradeTimerNode = new FNode("UpgradeTimerNode");
		}
		
		mUpgradeTimerNode.AddSimpleConstraintX(cUpgradeTimerSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeTimerNode.AddSimpleConstraintY(cUpgradeTimerSize.y, null, FNode.Sides.TOP, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.SIZE);
		AddChild(mUpgradeTimerNode);
		
		if (mUpgradeTimerBG == null) {
			mUpgradeTimerBG = new FSlicedSprite("UpgradeTimerBG", "WhiteBlock.png");
			mUpgradeTimerBG.Color = UnityEngine.Color.black;
			mUpgradeTimerBG.Alpha = 0.5f;
		}
		
		mUpgradeTimerBG.AddSimpleConstraintX(cUpgradeTimerSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeTimerBG.AddSimpleConstraintY(cUpgradeTimerSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeTimerNode.AddChild(mUpgradeTimerBG);

		if (mUpgradeTimer == null) {
			mUpgradeTimer = new FLabel(FHUD.DefaultFontStyle, "Time", 20.0f);
			
			Refresh();
		}
		
		mUpgradeTimer.AddSimpleConstraintX(cUpgradeTimerSize.x*0.9f, mUpgradeTimerBG, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeTimer.AddSimpleConstraintY(cUpgradeTimerSize.y*0.9f, mUpgradeTimerBG, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeTimerNode.AddChild(mUpgradeTimer);
	}
	
	/// <summary>
	/// Releases and nulls the label, the background and the node, so the next EnableUpgradeTimer
	/// builds everything again.
	/// </summary>
	protected void DisableUpgradeTimer() {
		FNode.Cleanup(mUpgradeTimer); mUpgradeTimer = null;
		FNode.Cleanup(mUpgradeTimerBG); mUpgradeTimerBG = null;
		FNode.Cleanup(mUpgradeTimerNode); mUpgradeTimerNode = null;
	}
	
	/// <summary>
	/// Builds a gear on a dark strip under the marker. A repeat action turns it 360 degrees every
	/// 1.5 seconds. StartBuildingWork removes it in its server callback.
	/// </summary>
	protected void EnableUpgradeSpinner() {
		if (mUpgradeSpinnerNode == null) {
			mUpgradeSpinnerNode = new FNode("UpgradeSpinnerNode");
		}
		
		mUpgradeSpinnerNode.AddSimpleConstraintX(cUpgradeTimerSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeSpinnerNode.AddSimpleConstraintY(cUpgradeTimerSize.y, null, FNode.Sides.TOP, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.SIZE);
		AddChild(mUpgradeSpinnerNode);
		
		if (mUpgradeSpinnerBG == null) {
			mUpgradeSpinnerBG = new FSlicedSprite("UpgradeTimerBG", "WhiteBlock.png");
			mUpgradeSpinnerBG.Color = UnityEngine.Color.black;
			mUpgradeSpinnerBG.Alpha = 0.5f;
		}
		
		mUpgradeSpinnerBG.AddSimpleConstraintX(cUpgradeTimerSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeSpinnerBG.AddSimpleConstraintY(cUpgradeTimerSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeSpinnerNode.AddChild(mUpgradeSpinnerBG);
		
		if (mUpgradeSpinner == null) {
			mUpgradeSpinner = new FSprite("UIGear.png");
		}
		
		mUpgradeSpinner.AddSimpleConstraintX (cUpgradeTimerSize.y, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mUpgradeSpinner.AddSimpleConstraintY (cUpgradeTimerSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		
		
			// The tween adds 360 degrees to Rotation over 1.5 seconds at a linear rate and is
			// wrapped in a repeat action.
			mUpgradeSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f, GoEaseType.Linear)));
		
		mUpgradeSpinnerNode.AddChild(mUpgradeSpinner);
	}
	
	protected void DisableUpgradeSpinner() {
		FNode.Cleanup(mUpgradeSpinner); mUpgradeSpinner = null;
		FNode.Cleanup(mUpgradeSpinnerBG); mUpgradeSpinnerBG = null;
		FNode.Cleanup(mUpgradeSpinnerNode); mUpgradeSpinnerNode = null;
	}
	
	/// <summary>
	/// Same pattern as the upgrade timer: an existing label only gets new text. Unlike the upgrade
	/// timer, it writes the time on its first build and sits 10 units below the marker.
	/// </summary>
	protected void EnableSmithTimer(float time) {
		if (mSmithTimer != null) {
			mSmithTimer.Text = FUtil.TimeIntervalToDHMS((time), true);
			return;
		}
		
		if (mSmithTimerBG == null) {
		    mSmithTimerBG = new FSlicedSprite("WhiteBlock.png");
			mSmithTimerBG.Color = UnityEngine.Color.black;
			mSmithTimerBG.Alpha = 0.5f;
		}
		
		mSmithTimerBG.AddSimpleConstraintX(cTowerSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mSmithTimerBG.AddSimpleConstraintY(35, null, FNode.Sides.TOP, FNode.Sides.BOTTOM, 10.0f, FNode.ScaleControls.SIZE);
		AddChild(mSmithTimerBG);

		if (mSmithTimer == null) {
			mSmithTimer = new FLabel(FHUD.DefaultFontStyle, "Time", 20.0f);
		}
		
		mSmithTimer.AddSimpleConstraintX(cTowerSize.x*0.9f, mSmithTimerBG, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mSmithTimer.AddSimpleConstraintY(28, mSmithTimerBG, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		AddChild(mSmithTimer);
		
		mSmithTimer.Text = FUtil.TimeIntervalToDHMS(time, true);
		
		ResizeChildren();
	}
	
	/// <summary>
	/// Removed from the container and disposed. Refresh calls this on every run.
	/// </summary>
	protected void DisableSmithTimer() {
		if (mSmithTimerBG != null) {
			mSmithTimerBG.RemoveFromContainer();
			mSmithTimerBG.Dispose();
			mSmithTimerBG = null;
		}
		
		if (mSmithTimer != null) {
			mSmithTimer.RemoveFromContainer();
			mSmithTimer.Dispose();
			mSmithTimer = null;
		}
	}
	
	protected void HandleCollect(FUIButton button, FTouch touch) {
		Collect(0);
	}
	
	/// <summary>
	/// Offers to sell the building for half the current level's cost, rounded down: a cost of 125
	/// gives 62 gold. Selling is refused while any work order exists, or when the build manager
	/// says the buildable cannot be sold, and each refusal opens its own dialog.
	/// </summary>
	public void SellBuildable() {	
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			FBuildable buildable = null;
			if (FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				if (FApp.BuildManager.CanSell(buildable) && levelInfo.GetWorkOrderCount() <= 0) {
					int cost = 0;
					if (buildable.GetCost(levelInfo.BuildableLevel, out cost, true)) {
						int sellAmount = UnityEngine.Mathf.FloorToInt((float)cost * 0.5f);
						// BuildableLevel is zero-based, so one is added for the level shown to the
						// player.
						string buildableName = FLoc.Format("Buildable.Title", levelInfo.BuildableLevel+1, FLoc.GetString(buildable.DisplayName));
						
						mOpenPages.Add(FApp.HUD.OpenYesNoDialog(FLoc.Format("Buildable.Sell.Title", FLoc.GetString(buildable.DisplayName)), 
							FLoc.Format("Buildable.Sell.Body", buildableName, sellAmount.ToString()), 
							FLoc.GetString("YesButton"), delegate() {
								ConfirmSellBuildable(sellAmount, levelInfo, buildable);
							},
							FLoc.GetString("NoButton"), null,
							FPageOkDialog.Styles.Normal, 
							FUIPage.TransitionStyles.Fade,
							FPageOkDialog.AndroidBackButtonType.Button1, null, true));
					}
				} else if (levelInfo.GetWorkOrderCount() > 0) {
					mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("Buildable.CantSell.Title"), 
						FLoc.GetString("Buildable.NoSellWithWorkOrder"), null,
						FPageOkDialog.Styles.Normal, 
						FUIPage.TransitionStyles.Top,
						FPageOkDialog.AndroidBackButtonType.Button0));
					
				} else {
					mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("Buildable.CantSell.Title"), 
						FLoc.Format("Buildable.CantSell.Body", FLoc.GetString(buildable.DisplayName)), null,
						FPageOkDialog.Styles.Normal, 
						FUIPage.TransitionStyles.Top,
						FPageOkDialog.AndroidBackButtonType.Button0));
				}
			}
		}
	}
	/// <summary>
	/// Returns the site to empty: one fewer of this buildable, no type, state None and a fresh
	/// timer. It then pays the gold and recomputes resource maximums and campaign requirements.
	/// When the server is enabled, saving waits for its reply. Visuals and popups refresh
	/// afterwards, and an analytics event records the sale.
	/// </summary>
	protected void ConfirmSellBuildable(int sellAmount, FLevelInfo levelInfo, FBuildable buildable) {
		buildable.Count--;
		levelInfo.AggregateBuildableType = string.Empty;
		levelInfo.UpgradeTimer = FApp.UtcNow;
		levelInfo.UpgradeState = FLevelInfo.LevelUpgradeState.None;
		
		FApp.PlayerData.EarnResource(FApp.ResourceManager.ResourceIDs.Gold, sellAmount);
		FApp.PlayerData.CalculateResourceMaximums();
		FApp.PlayerData.CheckCampaignRequirements();
		FApp.HUD.PageMetaMap.Refresh();
		if (FApp.HUD.PageBuilderStore.On) {
			FApp.HUD.PageBuilderStore.Refresh();
		}
		
		if (Valleza.Server.FServer.EnableServer) {
			Valleza.Server.FServer.Player.SellBuilding(mLevelName, () => {
				FApp.PlayerData.Save(false);
			});
		} else {
			FApp.PlayerData.Save(false);
		}
		Refresh();
		RefreshModel();
		DisableAllPopups();
		FApp.HUD.PageMetaMap.UpdateArchitects();
		
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(LevelName);
		if (campaignLevel != null) {
			FLootContext lootContext = new FLootContext();
			int remainingMaterial = 0;
			buildable.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
			
			int goldReceived = sellAmount;
			int gemsSpent = 0;
			Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
			buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, "sell", goldReceived, gemsSpent);
			buildingCommerceEvent.Send();
		}
	}
	
	/// <summary>
	/// Pays the order's gold cost and records the order with a year 1 placeholder time. The update
	/// loop skips that placeholder until the server callback stores the real timer, removes the
	/// spinner and saves. Orders without a valid name are ignored.
	/// </summary>
	public void StartBuildingWork(FBuildingWorkOrder workOrder) {
		if (workOrder == null || !FUtil.Valid(workOrder.Name)) {
			return;
		}
		
		FApp.PlayerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gold, workOrder.Cost);
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		levelInfo.AddWorkOrder(workOrder.Name, new System.DateTime(1,1,1));
		
		RefreshModel();
		DisableAllPopups();
		DisableActionBubble();
		EnableUpgradeSpinner();
		FApp.HUD.PageMetaMap.UpdateArchitects();
		Valleza.Server.FServer.Player.StartBuildingWork(mLevelName, workOrder.Name, delegate(System.DateTime timer) {
			DisableUpgradeSpinner();
			levelInfo.SetWorkOrderTimer(workOrder.Name, timer);
				
			FApp.PlayerData.Save(false);
		});
	}
	
	/// <summary>
	/// Collects whatever the building has ready. It stops with a message when the region is
	/// occupied or the target resource is already at its maximum; refineries and factories count
	/// against Inventory. A positive gemCost pays the gems and asks the collection to add to
	/// inventory. The collected amount drives the fly-off animations. The method then saves,
	/// through the server when it is enabled, removes the bubble and countdown, and refreshes the
	/// model.
	/// </summary>
	public void Collect(int gemCost = 0) {
		if (FApp.PlayerData == null) {
			return;
		}
		
		if (MapRegion != null && MapRegion.IsOccupied) {
			FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("TerritoryPopup.Occupied"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
			return;
		}

        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
            UnityEngine.Vector2 tPos = GetFutileSpacePos();
            FBuildable buildable = null;
			if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				return;
			}
			
			string ingredientRefineryResource = string.Empty;
			string resource = buildable.ResourceType;
			bool refineryOrFactory = false;
			if (buildable.BuildingType == "Refinery" || buildable.BuildingType == "Factory") {
				resource = "Inventory";
				refineryOrFactory = true;
			}

			
			// Fullness is checked before anything is spent, so a refused collect costs no gems.
			if (FApp.PlayerData.GetResourceAmount(resource) >= FApp.PlayerData.GetResourceMax(resource)) {
				FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("Collect.Full"+resource), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
				FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
				return;
			}
			if (gemCost > 0) {
				FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
			}
			
			FLootContext lootContext = new FLootContext();
            FMatchLootCollection lootCollection = new FMatchLootCollection();
			System.DateTime curTime = FApp.UtcNow;
			int averageCollectTimeSec = 0;
			bool doAddToInventory = gemCost > 0;
			// The return value is the amount collected, used for the fly-offs. The out value is
			// the average collect time, sent to analytics.
			int remainingMaterial = buildable.CalculateAndApplyCollection(lootContext, levelInfo, curTime, true, out averageCollectTimeSec, lootCollection, doAddToInventory);
			
			
			
			Dictionary<string, int> nameValue = refineryOrFactory ? lootCollection.recipes : lootCollection.resources;
			
			Valleza.Analytics.Events.BuildingCollectEvent buildingCollectEvent = new Valleza.Analytics.Events.BuildingCollectEvent();
			buildingCollectEvent.SetData(CampaignLevel.AlternateKey, averageCollectTimeSec, nameValue);
			buildingCollectEvent.Send();
			
			float goldDelay = 0.0f;
            // Nothing flies off when the collection returned zero or less. The HUD's sync for this
            // resource is blocked before the fly-offs are set up.
            if (remainingMaterial > 0) {
                int resourceID = FApp.ResourceManager.GetID(resource);
				FApp.HUD.PageMetaMap.BlockResourceSync(resourceID);
                float range = 50.0f;
                
           	UnityEngine.Vector2 goldPos = new UnityEngine.Vector2(tPos.x, tPos.y+100.0f);
			string rText = string.Empty;
			if (buildable.BuildingType == "Factory" || buildable.BuildingType == "Refinery") {
				HandleFactoryFlyoffText(lootCollection, remainingMaterial, tPos, goldPos, resourceID);
			} else  {			
				rText =  "+" + remainingMaterial.ToString();
				FApp.HUD.PageMetaMap.SetupFlyoffText(rText, UnityEngine.Color.white, goldPos, 1.5f, 0.1f);
			
				// Other buildings fly off in batches of 10, each at a random offset of up to 50
				// units, with growing random delays, and at most 20 batches. For example, 35 units
				// go as 10, 10, 10 and 5, while anything over 200 still shows only 200.
				int gAmount = 10;
				int loopCount = 20;
				while (remainingMaterial > 0) {
					if (loopCount <= 0) {
						break;
					}
					float randomX = FRandom.Generic.RangeFloat(-range, range);
					float randomY = FRandom.Generic.RangeFloat(-range, range);
					goldPos = new UnityEngine.Vector2(tPos.x+randomX, tPos.y+randomY);
					FApp.SoundManager.PlaySoundSet("UISellBuilding");
					int flyOffAmount = UnityEngine.Mathf.Min(gAmount, remainingMaterial);
					FApp.HUD.PageMetaMap.SetupFlyoffResource(resourceID, flyOffAmount, goldPos, goldDelay, false, ingredientRefineryResource);
					goldDelay += FRandom.Generic.RangeFloat(0.005f, 0.1f);
					remainingMaterial -= gAmount;
					loopCount--;
				}
			}
            }
			
			// The page waits for the longer of the last fly-off delay and its default gold delay.
			FApp.HUD.PageMetaMap.GoldDelay = UnityEngine.Mathf.Max(goldDelay, FPageMetaMap.cDefaultGoldDelay);
			
			if (Valleza.Server.FServer.EnableServer) {
				Valleza.Server.FServer.Player.CollectFromBuilding(mLevelName, gemCost, () => {
					FApp.PlayerData.Save(false);
				});
			} else {
				FApp.PlayerData.Save(false);
			}
			DisableActionBubble();
			DisableUpgradeTimer();
			RefreshModel();
			// During the Town001 tutorial, collecting ends the tap hints and advances the story.
			if (FApp.HUD.PageMetaMap.DoTutorial && FApp.HUD.PageOpen(FApp.HUD.PageStoryPopup) && string.Equals(LevelName, "Town001")) {
				mDoTutorialTap = false;
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
        }
	}

	/// <summary>
	/// Sends one flying recipe display per unit of each recipe in the loot, each at a random offset
	/// of up to 50 units and with a growing delay. Unknown recipes are skipped.
	/// </summary>
	protected void HandleFactoryFlyoffText(FMatchLootCollection matchLoot, int flyOffAmount, UnityEngine.Vector2 pos, UnityEngine.Vector2 screenPos, int resourceID) {
		float goldDelay = 0.0f;
    	float range = 50.0f;
		if (matchLoot == null || matchLoot.recipes == null) {
			return;
		}
		
		// we're assuming remainingMaterial is = to recipes * amount
		foreach(KeyValuePair<string, int> kvp in matchLoot.recipes) {
			for (int k = 0; k < kvp.Value; k++) {
				FRecipe recipe = FApp.RecipeManager.GetRecipe(kvp.Key);
				if (recipe == null) {
					continue;
				}
				
				float randomX = FRandom.Generic.RangeFloat(-range, range);
				float randomY = FRandom.Generic.RangeFloat(-range, range);
				screenPos = new UnityEngine.Vector2(pos.x+randomX, pos.y+randomY);
				FApp.SoundManager.PlaySoundSet("UISellBuilding");
				// Build Trail
				FRecipeDisplay display = new FRecipeDisplay();
				UnityEngine.Vector2 borderSize = FPageMetaMap.cFlyoffSize;
				display.BorderSize = borderSize;
				display.IconSize = new UnityEngine.Vector2(borderSize.x*0.75f, borderSize.x*0.75f);
				display.Initialize(recipe.Name, null);
				display.SetText(string.Empty);
				display.Icon.Collider.Enabled = false;
				
				// Rarity is cast to an integer and offset by one to choose the trail prefab, so a
				// rarity value of 0 selects FXRecipeTrailTier1. When the pool has no such prefab,
				// the display flies without a trail.
				int rareLevel = (int)recipe.Rarity+1;
				
				UnityEngine.GameObject effectGO = FApp.PrefabPool.GetPrefab("FXRecipeTrailTier" +rareLevel);
				if (effectGO != null) {
					FGameObjectNode effectNode = new FGameObjectNode(effectGO);
					display.AddChild(effectNode);
					effectNode.sortZ = display.sortZ+1.0f;
				}
				
				FApp.HUD.PageMetaMap.SetupFlyoffResource(resourceID, 1, screenPos, goldDelay, false, string.Empty, display);
				goldDelay += FRandom.Generic.RangeFloat(0.005f, 0.1f);
			}
		}
	}	
	
	protected void HandleCollectGold(FUIButton button, FTouch touch) {
		CollectGold();
	}
	
	protected void HandleCollectSmith(FUIButton button, FTouch touch) {
		CollectSmith();
	}
	
	/// <summary>
	/// Pays the gems first. When payment succeeds and the site is under construction, Build(gems)
	/// finishes construction immediately, and an analytics event records the negative gem spend.
	/// Returns whether the gems were paid; on failure, the not-enough-gems dialog offering the
	/// store opens.
	/// </summary>
	protected bool ConfirmGemSkipBuildTime(int gems, FLevelInfo levelInfo) {
		if (FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gems)) {
			if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction) {
				Build(gems);
				
				FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(mLevelName);
				if (campaignLevel != null) {
					FBuildable building = null;
					FApp.BuildManager.GetBuildable(campaignLevel.AggregateBuildableType, out building);
					int remainingMaterial = 0;
					if (building != null) {
						FLootContext lootContext = new FLootContext();
						building.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
					}
					
					int goldReceived = 0;
					int gemsSpent = -gems;
					Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
					buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, "skip_build_time", goldReceived, gemsSpent);
					buildingCommerceEvent.Send();
					
				}
				
			}
			return true;
		} else {
			mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), 
				delegate() {
					FApp.HUD.PageStore.OpenToTab("Gems");
				},
				FPageOkDialog.Styles.Normal, 
				FUIPage.TransitionStyles.Top,
				FPageOkDialog.AndroidBackButtonType.Button0));
		}
		return false;
	}
	
	/// <summary>
	/// Smith output is collected only after the gem payment succeeds.
	/// </summary>
	protected void ConfirmGemSkipSmithTime(int gems, FLevelInfo levelInfo) {
		if (ConfirmGemSkipBuildTime(gems, levelInfo)) {
			CollectSmith();
		}
	}
	
	/// <summary>
	/// Collects on craft time. Whole elapsed seconds are divided by the craft time with integer
	/// division, then capped at the maximum craft amount. With 125 seconds elapsed and a 30-second
	/// craft time, 4 units are collected, and the leftover 5 seconds are dropped because the timer
	/// resets to now. A gold buildable refuses while gold is exactly at its maximum.
	/// </summary>
	protected void CollectGold() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			FBuildable buildable = null;
			if (FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable) && string.Equals("Gold", buildable.ResourceType)
				&& FApp.PlayerData.Gold == FApp.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Gold)) {
				FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("Collect.FullGold"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
				FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
				return;
			}

            System.TimeSpan collectElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
            int collectAmount = (int)collectElapsedTime.TotalSeconds/mCampaignLevel.CurrentCraftTimeInSeconds;
            collectAmount = UnityEngine.Mathf.Min(collectAmount, mCampaignLevel.CurrentMaxCraftAmount);
			
			// Saved before the loop counts collectAmount down, so the full amount is earned
			// afterwards.
			int flyOffAmount = collectAmount;
			levelInfo.UpgradeTimer = FApp.UtcNow;
			
            UnityEngine.Vector2 tPos = GetFutileSpacePos();
			float goldDelay = 0.0f;
            if (collectAmount > 0) {
				int goldResourceID = FApp.ResourceManager.ResourceIDs.Gold;
				FApp.HUD.PageMetaMap.BlockResourceSync(goldResourceID);
                float range = 50.0f;
                
           		UnityEngine.Vector2 goldPos = new UnityEngine.Vector2(tPos.x, tPos.y+100.0f);
                FApp.HUD.PageMetaMap.SetupFlyoffText("+" + collectAmount.ToString(), UnityEngine.Color.white, goldPos, 1.5f, 0.1f);
			
                int gAmount = 10;
                while (collectAmount > 0) {
                    float randomX = FRandom.Generic.RangeFloat(-range, range);
                    float randomY = FRandom.Generic.RangeFloat(-range, range);
                    goldPos = new UnityEngine.Vector2(tPos.x+randomX, tPos.y+randomY);
					FApp.SoundManager.PlaySoundSet("UISellBuilding");
					int batchFlyOffAmount = UnityEngine.Mathf.Min(gAmount, collectAmount);
					FApp.HUD.PageMetaMap.SetupFlyoffResource(goldResourceID, batchFlyOffAmount, goldPos, goldDelay);
					goldDelay += FRandom.Generic.RangeFloat(0.005f, 0.1f);
                    collectAmount -= gAmount;
                }
            }
			
			FApp.HUD.PageMetaMap.GoldDelay = UnityEngine.Mathf.Max(goldDelay, FPageMetaMap.cDefaultGoldDelay);
			FApp.PlayerData.EarnResource(FApp.ResourceManager.ResourceIDs.Gold, flyOffAmount);
			
			DisableActionBubble();
			
			if (FApp.HUD.PageMetaMap.DoTutorial && FApp.HUD.PageOpen(FApp.HUD.PageStoryPopup) && string.Equals(LevelName, "Town001")) {
				mDoTutorialTap = false;
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
        }
	}
	
	/// <summary>
	/// Rolls the current loot table once for the human player. The roll only runs when the level
	/// has a loot table name and level info exists. The timer resets and the bubble closes even
	/// when nothing was rolled.
	/// </summary>
	protected void CollectSmith() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null && FUtil.Valid(mCampaignLevel.CurrentLootTable)) {
			FLootTable lootTable = FApp.LootTableManager.GetLootTable(mCampaignLevel.CurrentLootTable);
			List<string> lootItems = new List<string>();
			lootTable.Evaluate(new FLootContext(FApp.PlayerData.HumanPlayer), lootItems, FRandom.Generic);
			FMatchLootCollection lootCollection = new FMatchLootCollection();
			FApp.LootTableManager.LoopThroughLoot(lootItems, FApp.PlayerData.HumanPlayer, lootCollection, false);
			
			int amount = 0;
			// Card loot counts the distinct cards; otherwise the amount is the Mana entry from
			// resources, or zero when that entry is absent.
			if (lootCollection.cards.Count > 0) {
				FCardDisplay display = new FCardDisplay(FApp.PlayerData.HumanPlayer, false, false);
				display.Init(null, null, -1, null, true, true, null);
				display.SetCard(lootCollection.cards.Keys.ElementAt(0), FApp.PlayerData.HumanPlayer);
				amount = lootCollection.cards.Count;
			} else if (lootCollection.resources.Count > 0) {
				lootCollection.resources.TryGetValue("Mana", out amount);
			}
			
            UnityEngine.Vector2 tPos = GetFutileSpacePos();
			float goldDelay = 0.0f;
			int curresourceID = -1;
            if (amount > 0) {
				string portraitName = string.Empty;
				// The upgrade id chooses the fly-off icon and resource. Unknown ids fall back to
				// Food and log an error.
				switch (levelInfo.UpgradeUID) {
				case "FoodSmith":
					portraitName = "Food";
					curresourceID = FApp.ResourceManager.ResourceIDs.Food;
					break;
				case "WoodSmith":
					portraitName = "Wood";
					curresourceID = FApp.ResourceManager.ResourceIDs.Wood;
					break;
				case "StoneSmith":
					portraitName = "Stone";
					curresourceID = FApp.ResourceManager.ResourceIDs.Stone;
					break;
				case "ManaFont":
					portraitName = "Mana";
					curresourceID = FApp.ResourceManager.ResourceIDs.Mana;
					break;
				default:
					portraitName = "Food";
					curresourceID = FApp.ResourceManager.ResourceIDs.Food;
					UnityEngine.Debug.LogError("Unknown upgrade type! Default to food");
					break;
				}
				
                float range = 50.0f;
                
           		UnityEngine.Vector2 goldPos = new UnityEngine.Vector2(tPos.x, tPos.y+100.0f);
                FApp.HUD.PageMetaMap.SetupFlyoffText("+" + amount.ToString(), UnityEngine.Color.white, goldPos, 1.5f, 0.1f);
			
                int gAmount = 10;
                while (amount > 0) {
                    float randomX = FRandom.Generic.RangeFloat(-range, range);
                    float randomY = FRandom.Generic.RangeFloat(-range, range);
                    goldPos = new UnityEngine.Vector2(tPos.x+randomX, tPos.y+randomY);
					FApp.SoundManager.PlaySoundSet("UISellBuilding");
                    int flyOffAmount = UnityEngine.Mathf.Min(gAmount, amount);
					UnityEngine.Vector2 flyOffAmountPos = goldPos;
					flyOffAmountPos.x += FRandom.Generic.RangeFloat(-128.0f, 128.0f);
					// Only ManaFont earns its amount here through EarnResource; the other smiths
					// only play the fly-off.
					if (string.Equals("ManaFont", levelInfo.UpgradeUID)) {
						FApp.HUD.PageMetaMap.SetupFlyoffResource(curresourceID, flyOffAmount, goldPos, goldDelay, false, FApp.ResourceManager.GetResourceIcon("Mana", true));
						FApp.PlayerData.EarnResource(FApp.ResourceManager.ResourceIDs.Mana, flyOffAmount);
					} else {
						FApp.HUD.PageMetaMap.SetupFlyoffResource(curresourceID, flyOffAmount, goldPos, goldDelay, false, portraitName + "Portrait.png");
					}
					goldDelay += FRandom.Generic.RangeFloat(0.005f, 0.1f);
                    amount -= gAmount;
                }
            }
			
			levelInfo.UpgradeTimer = FApp.UtcNow;
			DisableActionBubble();
		}
	}
	
	public void Build() {
		Build(0);
	}
	
	/// <summary>
	/// Advances the site's state. From None or Building, it starts construction: the timer resets,
	/// the state becomes UnderConstruction and the caged visual is chosen. A first placement, at
	/// level 0 with state None, also counts the buildable. From UnderConstruction, it finishes: the
	/// state becomes Building, maximums and effects are applied, and the upgrade dialogue and story
	/// play. The gem allowance goes to the server.
	/// </summary>
	public void Build(int gemAllowance) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
	
        FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			return;
		}
		
		string goVisual = string.Empty;
		FApp.SoundManager.PlaySoundSet("Realm_Quarry_Complete");
		// Building also goes back to UnderConstruction here. The callers raise BuildableLevel just
		// before calling Build, so this starts the next level's construction.
		if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.None || levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.Building) {
			if (levelInfo.BuildableLevel == 0 && levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.None) {
				buildable.Count++;
			}
			
			levelInfo.UpgradeTimer = FApp.UtcNow;
			levelInfo.UpgradeState = FLevelInfo.LevelUpgradeState.UnderConstruction;
			
			if (!buildable.GetGOVisual(levelInfo.BuildableLevel, out goVisual)) {
				return;
			}
			goVisual += "Cage";
		} else {
			DisableUpgradeTimer();
			
			float processRate = 0.0f;
			if (!buildable.GetProductionRate(levelInfo.BuildableLevel, out processRate)) {
				return;
			}
			levelInfo.UpgradeState = FLevelInfo.LevelUpgradeState.Building;
			
			if (processRate > 0.0f) {
				int capacity = 0;
				if (buildable.GetCapacity(levelInfo.BuildableLevel, out capacity)) {
					// Moves the timer back by one full load so the new building starts at
					// capacity. A rate of 60 seconds and a capacity of 40 put it 2400 seconds in
					// the past, which the production check rounds to 40 units.
					levelInfo.UpgradeTimer = FApp.UtcNow.AddSeconds(-(processRate*capacity));
				}
			}
			
			string buildingModel = string.Empty;
			if (!buildable.GetGOVisual(levelInfo.BuildableLevel, out buildingModel)) {
				return;
			}
			goVisual = buildingModel;
			
			FApp.PlayerData.CalculateResourceMaximums();
			buildable.ApplyEffects(levelInfo.BuildableLevel);
			
			FApp.HUD.PageMetaMap.ShowUpgradeEffectsDialogue(buildable, levelInfo.BuildableLevel, this);
			FApp.HUD.PageMetaMap.ShowBuildableStorySequence(levelInfo.AggregateBuildableType, levelInfo.BuildableLevel);
			
			FApp.PlayerData.CheckCampaignRequirements();
			FApp.HUD.PageMetaMap.Refresh();
			if (FApp.HUD.PageBuilderStore.On) {
				FApp.HUD.PageBuilderStore.Refresh();
			}
		}
		
		if (Valleza.Server.FServer.EnableServer) {
			Valleza.Server.FServer.Player.BuildBuilding(mLevelName, levelInfo.AggregateBuildableType, gemAllowance, () => {
				FApp.PlayerData.Save(false);
				
			});
		} else {
			FApp.PlayerData.Save(false);
		}
		
		Refresh();
		RefreshModel(goVisual);
		FApp.HUD.PageMetaMap.UpdateArchitects();
		// A mini popup that was open is rebuilt in refresh mode, which skips the automatic
		// collect.
		if (mMiniOptionsPopup != null) {
			EnablePopup(true);
		}
		
		// Ends this territory's tutorial tap, hands the tap hint back to the map page and advances
		// the story.
		if (mDoTutorialTap) {
			mDoTutorialTap = false;
			mTapPage = null;
			mTapParent = null;
			FApp.HUD.PageMetaMap.DoPageTap = false;
			FApp.HUD.PageMetaMap.DoTutorialTap = true;
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
	}
	
	/// <summary>
	/// Reloads the campaign level and resyncs the visuals. Story levels, and unowned story-town
	/// hybrids, show a book: hidden while locked, opening with a bubble once unlocked, closed once
	/// owned. Other territories show a bubble when unlocked and unowned, or when owned and not yet
	/// built in an unoccupied region. Boat sites sail when unlocked and idle otherwise.
	/// RefreshModel then runs, and the smith timer is always removed.
	/// </summary>
	public override void Refresh() {
		bool unlocked = false;
		
		SetCampaignLevel(FApp.CampaignManager.GetLevel(mLevelName));
		
		if (mCampaignLevel == null) {
			return;
		}
		
		unlocked = FApp.PlayerData.IsLevelUnlocked(mLevelName);
		
		foreach (FNode node in mFriendNodes) {
			node.RemoveFromContainer();
		}
		mFriendNodes.Clear();
		
		bool showBubble = false;
		// Hybrids only count as books while unowned. Once owned, they take the territory path
		// below.
		if (mCampaignLevel.IsStoryLevel || (!mCampaignLevel.Owned && mCampaignLevel.IsStoryTownHybrid)) {
			if (unlocked) {
				
				mTerritoryGOW.AnimDef = FAnimDefManager.GetAnimDef("SPCStorybook");
				int animType = -1;
				BookAnimation usedType = BookAnimation.None;
				if (mTerritoryGO != null && mTerritoryGO.Base != null) {
					mTerritoryGO.Base.SetActive(true);
				}
				if (!mCampaignLevel.Owned) {
					animType = FAnimDefManager.GetAnimTypeID("Opening");
					usedType = BookAnimation.Opening;
					
					// set launch popup
					showBubble = true;
				} else {
					animType = FAnimDefManager.GetAnimTypeID("Closed");
					usedType = BookAnimation.Closed;
					showBubble = false;
				}
				
				// The enum value is passed as the action ID, so FireEndTag can recognise the end
				// of Opening, value 2, and start the Opened loop.
				mTerritoryGOW.PlayAnimType(animType, -1, 1.0f, (int)usedType, false, this);
			} else {
				if (mTerritoryGO != null && mTerritoryGO.Base != null) {
					mTerritoryGO.Base.SetActive(false);
				}
			}
		} else {
			
			if (unlocked) {
				if (!mCampaignLevel.Owned) {
					showBubble = true;
				} else {
					FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
			
					if (MapRegion != null && MapRegion.IsOccupied && !mCampaignLevel.IsBattlegroundLevel) {
						showBubble = false;
					} else if (mCampaignLevel.Owned && levelInfo != null && levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.None) {
						showBubble = true;
					}
				}
				
				// Boat sites load the FVPBoat animation definition only when the wrapper has none,
				// then play Sail.
				if (mCampaignLevel.TerritoryData.FauxVP) {
					// Set going sail
					if (mTerritoryGOW.AnimDef == null) {
						mTerritoryGOW.AnimDef = FAnimDefManager.GetAnimDef("FVPBoat");
					}
					int animType = FAnimDefManager.GetAnimTypeID("Sail");
					mTerritoryGOW.PlayAnimType(animType, -1, 1.0f, animType, false, this);
				}
			} else if (mCampaignLevel.TerritoryData.FauxVP) {
				// Set idle
				if (mTerritoryGOW.AnimDef == null) {
					mTerritoryGOW.AnimDef = FAnimDefManager.GetAnimDef("FVPBoat");
				}
				int animType1 = FAnimDefManager.GetAnimTypeID("Idle");
				mTerritoryGOW.PlayAnimType(animType1, -1, 1.0f, animType1, false, this);
			}
			if (mTerritoryGO != null && mTerritoryGO.Base != null && mTerritoryGO.Base.activeSelf == false) {
				mTerritoryGO.Base.SetActive(true);
			}
				
		}
		RefreshModel();
		DisableSmithTimer();
		
		
		if (showBubble) {
		  	
			// An occupied region shows the corruption marker with an occupied-by title and no
			// background. Otherwise it shows an exclamation mark in the arrow bubble.
			string spriteName = MapRegion.IsOccupied ? GetOccupierAvatar() : "MMExclaimMark.png";
			string backgroundImage = MapRegion.IsOccupied ? null : "MMCircleDialogArrow.png";
			string titleText = MapRegion.IsOccupied ? FLoc.Format("MetaMapOverlay.OccupiedBy", GetOccupierName()) : null;
			EnableActionBubble(null, spriteName, null, backgroundImage, titleText);
			if (!MapRegion.IsOccupied && mActionBubble != null) {
				mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintX(16, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
				mActionBubble.GetBubbleButton().GetForeground2().AddSimpleConstraintY(36, null, FNode.Sides.TOP, FNode.Sides.TOP, -5.0f, FNode.ScaleControls.SIZE);
			}
			
		} else {
			DisableActionBubble();
		}
		ResizeChildren();
	}
	
	/// <summary>
	/// Taken from the prefab pool once and kept until DisableOccupiedFX. It is placed under the
	/// model's parent, 0.5 along z, at five times scale. Further calls while it exists do nothing.
	/// </summary>
	public void EnableOccupiedFX() {
		if (mOccupiedGO == null) {
			mOccupiedGO = FApp.PrefabPool.GetObject("FXOccupiedFire");
			if (mTerritoryGO != null && mTerritoryGO.Base != null && mOccupiedGO != null) {
				mOccupiedGO.transform.parent = mTerritoryGO.Base .transform.parent;
				mOccupiedGO.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, 0.5f);
				mOccupiedGO.transform.localScale = new UnityEngine.Vector3(5.0f, 5.0f, 5.0f);
			}
		}
	}
	
	/// <summary>
	/// Destroys the effect object and clears the field, so the next EnableOccupiedFX fetches a new
	/// one.
	/// </summary>
	public void DisableOccupiedFX() {
		UnityEngine.Object.Destroy(mOccupiedGO);
		mOccupiedGO = null;
	}
	
    public void FireTag(FAnimTag tag) {

    }

    public void FireLoopTag(int actionID) {

    }

    /// <summary>
    /// Action 2 is BookAnimation.Opening; when it ends, the book switches to its Opened loop.
    /// </summary>
    public void FireEndTag(int actionID) {
        if (actionID == 2) {
            int loopID = FAnimDefManager.GetAnimTypeID("Opened");
            mTerritoryGOW.PlayAnimType(loopID,-1, 1.0f, loopID, false, this);
        }
    }

	/// <summary>
	/// Creates the bubble once, attached to the model and placed 20 units below the marker's
	/// bottom; later calls repaint it through SetActionBubble. A null action becomes HandlePress
	/// only when the bubble is first created. Nothing happens during the play zoom or before a
	/// model exists.
	/// </summary>
	protected void EnableActionBubble(string imageName, string image2Name, System.Action action, string background, string titleText) {
		if (mIsZooming) {
			return;
		}
		
		if (mTerritoryGO == null) {
			return;
		}

		if (mActionBubble == null) {
			if (action == null) {
				action = HandlePress;
			}
			mActionBubble = new FActionBubble();
			mActionBubble.Init(imageName, image2Name, action, background, titleText, null);
			mActionBubble.SetGameObject(mTerritoryGO.Base);
			mActionBubble.AddSimpleConstraintX(FActionBubble.cBubbleSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mActionBubble.AddSimpleConstraintY(FActionBubble.cBubbleSize.y, null, FNode.Sides.TOP, FNode.Sides.BOTTOM, -20.0f, FNode.ScaleControls.SIZE);
			AddChild(mActionBubble);
			ResizeChildren();
		}
		else {
			mActionBubble.SetActionBubble(imageName,image2Name,action,background,titleText);
		}
	}
	
	/// <summary>
	/// The occupied look is cleared before the bubble is released.
	/// </summary>
	protected void DisableActionBubble() {
		if (mActionBubble != null) {
			mActionBubble.DisableOccupied();
		}
		FNode.Cleanup(mActionBubble);
		mActionBubble = null;
	}
	
	/// <summary>
	/// True when either bubble exists and was animated with the given delay.
	/// </summary>
	public bool DoActionBubbleAnimation(float delay = 0.0f) {
		bool repeated = false;
		if (mActionBubble != null) {
			mActionBubble.DoAnimation(delay);
			repeated = true;
		}
		
		if (mTributeBubble != null) {
			mTributeBubble.DoAnimation(delay);
			repeated = true;
		}
		
		return repeated;
	}
	
	/// <summary>
	/// Hides both bubbles without releasing them.
	/// </summary>
	public void HideActionBubble() {
		if (mActionBubble != null) {
			mActionBubble.Hide();
		}
		
		if (mTributeBubble != null) {
			mTributeBubble.Hide();
		}
	}
	
    protected void HandleFriendButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
    }
	
	/// <summary>
	/// Casts the world ray against the collider on the model's base object, up to 1000 units away.
	/// False when there is no model or no collider.
	/// </summary>
	public bool TerritoryCollide(UnityEngine.Ray worldRay) {
		if (mTerritoryGO != null && mTerritoryGO.Base != null && mTerritoryGO.Base.GetComponent<UnityEngine.Collider>() != null) {
			UnityEngine.RaycastHit hitInfo;
			bool collides = mTerritoryGO.Base.GetComponent<UnityEngine.Collider>().Raycast(worldRay, out hitInfo, 1000.0f);
			if (collides) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns the touch into a ray through the map camera and tests it against the model. False when
	/// there is no camera.
	/// </summary>
	public bool TerritoryCollide(FTouch touch) {
		if (mTerritoryGO == null) {
			return false;
		}

		UnityEngine.Camera cam = FApp.HUD.PageMetaMap.MapCamera;
		if (cam == null) {
			return false;
		}
		
		UnityEngine.Vector3 screenPos = Futile.ConvertTouchToScreenPos(touch);
		UnityEngine.Ray worldRay = cam.ScreenPointToRay(screenPos);
		
		return TerritoryCollide(worldRay);
	}
	
	public void HandleTerritoryButton() {
		HandlePress();
	}
	
    /// <summary>
    /// Converts the model's screen position into Futile coordinates: subtract the screen origin in
    /// pixels, then multiply by the inverse display scale. For example, with origin 0.5, a width of
    /// 1024 pixels, a screen x of 612 and a display scale of 2, x becomes (612 − 512) × 0.5 = 50.
    /// Returns zero when there is no camera or model.
    /// </summary>
    public UnityEngine.Vector2 GetFutileSpacePos() {
      	UnityEngine.Camera cam = FApp.HUD.PageMetaMap.MapCamera;
		if (cam == null || mTerritoryGO == null || mTerritoryGO.Base == null) {
			return UnityEngine.Vector2.zero;
		}
		
        UnityEngine.Vector3 city001Pos = cam.WorldToScreenPoint(mTerritoryGO.Base.transform.position);
        UnityEngine.Vector2 city001PosFutile = new UnityEngine.Vector2(city001Pos.x, city001Pos.y);
        city001PosFutile.x = (city001PosFutile.x - (Futile.Screen.OriginX * Futile.Screen.PixelWidth)) * Futile.DisplayScaleInverse;
        city001PosFutile.y = (city001PosFutile.y - (Futile.Screen.OriginY * Futile.Screen.PixelHeight)) * Futile.DisplayScaleInverse;
        
        return city001PosFutile;
    }
	
	public UnityEngine.Vector3 GetPos() {
		if (mTerritoryGO == null || mTerritoryGO.Base == null) {
			return UnityEngine.Vector3.zero;
		}
		return mTerritoryGO.Base.transform.position;
	}
	
	public UnityEngine.Quaternion GetRotation() {
		if (mTerritoryGO == null || mTerritoryGO.Base == null) {
			return UnityEngine.Quaternion.identity;
		}
		return mTerritoryGO.Base.transform.rotation;
	}
	
	/// <summary>
	/// Chooses the popup style. An occupied region outside battlegrounds shows only a message.
	/// Locked owned boat sites, story levels and unowned levels use the older popup. Owned sites
	/// with nothing built open the builder store. For a standing building, a tap first tries to
	/// collect. Otherwise the mini options popup appears and is pushed inside the container.
	/// isRefresh skips the collect and re-initialises an existing mini popup.
	/// </summary>
	protected void EnablePopup(bool isRefresh = false) {
		
		if (MapRegion != null && MapRegion.IsOccupied && !mCampaignLevel.IsBattlegroundLevel) {
			FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("TerritoryPopup.Occupied"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
			return;
		}
		
		if (mCampaignLevel.TerritoryData.FauxVP && mCampaignLevel.Owned && !FApp.PlayerData.IsLevelUnlocked(mLevelName)) {
			EnablePopupOld();
		} else if (mCampaignLevel.IsStoryLevel || !mCampaignLevel.Owned) {
			EnablePopupOld();
		} else {
			
			FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
			if (levelInfo == null)
				return;
			FBuildable buildable = null;
			System.TimeSpan popupUpgradeElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
			
			if (FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				if (!isRefresh && levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.Building) {
					if (levelInfo.GetWorkOrderCount() > 0) {
						if (levelInfo.IsAnyWorkOrderReady()) {
							Collect();
							return;
						}
					} else {
						int capacity = 0;
						if (buildable.GetCapacity(levelInfo.BuildableLevel, out capacity) && capacity > 0) {
							float processRate = 0.0f;
							if (buildable.GetProductionRate(levelInfo.BuildableLevel, out processRate) && processRate > 0.0f) {
								// The popup collects instead of opening when at least a quarter of
								// capacity is ready and the resource is below its maximum, or has
								// no maximum. For example, 1200 seconds at 60 seconds per unit
								// gives 20 units; with a capacity of 40 the threshold is 10, so
								// Collect runs.
								int collectAmount = UnityEngine.Mathf.RoundToInt((float)popupUpgradeElapsedTime.TotalSeconds/processRate);
								collectAmount = UnityEngine.Mathf.Min(collectAmount, capacity);
								int maxResource = FApp.PlayerData.GetResourceMax(buildable.ResourceType);
								
								if (collectAmount >= capacity*cCollectMinFactor) {
									if (maxResource <= 0 || FApp.PlayerData.GetResourceAmount(buildable.ResourceType) < maxResource) {
										Collect();
										return;
									}
								}
							}
						}
					}
				}
			} else {
				FApp.HUD.PageMetaMap.DisableInfoPopups();
				FApp.HUD.PageBuilderStore.OpenToTab("Mines", LevelName, HandleBuild);
				return;
			}
			FApp.HUD.PageMetaMap.DisableInfoPopups(this);
			
			if (mMiniOptionsPopup == null) {
				mMiniOptionsPopup = new FMiniOptionsPopup();
				mMiniOptionsPopup.Init(this);
			} else if (isRefresh) {
				mMiniOptionsPopup.Init(this);
			}
			
			mMiniOptionsPopup.AddSimpleConstraintX(FMiniOptionsPopup.cMiniPopupSize.x, this, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mMiniOptionsPopup.AddSimpleConstraintY(FMiniOptionsPopup.cMiniPopupSize.y, this, FNode.Sides.BOTTOM, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			
			
			// Added to the container, not to this node, then resized and its matrix updated, so
			// its screen extents are current when PushPopupInsideContainer measures them.
			Container.AddChild(mMiniOptionsPopup);
			Container.ResizeChildren();
			mMiniOptionsPopup.SnapPosition = true;
			mMiniOptionsPopup.UpdateMatrix();
			
			PushPopupInsideContainer(mMiniOptionsPopup.PopupBG);
			mMiniOptionsPopup.DoPopupAnimation();
		}
	}
	
	/// <summary>
	/// Closes the larger popup if it exists, otherwise the mini one.
	/// </summary>
	public void DisableTopPopup() {
		if (mPopup != null) {
			DisablePopupOld();
		}
		else {
			DisableMiniPopup();
		}
	}
	
	public void DisableAllPopups() {
		DisablePopupOld();
		DisableMiniPopup();
	}
	
	public void DisableMiniPopup() {
		FNode.Cleanup(mMiniOptionsPopup); mMiniOptionsPopup = null;
	}
	
	/// <summary>
	/// Occupier name from the server for occupied levels, falling back to the level info's
	/// FakeOccupier. Empty for levels that are not occupied.
	/// </summary>
	public string GetOccupierName() {
		string name = string.Empty;
		if (mCampaignLevel.Occupied) {
			name = Valleza.Server.FServer.Player.GetLevelOccupierName(mCampaignLevel.AlternateKey);
			
			if (!FUtil.Valid(name)) {
				FLevelInfo info = FApp.PlayerData.GetLevelInfo(mLevelName);
				if (info != null && FUtil.Valid(info.FakeOccupier)) {
					name = info.FakeOccupier;
				}
			}
			
		}
		return name;
	}
	
	/// <summary>
	/// Always the same corruption marker sprite.
	/// </summary>
	public string GetOccupierAvatar() {
		string avatarImage = "MetaCorruptMarker.png";
		return avatarImage;
	}
	
	/// <summary>
	/// Builds the larger popup. Locked levels show a title and one entry holding an icon and the
	/// locked reason. Unlocked owned sites that are not story levels defer to EnableUpgradePopup.
	/// All other levels show a title, intro text, rewards or occupier details, and the action
	/// buttons. The finished popup is pushed inside the container.
	/// </summary>
	public void EnablePopupOld() {
		FApp.HUD.PageMetaMap.DisableInfoPopups(this);
		EnablePopupBG();
		
		// The background is already showing, so an empty level name leaves a bare background.
		if (string.IsNullOrEmpty(mLevelName)) {
			return;
		}
		
		if (FApp.PlayerData.IsLevelUnlocked(mLevelName) == false) {
			mPopupBG.SetSprite("VectorBox06.png");
			
			string visibleName = mCampaignLevel.VisibleName(FWorld.MapSubtype.None);
			if (mPopupTitle == null) {
				mPopupTitle = new FLabel(FHUD.DefaultTitleFontStyle, visibleName);
				mPopupTitle.Color = UnityEngine.Color.white;
				mPopupTitle.ClipAndWrap(true);
			}
			mPopupTitle.AddSimpleConstraintX(cPopupSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupTitle.AddSimpleConstraintY(cPopupTitleHeight, null, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupTitle);
			
			if (mPopupEntriesNode == null) {
				mPopupEntriesNode = new FNode();
			}
			mPopupEntriesNode.AddSimpleConstraintX(cPopupEntrySize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupEntriesNode.AddSimpleConstraintY(cPopupSize.y-cPopupTitleHeight, mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupEntriesNode);
			
			FSlicedSprite erBG = new FSlicedSprite("BGTrans.png");
			erBG.AddSimpleConstraintX(cPopupEntrySize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			erBG.AddSimpleConstraintY(cPopupEntrySize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			mPopupEntries.Add(erBG);
			mPopupEntriesNode.AddChild(erBG);

			string lockedDetails = string.Empty;
			if (mLevelIcon == null) {
				int unlockLevel = 0;
				// An unlock level below 0, or at int.MaxValue, means there is no castle-level
				// gate. The icon then becomes the exclamation bubble, and owned-level requirements
				// are highlighted on the map. Otherwise the castle-level icon for that level is
				// shown.
				mCampaignLevel.UnlocksAt(1, out unlockLevel);
				if (unlockLevel >= int.MaxValue || unlockLevel < 0) {
					mLevelIcon = new FSprite("MMCircleDialogArrow.png");
					erBG.AddChild(mLevelIcon);
					
					if (mGuildAvatar == null) {
						mGuildAvatar = new FSprite("MMExclaimMark.png");
					}
					mGuildAvatar.AddSimpleConstraintX(16, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
					mGuildAvatar.AddSimpleConstraintY(36, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 3.0f, FNode.ScaleControls.SIZE);
					mLevelIcon.AddChild(mGuildAvatar);
					
					mLevelIcon.AddSimpleConstraintX (FActionBubble.cBubbleSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 3.0f, FNode.ScaleControls.SIZE);
					mLevelIcon.AddSimpleConstraintY (FActionBubble.cBubbleSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
				
					bool lockedFromCampaign = false;
					// Each owned-level requirement replaces the previous highlight, so only the
					// last required territory stays highlighted. The locked text uses the campaign
					// message when that last territory is a story level.
					for (int ii = 0; ii < mCampaignLevel.mRequirements.Count; ii++) {
						FLootRequirementLevelOwned reqLevelOwned = mCampaignLevel.mRequirements[ii] as FLootRequirementLevelOwned;
						if(reqLevelOwned != null) {
							FMapTerritory reqLvlOwnedTerritory = FApp.HUD.PageMetaMap.GetTerritory(reqLevelOwned.LevelName);
							
							if(mObjectHighlightWrapper != null) {
								mObjectHighlightWrapper.Dispose();
								mObjectHighlightWrapper = null;
							}
							
							mObjectHighlight = FImpactEffectManager.GetImpactEffect("ObjectHighlight");
							
							if(reqLvlOwnedTerritory.IsActive() && mObjectHighlight != null) {
								mObjectHighlightWrapper = mObjectHighlight.SpawnAtPosition(reqLvlOwnedTerritory.GetPos(), mObjectHighlight.Spawn.Prefab.transform.rotation);
								mParticleDelayDecayTime = 0.0f;
							}
							
							lockedFromCampaign = reqLvlOwnedTerritory.IsStoryLevel();
						}
					}
					if (lockedFromCampaign) {
						lockedDetails = FLoc.GetString("MetaMap.LockedFromCampaign");
					} else {
						lockedDetails = mCampaignLevel.GetLockedDetails(FApp.PlayerData.HumanPlayer);
					}
				} else {
					mLevelIcon = new FSprite(FApp.HUD.GetCastleLevelIcon(unlockLevel, true));
					lockedDetails = mCampaignLevel.GetLockedDetails(FApp.PlayerData.HumanPlayer);
					mLevelIcon.AddSimpleConstraintX (cPopupEntrySize.y*0.8f, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 3.0f, FNode.ScaleControls.SIZE);
					mLevelIcon.AddSimpleConstraintY (cPopupEntrySize.y*0.8f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
				}
			}
			erBG.AddChild(mLevelIcon);
			
			if (mPopupLockedText == null) {
				mPopupLockedText = new FLabel(FHUD.DefaultFontStyle, lockedDetails);
				mPopupLockedText.Color = UnityEngine.Color.white;
				mPopupLockedText.Justify(FNode.Sides.LEFT, FNode.Sides.MIDDLE);
				mPopupLockedText.ClipAndWrap(true);
			}
			
			mPopupLockedText.AddSimpleConstraintX(cPopupEntrySize.x*0.9f, mLevelIcon, FNode.Sides.RIGHT, FNode.Sides.LEFT, 3.0f, FNode.ScaleControls.SIZE);
			mPopupLockedText.AddSimpleConstraintY(cPopupEntrySize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			erBG.AddChild(mPopupLockedText);
			
		} else {
			if (!mCampaignLevel.IsStoryLevel && mCampaignLevel.Owned) {
				EnableUpgradePopup();
			} else {
				string visibleName = mCampaignLevel.VisibleName(FWorld.MapSubtype.None);
			if (mPopupTitle == null) {
				mPopupTitle = new FLabel(FHUD.DefaultTitleFontStyle, visibleName);
				mPopupTitle.Color = UnityEngine.Color.white;
				mPopupTitle.ClipAndWrap(true);
			}
			mPopupTitle.AddSimpleConstraintX(cPopupSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupTitle.AddSimpleConstraintY(cPopupTitleHeight, null, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupTitle);

			if (mPopupDescription == null) {
				mPopupDescription = new FLabel(FHUD.DefaultFontStyle, mCampaignLevel.IntroText(FWorld.MapSubtype.None), 20.0f);
				mPopupDescription.Color = UnityEngine.Color.white;
				mPopupDescription.ClipAndWrap(true);
			}
			mPopupDescription.AddSimpleConstraintX(cPopupSize.x*0.9f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupDescription.AddSimpleConstraintY(210.0f-cPopupTitleHeight-(cPopupButtonSize.y*0.5f), mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupDescription);
			
			
			// Occupied levels show the occupier, adding 200 to a base height of 350 when the
			// opponent has win loot. Owned levels show their intro text and offer a replay if they
			// are story levels. Everything else previews the win loot from the result resolver in
			// a 445-high background.
			bool showReplay = false;
			
			if (mCampaignLevel.Occupied) {
				string occupier = Valleza.Server.FServer.Player.GetLevelOccupierName(mCampaignLevel.AlternateKey);
				if (!FUtil.Valid(occupier)) {
					FLevelInfo info = FApp.PlayerData.GetLevelInfo(mLevelName);
					if (info != null && FUtil.Valid(info.FakeOccupier)) {
						occupier = info.FakeOccupier;
					}
				}
				mPopupDescription.Text = FLoc.Format("MetaMapOverlay.Occupied", occupier);
				Valleza.Server.Data.FCandidateOpponent opponent = Valleza.Server.FServer.Player.GetLevelOccupier(mCampaignLevel.AlternateKey);
				Dictionary<string, int> lootResult = opponent != null ? opponent.WinLoot : new Dictionary<string, int>();
				float popupBGHeight = 350.0f;
				if (lootResult.Count > 0) {
					popupBGHeight += 200;
					AddResourceRewardsToPopup(lootResult, mPopupDescription);
				}
				mPopupDescription.AddSimpleConstraintY(210.0f, mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
				mPopupBG.AddSimpleConstraintY(popupBGHeight, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			} else if (mCampaignLevel.Owned) {
				mPopupDescription.Text = mCampaignLevel.IntroText(FWorld.MapSubtype.None);
				if (mCampaignLevel.IsStoryLevel) {
					showReplay = true;
				}
				mPopupBG.AddSimpleConstraintY(235.0f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			} else {
				FMatchLootCollection matchLootCollection = new FMatchLootCollection();
				FWorld.MapSubtype mapSubType = FWorld.MapSubtype.Town;
				if (mCampaignLevel.IsStoryLevel) {
					mapSubType = FWorld.MapSubtype.Story;
				}
				Dictionary<string, int> lootResult = FGameResultResolver.DetermineResult(new FLootContext(FApp.PlayerData.HumanPlayer), mCampaignLevel, mapSubType, true, false, 0, null, matchLootCollection);
				AddResourceRewardsToPopup(lootResult, mPopupDescription);
				mPopupBG.AddSimpleConstraintY(445.0f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			}
			
			// Occupied levels get Fight and Forfeit side by side, in a background widened to 300 ×
			// 1.45 = 435. Other levels get one centred Play or Replay button.
			if (mCampaignLevel.Occupied) {
				if (mPopupButton == null) {
					mPopupButton = new FUIButton("LevelPopupAction");
					mPopupButton.SetBackground(FHUD.DefaultButtonBGImage);
					mPopupButton.HandleRelease -= HandlePlayButton;
					mPopupButton.HandleRelease += HandlePlayButton;
					mPopupButton.SetText(FLoc.GetString("Fight"), FHUD.DefaultTitleFontStyle, 24);
				}
				mPopupButton.AddSimpleConstraintX(cPopupButtonSize.x, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -45.0f, FNode.ScaleControls.SIZE);
				mPopupButton.AddSimpleConstraintY(cPopupButtonSize.y+10.0f, null, FNode.Sides.BOTTOM, FNode.Sides.MIDDLE, cButtonYOffset, FNode.ScaleControls.SIZE);
				mPopupBG.AddChild(mPopupButton);
				
				if (mRansomButton == null) {
					mRansomButton = new FUIButton("Ransom");
					mRansomButton.SetBackground(FHUD.DefaultButtonBGImage);
					mRansomButton.SetText(FLoc.GetString("Forfeit"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize);
					mRansomButton.HandleRelease -= HandleRansomRelease;
					mRansomButton.HandleRelease += HandleRansomRelease;
				}
				mRansomButton.AddSimpleConstraintX(cPopupButtonSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 45.0f, FNode.ScaleControls.SIZE);
				mRansomButton.AddSimpleConstraintY(cPopupButtonSize.y+10.0f, mPopupButton, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.SIZE);
				mPopupBG.AddChild(mRansomButton);
				mPopupBG.AddSimpleConstraintX(cPopupSize.x*1.45f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			} else {
				if (mPopupButton == null) {
					mPopupButton = new FUIButton("LevelPopupAction");
					mPopupButton.SetBackground(FHUD.DefaultButtonBGImage);
					mPopupButton.HandleRelease -= HandlePlayButton;
					mPopupButton.HandleRelease += HandlePlayButton;
					mPopupButton.SetText(FLoc.GetString("PlayButton"), FHUD.DefaultTitleFontStyle, 24);
				}
				mPopupButton.AddSimpleConstraintX(cPopupButtonSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
				mPopupButton.AddSimpleConstraintY(cPopupButtonSize.y+10.0f, null, FNode.Sides.BOTTOM, FNode.Sides.MIDDLE, cButtonYOffset, FNode.ScaleControls.SIZE);
				if (showReplay) {
					mPopupButton.SetText(FLoc.GetString("ReplayButton"));
				} else {
					mPopupButton.SetText(FLoc.GetString("PlayButton"));
				}
				mPopupBG.AddChild(mPopupButton);
			}
		
			}
		}
		Container.ResizeChildren();
		PushPopupInsideContainer(mPopupBG);
	}
	
	/// <summary>
	/// Lays out reward tiles 100 units wide, left to right, under a Rewards title below the anchor.
	/// Keys must be Resource.Name or Recipe.Name. Other keys, and recipes that cannot be found, are
	/// skipped and take no slot. The row is 100 times the number of tiles added, so three rewards
	/// make a 300-wide row centred in the popup.
	/// </summary>
	protected void AddResourceRewardsToPopup(Dictionary<string, int> lootResult, FNode anchor) {
		FLabel rewardsTitle = new FLabel(FHUD.DefaultStrokeFontStyle, "Rewards", 36);
		rewardsTitle.AddSimpleConstraintX(100.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		rewardsTitle.AddSimpleConstraintY(50.0f, anchor, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
		mPopupNodeBox.AddChild(rewardsTitle);
		
		FNode cont = new FNode();
		FNode refNode = cont;
		float size = 100.0f;
		float pt = 20.0f;
		int rewardsAdded = 0;
		foreach (System.Collections.Generic.KeyValuePair<string, int> kvp in lootResult) {
			FUIVisualText resIcon = new FUIVisualText("Reward");

			string key = kvp.Key;
			int value = kvp.Value;
			string itemIcon = null;
			string[] keys = key.Split('.');
			
			if (keys.Length == 2 && keys[0] == "Resource") {
				itemIcon = FApp.ResourceManager.GetResourceIcon(keys[1]);
				resIcon.SetText(value.ToString(), FHUD.DefaultFontStyle, pt);
				resIcon.SetBackground(itemIcon);
			} else if (keys.Length == 2 && keys[0] == "Recipe") {
				FRecipe recipe = FApp.RecipeManager.GetRecipe(keys[1]);
				if (recipe != null) {
					itemIcon = recipe.Icon;
					resIcon.SetText(recipe.DisplayName, FHUD.DefaultFontStyle, pt);
					FRecipeDisplay recipeDisplay = new FRecipeDisplay();
					UnityEngine.Vector2 cardSize = new UnityEngine.Vector2(size, size);
					recipeDisplay.BorderSize = cardSize;
					recipeDisplay.IconSize = new UnityEngine.Vector2(cardSize.x-20.0f, cardSize.y-20.0f);
					recipeDisplay.Initialize(recipe.Name, null);
					recipeDisplay.SetText(string.Empty);
					recipeDisplay.Icon.Collider.Enabled = false;
					recipeDisplay.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.SIZE);
					recipeDisplay.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0.0f, FNode.ScaleControls.SIZE);
					recipeDisplay.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
					recipeDisplay.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.SIZE);
					recipeDisplay.Scale = 0.6f;
					resIcon.AddChild(recipeDisplay);
				}
			}
			if (itemIcon == null) {
				continue;
			}
			resIcon.SetBackgroundSizeRelative(new UnityEngine.Vector2(0.6f, 0.6f));
			resIcon.SetTextColor(UnityEngine.Color.white);
			resIcon.JustifyText(size, 50.0f, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f);
			resIcon.SetTextClipAndWrap(true);
			// Anchoring Madness
			if (rewardsAdded == 0) {
				resIcon.AddSimpleConstraintX(size, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.SIZE);
			} else {
				resIcon.AddSimpleConstraintX(size, refNode, FNode.Sides.RIGHT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.SIZE);
			}
			resIcon.AddSimpleConstraintY(size, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
			cont.AddChild(resIcon);
			refNode = resIcon;
			rewardsAdded++;
		}
		cont.AddSimpleConstraintX(size*rewardsAdded, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		cont.AddSimpleConstraintY(size, rewardsTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -5.0f, FNode.ScaleControls.SIZE);
		mPopupNodeBox.AddChild(cont);
	}
	
	/// <summary>
	/// Creates or reuses the popup root below the marker, with its background, dragon decoration
	/// and content box. Every popup builder calls this before adding to mPopupNodeBox or mPopupBG,
	/// since it creates both.
	/// </summary>
	protected void EnablePopupBG() {
		if (mPopup == null) {
			mPopup = new FNode("LevelPopup");
		}

		mPopup.AddSimpleConstraintX(cPopupSize.x*1.15f, this, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mPopup.AddSimpleConstraintY(cPopupSize.y*1.2f, this, FNode.Sides.TOP, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.SIZE);
		
		Container.AddChild(mPopup);
		Container.ResizeChildren();
		mPopup.SnapPosition = true;
		mPopup.UpdateMatrix();
		
		if (mPopupBG == null) {
			mPopupBG = new FSlicedSprite("LevelPopupBG", "VectorBox06.png");
		}
		mPopupBG.AddSimpleConstraintX(cPopupSize.x*1.15f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mPopupBG.AddSimpleConstraintY(cPopupSize.y*1.2f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		mPopup.AddChild(mPopupBG);
		
		if (mDragon == null) {
			mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
		}
		mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x*0.5f, mPopupBG, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -FHUD.DragonSpriteOffset.x, FNode.ScaleControls.SIZE);
		mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y*0.5f, mPopupBG, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, FHUD.DragonSpriteOffset.y, FNode.ScaleControls.SIZE);
		mPopupBG.AddChild(mDragon);
		
		if (mPopupNodeBox == null) {
			mPopupNodeBox = new FNode();
		}
		mPopupNodeBox.AddSimpleConstraintX(cPopupSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mPopupNodeBox.AddSimpleConstraintY(cPopupSize.y, null, FNode.Sides.TOP, FNode.Sides.TOP, -10, FNode.ScaleControls.SIZE);
		mPopupBG.AddChild(mPopupNodeBox);
		
		// The popup starts at half scale and tweens to full scale over 0.2 seconds.
		mPopup.Scale = 0.5f;
		FNodeActionTweenPropertyToFloat act = new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 1.0f, GoEaseType.ExpoOut);
		
		mPopup.AddAction(act);
	}
	
	/// <summary>
	/// Level numbers shown to players are BuildableLevel plus one, so level 0 reads as 1.
	/// Battlegrounds use the level's visible name instead of the buildable's. Without a buildable,
	/// owned sites that are not story levels read as a build site, and others use the level name.
	/// Empty when there is no level info.
	/// </summary>
	public string GetBuildableTitle() {
		string title = string.Empty;
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			FBuildable buildable = null;
			if (FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				if (mCampaignLevel.IsBattlegroundLevel) {
					title = FLoc.Format("Buildable.Title", (levelInfo.BuildableLevel+1), mCampaignLevel.VisibleName(FWorld.MapSubtype.None));
				} else {
					title = FLoc.Format("Buildable.Title", (levelInfo.BuildableLevel+1), FLoc.GetString(buildable.DisplayName));
				}
			} else {
				if (!mCampaignLevel.IsStoryLevel && mCampaignLevel.Owned) {
					title = FLoc.GetString("BuildSite");
				} else {
					title = mCampaignLevel.VisibleName(FWorld.MapSubtype.None);
				}
			}
		}
		return title;
	}
	
	/// <summary>
	/// Opens the info popup with a title, and a description chosen by building type. Buff buildings
	/// combine per-building and total buff text, mines show economy info, and others use a
	/// localised description. A story or unowned site with nothing built gets no popup.
	/// </summary>
	public void EnablePopupInfo() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			string title = GetBuildableTitle();
			
			string description = string.Empty;
			FBuildable buildable = null;
			if (FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				if (string.Equals(buildable.BuildingType, "Buff")) {
					string buffInfo = FApp.BuildManager.GetPopupBuffInfo(levelInfo, buildable);
					string totalBuffInfo = FApp.BuildManager.GetTotalPopupBuffInfo(levelInfo, buildable);
					description = FLoc.Format("BuffDescription", FLoc.GetString(levelInfo.AggregateBuildableType), buffInfo, FLoc.GetString(buildable.DisplayName+"Plural"), totalBuffInfo);
				} else if (string.Equals(buildable.BuildingType, "Mine")) {
					description = FApp.BuildManager.GetPopupEconomyInfo(levelInfo, buildable);
				} else {
					description = FLoc.GetString(buildable.DisplayName+".PopupDescription");
				}
			} else {
				if (!mCampaignLevel.IsStoryLevel && mCampaignLevel.Owned) {
					description = FLoc.GetString("BuildSite.PopupDescription");
				} else {
					return;
				}
			}
			
			EnablePopupBG();
			
			if (mPopupTitle == null) {
				mPopupTitle = new FLabel(FHUD.DefaultTitleFontStyle, title, 36);
			}
			mPopupTitle.AddSimpleConstraintX(cPopupSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupTitle.AddSimpleConstraintY(cPopupTitleHeight, null, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupTitle);

			if (mPopupDescription == null) {
				mPopupDescription = new FLabel(FHUD.DefaultFontStyle, description);
				mPopupDescription.Color = UnityEngine.Color.white;
				mPopupDescription.ClipAndWrap(true);
			}
			mPopupDescription.AddSimpleConstraintX(cPopupSize.x*0.9f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupDescription.AddSimpleConstraintY(cPopupSize.y-cPopupTitleHeight, mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupNodeBox.AddChild(mPopupDescription);
		}
	}
	
	/// <summary>
	/// None opens the builder store, and UnderConstruction opens the gem skip. Building shows a
	/// max-level message, or an info popup explaining why upgrading is blocked, or the new upgrade
	/// page. Returns false only for an unknown buildable or the max-level case.
	/// </summary>
	public bool EnableUpgradePopup() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.None) {
				FApp.HUD.PageBuilderStore.OpenToTab("Mines", mLevelName, HandleBuild);
				return true;
			} else if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction) {
				EnableGemSkipPopup();
			} else if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.Building) {
				FBuildable buildable = null;
				if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
					return false;
				}
				
				if (buildable.IsMaxLevel(levelInfo.BuildableLevel)) {
					FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("Buildable.MaxLevel"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
					return false;
				}
				EnablePopupInfo();
				
				int cost = 0;
				if (buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true)) {
					string reqFailure = string.Empty;
					// Failed requirements, or any pending work order, turn the info popup into a
					// requirements message. The work-order text takes precedence.
					if (!buildable.CheckRequirements(FApp.PlayerData.HumanPlayer, levelInfo.BuildableLevel+1, out reqFailure) || levelInfo.GetWorkOrderCount() > 0) {
						if (mPopupTitle != null) {
							mPopupTitle.Text = FLoc.GetString("Buildable.ReqsNotMet.Title");
						}
						if (mPopupDescription != null) {
							if (levelInfo.GetWorkOrderCount() > 0) {
								mPopupDescription.Text = FLoc.GetString("Buildable.NoUpgradeWithWorkOrder");
							} else {
								mPopupDescription.Text = reqFailure;
							}
						}
					} else {
						DisableAllPopups();
						ShowNewUpgradePopup();
					}
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Replaces the info description with an icon-and-text block that shows the time left, then
	/// adds a gem button priced by that time. A pending work order takes precedence over
	/// construction.
	/// </summary>
	public void EnableGemSkipPopup() {
		EnablePopupInfo();
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo != null) {
			FBuildable buildable = null;
			if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
				return;
			}

			bool hasWorkOrder = levelInfo.GetWorkOrderCount() > 0;
			if (mPopupTitle != null) {
				mPopupTitle.Text = hasWorkOrder ? FLoc.GetString("GemSkip.WorkOrder.Title") : 
								FLoc.GetString("GemSkip.BuildingConstruction.Title");
				mPopupTitle.ClipAndWrap(true);
			}
			// we're going to recreate with a different format
			FNode.Cleanup(mPopupDescription);
			mPopupDescription = null;
			
			if (mPopupIconAndTextDescription == null) {
				mPopupIconAndTextDescription = new FUIIconAndTextButton("description");
			}
			mPopupIconAndTextDescription.AddSimpleConstraintX(cPopupSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupIconAndTextDescription.AddSimpleConstraintY(cPopupSize.y*1.25f-cPopupTitleHeight-(cPopupButtonSize.y*0.5f), mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupIconAndTextDescription.Collider.Enabled = false;
			
			float buildTime = 0.0f;
			string descriptionPortrait = string.Empty;
			string message = string.Empty;
			string upgradeName = string.Empty;
			float timeRemaining = 0.0f;
			if (hasWorkOrder) {
				Dictionary<string, System.DateTime> workOrders = levelInfo.GetAllWorkOrders();
				FBuildingWorkOrder workOrder = null;

				// Only the first work order is shown. If its recipe is missing, the search stops
				// with the fields left empty.
				foreach (System.Collections.Generic.KeyValuePair<string, System.DateTime> kvp in workOrders) {
					FRecipe recipe = FApp.RecipeManager.GetRecipe(kvp.Key);
					if (recipe == null) {
						break;
					}

					workOrder = new FBuildingWorkOrder();
					workOrder.Icon = recipe.Icon;
					workOrder.Name = recipe.Name;
					workOrder.WorkTime = recipe.WorkTime;
					System.TimeSpan popupElapsedTime = FApp.UtcNow-kvp.Value;
					
					buildTime = workOrder.WorkTime;
					timeRemaining = buildTime - (float)popupElapsedTime.TotalSeconds;
					descriptionPortrait = workOrder.Icon;
					message = "GemSkip.WorkOrder.Body";
					upgradeName = workOrder.DisplayName;
					break;
				}
			} else {
				if (!buildable.GetBuildTime(levelInfo.BuildableLevel, out buildTime)) {
					return;
				}
				if (!buildable.GetPortrait(levelInfo.BuildableLevel, out descriptionPortrait)) {
					return;
				}
	
				message = "GemSkip.BuildingConstruction.Body";
				upgradeName = FLoc.GetString(buildable.DisplayName);
				System.TimeSpan popupElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
				timeRemaining = buildTime - (float)popupElapsedTime.TotalSeconds;
			}
				
			// Seconds are rounded up before pricing: 12.3 seconds left are priced as 13.
			int seconds = UnityEngine.Mathf.CeilToInt(timeRemaining);
			
			string remainingTime = FUtil.FormatTime(timeRemaining);
			mPopupIconAndTextDescription.AddIconAndLabel(descriptionPortrait, FLoc.Format(message, remainingTime), 80.0f, FHUD.DefaultFontStyle, 24, 20, 5.0f);
			mPopupIconAndTextDescription.AddIconLabel(upgradeName, FHUD.DefaultFontStyle, 20);
			mPopupIconAndTextDescription.Icon.AddSimpleConstraintY(80.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupIconAndTextDescription.IconLabel.Justify(FNode.Sides.CENTER, FNode.Sides.TOP);
			mPopupIconAndTextDescription.IconLabel.AddSimpleConstraintX(80.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mPopupIconAndTextDescription.IconLabel.AddSimpleConstraintY(34.0f, null, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			mPopupIconAndTextDescription.IconLabel.Color = FUtil.FromHex(this.Color, "707070");
			
			mPopupIconAndTextDescription.ButtonLabel.ClipAndWrap(true);
			
			mPopupNodeBox.AddChild(mPopupIconAndTextDescription);
			
			int gems = FApp.ResourceManager.GetGemCostForTime(seconds);
			
			if (mFancyGemSkipButton == null) {
				mFancyGemSkipButton = new FUIIconAndTextButton("gemskip");
			}
			mFancyGemSkipButton.SetBackground("OuterButtonGreen.png");
			mFancyGemSkipButton.AddIconAndLabel("IconCurrencyGems.png", string.Empty, 50.0f, FHUD.DefaultFontStyle, 24, -15.0f, 0.0f);
			mFancyGemSkipButton.SetText(gems.ToString(), FHUD.DefaultFontStyle, 24, 14.0f);
			// The skip handler depends on whether a work order is pending; removing before adding
			// avoids a second handler on a reused button.
			if (hasWorkOrder) {
				mFancyGemSkipButton.HandleRelease -= HandleSkipWorkOrderButton;
				mFancyGemSkipButton.HandleRelease += HandleSkipWorkOrderButton;
			} else {
				mFancyGemSkipButton.HandleRelease -= HandleSkipBuildButton;
				mFancyGemSkipButton.HandleRelease += HandleSkipBuildButton;
			}
			mFancyGemSkipButton.AddSimpleConstraintX(cPopupButtonSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
			mFancyGemSkipButton.AddSimpleConstraintY(cPopupButtonSize.y+10.0f, null, FNode.Sides.BOTTOM, FNode.Sides.MIDDLE, cButtonYOffset, FNode.ScaleControls.SIZE);
			mPopupBG.AddChild(mFancyGemSkipButton);
		}
		
		// During the Town001 tutorial, the story advances and the tap hint moves to the gem button
		// inside this popup.
		if (FApp.HUD.PageMetaMap.DoTutorial && FApp.HUD.PageOpen(FApp.HUD.PageStoryPopup) && string.Equals(LevelName, "Town001")) {
			FApp.HUD.PageStoryPopup.AdvanceStory();
			FApp.HUD.PageMetaMap.DoTutorialTap = false;
			mTapPage = FApp.HUD.PageMetaMap;
			mTapParent = mPopupBG;
			mTapTimer = cTimeBetweenTaps;
			mTapPos = mFancyGemSkipButton.Position;
			mDoTutorialTap = true;
		}
		
		mPopupBG.AddSimpleConstraintY(cPopupSize.y*1.4f, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
		Container.ResizeChildren();
		PushPopupInsideContainer(mPopupBG);
	}
	
	
	/// <summary>
	/// Releases and nulls every node of the larger popup, so each popup builder starts from
	/// scratch.
	/// </summary>
	public void DisablePopupOld() {
		FNode.Cleanup(mUpgradeButton); mUpgradeButton = null;
		FNode.Cleanup(mPopupDescription); mPopupDescription = null;
		FNode.Cleanup(mPopupWinProgress); mPopupWinProgress = null;
		FNode.Cleanup(mPopupButton); mPopupButton = null;
		FNode.Cleanup(mRansomButton); mRansomButton = null;
		FNode.Cleanup(mPopupBG); mPopupBG = null;
		FNode.Cleanup(mPopupTitle); mPopupTitle = null;
		FNode.Cleanup(mPopup); mPopup = null;
		FNode.Cleanup(mPopupAvatar); mPopupAvatar = null;
		FNode.Cleanup(mPopupRewardsTitle); mPopupRewardsTitle = null;
		FNode.Cleanup(mLevelIcon); mLevelIcon = null;
		FNode.Cleanup(mPopupLockedText); mPopupLockedText = null;
		FNode.Cleanup(mGuildAvatar); mGuildAvatar = null;
		FNode.Cleanup(mGuildInvite); mGuildInvite = null;
		FNode.Cleanup(mPopupUnlockInstructions); mPopupUnlockInstructions = null;
		foreach (FSlicedSprite s in mPopupEntries) {
			FNode.Cleanup(s);
		}
		mPopupEntries.Clear();
		FNode.Cleanup(mDragon); mDragon = null;
		FNode.Cleanup(mPopupNodeBox); mPopupNodeBox = null;
		FNode.Cleanup(mPopupAvatarBorder); mPopupAvatarBorder = null;
		FNode.Cleanup(mPopupEntriesNode); mPopupEntriesNode = null;
		FNode.Cleanup(mPopupIconAndTextDescription); mPopupIconAndTextDescription = null;
		FNode.Cleanup(mFancyGemSkipButton); mFancyGemSkipButton = null;
		
		mObjectHighlight = null;
		
		// A live highlight fades over 2 seconds after mParticleDelayDecayTime, through an action
		// on this node. The wrapper stays referenced for that delayed call.
		if(mObjectHighlightWrapper != null && mObjectHighlightWrapper.GO != null) {
			FNodeActionSequence sequence = new FNodeActionSequence(
              	new FNodeActionDelay(mParticleDelayDecayTime),
              	new FNodeActionCallMethod(delegate() {
					if(mObjectHighlightWrapper != null && mObjectHighlightWrapper.GO != null)  {
						mObjectHighlightWrapper.FadeParticleSystems(2.0f);
					}
				}, true)
			);
			
			AddAction(sequence);
		} else {
			mObjectHighlightWrapper = null;
		}
	}
	
	/// <summary>
	/// Prices the remaining construction time in gems, rounded up, and tries to pay. The popups
	/// close whether or not the payment succeeded.
	/// </summary>
	protected void HandleSkipBuildButton(FUIButton button, FTouch touch) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
		
		FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			return;
		}
		
		System.TimeSpan popupElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
		float buildTime = 0.0f;
		if (!buildable.GetBuildTime(levelInfo.BuildableLevel, out buildTime)) {
			return;
		}
		
		// While the story popup is on, only the button it expects can skip, and only when the
		// story can advance.
		if (FApp.HUD.PageStoryPopup.On == true ) {
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				return;
			}
		}
		
		int seconds = UnityEngine.Mathf.CeilToInt(buildTime - (float)popupElapsedTime.TotalSeconds);
		int gems = FApp.ResourceManager.GetGemCostForTime(seconds);

		ConfirmGemSkipBuildTime(gems, levelInfo);
		
		DisableAllPopups();
	}

	/// <summary>
	/// If the gems can be paid, Collect(gems) pays them and gathers the output, and an analytics
	/// event records the skip. Otherwise the not-enough-gems dialog opens. The popups close either
	/// way.
	/// </summary>
	protected void HandleSkipWorkOrderButton(FUIButton button, FTouch touch) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
		
		if (levelInfo.GetWorkOrderCount() <= 0) {
			return;
		}
		
		FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			return;
		}
		
		FBuildingWorkOrder workOrder = null;
		float timeRemaining = 0.0f;
		// Visits every work order and keeps the last one's remaining time. A missing recipe stops
		// the loop.
		foreach (System.Collections.Generic.KeyValuePair<string, System.DateTime> kvp in levelInfo.GetAllWorkOrders()) {
			FRecipe recipe = FApp.RecipeManager.GetRecipe(kvp.Key);
			if (recipe == null) {
				break;
			}

			workOrder = new FBuildingWorkOrder();
			workOrder.Name = recipe.Name;
			workOrder.Icon = recipe.Icon;
			workOrder.WorkTime = recipe.WorkTime;
			System.TimeSpan popupElapsedTime = FApp.UtcNow-kvp.Value;
			
			float buildTime = workOrder.WorkTime;
			timeRemaining = buildTime - (float)popupElapsedTime.TotalSeconds;
		}
		
		if (FApp.HUD.PageStoryPopup.On == true ) {
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				return;
			}
		}
		int gems = FApp.ResourceManager.GetGemCostForTime(UnityEngine.Mathf.CeilToInt(timeRemaining));
		
		if (FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, gems)) {
			Collect(gems);
			
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(mLevelName);
			if (campaignLevel != null) {
				int remainingMaterial = 0;
				if (buildable != null) {
					FLootContext lootContext = new FLootContext();
					buildable.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
				}
				
				int goldReceived = 0;
				int gemsSpent = -gems;
				Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
				buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, "skip_work_order", goldReceived, gemsSpent);
				buildingCommerceEvent.Send();
			}
		} else {
			mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), 
				delegate() {
					FApp.HUD.PageStore.OpenToTab("Gems");
				},
				FPageOkDialog.Styles.Normal, 
				FUIPage.TransitionStyles.Top,
				FPageOkDialog.AndroidBackButtonType.Button0));
		}
		
		DisableAllPopups();
	}
	
	/// <summary>
	/// Prices the time left in the current craft and asks for confirmation. The popups close at
	/// once while the dialog stays open.
	/// </summary>
	protected void HandleGemSkipSmithButton(FUIButton button, FTouch touch) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		System.TimeSpan popupElapsedTime = FApp.UtcNow-levelInfo.UpgradeTimer;
		float timeRemaining = (mCampaignLevel.CurrentCraftTimeInSeconds - (float)popupElapsedTime.TotalSeconds);
		int seconds = UnityEngine.Mathf.CeilToInt(timeRemaining);
		int gems = FApp.ResourceManager.GetGemCostForTime(seconds);
		mOpenPages.Add(FApp.HUD.OpenYesNoDialog(FLoc.GetString("GemSkip.SmithCompleteNow.Title"), 
			FLoc.Format("GemSkip.SmithCompleteNow.Body", gems), 
			FLoc.GetString("YesButton"), delegate() {
				ConfirmGemSkipSmithTime(gems, levelInfo);
			},
			FLoc.GetString("NoButton"), null,
			FPageOkDialog.Styles.Normal, 
			FUIPage.TransitionStyles.Fade,
			FPageOkDialog.AndroidBackButtonType.Button1, null, true));
		DisableAllPopups();
	}
	
	/// <summary>
	/// Starts the zoom into the level. The sequence can first focus the camera on the level and
	/// wait, then zooms toward the territory, waits 0.25 to 0.75 seconds depending on how far out
	/// the camera was, and finally starts the level. The camera state is saved for the return from
	/// the match. The full-screen collider is enabled just before the sequence starts and swallows
	/// input until the level starts.
	/// </summary>
	public void HandlePlayButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UI_Map_Level_Confirm");
		DisableAllPopups();
		DisableActionBubble();
		mIsZooming = true;
		
		FApp.HUD.PageMetaMap.SavePreMatchCameraInfo(this);

		float focusDelay = CalculateFocusDelay(CampaignLevel);
		float zoomNormal = CalculateZoomNormal();
		
		FNodeActionSequence sequence = new FNodeActionSequence();
		// focusDelay is either 0 or 1 second, so a camera already focused on this level goes
		// straight to the zoom.
		if (focusDelay >= FUtil.Epsilon) {
			sequence.AddAction(new FNodeActionCallMethod(delegate() {
					FApp.HUD.PageMetaMap.FocusOnLevel(CampaignLevel, true, false, 1.5f, true, false);
				}, false));
			sequence.AddAction(new FNodeActionDelay(focusDelay));
		}
		
		sequence.AddAction(new FNodeActionCallMethod(delegate() {
				ZoomCameraIntoLevel(zoomNormal);
			}, false));
		sequence.AddAction(new FNodeActionDelay(UnityEngine.Mathf.Lerp(0.25f, 0.75f, zoomNormal)));
		
		sequence.AddAction(new FNodeActionCallMethod(StartLevel, true));
		
		mFullScreenCollider.Enabled = true;
		AddAction(sequence);
	}
	
	/// <summary>
	/// Works out where the camera would sit if focused on this territory: the territory position
	/// moved back along the camera's forward vector by the current look-at distance. Returns 1
	/// second when the camera is elsewhere, and 0 when it already sits there or no terrain point is
	/// found.
	/// </summary>
	protected float CalculateFocusDelay(FCampaignLevel campaignLevel) {
		if (campaignLevel == null) {
			return 0.0f;
		}
		
		FMapTerritory level = FApp.HUD.PageMetaMap.GetTerritory(campaignLevel);
		
		UnityEngine.Vector3 camFocusOffset = FApp.HUD.PageMetaMap.MapScroll.TouchInterface.CameraForwardPosition;
		UnityEngine.Vector3 territoryPos = level.GetPos();

		UnityEngine.Vector3 lookAtPosition;
		float dist;
		if (!FApp.HUD.PageMetaMap.MapScroll.TouchInterface.GetLookAtTerrainPoint(out lookAtPosition, out dist)) {
			return 0.0f;
		}
		
		camFocusOffset.Scale(new UnityEngine.Vector3(-1.0f*dist, -1.0f*dist, -1.0f*dist));
		territoryPos += camFocusOffset;
		
		if (FApp.HUD.PageMetaMap.MapScroll.TouchInterface.CameraPosition == territoryPos) {
			return 0.0f;
		}
		return 1.0f;
	}
	
	/// <summary>
	/// Maps the current look-at distance into the camera's hard range. With limits of 10 and 50 and
	/// a distance of 30, the result is 0.5. Distances outside the limits give values below 0 or
	/// above 1.
	/// </summary>
	protected float CalculateZoomNormal() {
		UnityEngine.Vector3 lookAtPosition;
		float actualDist;
		FApp.HUD.PageMetaMap.MapScroll.TouchInterface.GetLookAtTerrainPoint(out lookAtPosition, out actualDist);
		float normal = (actualDist-FApp.HUD.PageMetaMap.MapScroll.TouchInterface.CameraHardMinDistance)/(FApp.HUD.PageMetaMap.MapScroll.TouchInterface.CameraHardMaxDistance-FApp.HUD.PageMetaMap.MapScroll.TouchInterface.CameraHardMinDistance);
		return normal;
	}
	
	/// <summary>
	/// Moves the camera 75 percent of the way to the territory when the normal is 0 and 95 percent
	/// when it is 1; 0.5 gives 85 percent. Mathf.Lerp clamps the normal to the 0 to 1 range.
	/// </summary>
	protected void ZoomCameraIntoLevel(float normal) {
		UnityEngine.Vector3 end = UnityEngine.Vector3.Lerp(FApp.HUD.PageMetaMap.GetCameraPosition(), GetPos(), UnityEngine.Mathf.Lerp(0.75f, 0.95f, normal));
		FApp.HUD.PageMetaMap.FocusOnPosition(end, true, false, 1.5f, false, true);
	}
	
	/// <summary>
	/// Buys the next level. A failed cost lookup or failed requirement resets the site to level 0
	/// with no type. With enough gold, the level is raised and built; during the Town001 tutorial a
	/// confirm dialog pays and builds instead, and No undoes the raise. Without enough gold, a
	/// just-in-time dialog offers to cover the shortfall with gems.
	/// </summary>
	protected void HandleUpgrade(FUIButton button, FTouch touch) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
		
		FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			levelInfo.BuildableLevel = 0;
			levelInfo.AggregateBuildableType = string.Empty;
			return;
		}
		
		int cost = 0;
		if (!buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true)) {
			levelInfo.BuildableLevel = 0;
			levelInfo.AggregateBuildableType = string.Empty;
			return;
		}
		
		string failString = string.Empty;
		if (!buildable.CheckRequirements(FApp.PlayerData.HumanPlayer, levelInfo.BuildableLevel+1, out failString)) {
			FApp.HUD.PageMetaMap.CenterScreenMessage(failString, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			DisableAllPopups();
			levelInfo.BuildableLevel = 0;
			levelInfo.AggregateBuildableType = string.Empty;
		} else if (FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost)) {
			// Raised before Build, so construction starts on the new level.
			levelInfo.BuildableLevel++;
			
			// Tutorial path: payment waits for the dialog, and the tap hint points at its first
			// button.
			if (FApp.HUD.PageMetaMap.DoTutorial && FApp.HUD.PageOpen(FApp.HUD.PageStoryPopup) && string.Equals(LevelName, "Town001")) {
				FPageOkDialog dialog = FApp.HUD.OpenYesNoDialog(FLoc.GetString("Town.PurchaseUpgrade.Title"), 
					FLoc.Format("Town.PurchaseUpgrade.Body", cost), 
					FLoc.GetString("YesButton"), delegate() {
						FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, cost);
						Build();
						DisablePopupOld();
						EnablePopup(true);
					},
					FLoc.GetString("NoButton"), delegate() { levelInfo.BuildableLevel--; },
					FPageOkDialog.Styles.Normal, 
					FUIPage.TransitionStyles.Fade,
					FPageOkDialog.AndroidBackButtonType.Button1, FApp.HUD.PageStoryPopup, false);
				FApp.HUD.PageStoryPopup.AdvanceStory();
				mTapPage = dialog;
				mTapParent = null;
				mTapTimer = cTimeBetweenTaps;
				mTapPos = dialog.GetButton0Position();
				mDoTutorialTap = true;
				mOpenPages.Add(dialog);
				return;
			}
			
			FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, cost);
			Build();
			DisablePopupOld();
			EnablePopup(true);
			if (mDoTutorialTap) {
				mDoTutorialTap = false;
				mTapPage = null;
				mTapParent = null;
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(LevelName);
			if (campaignLevel != null) {
				FLootContext lootContext = new FLootContext();
				int remainingMaterial = 0;
				buildable.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
				
				int goldReceived = -cost;
				int gemsSpent = 0;
				Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
				buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, "upgrade", goldReceived, gemsSpent);
				buildingCommerceEvent.Send();
			}
		} else {
			FResourceType rShortType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
			// The shortfall: a cost of 500 with 320 gold on hand leaves 180 to buy with gems.
			int rAmount = cost-FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gold);
			FResourceType gemType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gems);
			int gemCost = FApp.ResourceManager.GetGemCostForResource(FApp.ResourceManager.ResourceIDs.Gold, rAmount);
			mOpenPages.Add(FApp.HUD.OpenJITDialog(FLoc.Format("JITPurchaseFlow.Title", gemType.VisibleName), 
				FLoc.Format("JITPurchaseFlow.Body", rAmount, rShortType.VisibleName), rShortType.Icon, rAmount.ToString(), 
				gemCost.ToString(), gemType.Icon, delegate() {
					ConfirmJITFlow("upgrade", rShortType, gemCost);
				}, 
				FLoc.GetString("CancelButton"), null,
				FPageOkDialog.Styles.Normal, 
				FUIPage.TransitionStyles.Fade,
				FPageOkDialog.AndroidBackButtonType.Button1, null, true));
			
			DisableAllPopups();
		}
	}
	
	/// <summary>
	/// Callback from the builder store once a buildable type is chosen for an empty site. It
	/// follows the HandleUpgrade flow without the requirement or gold checks, and passes gemCost to
	/// Build and to analytics.
	/// </summary>
	public void HandleBuild(int gemCost) {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
		
		FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			levelInfo.BuildableLevel = 0;
			levelInfo.AggregateBuildableType = string.Empty;
			return;
		}
		
		int cost = 0;
		if (!buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true)) {
			levelInfo.BuildableLevel = 0;
			levelInfo.AggregateBuildableType = string.Empty;
			return;
		}
		
		// Raised before the dialog, so the tutorial's No button can undo it with a decrement.
		levelInfo.BuildableLevel++;
		
		if (FApp.HUD.PageMetaMap.DoTutorial && FApp.HUD.PageOpen(FApp.HUD.PageStoryPopup) && string.Equals(LevelName, "Town001")) {
			FPageOkDialog dialog = FApp.HUD.OpenYesNoDialog(FLoc.GetString("Town.PurchaseUpgrade.Title"), 
				FLoc.Format("Town.PurchaseUpgrade.Body", cost), 
				FLoc.GetString("YesButton"), delegate() {
					FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, cost);
					Build(gemCost);
					DisablePopupOld();
					EnablePopup(true);
				},
				FLoc.GetString("NoButton"), delegate() { levelInfo.BuildableLevel--; },
				FPageOkDialog.Styles.Normal, 
				FUIPage.TransitionStyles.Fade,
				FPageOkDialog.AndroidBackButtonType.Button1, FApp.HUD.PageStoryPopup, false);
			FApp.HUD.PageStoryPopup.AdvanceStory();
			mTapPage = dialog;
			mTapParent = null;
			mTapTimer = cTimeBetweenTaps;
			mTapPos = dialog.GetButton0Position();
			mDoTutorialTap = true;
			mOpenPages.Add(dialog);
			return;
		}
		
		FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, cost);
		Build(gemCost);
		DisablePopupOld();
		EnablePopup(true);
		
		if (mDoTutorialTap) {
			mDoTutorialTap = false;
			mTapPage = null;
			mTapParent = null;
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
		
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(LevelName);
		if (campaignLevel != null) {
			FLootContext lootContext = new FLootContext();
			int remainingMaterial = 0;
			buildable.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
			
			int goldReceived = -cost;
			int gemsSpent = gemCost > 0 ? -gemCost : 0;
			Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
			buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, "build", goldReceived, gemsSpent);
			buildingCommerceEvent.Send();
		}
	}
	
	/// <summary>
	/// If the gems can be paid, spends the player's whole balance of the given resource, pays the
	/// gems, raises the level and builds. The amount spent and the gems are then recorded for
	/// analytics. Otherwise the not-enough-gems dialog opens.
	/// </summary>
	protected void ConfirmJITFlow(string transactionType, FResourceType rType, int gemCost) {
		if (FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost)) {
			int rAmount = 0;
			
			if (rType != null) {
				int resAmt = FApp.PlayerData.GetResourceAmount(rType);
				FApp.PlayerData.SpendResource(rType, resAmt);
				rAmount = resAmt;
			}
	
			FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
			
			FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
			if (levelInfo != null) {
				levelInfo.BuildableLevel++;
			}
			
			Build(gemCost);
			
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(mLevelName);
			if (campaignLevel != null) {
				FBuildable buildable = null;
				FApp.BuildManager.GetBuildable(campaignLevel.AggregateBuildableType, out buildable);
				int remainingMaterial = 0;
				if (buildable != null) {
					FLootContext lootContext = new FLootContext();
					buildable.CalculateAndApplyCollection(lootContext, levelInfo, FApp.UtcNow, false, out remainingMaterial, null, false);
				}
				
				int goldReceived = -rAmount;
				int gemsSpent = -gemCost;
				Valleza.Analytics.Events.BuildingCommerceEvent buildingCommerceEvent = new Valleza.Analytics.Events.BuildingCommerceEvent();
				buildingCommerceEvent.SetData(campaignLevel.AlternateKey, remainingMaterial, transactionType, goldReceived, gemsSpent);
				buildingCommerceEvent.Send();
			}
		} else {
			mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), 
				delegate() {
					FApp.HUD.PageStore.OpenToTab("Gems");
				},
				FPageOkDialog.Styles.Normal, 
				FUIPage.TransitionStyles.Top,
				FPageOkDialog.AndroidBackButtonType.Button0));
		}
	}
	
	/// <summary>
	/// Levels with a comic show it first and clear the zoom flag. Otherwise the loading page is
	/// pushed, and OnLoadPageFinished continues once its transition completes.
	/// </summary>
	protected void StartLevel() {
		if (mCampaignLevel == null) {
			return;
		}
		
		if (!string.IsNullOrEmpty(mCampaignLevel.ComicFile)) {
			mIsZooming = false;
			FApp.HUD.PageComic.SetCampaignLevel(mCampaignLevel);
			FApp.HUD.PushPage(FApp.HUD.PageComic);
			return;
		}
		
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;
		FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinished;
		FApp.HUD.PushPage(FApp.HUD.PageLoading);
	}
	
	/// <summary>
	/// Detaches itself so it fires once, then waits one frame before calling FinishStartLevel.
	/// </summary>
	protected void OnLoadPageFinished() {
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;
		
		FNodeActionSequence sequence = new FNodeActionSequence(new FNodeActionDelayFrame(1),
			new FNodeActionCallMethod(FinishStartLevel, true)
		);
		AddAction(sequence);
	}
	
	/// <summary>
	/// Picks the map subtype: an occupied level fights its stored occupier as Repel; otherwise
	/// battleground editing, story, or town by default. On success, the next page is pushed under
	/// the loading page. On failure, map updates resume, the loading page transitions out and the
	/// input-blocking collider turns off.
	/// </summary>
	protected void FinishStartLevel() {
		FApp.HUD.PageMetaMap.AllowUpdates = false;
		mIsZooming = false;
		FWorld.MapSubtype mapSubType = FWorld.MapSubtype.None;
		
		if (mCampaignLevel.Occupied) {
			mapSubType = FWorld.MapSubtype.Repel;
			Valleza.Server.FServer.Game.SelectedOpponent = Valleza.Server.FServer.Player.GetLevelOccupier(mCampaignLevel.AlternateKey);
		} else if (mCampaignLevel.IsBattlegroundLevel) {
			mapSubType = FWorld.MapSubtype.BattlegroundEdit;
		} else if (mCampaignLevel.IsStoryLevel) {
			mapSubType = FWorld.MapSubtype.Story;
		} else {
			mapSubType = FWorld.MapSubtype.Town;
		}

		bool success = FApp.StartLevel(mCampaignLevel, mapSubType, null);
		if (success) {
			if (mapSubType == FWorld.MapSubtype.BattlegroundEdit) {
				FApp.HUD.PushPageUnder(FApp.HUD.PageBattlegroundEditor, FApp.HUD.PageLoading);
			} else if (mCampaignLevel.ShowPreGame) {
				FApp.HUD.PushPageUnder(FApp.HUD.PagePreGame, FApp.HUD.PageLoading);
			} else {
				FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageLoading);
				FApp.HUD.RemovePagesUnder(FApp.HUD.PageGame);
			}
		} else {
			FApp.HUD.PageMetaMap.AllowUpdates = true;
			FApp.HUD.PageLoading.TransitionOut();
			mFullScreenCollider.Enabled = false;
		}
	}
	
	protected void HandleGuildInviteButton(FUIButton button, FTouch touch) {
		UnityEngine.Debug.Log("NYI");
	}
	
	public FNode GetPopup() {
		return mPopup;
	}
	
	/// <summary>
	/// Also enables or disables both bubbles' buttons to match.
	/// </summary>
	public void IgnoreInput(bool ignore) {
		mIgnoreInput = ignore;
		if (mActionBubble != null) {
			mActionBubble.GetBubbleButton().Enable(!ignore, false);
		}
		if (mTributeBubble != null) {
			mTributeBubble.GetBubbleButton().Enable(!ignore, false);
		}
	}
	
	/// <summary>
	/// Builds an upgrade layout inside the larger popup. It holds a green gold-cost button wired to
	/// HandleUpgrade, the building's portrait, stat lines stacked under a stats title, unlock icons
	/// in a row under an unlocks title, and the next level's build time. The popup and its content
	/// box must already exist.
	/// </summary>
	protected void ShowUpgradePopup() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mLevelName);
		if (levelInfo == null) {
			return;
		}
		
		FBuildable buildable = null;
		if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
			return;
		}
		
		FNode.Cleanup(mPopupDescription); mPopupDescription = null;
		
		FUIIconAndTextButton upgradeButton = new FUIIconAndTextButton(buildable.DisplayName);

		upgradeButton.SetBackground("OuterButtonGreen.png");
		upgradeButton.HandleRelease -= HandleUpgrade;
		upgradeButton.HandleRelease += HandleUpgrade;
		
		int cost = 0;
		if (!buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true)) {
			return;
		}
		
		upgradeButton.AddIconAndLabel(FApp.ResourceManager.GetResourceIcon("Gold"), string.Empty, 50.0f, FHUD.DefaultFontStyle, 24, -15.0f, 0.0f);
		upgradeButton.SetText(cost.ToString(), FHUD.DefaultFontStyle, 24, 14.0f);

		upgradeButton.AddSimpleConstraintX(cPopupButtonSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		upgradeButton.AddSimpleConstraintY(cPopupButtonSize.y+10.0f, null, FNode.Sides.BOTTOM, FNode.Sides.MIDDLE, cButtonYOffset, FNode.ScaleControls.SIZE);
		mPopupBG.AddChild(upgradeButton);
		
		string descriptionPortrait = string.Empty;
		if (!buildable.GetPortrait(levelInfo.BuildableLevel, out descriptionPortrait)) {
			return;
		}
		
		if (mPopupTitle != null) {
			mPopupTitle.Text = FLoc.Format("TerritoryUpgrade.Initial.Title", levelInfo.BuildableLevel+2);
		}

		FUIVisualText upgradePortrait = new FUIVisualText("upgrade portrait");
		upgradePortrait.AddSimpleConstraintX(100.0f, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 40.0f, FNode.ScaleControls.SIZE);
		upgradePortrait.AddSimpleConstraintY(100.0f, mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
		upgradePortrait.SetBackground(descriptionPortrait);
		upgradePortrait.SetText(FLoc.GetString(buildable.DisplayName), FHUD.DefaultFontStyle, 36);
		upgradePortrait.JustifyText(100.0f, 50.0f, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10.0f);
		mPopupNodeBox.AddChild(upgradePortrait);
		
		// The title shows BuildableLevel plus 2, which is the next level in player numbering.
		// Entries for that next level are split into stat lines and unlock icons.
		List<FLevelUpDialogueEntry> dialogueEntries = buildable.GetLevelUpDialogueEntries(levelInfo.BuildableLevel+1);
		List<FLevelUpDialogueEntry> statEntries = null;
		List<FLevelUpDialogueEntry> unlockEntries = null;
		
		if (dialogueEntries != null) {
			statEntries = dialogueEntries.FindAll(x => x.IsStat);
			unlockEntries = dialogueEntries.FindAll(x => !x.IsStat);
		}
		
		float xOffset = 10.0f;

		FNode refStatNode = mPopupTitle;
		if (statEntries != null && statEntries.Count > 0) {
			FLabel statsTitle = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("TerritoryUpgrade.StatsTitle"), 18);
			statsTitle.AddSimpleConstraintX(200.0f, upgradePortrait, FNode.Sides.RIGHT, FNode.Sides.LEFT, xOffset, FNode.ScaleControls.SIZE);
			statsTitle.AddSimpleConstraintY(25.0f, mPopupTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			statsTitle.Justify(FNode.Sides.LEFT, FNode.Sides.MIDDLE);
			mPopupNodeBox.AddChild(statsTitle);
			refStatNode = statsTitle;
			
			for (int ii = 0; ii < statEntries.Count; ii++) {
				FLevelUpDialogueEntry entry = statEntries[ii];
				FLabel statLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString(entry.Text), 18);
				statLabel.AddSimpleConstraintX(200.0f, upgradePortrait, FNode.Sides.RIGHT, FNode.Sides.LEFT, xOffset, FNode.ScaleControls.SIZE);
				statLabel.AddSimpleConstraintY(25.0f, refStatNode, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
				statLabel.Justify(FNode.Sides.LEFT, FNode.Sides.MIDDLE);
				mPopupNodeBox.AddChild(statLabel);
				refStatNode = statLabel;
			}
		}
		
		if (unlockEntries != null && unlockEntries.Count > 0) {
			FLabel unlocksTitle = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("TerritoryUpgrade.UnlocksTitle"), 18);
			unlocksTitle.AddSimpleConstraintX(200.0f, upgradePortrait, FNode.Sides.RIGHT, FNode.Sides.LEFT, xOffset, FNode.ScaleControls.SIZE);
			unlocksTitle.AddSimpleConstraintY(25.0f, refStatNode, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
			unlocksTitle.Justify(FNode.Sides.LEFT, FNode.Sides.MIDDLE);
			mPopupNodeBox.AddChild(unlocksTitle);
			// Unlock tiles chain left to right, starting from the portrait. Each is 80 wide, and
			// all sit directly under the unlocks title.
			FNode refNode = upgradePortrait;
			for (int ii = 0; ii < unlockEntries.Count; ii++) {
				FLevelUpDialogueEntry entry = unlockEntries[ii];
				FUIVisualText iconAndText = new FUIVisualText("level up entry");
				iconAndText.AddSimpleConstraintX(80.0f, refNode, FNode.Sides.RIGHT, FNode.Sides.LEFT, xOffset, FNode.ScaleControls.SIZE);
				// essentially hax to make things always line up nicely with icon and text
				iconAndText.AddSimpleConstraintY(80.0f, unlocksTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.SIZE);
				iconAndText.SetBackground(entry.Icon);
				iconAndText.SetText(FLoc.GetString(entry.Text), FHUD.DefaultFontStyle, 18);
				iconAndText.JustifyText(80.0f, 25.0f, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f);
				mPopupNodeBox.AddChild(iconAndText);
				refNode = iconAndText;
			}
		}
		
		// The build time shown is the next level's, pinned 50 units above the bottom of the box. A
		// failed lookup leaves the popup at its earlier size.
		float buildTime = 0.0f;
		if (!buildable.GetBuildTime(levelInfo.BuildableLevel+1, out buildTime)) {
			return;
		}
		
		FLabel buildTimeLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.Format("TerritoryUpgrade.BuildTime", FUtil.FormatTime(buildTime)), 18);
		buildTimeLabel.AddSimpleConstraintX(200.0f, upgradePortrait, FNode.Sides.RIGHT, FNode.Sides.LEFT, xOffset, FNode.ScaleControls.SIZE);
		buildTimeLabel.AddSimpleConstraintY(25.0f, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, -50.0f, FNode.ScaleControls.SIZE);
		buildTimeLabel.Justify(FNode.Sides.LEFT, FNode.Sides.MIDDLE);
		mPopupNodeBox.AddChild(buildTimeLabel);
		
		mPopupNodeBox.AddSimpleConstraintX(cPopupSize.x+100.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);

		mPopupBG.AddSimpleConstraintX(cPopupSize.x+100.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.SIZE);
		mPopupBG.AddSimpleConstraintY(cPopupSize.y+50.0f+cPopupButtonSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.SIZE);
	}
	
	/// <summary>
	/// Opens the dedicated upgrade page. Its confirm calls HandleUpgrade with a new button and
	/// touch, which HandleUpgrade does not read.
	/// </summary>
	public void ShowNewUpgradePopup() {
		FApp.HUD.PushPage(FApp.HUD.PageBuildingUpgrade);
		FApp.HUD.PageBuildingUpgrade.Setup(mLevelName, ()=>HandleUpgrade(new FUIButton(), new FTouch())
			, null);
	}
	
	public bool IsActive() {
		if (mTerritoryGO != null && mTerritoryGO.Base != null) {
			return mTerritoryGO.Base.activeInHierarchy;
		}
		return false;
	}
	
	/// <summary>
	/// Spawns the named effect at the model's position, using the prefab's rotation. Both outputs
	/// are null, and the result is false, for an invalid name or an unknown effect.
	/// </summary>
	public bool SpawnImpactEffect(string effectName, out FImpactEffect effect, out FGameObjectWrapper effectWrapper) {
		effect = null;
		effectWrapper = null;
		
		if(!FUtil.Valid(effectName)) {
			return false;
		}
		
		effect = FImpactEffectManager.GetImpactEffect(effectName);
		
		if(effect != null) {
			effectWrapper = effect.SpawnAtPosition(this.GetPos(), effect.Spawn.Prefab.transform.rotation);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Compares the popup's screen extents with the popup container and re-anchors the popup by the
	/// overflow on each side. For example, a popup whose left edge is at −20, in a container
	/// starting at 0, is shifted 20 to the right.
	/// </summary>
	public void PushPopupInsideContainer(FNode popup) {
		UnityEngine.Vector2 containerMin = new UnityEngine.Vector2();
		UnityEngine.Vector2 containerMax = new UnityEngine.Vector2();
		FApp.HUD.PageMetaMap.mPopupContainer.CalculateExtentsInScreenSpace(out containerMin, out containerMax);
		
		UnityEngine.Vector2 popupMin = new UnityEngine.Vector2();
		UnityEngine.Vector2 popupMax = new UnityEngine.Vector2();
		popup.CalculateExtentsInScreenSpace(out popupMin, out popupMax);
		
		if (popupMin.x < containerMin.x) {
			float deltaX = containerMin.x-popupMin.x;
			popup.AddSimpleConstraintX(popup.Width, null, FNode.Sides.CENTER, FNode.Sides.CENTER, deltaX, FNode.ScaleControls.SIZE);
		}
		
		if (popupMax.x > containerMax.x) {
			float deltaX = popupMax.x-containerMax.x;
			popup.AddSimpleConstraintX(popup.Width, null, FNode.Sides.CENTER, FNode.Sides.CENTER, -deltaX, FNode.ScaleControls.SIZE);
		}
		
		if (popupMax.y > containerMax.y) {
			float deltaY = popupMax.y-containerMax.y;
			popup.AddSimpleConstraintY(popup.Height, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, -deltaY, FNode.ScaleControls.SIZE);
		}
		
		if (popupMin.y < containerMin.y) {
			float deltaY = containerMin.y-popupMin.y;
			popup.AddSimpleConstraintY(popup.Height, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, deltaY, FNode.ScaleControls.SIZE);
		}
	}
	
	protected void HandleRansomRelease(FUIButton button, FTouch touch) {
		DoRansom();
	}
	
	/// <summary>
	/// Forfeits the level: it is marked not owned locally and the popups close. When a server
	/// connection exists, the ransom is also reported, with an empty callback.
	/// </summary>
	protected void DoRansom() {
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mCampaignLevel.AlternateKey);
		if (levelInfo != null) {
			levelInfo.SetOwned(false);
			
			DisableAllPopups();
			if (Valleza.Server.FServer.HaveEstablished) {
				Valleza.Server.FServer.Player.PayRansom(mCampaignLevel.AlternateKey, () => {
				});
			}
		}
	}
	
	/// <summary>
	/// Only battleground levels can be opened for editing; it reuses the normal StartLevel path.
	/// </summary>
	public void EditBattleground() {
		if (mCampaignLevel == null || !mCampaignLevel.IsBattlegroundLevel) {
			return;
		}
		StartLevel();
	}
	
	/// <summary>
	/// On first use, builds the sign at the UpgradeBone found under the parent, parented to the map
	/// object. If the bone is missing, the instance is destroyed and nothing is kept, so the next
	/// call tries again. Once built, later calls only re-enable its renderer.
	/// </summary>
	protected void ShowUpgradeSign() {
		if (mUpgradeSignGOW == null) {
			FGOTreeInstance signInst = FGOTreeManager.Build("UpgradeSign");
			if (signInst != null && mParentGO != null) {
				UnityEngine.GameObject bone = mParentGO.FindFirstRecursive("UpgradeBone");
				if (bone != null) {
					signInst.Base.transform.parent = FApp.HUD.PageMetaMap.MapGO.transform;
					signInst.Base.transform.localPosition = bone.transform.position;
					signInst.Base.transform.localEulerAngles = signInst.MetaMapRotation;
					signInst.Base.transform.localScale = signInst.MetaMapScale;
					signInst.Base.SetActive(true);
					mUpgradeSignGOW = new FGameObjectWrapper(signInst.Base, false, signInst.BasePrefab);
				} else {
					UnityEngine.Object.Destroy(signInst.Base);
					mUpgradeSignGOW = null;
				}
			}
		} else {
			mUpgradeSignGOW.GO.GetComponent<UnityEngine.Renderer>().enabled = true;
		}
	}
	
	/// <summary>
	/// Only disables the renderer; the sign object stays for the next show.
	/// </summary>
	protected void HideUpgradeSign() {
		if (mUpgradeSignGOW != null) {
			mUpgradeSignGOW.GO.GetComponent<UnityEngine.Renderer>().enabled = false;
		}
	}
	
	/// <summary>
	/// Disposes the sign with a delay and clears the field, so ShowUpgradeSign builds it again.
	/// </summary>
	protected void DestroyUpgradeSign() {
		if (mUpgradeSignGOW == null) {
			return;
		}
		mUpgradeSignGOW.DelayedDispose();
		mUpgradeSignGOW = null;
	}
	
    /// <summary>
    /// The values double as animation action IDs: Refresh passes them to PlayAnimType, and
    /// FireEndTag matches Opening's value, 2.
    /// </summary>
    protected enum BookAnimation { None = -1, Closed = 0, Open = 1, Opening = 2, Count = 3 };
}
