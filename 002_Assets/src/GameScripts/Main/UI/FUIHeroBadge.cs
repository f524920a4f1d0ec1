/*
 * Draws one hero slot in the HUD: a portrait with background, an age button, a hitpoint bar, a
 * radial respawn timer over the icon, and up to six small squad entries. Initialize builds the
 * child nodes and lays them out with constraints, and must run first because Layout does nothing
 * until it has. SetHero then binds a living squad or a pending respawn and stamps this badge's id
 * onto it. While the badge is on stage, every Futile update calls Sync, which shows or hides the
 * bar, timer, entries and highlight from the hero's current state. Presses on the background
 * collider select the hero, centre the camera on a double tap, explain an age lock, or play a fail
 * bounce.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIHeroBadge : FNode, IHeroSquadEntryResponder {
    public static Vector2 cEdgeMargin = new Vector2(0.0f, 48.0f);
    public static Vector2 cEdgeSpacing = new Vector2(0.0f, 8.0f);
    
    /// <summary>
    /// Outer badge size, which Layout applies to the badge, its collider and its background alike.
    /// </summary>
    public static Vector2 cSize = new Vector2(110.0f, 92.0f);
    public static Vector2 cHeroNodeSize = new Vector2(84.0f, 84.0f);
    public static Vector2 cHeroNodeOffset = new Vector2(4.0f, 0.0f);
    public static Vector2 cHeroBackgroundSize = new Vector2(84.0f, 84.0f);
    public static Vector2 cHeroBackgroundOffset = new Vector2(0.0f, 0.0f);
    public static Vector2 cHeroIconSize = new Vector2(72.0f, 72.0f);
    public static Vector2 cAgeIconSize = new Vector2(36.0f, 36.0f);
    public static Vector2 cHeroIconOffset = new Vector2(0.0f, 0.0f);
    public static Vector2 cHeroHitpointBarSize = new Vector2(72.0f, 8.0f);
    public static Vector2 cHeroHitpointBarForegroundSize = new Vector2(68.0f, 4.0f);
    public static Vector2 cHeroHitpointBarOffset = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// The entries stack upward beside the hero node, each one entry height above the last, so with
    /// offset (1, 2) entry i sits 2 + 16*i above the hero node's bottom: entry 0 at 2, entry 5 at
    /// 82.
    /// </summary>
    public static Vector2 cSquadEntrySize = new Vector2(16.0f, 16.0f);
    public static Vector2 cSquadEntryOffset = new Vector2(1.0f, 2.0f);

    protected bool mInitialized;
    protected FUICollider mBackgroundCollider;
    protected FSlicedSprite mBackground;
    protected FNode mHeroNode;
    protected FSlicedSprite mHeroBackground;
    protected FSprite mHeroIcon;
    protected FUIButton mAgeIndicator;
    protected FUIProgressBar mHeroHitpointBar;
    protected FItemType mHeroType;
    protected FSquad mHero;
    /// <summary>
    /// Stays -1 until Initialize; SetHero writes it onto the hero's BadgeID or the respawn's
    /// SpawnOrder, and the sync methods pass it to GetHeroRespawnByBadgeID.
    /// </summary>
    protected int mID = -1;
    protected bool mSelected;

    protected int mLastSquadEntryCount;
    /// <summary>
    /// Read only by Layout, so setting Offset takes effect on the next Layout call.
    /// </summary>
    protected Vector2 mOffset = Vector2.zero;
    /// <summary>
    /// Initialize fills this with six entries; slot i shows the (i+1)th non-leader unit, or else a
    /// pending train action.
    /// </summary>
    protected List<FUIHeroSelectionPanelSquadEntry> mSquadEntries = new List<FUIHeroSelectionPanelSquadEntry>();

    /// <summary>
    /// Covers the hero icon while there is no living hero; its percentage is the respawn's
    /// remaining fraction.
    /// </summary>
    protected FRadialWipeSprite mHeroTimer;

    /// <summary>
    /// Time of the last press on the background, compared against the next press to detect a double
    /// tap.
    /// </summary>
    protected float mTapTime = -1.0f;

    protected FGameObjectNode mAttentionHighlight;
    /// <summary>
    /// Seconds left before SyncAttentionHighlight removes the highlight.
    /// </summary>
    protected float mAttentionHighlightTimer;

    protected bool mTransitioningIn;
    protected bool mTransitioningOut;

    public Vector2 Offset { get { return mOffset; } set { mOffset = value; } }
    public FItemType HeroType { get { return mHeroType; } }
    public FSquad Hero { get { return mHero; } }
    public bool TransitioningIn { get { return mTransitioningIn; } }
    public bool TransitioningOut { get { return mTransitioningOut; } }
    /// <summary>
    /// True after any SetHero call that passed a respawn, even if a living hero was passed too.
    /// </summary>
    public bool IsRespawn { get; protected set; }
    public int ID { get { return mID; } }

    public FUIHeroBadge() : base("UIHeroBadge") { }
    /// <summary>
    /// Each node above the squad entries is only created when its field is null, and then added to
    /// its parent again; the six squad entries are built and added on every call.
    /// </summary>
    public void Initialize(int id) {
        mInitialized = true;
        mID = id;

        //
        // Add the background collider
        //
        if (mBackgroundCollider == null) {
            mBackgroundCollider = new FUICollider("HeroBadgeBackgroundCollider", false);
            mBackgroundCollider.SignalPress += HandlePress;
            mBackgroundCollider.SignalRelease += HandleRelease;
            mBackgroundCollider.SignalCancel += HandleCancel;
            mBackgroundCollider.ReleaseActivationDistance = 40.0f;
        }
        AddChild(mBackgroundCollider);

        //
        // Add the background
        //
        if (mBackground == null) {
            mBackground = new FSlicedSprite("BGTrans.png", -1);
        }
        AddChild(mBackground);

        //
        // Add the hero node and planter
        //
        if (mHeroNode == null) {
            mHeroNode = new FNode("HeroNode");
        }
        AddChild(mHeroNode);
         
        if (mHeroBackground == null) {
            mHeroBackground = new FSlicedSprite("PortraitBgWater.png", -1);
        }
        mHeroNode.AddChild(mHeroBackground);

        //
        // Add the hero icon
        //
        if (mHeroIcon == null) {
            mHeroIcon = new FSprite("HeroNodeIcon", "SwordsmanWaterHeroIcon.png");
        }
        mHeroNode.AddChild(mHeroIcon);

        //
        // Add the Age Indicator
        // 
        if (mAgeIndicator == null) {
            mAgeIndicator = new FUIButton("AgeIndicator");
						mAgeIndicator.SetBackground("Age01.png", false);
            mAgeIndicator.HandleRelease += HandleAgeIndicator;
        }
        mHeroNode.AddChild(mAgeIndicator);

        //
        // Add the health bar
        //
        if (mHeroHitpointBar == null) {
						mHeroHitpointBar = new FUIProgressBar(string.Empty);
            mHeroHitpointBar.Name = "HeroNodeHitpointBar";
            mHeroHitpointBar.SetData("BlackSquare.png", cHeroHitpointBarSize, "WhiteSquare.png", cHeroHitpointBarForegroundSize, "WhiteSquare.png", cHeroHitpointBarForegroundSize);
            mHeroHitpointBar.AddMidgroundPoint(1.0f, Color.yellow);
            mHeroHitpointBar.AddForegroundPoint(0.3f, Color.red);
            mHeroHitpointBar.AddForegroundPoint(1.0f, Color.green);
            mHeroHitpointBar.SetPercentage(1.0f, true);
        }
        mHeroNode.AddChild(mHeroHitpointBar);

        //
        // Add the hero node spawn timer
        //
        if (mHeroTimer == null) {
            mHeroTimer = new FRadialWipeSprite("BlackSquare.png", false);
            mHeroTimer.Alpha = 0.8f;
            mHeroTimer.Name = "HeroNodeTimer";
        }
        // The timer is parented to the icon, not the hero node, so it draws over the portrait, and
        // Layout gives it the icon's size.
        mHeroIcon.AddChild(mHeroTimer);

        //
        // Add the squad entries
        //
        for (int i = 0; i < 6; i++) {
            FUIHeroSelectionPanelSquadEntry squad = new FUIHeroSelectionPanelSquadEntry(this, cSquadEntrySize);
            mSquadEntries.Add(squad);
            squad.Name = "HeroBadgeSquadEntry" + i;
            squad.Initialize();
            AddChild(squad);
        }

        //
        // Do some initial layouting so we have container rects
        //
        Layout();
        // With no hero and no respawn, mHeroType stays null, so the icon keeps its default sprite
        // and SetHeroBackground falls back to the water portrait.
        SetHero(null, null, false);
        SetHeroBackground();
        HandleResize();
    }
    /// <summary>
    /// Only adds constraints and returns false before Initialize; it does not resize anything by
    /// itself.
    /// </summary>
    public bool Layout() {
        if (!mInitialized) {
            return false;
        }
        //
        // Main
        //
        AddSimpleConstraintX(cSize.x, null, FNode.Sides.Left, FNode.Sides.Left, mOffset.x);
        AddSimpleConstraintY(cSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, mOffset.y);

        if (mBackgroundCollider != null) {
            mBackgroundCollider.AddSimpleConstraint(cSize);
        }
        if (mBackground != null) {
            mBackground.AddSimpleConstraint(cSize);
        }

        //
        // Hero node
        //
        if (mHeroNode != null) {
            mHeroNode.AddSimpleConstraintX(cHeroNodeSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cHeroNodeOffset.x);
            mHeroNode.AddSimpleConstraintY(cHeroNodeSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, cHeroNodeOffset.y);
        }

        if (mHeroBackground != null) {
            mHeroBackground.AddSimpleConstraint(cHeroBackgroundSize);
        }

        if (mHeroIcon != null) {
            mHeroIcon.AddSimpleConstraint(cHeroIconSize, cHeroIconOffset);
        }
				
        if (mAgeIndicator != null) {
            // The age button is pinned to the bottom-right corner of the hero node.
            mAgeIndicator.AddSimpleConstraintX(cAgeIconSize.x, null, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
            mAgeIndicator.AddSimpleConstraintY(cAgeIconSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        }

        if (mHeroHitpointBar != null) {
            // The bar is sized by cHeroHitpointBarSize, centred on the icon horizontally and flush
            // with the icon's bottom.
            mHeroHitpointBar.AddSimpleConstraintX(cHeroHitpointBarSize.x, mHeroIcon, FNode.Sides.CenterX, FNode.Sides.CenterX, cHeroHitpointBarOffset.x);
            mHeroHitpointBar.AddSimpleConstraintY(cHeroHitpointBarSize.y, mHeroIcon, FNode.Sides.Bottom, FNode.Sides.Bottom, cHeroHitpointBarOffset.y);
        }

        if (mHeroTimer != null) {
            mHeroTimer.AddSimpleConstraint(cHeroIconSize);
        }

        //
        // Squad entries
        //
        Vector2 squadEntryOffset = cSquadEntryOffset;
        for (int i = 0; i < mSquadEntries.Count; i++) {
            FUIHeroSelectionPanelSquadEntry squad = mSquadEntries[i];
            squad.AddSimpleConstraintX(cSquadEntrySize.x, mHeroNode, FNode.Sides.Right, FNode.Sides.Left, squadEntryOffset.x);
            squad.AddSimpleConstraintY(cSquadEntrySize.y, mHeroNode, FNode.Sides.Bottom, FNode.Sides.Bottom, squadEntryOffset.y);
            // Each entry moves up by its own height, so the six entries form one column with no
            // gaps.
            squadEntryOffset.y += cSquadEntrySize.y;
        }

        return true;
    }
    /// <summary>
    /// Returns early only when the same non-null hero is passed again; passing null twice still
    /// refreshes everything.
    /// </summary>
    public void SetHero(FSquad hero, FHeroRespawn respawn, bool selected) {
        if (mHero != null && mHero == hero) {
            return;
        }
        IsRespawn = (respawn != null);

        //
        // Clear out the old hero's badge ID
        //
        if (mHero != null && hero == null) {
            mHero.BadgeID = -1;
        }

        //
        // Update with hero details
        //
        mHero = hero;
        if (mHero != null) {
            mHero.BadgeID = mID;
            mHeroType = mHero.Type;
        }
        else if (respawn != null) {
            // The respawn is tagged with this badge's id.
            respawn.SpawnOrder = mID;
            mHeroType = respawn.HeroType;
        }
        mSelected = selected;

        //
        // Refresh the node with hero specific settings like icon and buttons
        //
        if (mHeroNode != null && mHeroType != null) {
            // The hero node is re-added if something has taken it off stage, since the icon and
            // age button live under it.
            if (!mHeroNode.OnStage) {
                AddChild(mHeroNode);
            }

            if (mHeroIcon != null) {
                mHeroIcon.SetSprite(mHeroType.Icon);
            }
					
            if (mAgeIndicator != null) {
							// The age button is hidden unless a respawn needs an age above the
							// controlling player's age. Example: respawn.Age 1 with player age 0
							// gives Data 2 and Age02.png, and Age 2 gives Data 3 and Age03.png.
							// Any other age leaves spriteName empty, so the button is removed.
							if ( respawn == null || respawn.Age <= FApp.World.ControlPlayer.Age ) {
								mAgeIndicator.RemoveFromContainer();
							} else {
								string spriteName = string.Empty ;  
                mAgeIndicator.Data = respawn.Age + 1;
                if ( respawn.Age == 1 ) {
                    spriteName = "Age02.png" ;
                } else if ( respawn.Age == 2 ) {
                    spriteName = "Age03.png" ;
                } 
                if ( FUtil.Valid( spriteName ) ) {
                    mAgeIndicator.SetBackground( spriteName, false ) ;
                } else {
                    mAgeIndicator.RemoveFromContainer();
                }
							}
					} 
        }
        // Every visual that depends on the new hero is refreshed before HandleResize applies the
        // layout.
        SetHeroBackground();
        SyncHitpointBar();
        SyncTimer();
        SyncSquadEntries();

        HandleResize();
    }
    /// <summary>
    /// Shows the same age message as a press on a non-living badge with a visible age button. The
    /// ordinal key comes from the button's Data, e.g. Data 2 reads "HeroPicker.AgeOrdinal.2".
    /// </summary>
    protected void HandleAgeIndicator(FUIButton button, FTouch touch) {
			if ( button != null ) {
				string ageString = FLoc.GetString( "HeroPicker.AgeOrdinal." + button.Data ) ;
				FApp.HUD.PageGame.CenterScreenMessage( FLoc.Format("HeroPicker.SlotAvailableAge.SpecifyHero", HeroType.VisibleName, ageString), Color.white, FHUD.DefaultErrorMessageDuration ) ;
			}
		}
    /// <summary>
    /// Builds the sprite name as prefix, then an optional "Selected", then ".png". With no hero
    /// type and the badge selected this gives "PortraitBgWaterSelected.png"; a type with prefix P
    /// that is not selected gives "P.png".
    /// </summary>
    protected void SetHeroBackground() {
        if (mHeroBackground == null) {
            return;
        }
        string name = "PortraitBgWater";
        if (mHeroType != null) {
            name = mHeroType.GetButtonBackgroundPrefix();
        }
        if (mSelected) {
            name += "Selected";
        }
        name += ".png";
        mHeroBackground.SetSprite(name);
    }
    /// <summary>
    /// Runs once when the badge is added to stage and then on every update, so each step must be
    /// cheap and repeatable.
    /// </summary>
    public void Sync() {
        SyncHitpointBar();
        SyncTimer();
        SyncSquadEntries();
        SyncAttentionHighlight();
        SyncActive();
    }
    protected void SyncHitpointBar() {
        if (mHeroHitpointBar == null) {
            return;
        }
        // The bar is shown only for a hero that is alive and not dying, and it shows GetHeroHealth
        // as its fill; otherwise it is taken off stage.
        if (mHero != null && mHero.Alive && !mHero.Dying && mHeroHitpointBar != null) {
            if (!mHeroHitpointBar.OnStage) {
                mHeroNode.AddChild(mHeroHitpointBar);
            }
            mHeroHitpointBar.SetPercentage(mHero.GetHeroHealth(), false);
        }
        else {
            mHeroHitpointBar.RemoveFromContainer();
        }
    }
    protected void SyncTimer() {
        if (mHeroTimer == null || mHeroIcon == null) {
            return;
        }
        // A living hero hides the timer. Otherwise the timer covers the icon, and ResizeChildren
        // runs after re-adding it so it gets its size.
        if (mHero != null && mHero.Alive && !mHero.Dying) {
            if (mHeroTimer.OnStage) {
                mHeroTimer.RemoveFromContainer();
            }
        }
        else {
            if (!mHeroTimer.OnStage) {
                mHeroIcon.AddChild(mHeroTimer);
                ResizeChildren();
            }
            FHeroRespawn respawn = FApp.World.ControlPlayer.GetHeroRespawnByBadgeID(mID);
            if (respawn == null) {
                // With no respawn found for this badge the wipe is fully shown. Otherwise it shows
                // the remaining fraction, e.g. progress 0.25 gives 0.75.
                mHeroTimer.percentage = 1.0f;
            }
            else {
                mHeroTimer.percentage = 1.0f - respawn.GetProgress();
            }
        }

    }
    protected void SyncActive() {
        if (mHeroIcon == null) {
            return;
        }
        // The icon is greyed only while a respawn for this badge exists and has not yet spawned.
        if (mHero != null && mHero.Alive && !mHero.Dying) {
            mHeroIcon.Color = Color.white;
        }
        else {
            FHeroRespawn respawn = FApp.World.ControlPlayer.GetHeroRespawnByBadgeID(mID);
            if (respawn == null || respawn.Spawned) {
                mHeroIcon.Color = Color.white;
            }
            else {
                mHeroIcon.Color = Color.grey;
            }
        }
    }
    protected void SyncSquadEntries() {
        // The entries are shown only for a living, non-dying hero whose type is Badged; in any
        // other case all six are removed.
        if (mHero == null || !mHero.Alive || mHero.Dying || !mHero.Type.Badged) {
            for (int i = 0; i < mSquadEntries.Count; i++) {
                RemoveChild(mSquadEntries[i]);
            }
            return;
        }

        int unitIndex = 0;
        int trainIndex = 0;
        // Existing units fill the slots first; after them, pending Train actions are shown in
        // order.
        int squadUnitIndex = 1; // Units index at 0 is always the hero/leader, so we skip it

        bool changed = false;
        // Up to min(MaximumSquadSize - 1, 6) slots are filled. Example: MaximumSquadSize 5 with
        // Units of count 3 shows Units[1] and Units[2] in slots 0 and 1. Slots 2 and 3 then query
        // Train actions 0 and 1, and slots 4 and 5 are removed below.
        while (unitIndex < mHero.Type.MaximumSquadSize - 1 && unitIndex < mSquadEntries.Count) {
            FUnit unit = null;
            FItemType itemType = null;
            int itemIndex = -1;
            if (squadUnitIndex < mHero.Units.Count) {
                unit = mHero.Units[squadUnitIndex].Unit;
                if (unit != null) {
                    itemType = unit.Type;
                }
                squadUnitIndex++;
            }
            else {
                // trainIndex advances only when an action is found, so after a missing action the
                // next slot queries the same index again. A slot with no unit and no action is
                // still shown, with a null type and itemIndex -1.
                FSquadActionTrain action = mHero.AI.GetActionByType(FSquadAction.Types.Train, trainIndex) as FSquadActionTrain;
                if (action != null && action.TrainTypes != null && action.TrainTypes.Count > 0) {
                    itemType = action.TrainTypes[0];
                    itemIndex = trainIndex;
                    trainIndex++;
                }
            }

            FUIHeroSelectionPanelSquadEntry squadEntry = mSquadEntries[unitIndex];
            if (!squadEntry.OnStage) {
                AddChild(squadEntry);
                changed = true;
            }
            // The entry is only reset when NeedsSet reports a difference, so unchanged entries are
            // not rebuilt on every update.
            if (squadEntry.NeedsSet(unit, itemType, itemIndex)) {
                squadEntry.SetItemType(unit, itemType, itemIndex);
            }

            unitIndex++;
            if (unitIndex > mSquadEntries.Count) {
                break;
            }
        }

        // The end of the badge doesn't have any items, turn them to sand already
        for (; unitIndex < mSquadEntries.Count; unitIndex++) {
            RemoveChild(mSquadEntries[unitIndex]);
        }

        // A relayout happens only when an entry came back on stage, which is when it needs
        // constraints applied.
        if (changed) {
            ResizeChildren();
        }
    }
    #region FContainer
    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // Removing the handler before adding it keeps a single subscription if the badge is added
        // to stage more than once.
        Futile.instance.SignalUpdate -= HandleUpdate;
        Futile.instance.SignalUpdate += HandleUpdate;

        Sync();
    }
    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        // Once off stage the badge stops syncing until it is added again.
        Futile.instance.SignalUpdate -= HandleUpdate;
    }
    #endregion
    #region FNode
    protected override void HandleUpdate() {
        base.HandleUpdate();

        Sync();
    }
    #endregion
    /// <summary>
    /// Returns true only when the hero's AI is training and the Train action at index is currently
    /// training it. progress is then the remaining fraction, e.g. a current progress of 0.4 gives
    /// 0.6.
    /// </summary>
    public bool IsTraining(FItemType it, int index, out float progress) {
        progress = 0.0f;

        if (mHero == null || mHero.AI == null || it == null) { 
            return false;
        }
        if (!mHero.AI.IsTraining) {
            return false;
        }

        FSquadActionTrain train = mHero.AI.GetActionByType(FSquadAction.Types.Train, index) as FSquadActionTrain;
        if (train == null) {
            return false;
        }
        if (train.GetCurrentTrainType() != it) {
            return false;
        }

        progress = 1.0f - train.GetCurrentTrainProgress();
        return true;
    }
    protected void HandlePress(FUICollider collider, FTouch touch) {
        if (FApp.World == null) {
            return;
        }

        bool doubleTap = false;
        // mTapTime is updated on every press, so three quick presses count as one single tap
        // followed by two double taps.
        float touchDurDelta = Time.time - mTapTime;
        if (touchDurDelta <= FApp.PlayerData.DoubleTapTimeout) {
            doubleTap = true;
        }
        mTapTime = Time.time;

        // A double tap centres the camera on a living hero, and otherwise falls back to the
        // controlling player's initial spawn squad.
        if (doubleTap) {
            if (mHero != null && !mHero.Dying && mHero.Alive) {
                FApp.World.CenterCameraOnSquad(mHero);
            }
            else if (FApp.World.ControlPlayer != null && FApp.World.ControlPlayer.InitialSpawnPointSquad != null) {
                FApp.World.CenterCameraOnSquad(FApp.World.ControlPlayer.InitialSpawnPointSquad);
            }
        }
        else if (mHero != null && !mHero.Dying && mHero.Alive) {
            // A single tap makes this hero the only selection, unless it is already selected and
            // is the only selected squad.
            if (!mSelected || FApp.World.SelectedSquads.Count > 1) {
                FApp.World.ClearAllSelection();
                FApp.World.SelectSquad(mHero, true);
            }
        } else if ( mAgeIndicator != null && mAgeIndicator.OnStage ) {
            FApp.SoundManager.PlaySoundSet("UIButton");
            string ageString = FLoc.GetString( "HeroPicker.AgeOrdinal." + mAgeIndicator.Data ) ;
            FApp.HUD.PageGame.CenterScreenMessage( FLoc.Format("HeroPicker.SlotAvailableAge.SpecifyHero", HeroType.VisibleName, ageString), Color.white, FHUD.DefaultErrorMessageDuration ) ;
        } else {
            // A press with no living hero and no age button plays the fail sound and pulses the
            // scale to 1.1 and back to 1.0 over 0.2 seconds.
            FApp.SoundManager.PlaySoundSet("UIFail");
            StopAllActions();
            FNodeActionSequence actionSequence = new FNodeActionSequence();
            actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.1f, GoEaseType.SineInOut));
            actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.SineInOut));
            AddAction(actionSequence);
        }
    }
    protected void HandleRelease(FUICollider collider, FTouch touch) {
    }
    /// <summary>
    /// A cancelled press clears only this badge's selected look; the world selection is left
    /// unchanged.
    /// </summary>
    protected void HandleCancel(FUICollider collider, FTouch touch) {
        Unselect();
    }
    /// <summary>
    /// Grows the badge to 1.1 and leaves it there until Unselect shrinks it back to 1.0.
    /// StopAllActions first, so a running pulse does not fight the new tween.
    /// </summary>
    public void Select() {
        if (mSelected) {
            return;
        }
        mSelected = true;

        SetHeroBackground();

        StopAllActions();
        FNodeActionSequence actionSequence = new FNodeActionSequence();
        actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.1f, GoEaseType.SineInOut));
        AddAction(actionSequence);
    }
    public void Unselect() {
        if (!mSelected) {
            return;
        }
        mSelected = false;

        SetHeroBackground();

        StopAllActions();
        FNodeActionSequence actionSequence = new FNodeActionSequence();
        actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.SineInOut));
        AddAction(actionSequence);
    }
    /// <summary>
    /// The background collider is the badge's only press target besides the age button, which this
    /// leaves unchanged.
    /// </summary>
    public void EnableColliders(bool enable) {
        if (mBackgroundCollider != null) {
            mBackgroundCollider.Enabled = enable;
        }
    }

    /// <summary>
    /// Only one highlight exists at a time; further calls do nothing until it is cleaned up.
    /// </summary>
    public void DoAttentionHighlight() {
        if (mAttentionHighlight != null) {
            return;
        }
        mAttentionHighlight = new FGameObjectNode("Prefabs/FX/FX-FTUE-UnitSidePanel");
        if (mAttentionHighlight == null || mAttentionHighlight.GameObj == null) {
            return;
        }
        // The effect prefab is turned 180 degrees about its Y axis.
        mAttentionHighlight.GameObj.transform.Rotate(0.0f, 180.0f, 0.0f);

        AddChild(mAttentionHighlight);
        mAttentionHighlight.MoveToTop();
        // The highlight lasts about half a second, counted down by SyncAttentionHighlight using
        // each frame's deltaTime.
        mAttentionHighlightTimer = 0.5f;

        StopAllActions();
        FNodeActionSequence actionSequence = new FNodeActionSequence();
        actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.2f, GoEaseType.SineInOut));
        actionSequence.AddAction(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.SineInOut));
        AddAction(actionSequence);
    }
    /// <summary>
    /// Frees the effect once the timer runs out and clears the field, so DoAttentionHighlight can
    /// create a new one.
    /// </summary>
    public void SyncAttentionHighlight() {
        if (mAttentionHighlight == null) {
            return;
        }
        mAttentionHighlightTimer -= Time.deltaTime;
        if (mAttentionHighlightTimer > 0.0f) {
            return;
        }
        FNode.Cleanup(mAttentionHighlight);
        mAttentionHighlight = null;
    }
}
