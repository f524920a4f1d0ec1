/*
 * Shows a modal details panel for one card: its picture, name, age icon, description, resource
 * costs, trained units and combat stats, plus either a level bar with a scrollable per-level
 * upgrade list or a buffs label, or, for consumable cards, a gem purchase button. Initialize sets
 * transition timings and runs Layout, which creates each widget when its field is null, re-adds
 * its constraints and ends with Refresh. SetupData stores the player and card and calls Refresh,
 * which chooses the optional groups through paired Enable and Disable methods. Disable methods
 * clean up a group and null its fields so the next Enable rebuilds it. While on stage the page
 * listens to two HUD events, and a tap on the full-screen collider animates the dialog out.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Widget fields are created lazily by Layout and the Enable methods, reused across refreshes, and
/// released by the matching Disable methods.
/// </summary>
public class FPageCardDetail : FUIPage {
    //Parents
    //The dialog contains everything that we'll transition
    protected FNode mDialog;

    //Colliders
    //Collider on top of the whole screen to use to close when tapped
    protected FUICollider mTouchCollider;

    //A box so that taps inside the box can cancel out of tapping to close
    protected FUICollider mDialogCollider;

    //Background sprite
    protected FSlicedSprite mDetailBackground;

    //Card display
    protected FCardDisplay mCardDisplay;

    //Page Title
    protected FLabel mPageTitle;

    //Name of card
    protected FLabel mTitle;

    //Background sprite
    protected FSlicedSprite mCharacterBG;
    /// <summary>
    /// Dialog box size for non-consumable cards; the page title width uses cDetailSize.x for every
    /// card.
    /// </summary>
    protected static Vector2 cDetailSize = new Vector2(780.0f, 650.0f);

    /// <summary>
    /// Rebuilt by CreateImage on every Refresh: the old node is released and a new one is made from
    /// the card's item type.
    /// </summary>
    protected FNode mCardImage;
    /// <summary>
    /// Constraint box for the card image, which is centred in the character box; the visual's own
    /// size comes from the card's DetailedVisualInfo.
    /// </summary>
    public static Vector2 cCardImageSize = new Vector2(40.0f, 40.0f);

    //Card description
    protected FLabel mDetails;
    protected static float cDetailFontSize = 24.0f;
    /// <summary>
    /// Width of the description label; ClipAndWrap makes longer text wrap inside it.
    /// </summary>
    protected static float cDetailIconTextWidth = 300.0f;
    
    //Cost icons
    protected UnityEngine.Vector2 cBoxSize = new UnityEngine.Vector2(325, 190.0f);
    /// <summary>
    /// Shared icon size for the age, train and stat icons.
    /// </summary>
    protected float cIconSize = 32.0f;
    protected float cCostIconSize = 32.0f;
    protected float cCostFontSize = 16.0f;
    /// <summary>
    /// Three cost slots, filled in order by SetCostStuff from the first three non-zero resources of
    /// a cost, so at most three costs are shown.
    /// </summary>
    protected FUIVisualText mCost1;
    protected FUIVisualText mCost2;
    protected FUIVisualText mCost3;

    /// <summary>
    /// Box behind the stat rows; EnableExtraDetails creates it only after an attack tool type is
    /// found.
    /// </summary>
    protected FSlicedSprite mExtraDetailsBG;

    //Unlocking/Upgrading
    protected FUIScrollList mUpgradeDetailsList;
    /// <summary>
    /// Dialog and dialog-collider size for consumable cards, which show no stats, trains or level
    /// list.
    /// </summary>
    protected static Vector2 cConsumableBGSize =  new Vector2(405.0f, 500.0f);
    /// <summary>
    /// Visible list area of 400 by 380; with 80-high slots that is four full slots and part of a
    /// fifth (380 / 80 = 4.75).
    /// </summary>
    protected static Vector2 cUpgradeDetailsListSize = new Vector2(400.0f, 380.0f);
    protected static Vector2 cUpgradeDetailsSlotSize = new Vector2(390.0f, 80.0f);

    /// <summary>
    /// Touch area around the level bar that calls HandleProgressPress.
    /// </summary>
    protected FUICollider mLevelCollider;
    protected FUIProgressBar mLevelBar;
    protected FUIVisualText mLevelIndicator;
    protected FUIButton mSetAmbassadorButton;  
    /// <summary>
    /// Exists only for human players while the game page is off; EnableLevelStuff swaps its release
    /// handler between the locked and unlocked handlers.
    /// </summary>
    protected FUIButton mUpgradeButton;
    /// <summary>
    /// Present only for consumable cards; Refresh removes it first and EnableConsumableBuy
    /// recreates it.
    /// </summary>
    protected FUIButton mBuyConsumableButton;
    /// <summary>
    /// Width of the card name label; its height is cTitleFontSize + 5 = 41.
    /// </summary>
    protected static float cCardTitleWidth = 250.0f;
    protected static float cTitleFontSize = 36.0f;

    /// <summary>
    /// Stat rows are built by EnableExtraDetails and removed by DisableExtraDetails; each row is a
    /// left-hand caption with an icon or value to its right.
    /// </summary>
    protected FLabel mHitpointsText;
    protected FUIVisualText mHitPoints;
    protected FLabel mDamageText;
    protected FUIVisualText mDamage;
    protected FLabel mArmorText;
    /// <summary>
    /// Up to three armor icons, chained left to right from the armor caption.
    /// </summary>
    protected FUIVisualText mArmor1;
    protected FUIVisualText mArmor2;
    protected FUIVisualText mArmor3;
    protected FLabel mRangeText;
    protected FLabel mRangeValue;
    protected FLabel mSpeedText;
    protected FLabel mSpeedValue;

    /// <summary>
    /// Buffs text, shown in place of the level bar and upgrade list when a card has one level or
    /// fewer.
    /// </summary>
    protected FLabel mBuffs;
    /// <summary>
    /// Size of the level bar background; the fill sprites are 8 smaller on each axis, 202 by 22.
    /// </summary>
    protected static Vector2 cHitpointBarSize = new Vector2(210.0f, 30.0f);

    //Train units attached to building
    protected FSprite mTrain1;
    /// <summary>
    /// Second train icon, shown under the first only when the item trains at least two unit types.
    /// </summary>
    protected FSprite mTrain2;

    //What Age it is available in
    protected FSprite mAgeAvailable;

    /// <summary>
    /// Player whose level, lock state and item stats are shown; Refresh reads CurPlayer.IsHuman
    /// whenever Card is set, so it must be non-null then.
    /// </summary>
    protected FPlayer CurPlayer { get; set; }
    /// <summary>
    /// Assigning Card directly does not redraw anything; SetupData sets it and runs Refresh.
    /// </summary>
    public FCard Card { get; set; }

    public FPageCardDetail() : base("PageCardDetail") {
    }

    /// <summary>
    /// Ends by running Layout, so every widget Layout makes exists before SetupData or Refresh is
    /// used; Card may still be null at this point and Layout allows that.
    /// </summary>
    public override void Initialize()
    {
        //Base Initialization
        base.Initialize();

        //Transition In/Out Time
        TransitionDialogInTime = 0.5f;
        // The dialog animates in over 0.5 s and out over 0.35 s.
        TransitionDialogOutTime = 0.35f;

        // The screen fade uses its own, shorter times than the dialog animation.
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;

        //Transition Styles
        TransitionStyle = FUIPage.TransitionStyles.ScalePosition;
        DarkenLowerPages = true;

        //Default full screen layout
        Layout(LayoutStyles.FullScreen);
    }

    /// <summary>
    /// Can run more than once: each widget is created only when its field is null, and its
    /// constraints and parent are set again on every call. The consumable test on Card is made
    /// here, so only Layout switches between the 780 by 650 and 405 by 500 boxes.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style) {
        base.Layout(style);

        //Window dimensions
        float windowWidth = Futile.Screen.Width;
        float windowHeight = Futile.Screen.Height;

        //Background constraining itself to the size of the screen
        base.AddSimpleConstraintX(windowWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        base.AddSimpleConstraintY(windowHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);


        //The collider to close the dialog when touched
        if (mTouchCollider == null) {
            mTouchCollider = new FUICollider("DetailsTouchCollider", false);
            // Removing before adding keeps exactly one HandleTouch subscription.
            mTouchCollider.SignalPress -= HandleTouch;
            mTouchCollider.SignalPress += HandleTouch;
        }
        // The collider is sized in whole pixels, e.g. a screen 1334.6 wide gives 1334.
        mTouchCollider.SetSize(Mathf.FloorToInt(windowWidth), Mathf.FloorToInt(windowHeight));
        mTouchCollider.AddSimpleConstraintX(windowWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        mTouchCollider.AddSimpleConstraintY(windowHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);

        AddChild(mTouchCollider);

        //The collider that blocks touches from hitting the touch collider
        if (mDialogCollider == null) {
            mDialogCollider = new FUICollider("DetailsDialogCollider", false);

        }
        // Uses the same consumable test and sizes as the background below, so the tap-blocking
        // area matches the visible box.
        if(Card != null && Card.Consumable)
        {
            mDialogCollider.SetSize(Mathf.FloorToInt(cConsumableBGSize.x), Mathf.FloorToInt(cConsumableBGSize.y));
            mDialogCollider.AddSimpleConstraintX(cConsumableBGSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mDialogCollider.AddSimpleConstraintY(cConsumableBGSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        }
        else
        {
            mDialogCollider.SetSize(Mathf.FloorToInt(cDetailSize.x), Mathf.FloorToInt(cDetailSize.y));
            mDialogCollider.AddSimpleConstraintX(cDetailSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mDialogCollider.AddSimpleConstraintY(cDetailSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        }

        AddChild(mDialogCollider);

        //Dialog container
        if (mDialog == null) {
            // Screen-sized and centred, so children centred on it land in the middle of the
            // screen.
            mDialog = new FNode("CardDetailDialog");
        }
        mDialog.AddSimpleConstraintX(windowWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        mDialog.AddSimpleConstraintY(windowHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);

        AddChild(mDialog);

        //Detail background
        if (mDetailBackground == null) {
            // Background box of the dialog; most other widgets are positioned against it or
            // against widgets chained from it.
            mDetailBackground = new FSlicedSprite("CardBG", "VectorBox06.png", -1);
        }
        if(Card != null && Card.Consumable)
        { 
            mDetailBackground.AddSimpleConstraintX(cConsumableBGSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mDetailBackground.AddSimpleConstraintY(cConsumableBGSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        }
        else
        {
            mDetailBackground.AddSimpleConstraintX(cDetailSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mDetailBackground.AddSimpleConstraintY(cDetailSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        }
        mDialog.AddChild(mDetailBackground);

        //Title
        if (mPageTitle == null) {
            // Created once with its localized text; later Layout calls only reposition it.
            mPageTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("DetailsPage.Title"), 48.0f);
        }
        mPageTitle.AddSimpleConstraintX(cDetailSize.x, mDetailBackground, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        // The title sits 10 px below the top edge of the box.
        mPageTitle.AddSimpleConstraintY(54, mDetailBackground, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.All); // set to a fixed px height
        mDialog.AddChild(mPageTitle);

        //Card Display
        float buildingOffset = 30.0f;
        // Scale and constraint size use the same 0.8 factor so the layout box matches the drawn
        // card.
        float cardScale = 0.8f;
        if(mCardDisplay == null)
        {
            // Created on the first Layout with whatever CurPlayer and Card are set then; Init
            // receives Card, which may still be null.
            mCardDisplay = new FCardDisplay(CurPlayer);
            mCardDisplay.Init(null, null, -1, Card, false, false, null);
            mCardDisplay.Scale = cardScale;
        }
        mCardDisplay.AddSimpleConstraintX(FCardDisplay.cDisplaySize.x * cardScale, mDetailBackground, FNode.Sides.Left, FNode.Sides.Left, 25, FNode.ScaleControls.All);
        // The top of the card display is 10 px below the title's bottom, and its left edge is 25
        // px inside the box.
        mCardDisplay.AddSimpleConstraintY(FCardDisplay.cDisplaySize.y * cardScale, mPageTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.All);
        mDialog.AddChild(mCardDisplay);
        // Passes the current card and player to the display on each Layout that has a card.
        if(Card != null)
        {
            mCardDisplay.SetCard(Card, CurPlayer);
        }
        //Name of card
        if(mTitle == null)
        {
            // Left empty until Refresh writes Card.VisibleName.
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, cTitleFontSize);            
            mTitle.Justify(Sides.Left, Sides.CenterY);
            
        }
        // The name sits 15 px right of the card display and is vertically centred on it.
        mTitle.AddSimpleConstraintX(cCardTitleWidth, mCardDisplay, FNode.Sides.Right, FNode.Sides.Left, 15, FNode.ScaleControls.All);
        mTitle.AddSimpleConstraintY(cTitleFontSize + 5, mCardDisplay, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        mDialog.AddChild(mTitle);


        //Character BG
        if (mCharacterBG == null) {
            // Box that holds the image, costs, age icon and train icons.
            mCharacterBG = new FSlicedSprite("CharacterBG", "VectorBox04.png", -1);
        }
        // Consumables centre this box horizontally; other cards keep it 30 px (buildingOffset)
        // from the left edge, leaving the right side for the upgrade list or buffs.
        if (Card != null && Card.Consumable)
        {
            mCharacterBG.AddSimpleConstraintX(cBoxSize.x, mDetailBackground, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mCharacterBG.AddSimpleConstraintY(cBoxSize.y, mCardDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.All);
        }
        else
        {
            mCharacterBG.AddSimpleConstraintX(cBoxSize.x, mDetailBackground, FNode.Sides.Left, FNode.Sides.Left, buildingOffset, FNode.ScaleControls.All);
            mCharacterBG.AddSimpleConstraintY(cBoxSize.y, mCardDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.All);
        }
        mDialog.AddChild(mCharacterBG);
        //Age
        if(mAgeAvailable == null)
        {
            mAgeAvailable = new FSprite("AgeAvailable","Age01.png");
        }
        // Default sprite when there is no card or item type.
        string curAge = "Age01.png";
        if(Card != null && Card.ItemType != null)
        {
            // Age file is PrereqAge + 1 clamped to 1..3: PrereqAge 0 gives Age01.png, 1 gives
            // Age02.png, 7 gives 8 and clamps to Age03.png, and negative values clamp to
            // Age01.png.
            int simpleAge = Card.ItemType.PrereqAge + 1;
            simpleAge = Math.Max(simpleAge, 1);
            simpleAge = Math.Min(simpleAge, 3);
            curAge = "Age0" + simpleAge + ".png";
        }
        mAgeAvailable.SetSprite(curAge);
        // Placed in the bottom-right corner of the character box, 15 px in from both edges.
        mAgeAvailable.AddSimpleConstraintX(cIconSize, mCharacterBG, FNode.Sides.Right, FNode.Sides.Right, -15, FNode.ScaleControls.All);
        mAgeAvailable.AddSimpleConstraintY(cIconSize, mCharacterBG, FNode.Sides.Bottom, FNode.Sides.Bottom, 15, FNode.ScaleControls.All);
        mDialog.AddChild(mAgeAvailable);

        //Card Image
        CreateImage();

        //Details Text
        if(mDetails == null)
        {
            // CreateImage has just run, after mCharacterBG and mDialog were set up, which its
            // image constraints need.
            mDetails = new FLabel(FHUD.DefaultFontStyle, "Details", cDetailFontSize);
            // Wraps the description inside the 300 px width.
            mDetails.ClipAndWrap(true);

        }
        mDetails.AddSimpleConstraintX(cDetailIconTextWidth, mCharacterBG, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        mDetails.AddSimpleConstraintY(85, mCharacterBG, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.All);
        // Parented to mDetailBackground rather than mDialog; it is 85 px tall and sits directly
        // below the character box.
        mDetailBackground.AddChild(mDetails);

        //Cost icons / text
        if(mCost1 == null) {
            // Each cost icon starts with a placeholder food sprite and text "0" and is not added
            // to any container here; it appears only when SetCostStuff adds the ones a cost needs.
            mCost1 = new FUIVisualText("Cost1");
            mCost1.SetSpriteResource(FApp.ResourceManager.ResourceIDs.Food);
            mCost1.SetText("0", FHUD.DefaultStrokeFontStyle, cCostFontSize);
            mCost1.SetTextColor(Color.white);
            // The amount text is right- and bottom-aligned on the icon, offset 5 px.
            mCost1.JustifyText(cCostIconSize, cCostFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
        }
        // The first cost icon sits at the top-left of the character box, 20 px in from each edge.
        mCost1.AddSimpleConstraintX(cCostIconSize, mCharacterBG, FNode.Sides.Left, FNode.Sides.Left, 20, FNode.ScaleControls.All);
        mCost1.AddSimpleConstraintY(cCostIconSize, mCharacterBG, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.All);
        if(mCost2 == null) {
            mCost2 = new FUIVisualText("Cost1");
            mCost2.SetSpriteResource(FApp.ResourceManager.ResourceIDs.Food);
            mCost2.SetText("0", FHUD.DefaultStrokeFontStyle, cCostFontSize);
            mCost2.SetTextColor(Color.white);
            mCost2.JustifyText(cCostIconSize, cCostFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
        }
        // Each further cost sits 20 px below the previous one and shares its left edge.
        mCost2.AddSimpleConstraintX(cCostIconSize, mCost1, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.All);
        mCost2.AddSimpleConstraintY(cCostIconSize, mCost1, FNode.Sides.Bottom, FNode.Sides.Top, -20, FNode.ScaleControls.All);
        if(mCost3 == null) {
            mCost3 = new FUIVisualText("Cost1");
            mCost3.SetSpriteResource(FApp.ResourceManager.ResourceIDs.Food);
            mCost3.SetText("0", FHUD.DefaultStrokeFontStyle, cCostFontSize);
            mCost3.SetTextColor(Color.white);
            mCost3.JustifyText(cCostIconSize, cCostFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
        }
        mCost3.AddSimpleConstraintX(cCostIconSize, mCost2, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.All);
        mCost3.AddSimpleConstraintY(cCostIconSize, mCost2, FNode.Sides.Bottom, FNode.Sides.Top, -20, FNode.ScaleControls.All);

        //Refresh and Resize
        Refresh();
        ResizeChildren();
    }
    /// <summary>
    /// Builds the image of the card's item type; called from Layout and from each Refresh.
    /// </summary>
    protected void CreateImage()
    {
        // The old node is released first, so a new card never shows the previous image and
        // repeated Refresh calls do not pile up nodes.
        if (mCardImage != null)
        {
            FVisualDefinition.ReleaseNode(mCardImage);
            mCardImage = null;
        }
        // With no card a default FVisualInfo is used, but no image is created in that case.
        FVisualInfo visInfo = Card == null ? new FVisualInfo() : Card.DetailedVisualInfo;
        if (mCardImage == null && Card != null && Card.ItemType != null)
        {
            // The visual is built at the size given by the card's DetailedVisualInfo.
            mCardImage = Card.ItemType.CreateVisual(null, visInfo.Size);
        }
        if (mCardImage != null)
        {
            mCardImage.AddSimpleConstraintX(cCardImageSize.x, mCharacterBG, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            // Centred horizontally in the character box and placed 30 px below its centre.
            mCardImage.AddSimpleConstraintY(cCardImageSize.y, mCharacterBG, FNode.Sides.CenterY, FNode.Sides.CenterY, -30, FNode.ScaleControls.All);
            mDialog.AddChild(mCardImage);

            FGameObjectNode gameObject = mCardImage as FGameObjectNode;
            // Only game-object visuals are turned, and a rotation of 0 is skipped.
            if (gameObject != null && visInfo.Rotation != 0)
            {
                // Rotates about the Y axis by Rotation degrees; the node was just created, so the
                // turn does not build up across refreshes.
                gameObject.GameObj.transform.Rotate(new Vector3(0, visInfo.Rotation));
            }
            mDetailBackground.ResizeChildren();
        }
    }
    /// <summary>
    /// Entry point for showing a card: stores both values, then Refresh redraws. Layout is not
    /// rerun, so the box size stays as Layout last chose it.
    /// </summary>
    public void SetupData(FPlayer player, FCard card) {
        CurPlayer = player;
        Card = card;
        
        Refresh();
    }
    /// <summary>
    /// With Card null, only the image and sizes are updated; every other widget keeps its last
    /// state.
    /// </summary>
    public override void Refresh() {
        base.Refresh();
        CreateImage();


        if (Card != null) {
            mTitle.Text = Card.VisibleName;
            // Viewing the details clears the card's new flag in player data.
            FApp.PlayerData.SetCardNew(Card.Name, false);

            //Change card description text.
            mDetails.Text = Card.Details;

            // The buy button is dropped first, and only the consumable branch creates it again.
            DisableConsumableBuy();
            if (Card.ItemType != null) {
                FItemType itemType = Card.ItemType;
                //Need to ensure that consumables skip all these visuals, and instead let you buy by gems
                if (Card.Consumable) {
                    // Consumable branch: train icons, stat rows and level UI are removed, costs
                    // are hidden by passing null, and the buy button is shown.
                    DisableTrainDetails();
                    DisableExtraDetails();     
                    EnableConsumableBuy();
                    SetCostStuff(null);
                    DisableLevelStuff();
                    
                }else {
                    // Non-consumable branch: train icons, the item's cost and the stat rows, then
                    // either the level UI or the buffs.
                    EnableTrainDetails();
                    SetCostStuff(itemType.Cost);
                    EnableExtraDetails();

                    // Multi-level cards, e.g. NumLevels 3, get the level bar and upgrade list;
                    // NumLevels 1 or 0 gets the buffs label instead.
                    if (Card.NumLevels > 1) {
                        EnableLevelStuff();
                        DisableBuffStuff();
                    }else {
                        DisableLevelStuff();
                        EnableBuffStuff();
                    }
                }

            }else {
                // Without an item type only the costs are changed, and they are hidden.
                SetCostStuff(null);   
            }

            // CurPlayer is dereferenced here for every non-null card, so SetupData must receive a
            // player along with a card.
            if (CurPlayer.IsHuman && Card.CanBeAmbassador) {
                EnableAmbassadorButton();           
            }else {
                DisableAmbassadorButton();
            }
        }

        // Applies constraints after the groups above were added or removed.
        ResizeChildren();
        //Reset all card slots to the min       
        if(mUpgradeDetailsList != null) {
            // The scroll jumps to the start at once; the delayed animation that
            // EnableUpgradeDetails queued then moves it to the current level.
            mUpgradeDetailsList.SetScrollPosition(new Vector2(mUpgradeDetailsList.MinScrollX, mUpgradeDetailsList.MinScrollY));
        }
    }
    protected void EnableAmbassadorButton() {
    }
    /// <summary>
    /// Nulling the field lets a later enable build a new button.
    /// </summary>
    protected void DisableAmbassadorButton() {
        FNode.Cleanup(mSetAmbassadorButton);
        mSetAmbassadorButton = null;
    }
    /*
    *   The level bar with icon to show what level this card is and how much xp you have down for it
    */
    protected void EnableLevelStuff() {
        // Repeats the level guard from Refresh, so the method also behaves correctly when called
        // on its own.
        if (Card != null && Card.NumLevels <= 1) {
            DisableLevelStuff();
            return;
        }
        // Level UI needs a human player; in every other case the whole group is removed.
        if (Card == null || CurPlayer == null || !CurPlayer.IsHuman) {
            DisableLevelStuff();
            return;
        }
        // Level UI is built only while the player's level is at most NumLevels, e.g. level 3 of 3.
        int actualLevel = Card.GetLevel(CurPlayer);
        if (actualLevel <= Card.NumLevels) {

            if (mLevelBar == null) {
                // The bar is set up once, with a green midground and a yellow foreground at full;
                // the real progress is set near the end of this method.
                mLevelBar = new FUIProgressBar("");
                mLevelBar.SetData("HitPointBack2.png", cHitpointBarSize,
                    "HitPointFront.png", new Vector2(cHitpointBarSize.x - 8, cHitpointBarSize.y - 8), 
                    "HitPointFront.png", new Vector2(cHitpointBarSize.x - 8, cHitpointBarSize.y - 8), 
                    null);
                
                mLevelBar.AddMidgroundPoint(1.0f, Color.green);
                mLevelBar.AddForegroundPoint(1.0f, Color.yellow);
                mLevelBar.SetPercentage(1.0f);

            }
            // The bar's left edge is 30 px right of the box's centre line, and its top is 15 px
            // below the title.
            mLevelBar.AddSimpleConstraintX(cHitpointBarSize.x, mDetailBackground, FNode.Sides.CenterX, FNode.Sides.Left, 30, FNode.ScaleControls.All);
            mLevelBar.AddSimpleConstraintY(cHitpointBarSize.y, mPageTitle, FNode.Sides.Bottom, FNode.Sides.Top, -15, FNode.ScaleControls.All);
                        
            mDialog.AddChild(mLevelBar);

            //Level Icon
            float indicatorSize = 64;
            // The star is created with the first level number; SetText below keeps it current on
            // later calls.
            if (mLevelIndicator == null) {
                mLevelIndicator = new FUIVisualText("LevelIndicator");
                mLevelIndicator.SetBackground("CardStar.png");
                mLevelIndicator.SetText(actualLevel.ToString(), FHUD.DefaultStrokeFontStyle, 36);
                mLevelIndicator.SetTextColor(Color.white);
                mLevelIndicator.JustifyText(indicatorSize, indicatorSize, Sides.CenterX, Sides.CenterX, -1, Sides.CenterY, Sides.CenterY, 0);
            }
            mLevelIndicator.SetText(actualLevel.ToString());
            // A 74 px box centred on the bar's left end, so the star overlaps the start of the
            // bar.
            mLevelIndicator.AddSimpleConstraintX(indicatorSize + 10, mLevelBar, FNode.Sides.Left, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mLevelIndicator.AddSimpleConstraintY(indicatorSize + 10, mLevelBar, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);

            mDialog.AddChild(mLevelIndicator);


            //Level Collider
            if (mLevelCollider == null) {
                // The handler is attached when the collider is created; DisableLevelStuff destroys
                // and nulls the collider, so each new one gets one handler.
                mLevelCollider = new FUICollider("MetaMapLevelCollider", false);
                mLevelCollider.SignalPress -= HandleProgressPress;
                mLevelCollider.SignalPress += HandleProgressPress;

            }
            // The collider is 20 px larger than the bar on each axis, 230 by 50, and centred on
            // it, which widens the tap area.
            Vector2 colliderSize = new Vector2(cHitpointBarSize.x + 20, cHitpointBarSize.y + 20);
            mLevelCollider.SetSize(colliderSize.x, colliderSize.y);
            mLevelCollider.AddSimpleConstraintX(colliderSize.x, mLevelBar, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
            mLevelCollider.AddSimpleConstraintY(colliderSize.y, mLevelBar, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);

            mDialog.AddChild(mLevelCollider);

            //Unlock/Upgrade Button
            if (FApp.HUD.PageGame.On || !CurPlayer.IsHuman) {
                // No upgrade button while the game page is on or for non-human players.
                FNode.Cleanup(mUpgradeButton);
                mUpgradeButton = null;
            }else {
                if (mUpgradeButton == null) {
                    mUpgradeButton = new FUIButton("Upgrade");
                    mUpgradeButton.SetBackground("InnerButtonGreen.png");
                    mUpgradeButton.SetText(FLoc.GetString("UpgradeButton"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 8.0f);
                }
                // Horizontally centred on the upgrade list and placed 30 px below the level bar.
                mUpgradeButton.AddSimpleConstraintX(250, mUpgradeDetailsList, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
                mUpgradeButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mLevelBar, FNode.Sides.Bottom, FNode.Sides.Top, -30, FNode.ScaleControls.All);

                // Taken out of its container before the handler and colour change, then re-added
                // at the end of this branch.
                mUpgradeButton.RemoveFromContainer();

                // Both handlers are removed, so after a change in lock state only the handler for
                // the current state is attached.
                mUpgradeButton.HandleRelease -= HandleUpgradeLockedButton;
                mUpgradeButton.HandleRelease -= HandleUpgradeButton;

                // A locked card shows a grey button that explains the lock; an unlocked card shows
                // a white button that starts the upgrade.
                if (Card.IsLocked(CurPlayer)) {
                    mUpgradeButton.Color = Color.grey;
                    mUpgradeButton.HandleRelease -= HandleUpgradeLockedButton;
                    mUpgradeButton.HandleRelease += HandleUpgradeLockedButton;
                }else {
                    mUpgradeButton.Color = Color.white;
                    mUpgradeButton.HandleRelease -= HandleUpgradeButton;
                    mUpgradeButton.HandleRelease += HandleUpgradeButton;
                }
                mDialog.AddChild(mUpgradeButton);
            }
            //Level Bar Percentage
            float percent = Card.GetProgressToNextLevel(null);
            mLevelBar.SetPercentage(percent, false);

            //CardSlot
            EnableUpgradeDetails();
        }
    }
    /// <summary>
    /// Tears down the whole level group, starting with the list; each field is nulled so
    /// EnableLevelStuff recreates it.
    /// </summary>
    protected void DisableLevelStuff() {
        DisableUpgradeDetails();

        FNode.Cleanup(mUpgradeButton);
        mUpgradeButton = null;
        
        FNode.Cleanup(mLevelCollider);
        mLevelCollider = null;

        FNode.Cleanup(mLevelIndicator);
        mLevelIndicator = null;

        FNode.Cleanup(mLevelBar);
        mLevelBar = null;
    }
    /// <summary>
    /// Builds one slot per level in the scroll list and queues a scroll to the player's current
    /// level.
    /// </summary>
    protected void EnableUpgradeDetails() {
        mDetailBackground.StopAllActions();
        // The list scrolls only vertically and clips slots outside its area.
        if (mUpgradeDetailsList == null) {
            mUpgradeDetailsList = new FUIScrollList("UpgradeDetailList");
            mUpgradeDetailsList.Initialize(cUpgradeDetailsListSize, cUpgradeDetailsSlotSize);
            mUpgradeDetailsList.ClipToExtents = true;
            mUpgradeDetailsList.CanScrollX = false;
            mUpgradeDetailsList.CanScrollY = true;
        }
        // The list sits at the bottom-right of the dialog box, 15 px in from the right and bottom
        // edges.
        mUpgradeDetailsList.AddSimpleConstraintX(cUpgradeDetailsListSize.x, mDetailBackground, FNode.Sides.Right, FNode.Sides.Right, -15, FNode.ScaleControls.All);
        mUpgradeDetailsList.AddSimpleConstraintY(cUpgradeDetailsListSize.y, mDetailBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 15, FNode.ScaleControls.All);

        mDialog.AddChild(mUpgradeDetailsList);

        // The list is laid out before the old slots are cleared and again after the new slots are
        // added.
        mUpgradeDetailsList.LayoutVertical(cUpgradeDetailsListSize, cUpgradeDetailsSlotSize);

        // Clears the previous card's slots so that rebuilding does not duplicate them.
        mUpgradeDetailsList.RemoveItems(true);

        // With no card the list is left empty.
        if (Card == null) {
            return;
        }

        int actualLevel = Card.GetLevel(CurPlayer);

        // Slot index i is the level counted from zero. Slots at or above the player's level are
        // greyed: at level 2 of 4, slots 0 and 1 stay normal and slots 2 and 3 turn grey.
        for (int i = 0; i < Card.NumLevels; i++) {
            FCardUpgradeDetailsSlot detailsSlot = new FCardUpgradeDetailsSlot();
            detailsSlot.Init(Card, i, cUpgradeDetailsSlotSize);
            if (i >= actualLevel) {
                detailsSlot.Color = Color.grey;
            }

            mUpgradeDetailsList.AddItem(detailsSlot);
        }

        //Layout the scroll positions, then move to the current level if its not level 1 to highlight where you are
        mUpgradeDetailsList.LayoutVertical(cUpgradeDetailsListSize, cUpgradeDetailsSlotSize);
        mUpgradeDetailsList.SetScrollPosition(new Vector2(mUpgradeDetailsList.MinScrollX, mUpgradeDetailsList.MinScrollY));
        
        // The target slot is the player's level minus one, at least 0: level 3 gives slot 2 and
        // level 0 gives slot 0. Through EnableLevelStuff the level is at most NumLevels, so the
        // index stays below the slot count.
        int targetLevel = Math.Min(actualLevel - 1, Card.NumLevels);
        targetLevel = Math.Max(targetLevel, 0);
        // Runs on the list's own action queue: wait 0.2 s, then animate over 0.2 s to the target
        // slot.
        FNodeActionSequence sequence = new FNodeActionSequence(new FNodeAction[] {
            new FNodeActionDelay(0.2f),
            new FNodeActionCallMethod(delegate () {
                mUpgradeDetailsList.AnimateToNode(mUpgradeDetailsList.GetItem(targetLevel), 0.2f);
          }, true)});
        mUpgradeDetailsList.AddAction(sequence);
    }
    /// <summary>
    /// Clears the slots, then cleans up the list and nulls it.
    /// </summary>
    protected void DisableUpgradeDetails() {
        if(mUpgradeDetailsList != null) {
            mUpgradeDetailsList.RemoveItems(true);
        }
        FNode.Cleanup(mUpgradeDetailsList);
        mUpgradeDetailsList = null;
    }
    /// <summary>
    /// Shows icons for up to two unit types the item trains; further entries are not shown.
    /// </summary>
    protected void EnableTrainDetails() {
        if (Card == null || Card.ItemType == null) {
            return;
        }
        // A null Trains list counts as zero.
        int numTrainTypes = 0;
        if(Card.ItemType.Trains != null) {
            numTrainTypes = Card.ItemType.Trains.Count;
        }
        // With no trained types both icons are removed.
        if (numTrainTypes <= 0) {
            DisableTrainDetails();
            return;
        }

        if (numTrainTypes > 0) {
            if (mTrain1 == null) {
                mTrain1 = new FSprite("Train1", Card.ItemType.Trains[0].Icon);
            }
            // The sprite is reset on every call because the field is reused across cards.
            mTrain1.SetSprite(Card.ItemType.Trains[0].Icon);

            // The first icon sits at the top-right of the character box, 15 px in.
            mTrain1.AddSimpleConstraintX(cIconSize, mCharacterBG, FNode.Sides.Right, FNode.Sides.Right, -15, FNode.ScaleControls.All);
            mTrain1.AddSimpleConstraintY(cIconSize, mCharacterBG, FNode.Sides.Top, FNode.Sides.Top, -15, FNode.ScaleControls.All);
            mDialog.AddChild(mTrain1);
        }

        if (numTrainTypes > 1) {
            if (mTrain2 == null) {
                mTrain2 = new FSprite("Train2", Card.ItemType.Trains[1].Icon);
            }
            mTrain2.SetSprite(Card.ItemType.Trains[1].Icon);
            mTrain2.AddSimpleConstraintX(cIconSize, mCharacterBG, FNode.Sides.Right, FNode.Sides.Right, -15, FNode.ScaleControls.All);
            // The second icon sits 10 px below the first.
            mTrain2.AddSimpleConstraintY(cIconSize, mTrain1, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.All);
            mDialog.AddChild(mTrain2);
        }
    }
    protected void DisableTrainDetails() {
        FNode.Cleanup(mTrain2);
        mTrain2 = null;
        FNode.Cleanup(mTrain1);
        mTrain1 = null;
    }
    /*
    *    Extra Details   
    */
    protected string GetCardRange(FItemType toolType) {
        // Maps the tool's MaximumRange to a localized word, or returns an empty string when the
        // tool, card or item type is missing.
        if (toolType == null || Card == null || Card.ItemType == null) {
            return string.Empty;
        }

        float longRange = 16.0f;
        // A range of 1.5 or less is melee, 16 or more is long, and anything between is medium,
        // e.g. 8 gives medium.
        if (toolType.MaximumRange <= 1.5f) {
            return FLoc.GetString("HeroDetails.Range.Melee");
        } else if (toolType.MaximumRange >= longRange) {
            return FLoc.GetString("HeroDetails.Range.Long");
        }
        return FLoc.GetString("HeroDetails.Range.Medium");
    }
    /// <summary>
    /// Maps RunSpeed the same way: 2.49 or less is slow, 4 or more is fast, and between is average,
    /// e.g. 3.0 gives average.
    /// </summary>
    protected string GetCardSpeed(FItemType heroType) {
        float slowSpeed = 2.49f;
        float fastSpeed = 4.0f;
        if (heroType == null || Card == null || Card.ItemType == null) {
            return string.Empty;
        }
        if (heroType.RunSpeed <= slowSpeed) {
            return FLoc.GetString("HeroDetails.Speed.Slow");
        }else if (heroType.RunSpeed >= fastSpeed) {
            return FLoc.GetString("HeroDetails.Speed.Fast");
        }else {
            return FLoc.GetString("HeroDetails.Speed.Average");
        }
    }
    //Similar to hero details upgrade box
    protected void EnableExtraDetails() {
        // Stat rows need the card's item type; without one nothing is built.
        if (Card == null || Card.ItemType == null) {
            return;
        }

        //Assume that this item is the item in the first slot
        //Unless its a building with no secondary troops, in which case it is itself
        FItemType itemType = Card.ItemType;

        // A card whose item contains items takes its stats from the first contained item;
        // otherwise it uses its own item.
        if (Card.ItemType.Items.Count > 0) {
            itemType = Card.ItemType.Items[0];
        }


        FItemType attackType = null;
        // Damage, range and the damage icon come from the tool type behind the item's "Attack"
        // power for this player.
        FPowerEntry attackPower = itemType.GetPower("Attack");
        if (attackPower != null) {
            attackType = attackPower.GetToolType(CurPlayer);
        }
        // Without an attack tool type the method returns before any stat widget is created or
        // updated.
        if (attackType == null) {
            return;
        }

        if (mExtraDetailsBG == null) {
            mExtraDetailsBG = new FSlicedSprite("ExtraDetailsBG", "VectorBox04.png", -1);
        }
        // The stats box matches the character box width and sits directly under the description
        // label.
        mExtraDetailsBG.AddSimpleConstraintX(cBoxSize.x, mCharacterBG, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        mExtraDetailsBG.AddSimpleConstraintY(cBoxSize.y, mDetails, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.All);
        mDialog.AddChild(mExtraDetailsBG);

        // Rows are 100 by 24, indented 35 px from the box's left edge and spaced 12 px apart.
        float detailXOffset = 35;
        float detailYOffset = 12;
        float otherFontSize = 16;
        Vector2 leftTextSize = new Vector2(100, 24);

        //"Hitpoints"
        if(mHitpointsText == null) {
            mHitpointsText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Hitpoints"), otherFontSize);
            mHitpointsText.JustificationX = Sides.Left;
        }
        mHitpointsText.AddSimpleConstraintX(leftTextSize.x, mExtraDetailsBG, FNode.Sides.Left, FNode.Sides.Left, detailXOffset, FNode.ScaleControls.All);
        // The first row is 12 px below the box top; each later caption hangs below the previous
        // caption's bottom.
        mHitpointsText.AddSimpleConstraintY(leftTextSize.y, mExtraDetailsBG, FNode.Sides.Top, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mHitpointsText);

        //Hit Points icon
        float attributeIconXOffset = 5;
        // Small font for the numbers drawn over stat icons.
        float attributeIconFontSize = 12;
        // Hit points come from Card.ItemType, while armor and speed use the resolved itemType
        // above and damage uses attackType.
        float hitPoints = Card.ItemType.MaximumHitpoints;
        if (mHitPoints == null) {
            mHitPoints = new FUIVisualText("HP");            
            mHitPoints.SetBackground("ResourceIconsHPMini.png");
            mHitPoints.SetText("0", FHUD.DefaultStrokeFontStyle, attributeIconFontSize);
            mHitPoints.SetTextColor(Color.white);
            mHitPoints.JustifyText(cIconSize, attributeIconFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
        }
        mHitPoints.SetText(hitPoints.ToString());
        // The icon sits 5 px right of its caption and is vertically centred on it.
        mHitPoints.AddSimpleConstraintX(cIconSize, mHitpointsText, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
        mHitPoints.AddSimpleConstraintY(cIconSize, mHitpointsText, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        mDialog.AddChild(mHitPoints);

        //Damage Text
        if (mDamageText == null) {
            mDamageText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Damage"), otherFontSize);
            mDamageText.JustificationX = Sides.Left;
        }
        mDamageText.AddSimpleConstraintX(leftTextSize.x, mExtraDetailsBG, FNode.Sides.Left, FNode.Sides.Left, detailXOffset, FNode.ScaleControls.All);
        mDamageText.AddSimpleConstraintY(leftTextSize.y, mHitpointsText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mDamageText);

        //Damage Type
        if (mDamage == null) {
            mDamage = new FUIVisualText("Damage");
            // The icon is set at creation and again below because the attack's damage type can
            // differ between cards.
            mDamage.SetBackground(attackType.DamageType.Icon);            
            mDamage.SetText("0", FHUD.DefaultStrokeFontStyle, attributeIconFontSize);
            mDamage.SetTextColor(Color.white);
            mDamage.JustifyText(cIconSize, attributeIconFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
        }
        mDamage.SetBackground(attackType.DamageType.Icon);
        // Mathf.Round rounds halves to even, so 12.5 shows 12 and 13.5 shows 14.
        mDamage.SetText(Mathf.Round(attackType.Damage).ToString());
        mDamage.AddSimpleConstraintX(cIconSize, mDamageText, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
        mDamage.AddSimpleConstraintY(cIconSize, mDamageText, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
        mDialog.AddChild(mDamage);

        //Armor Text
        if (mArmorText == null) {
            mArmorText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Armor"), otherFontSize);
            mArmorText.JustificationX = Sides.Left;
        }
        mArmorText.AddSimpleConstraintX(leftTextSize.x, mExtraDetailsBG, FNode.Sides.Left, FNode.Sides.Left, detailXOffset, FNode.ScaleControls.All);
        mArmorText.AddSimpleConstraintY(leftTextSize.y, mDamageText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mArmorText);


        //Resistance Type
        int numArmors = itemType.Armors != null ? itemType.Armors.Count : 0;

        // Each of up to three armors is shown only when its entry has a damage type, and its icon
        // shows the armor amount.
        if (numArmors > 0 && itemType.Armors[0].DamageType != null) {
            FArmorEntry armor1 = itemType.Armors[0];
            if (mArmor1 == null) {
                mArmor1 = new FUIVisualText("Armor1");
                mArmor1.SetBackground(armor1.DamageType.ArmorIcon);
                mArmor1.SetText("0", FHUD.DefaultStrokeFontStyle, attributeIconFontSize);
                mArmor1.SetTextColor(Color.white);
                mArmor1.JustifyText(cIconSize, attributeIconFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
            }
            mArmor1.SetBackground(armor1.DamageType.ArmorIcon);
            mArmor1.SetText(armor1.Amount.ToString());
            mArmor1.AddSimpleConstraintX(cIconSize, mArmorText, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
            mArmor1.AddSimpleConstraintY(cIconSize, mArmorText, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
            mDialog.AddChild(mArmor1);
        }

        if (numArmors > 1 && itemType.Armors[1].DamageType != null) {
            FArmorEntry armor2 = itemType.Armors[1];
            if (mArmor2 == null) {
                mArmor2 = new FUIVisualText("Armor1");
                mArmor2.SetBackground(armor2.DamageType.ArmorIcon);
                mArmor2.SetText("0", FHUD.DefaultStrokeFontStyle, attributeIconFontSize);
                mArmor2.SetTextColor(Color.white);
                mArmor2.JustifyText(cIconSize, attributeIconFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
            }
            mArmor2.SetBackground(armor2.DamageType.ArmorIcon);
            mArmor2.SetText(armor2.Amount.ToString());
            // Later armor icons chain right from the previous armor icon, 5 px apart.
            mArmor2.AddSimpleConstraintX(cIconSize, mArmor1, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
            mArmor2.AddSimpleConstraintY(cIconSize, mArmor1, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
            mDialog.AddChild(mArmor2);
        }
        if (numArmors > 2 && itemType.Armors[2].DamageType != null) {
            FArmorEntry armor3 = itemType.Armors[2];
            if (mArmor3 == null) {
                mArmor3 = new FUIVisualText("Armor1");
                mArmor3.SetBackground(armor3.DamageType.ArmorIcon);
                mArmor3.SetText("0", FHUD.DefaultStrokeFontStyle, attributeIconFontSize);
                mArmor3.SetTextColor(Color.white);
                mArmor3.JustifyText(cIconSize, attributeIconFontSize + 4, Sides.Right, Sides.Right, 5, Sides.Bottom, Sides.Bottom, -5);
            }
            mArmor3.SetBackground(armor3.DamageType.ArmorIcon);
            mArmor3.SetText(armor3.Amount.ToString());
            mArmor3.AddSimpleConstraintX(cIconSize, mArmor2, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
            mArmor3.AddSimpleConstraintY(cIconSize, mArmor2, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.All);
            mDialog.AddChild(mArmor3);
        }

        //Range Text
        if (mRangeText == null) {
            mRangeText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Range"), otherFontSize);
            mRangeText.JustificationX = Sides.Left;
        }
        mRangeText.AddSimpleConstraintX(leftTextSize.x, mExtraDetailsBG, FNode.Sides.Left, FNode.Sides.Left, detailXOffset, FNode.ScaleControls.All);
        mRangeText.AddSimpleConstraintY(leftTextSize.y, mArmorText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mRangeText);

        //Range Value
        if (mRangeValue == null) {
            // Value labels start with the caption text, and FLoc.Format below replaces it.
            mRangeValue = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Range"), otherFontSize);
            mRangeValue.JustificationX = Sides.Left;
        }
        // The range word from GetCardRange on the attack tool is formatted into the range string.
        mRangeValue.Text = FLoc.Format("HeroDetails.Range", GetCardRange(attackType));
        mRangeValue.AddSimpleConstraintX(leftTextSize.x, mRangeText, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
        // The value uses the same vertical constraint as its caption, so both share a row.
        mRangeValue.AddSimpleConstraintY(leftTextSize.y, mArmorText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mRangeValue);

        //Speed Text
        if (mSpeedText == null) {
            mSpeedText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Speed"), otherFontSize);
            mSpeedText.JustificationX = Sides.Left;
        }
        mSpeedText.AddSimpleConstraintX(leftTextSize.x, mExtraDetailsBG, FNode.Sides.Left, FNode.Sides.Left, detailXOffset, FNode.ScaleControls.All);
        mSpeedText.AddSimpleConstraintY(leftTextSize.y, mRangeText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mSpeedText);

        //Speed Value
        if (mSpeedValue == null) {
            mSpeedValue = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroDetails.Speed"), otherFontSize);
            mSpeedValue.JustificationX = Sides.Left;
            
        }
        // The speed word comes from the resolved itemType's RunSpeed.
        mSpeedValue.Text = FLoc.Format("HeroDetails.Speed", GetCardSpeed(itemType));
        mSpeedValue.AddSimpleConstraintX(leftTextSize.x, mSpeedText, FNode.Sides.Right, FNode.Sides.Left, attributeIconXOffset, FNode.ScaleControls.All);
        mSpeedValue.AddSimpleConstraintY(leftTextSize.y, mRangeText, FNode.Sides.Bottom, FNode.Sides.Top, -detailYOffset, FNode.ScaleControls.All);
        mDialog.AddChild(mSpeedValue);
    }
    /// <summary>
    /// Removes every stat widget and the stats box, nulling each field so EnableExtraDetails
    /// recreates them.
    /// </summary>
    protected void DisableExtraDetails() {
        //Hit Points
        FNode.Cleanup(mHitpointsText);
        mHitpointsText = null;
        FNode.Cleanup(mHitPoints);
        mHitPoints = null;

        //Damage Icon
        FNode.Cleanup(mDamageText);
        mDamageText = null;
        FNode.Cleanup(mDamage);
        mDamage = null;

        //Armor Icon
        FNode.Cleanup(mArmorText);
        mArmorText = null;
        FNode.Cleanup(mArmor1);
        mArmor1 = null;
        FNode.Cleanup(mArmor2);
        mArmor2 = null;
        FNode.Cleanup(mArmor3);
        mArmor3 = null;

        //Range
        FNode.Cleanup(mRangeText);
        mRangeText = null;
        FNode.Cleanup(mRangeValue);
        mRangeValue = null;

        //Speed
        FNode.Cleanup(mSpeedText);
        mSpeedText = null;
        FNode.Cleanup(mSpeedValue);
        mSpeedValue = null;

        //BG
        FNode.Cleanup(mExtraDetailsBG);
        mExtraDetailsBG = null;
    }
    /// <summary>
    /// Needs the cost icons that Layout creates. All three are removed first, then only as many as
    /// the cost has non-zero resources are re-added, so a null cost shows none.
    /// </summary>
    protected void SetCostStuff(FResourceBucket cost) {
        mCost1.RemoveFromContainer();
        mCost2.RemoveFromContainer();
        mCost3.RemoveFromContainer();

        if (cost == null) {
            return;
        }
        // For example, a cost of 50 food and 20 of another resource gives 2: mCost1 and mCost2
        // appear and mCost3 stays hidden.
        int numCosts = cost.GetNumberNonZeroResources();
        int resourceID;
        float amount;
        if (numCosts >= 1) {
            mDialog.AddChild(mCost1);
            // The index counts only non-zero resources, so index 0 is the first non-zero resource.
            cost.GetNonZeroResource(0, out resourceID, out amount);
            mCost1.SetSpriteResource(resourceID);
            mCost1.SetText(amount.ToString());
        }
        if (numCosts >= 2) {
            mDialog.AddChild(mCost2);
            cost.GetNonZeroResource(1, out resourceID, out amount);
            mCost2.SetSpriteResource(resourceID);
            mCost2.SetText(amount.ToString());
        }
        if (numCosts >= 3) {
            mDialog.AddChild(mCost3);
            cost.GetNonZeroResource(2, out resourceID, out amount);
            mCost3.SetSpriteResource(resourceID);
            mCost3.SetText(amount.ToString());
        }
    }
    /// <summary>
    /// Refresh runs before TransitionIn, so the dialog already holds this card's content when it
    /// animates in.
    /// </summary>
    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        Refresh();

        TransitionIn(mDialog);
        FApp.SoundManager.PlaySoundSet("UI_Card_Info");

        // Removing before adding keeps a single subscription each time the page is added to the
        // stage again.
        FApp.HUD.RefreshAmbassadorEvent -= RefreshAmbassador;
        FApp.HUD.RefreshAmbassadorEvent += RefreshAmbassador;

        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
        FApp.HUD.ConfirmUpgradeEvent += ConfirmUpgrade;
    }
    /// <summary>
    /// Both HUD handlers are removed, so the page does not refresh on those events while off stage.
    /// </summary>
    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        FApp.SoundManager.PlaySoundSet("UI_Card_Info");

        FApp.HUD.RefreshAmbassadorEvent -= RefreshAmbassador;
        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
    }
    protected void HandleAmbassadorButton(FUIButton button, FTouch touch) {
        // Does nothing unless the card display holds a card; otherwise it plays a sound and hands
        // the display to the HUD.
        if (mCardDisplay == null || mCardDisplay.Card == null) {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.HandleAmbassadorButton(mCardDisplay);
    }
    /// <summary>
    /// Handler for the HUD ambassador event: refreshes the deck page when it is on, and refreshes
    /// the card display.
    /// </summary>
    protected void RefreshAmbassador() {
        EnableAmbassadorButton();
        if (FApp.HUD.PageDeck.On) {
            FApp.HUD.PageDeck.RefreshDeck();
        }

        if(mCardDisplay != null) {
            mCardDisplay.Refresh();
        }
    }
    //This will be the player touching outside of the detail panel to go back to the drawer
    protected void HandleTouch(FUICollider collider, FTouch touch) {
        // Animates the dialog out using the page's out timings.
        TransitionOut(mDialog);
    }
    public void EnableConsumableBuy() {
        // Created once along with its handler; later calls only re-add it, centred 30 px above the
        // bottom of the box.
        if (mBuyConsumableButton == null) {
            mBuyConsumableButton = new FUIButton("BuyConsumable");
            mBuyConsumableButton.SetBackground("InnerButtonGreen.png");
            mBuyConsumableButton.SetText(FLoc.GetString("MoreButton"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 8.0f);
            //Need to disable before recreating because otherwise it double signals, could use +-
            mBuyConsumableButton.HandleRelease -= HandleConsumableBuyButton;
            mBuyConsumableButton.HandleRelease += HandleConsumableBuyButton;
        }
        mBuyConsumableButton.AddSimpleConstraintX(250, mDetailBackground, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.All);
        mBuyConsumableButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mDetailBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 30, FNode.ScaleControls.All);

        mDialog.AddChild(mBuyConsumableButton);
    }
    /// <summary>
    /// Called at the start of every Refresh that has a card.
    /// </summary>
    public void DisableConsumableBuy() {
        FNode.Cleanup(mBuyConsumableButton);
        mBuyConsumableButton = null;
    }

    protected void HandleUpgradeLockedButton(FUIButton button, FTouch touch) {
        // No locked-card dialog opens while the game page is on.
        if (FApp.HUD.PageGame.On) {
            return;
        }
        if(Card == null || CurPlayer == null) {
            //Should not happen
            return;
        }
        // The dialog names the card through the LockedCard.Body format.
        FApp.HUD.OpenOkDialog(FLoc.GetString("LockedCard.Title"), FLoc.Format("LockedCard.Body", Card.VisibleName));
    }
    protected void HandleUpgradeButton(FUIButton button, FTouch touch) {
        if(FApp.HUD.PageGame.On) {
            return;
        }
        // The HUD performs the upgrade; the page redraws when ConfirmUpgradeEvent reaches
        // ConfirmUpgrade.
        FApp.HUD.HandleUpgrade(Card, CurPlayer, false);
    }

    /// <summary>
    /// Opens an OK dialog and plays a sound when the level bar collider is pressed.
    /// </summary>
    public void HandleProgressPress(FUICollider collider, FTouch touch) {
        FApp.HUD.OpenOkDialog("Upgrade Progress", "Temp box for future text");
        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");
    }

    protected void ConfirmUpgrade(FCard card) {
        // The card argument is not used; the page refreshes whichever card it is showing.
        Refresh();
    }
    //Consumable Buy Button
    protected void HandleConsumableBuyButton(FUIButton button, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Card is read without a null check; this button exists only after Refresh has seen a
        // non-null consumable card.
        int gemCost = Card.CostToBuy;

        // The gem balance is checked before asking; Yes runs ConfirmConsumableBuy and No runs
        // CancelConsumableBuy.
        if(FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost)) {
            FApp.HUD.OpenYesNoDialog(FLoc.Format("BuyConsumableCard.Title", Card.VisibleName), FLoc.Format("BuyConsumableCard.Body", Card.VisibleName, gemCost), FLoc.GetString("YesButton"), ConfirmConsumableBuy, FLoc.GetString("NoButton"), CancelConsumableBuy);            
        }else {
            FApp.HUD.OpenOkDialog("Not Enough Gems", "You need more Gems to purchase this item - you will be able to get some here eventually");
        }
    }
    protected void ConfirmConsumableBuy() {
        FApp.SoundManager.PlaySoundSet("UISellBuilding");
        // Reads the cost again at confirm time and pays it; only a successful payment calls
        // UnlockCard with 1 and refreshes the page.
        if (Card != null && CurPlayer != null) {
            int gemCost = Card.CostToBuy;
            bool didBuy = FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
            if(didBuy) {
                FApp.PlayerData.UnlockCard(Card.Name, 1);
                Refresh();
            }
        }
    }
    /// <summary>
    /// Cancelling only plays a sound.
    /// </summary>
    protected void CancelConsumableBuy() {
        FApp.SoundManager.PlaySoundSet("UIMenuDown");
    }

    //Buffs
    protected void EnableBuffStuff() {
        // Created once; its text and position are set on every call.
        if (mBuffs == null) {
            mBuffs = new FLabel(FHUD.DefaultFontStyle, string.Empty, 36);
        }
        // Takes the upgrade list's 400 by 380 area to the right of the character box, 15 px away
        // and top-aligned with it.
        mBuffs.AddSimpleConstraintX(cUpgradeDetailsListSize.x, mCharacterBG, FNode.Sides.Right, FNode.Sides.Left, 15, FNode.ScaleControls.All);
        mBuffs.AddSimpleConstraintY(cUpgradeDetailsListSize.y, mCharacterBG, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.All);

        //Get the player specific item type
        mBuffs.Text = CurPlayer.GetItemType(Card.ItemType).GetBuffsString();

        // The text is centred horizontally and hangs from the top of its box.
        mBuffs.Justify(Sides.CenterX, Sides.Top);

        mDialog.AddChild(mBuffs);
    }
    /// <summary>
    /// Removes the buffs label; Refresh calls this whenever the level UI is shown.
    /// </summary>
    protected void DisableBuffStuff() {
        FNode.Cleanup(mBuffs);
        mBuffs = null;
    }
}
