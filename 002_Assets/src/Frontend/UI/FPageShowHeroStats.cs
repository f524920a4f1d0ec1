/*
 * Shows a modal dialog for a hero card with its name, level, upgrade text and a two-row scrolling
 * list of stat values. Layout builds each child node once and re-applies its constraints on every
 * call. Setup then fills those nodes from a card, so Layout must have run first. For cards above
 * level one, the list first shows stats from a temporary player, then after the slide-in finishes
 * and a one-second delay it is rebuilt from the real player with effect nodes added. The OK button
 * or a tap on the background slides the dialog out, and the end of that slide raises
 * HandleTransitionOutComplete.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageShowHeroStats : FUIPage
{
    /// <summary>
    /// Raised from OnCompleteTransitionOut once the slide-out tween has finished, not when the
    /// button or background is tapped.
    /// </summary>
    public event System.Action HandleTransitionOutComplete;
    
    
    protected FUICollider mBackgroundCollider;
    protected FUICollider mDummyCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FSprite mDragon;
    protected FLabel mTitle;
    protected FLabel mDescription;
    protected FUIButton mButton;
    protected FSlicedSprite mInnerBackground;
    protected FCardDisplay mCardDisplay;
    protected FLabel mHeroAbility;
    /// <summary>
    /// Holds the card's level minus one, as computed in Setup, and is read again in
    /// OnCompleteTransitionIn to decide whether the delayed stat refresh runs.
    /// </summary>
    protected int mLevel;
    protected FLabel mUpgrades;
    /// <summary>
    /// Allocated lazily by EnableUpgradeFX and set back to null by DisableUpgradeFX.
    /// </summary>
    protected List<FNode> mUpgradeFXList;
    protected FUIScrollList mStatScrollList;
    protected Vector2 mItemScrollListSize = Vector2.zero;
    protected Vector2 mItemSize = Vector2.zero;
    
    protected static Vector2 cDialogSize = new Vector2(1000, 600);
    protected static float cButtonWidth = 200;
    protected static float cButtonYOffset = 7;
    /// <summary>
    /// Derived from the dialog width: 1000 - 40 gives an inner panel 960 wide and 400 tall.
    /// </summary>
    protected static Vector2 cInnerSize = new Vector2(cDialogSize.x - 40, 400);
    protected static Vector2 cCardDisplaySize = new Vector2(150, 150);
    protected static Vector2 cCardDisplayPortraitSize = new Vector2(131.76f, 131.76f);

    public FPageShowHeroStats( string name ) : base( name )
    {
        DarkenLowerPages = true;
    }
    
    public override void Initialize()
    {
        base.Initialize();
        
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionStyle = TransitionStyles.Position;
        TransitionInPosition = new Vector2( 0, 0 );
        // Slides the dialog down by half the screen height plus 400, which is more than the
        // dialog's 300 half-height.
        TransitionOutPosition = new Vector2( 0, -Futile.Screen.HalfHeight - 400f );
        
        Layout( LayoutStyles.BottomCenter );
    }

    /// <summary>
    /// Each child is created only when its field is null, so a later Layout call reuses the same
    /// nodes and only re-adds constraints and re-parents them.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);
        
        if( mBackgroundCollider == null )
        {
            mBackgroundCollider = new FUICollider( "BackgroundCollider" );
            // Removing before adding keeps a single subscription of HandleCollider on the
            // background collider.
            mBackgroundCollider.SignalRelease -= HandleCollider;
            mBackgroundCollider.SignalRelease += HandleCollider;
        }
        // The full-screen collider sits behind the dialog, and releasing on it dismisses the page
        // through HandleCollider.
        mBackgroundCollider.SetSize( Mathf.FloorToInt( Futile.Screen.Width ), Mathf.FloorToInt( Futile.Screen.Height ) );
        mBackgroundCollider.AddSimpleConstraintX( Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center );            
        mBackgroundCollider.AddSimpleConstraintY( Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle );
        AddChild( mBackgroundCollider );
        
        
        if( mDialog == null ) 
        {
            mDialog = new FNode( "CelebrateHeroUpgradeDialog" );
        }
        mDialog.AddSimpleConstraintX( cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center );
        mDialog.AddSimpleConstraintY( cDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle );
        AddChild( mDialog );
        
        
        // Stretched to all four sides of the dialog and added before the other dialog children, so
        // it lies between the full-screen collider and the dialog content.
        if( mDummyCollider == null )
        {
            mDummyCollider = new FUICollider( "DummyCollider" );
        }
        mDummyCollider.AddConstraint( FNode.Sides.Left, null, FNode.Sides.Left );
        mDummyCollider.AddConstraint( FNode.Sides.Right, null, FNode.Sides.Right );
        mDummyCollider.AddConstraint( FNode.Sides.Top, null, FNode.Sides.Top );
        mDummyCollider.AddConstraint( FNode.Sides.Bottom, null, FNode.Sides.Bottom );
        mDialog.AddChild( mDummyCollider );
        
        
        
        
        if( mBackground == null ) 
        {
            mBackground = new FSlicedSprite( "DialogBackground", "VectorBox06.png" );
        }
        mBackground.AddConstraint( FNode.Sides.Left, null, FNode.Sides.Left );
        mBackground.AddConstraint( FNode.Sides.Right, null, FNode.Sides.Right );
        mBackground.AddConstraint( FNode.Sides.Top, null, FNode.Sides.Top );
        mBackground.AddConstraint( FNode.Sides.Bottom, null, FNode.Sides.Bottom );
        mDialog.AddChild( mBackground );
        
        if( mDragon == null )
        {
            mDragon = new FSprite( "Dragon", FHUD.DragonSpriteName );
        }
        // Pinned to the background's bottom-right corner, shifted by the shared HUD dragon
        // offsets.
        mDragon.AddSimpleConstraintX( FHUD.DragonSpriteSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x );
        mDragon.AddSimpleConstraintY( FHUD.DragonSpriteSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y );
        mDialog.AddChild( mDragon );
        
        if( mTitle == null )
        {
            mTitle = new FLabel( "Title", FHUD.DefaultTitleFontStyle, "Card Name Goes Here", 36f );
        }
        mTitle.AddSimpleConstraintX( cDialogSize.x - 10f, null, FNode.Sides.Center, FNode.Sides.Center );
        mTitle.AddSimpleConstraintY( 50f, null, FNode.Sides.Top, FNode.Sides.Top, -20 );
        mDialog.AddChild( mTitle );
        
        
        if( mDescription == null )
        {
            mDescription = new FLabel( "Description", FHUD.DefaultTitleFontStyle, "Description Goes Here", 24f );
        }
        mDescription.AddSimpleConstraintX( cDialogSize.x - 10, null, FNode.Sides.Center, FNode.Sides.Center );
        // Each label and panel below is chained to the bottom of the one before it, so changing
        // the title height moves everything beneath it.
        mDescription.AddSimpleConstraintY( 50f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5 );
        mDialog.AddChild( mDescription );
        
        
        if( mInnerBackground == null ) 
        {
            mInnerBackground = new FSlicedSprite( "InnerBackground", "BGTrans.png" );
        }
        mInnerBackground.AddSimpleConstraintX( cInnerSize.x, null, FNode.Sides.Center, FNode.Sides.Center );
        mInnerBackground.AddSimpleConstraintY( cInnerSize.y, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -5 );
        mDialog.AddChild( mInnerBackground );
        
        
        if( mCardDisplay == null )
        {
            mCardDisplay = new FCardDisplay( null, false, false );
            mCardDisplay.DisplaySize = cCardDisplaySize;
            mCardDisplay.PortraitSize = cCardDisplayPortraitSize;
        }
        mCardDisplay.AddSimpleConstraintX( cCardDisplaySize.x, mInnerBackground, FNode.Sides.Center, FNode.Sides.Center );
        mCardDisplay.AddSimpleConstraintY( cCardDisplaySize.y, mInnerBackground, FNode.Sides.Top, FNode.Sides.Top, -20 );
        mDialog.AddChild( mCardDisplay );
        
        
        if( mHeroAbility == null ) 
        {
            mHeroAbility = new FLabel( "HeroAbility", FHUD.DefaultFontStyle,  "Description of increase to hero ability on level up.", 20f );
        }
        mHeroAbility.AddSimpleConstraintX( cInnerSize.x - 10, mInnerBackground, FNode.Sides.Center, FNode.Sides.Center );
        mHeroAbility.AddSimpleConstraintY( 50f, mCardDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -10 );
        mDialog.AddChild( mHeroAbility );
        
        // With items 69 tall in two rows, the rows need 138 of the 150-high list (950 wide),
        // leaving a small vertical margin.
        mItemScrollListSize = new Vector2( cInnerSize.x - 10, 150 );
        mItemSize = new Vector2( 300, 69 );
        
        if( mStatScrollList == null )
        {
            mStatScrollList = new FUIScrollList( "StatScrollList" );
            // Initialize is called only when the list is first created, while LayoutRows below
            // runs on every Layout call.
            mStatScrollList.Initialize( mItemScrollListSize, mItemSize );
        }
        mStatScrollList.AddSimpleConstraintX( mItemScrollListSize.x, mCardDisplay, FNode.Sides.Center, FNode.Sides.Center );
        mStatScrollList.AddSimpleConstraintY( mItemScrollListSize.y, mHeroAbility, FNode.Sides.Bottom, FNode.Sides.Top, -10 );
        mStatScrollList.LayoutRows( mItemScrollListSize, mItemSize, 2, true );            
        mStatScrollList.ClipToExtents = true;
        mStatScrollList.KeepScrollPositionOnResize = true;

        
        mDialog.AddChild( mStatScrollList );
                
        if( mButton == null )
        {
            mButton = new FUIButton( "Ok" );
            mButton.SetBackground( FHUD.DefaultButtonBGImage );
            mButton.SetText( FLoc.GetString( "OkButton" ), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14f );
            // The release handler is attached only at creation, which avoids a second subscription
            // when Layout runs again.
            mButton.HandleRelease += HandleButtonRelease;
        }
        mButton.AddSimpleConstraintX( cButtonWidth, null, FNode.Sides.Center, FNode.Sides.Center );            
        // The vertical anchor pairs the dialog's bottom side with the button's middle side, offset
        // by cButtonYOffset.
        mButton.AddSimpleConstraintY( FHUD.DefaultButtonHeight, null, FNode.Sides.Bottom, FNode.Sides.Middle, cButtonYOffset  );
        
        mDialog.AddChild( mButton );
    }
    
    /// <summary>
    /// A null card leaves every child as it was.
    /// </summary>
    public void Setup( FCard card )
    {
        if( card == null )
        {
            return;
        }
        
        // The player is refreshed first so that GetLevel, SetCard and GetItemType read its current
        // state.
        FApp.PlayerData.RefreshMetamapPlayer();


        mCardDisplay.Init(null, null, -1, card, false, true, null);
        mCardDisplay.SetCard( card, FApp.PlayerData.MetamapPlayer );
        // For example, a card at level 3 gives mLevel 2. The code then reads LevelInfo[2], shows
        // level 3 in the text, and takes the temporary-player branch.
        mLevel = card.GetLevel( FApp.PlayerData.MetamapPlayer ) - 1; // we are currently that level and heading off to next level.
        
        mCardDisplay.SetLevelText( mLevel );
        
        
        // This return leaves the title, description and list unchanged, with level text 0 or lower
        // already set on the card display.
        if( mLevel < 0 ) //Oops! Bad level!
        {
            return;
        }
        
        mTitle.Text = card.VisibleName;
        mHeroAbility.Text = card.LevelInfo[mLevel].GetUpgradeString();
        
        mCardDisplay.SetLevelText( mLevel + 1);
        mDescription.Text = FLoc.Format( "LevelDescription", ( mLevel + 1 ).ToString(), mCardDisplay.Card.ItemType.Details );
        
        
        // True only when mLevel is at least 1, meaning the card is at level 2 or higher.
        if( mLevel + 1 > 1 )
        {
            // A fresh player with the Realm civ and the local building researches receives the
            // card applied with the XP from GetXPForLevel(mLevel), so the list first shows those
            // stats and not the player's current ones.
            FPlayerHuman tempPlayer = new FPlayerHuman();
            tempPlayer.Name = "TempPlayer";
            tempPlayer.Civ = FApp.CivManager.GetCiv( "Realm" );
            tempPlayer.GiveBuildingResearches( FApp.PlayerData.GetLocalBuildingInfo() );
            
            FCard tempCard = FApp.CardManager.GetCard( card.Name );
            int xp = card.GetXPForLevel( mLevel );
            
            tempCard.ApplyWithXP( tempPlayer, xp);
            
            EnableSimpleBuffList(tempPlayer.GetItemType(tempCard.ItemType));
        }
        else
        {
            EnableSimpleBuffList(FApp.PlayerData.MetamapPlayer.GetItemType( card.ItemType ));
        }
        
        // Called after the label texts and list items change.
        ResizeChildren();
    }
    
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TransitionIn( mDialog );
    }
    
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Clears the effect list and the list items so that a later Setup starts from an empty
        // scroll list.
        DisableUpgradeFX();
        
        mStatScrollList.RemoveItems(true);
    }
    
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);
        // The same level test as in Setup. For a level-1 card there is no delayed refresh, since
        // Setup already showed the player's own stats.
        if( mLevel + 1 > 1 )
        {
            FNodeActionSequence action = new FNodeActionSequence(new FNodeActionDelay(1.0f), new FNodeActionCallMethod(() =>
                        {
                            // Rebuilds the list from the real player's item type, replacing the
                            // temporary-player values that Setup shown, and then adds effect nodes
                            // to the new items.
                            EnableSimpleBuffList(FApp.PlayerData.MetamapPlayer.GetItemType( mCardDisplay.Card.ItemType ));

                            EnableUpgradeFX();
                        },true));

            AddAction(action);
        }
    }
    
    public void EnableUpgradeFX()
    {
        if( mUpgradeFXList == null )
        {
            mUpgradeFXList = new List< FNode >();
        }
        
        // Items that are not FStatsListItem, or that have no total label, get no effect.
        foreach(FUIScrollListItem item in mStatScrollList.ListItems)
        {
            FStatsListItem statsItem = item as FStatsListItem;
            
            if ((statsItem==null) || (statsItem.mTotal==null)) continue;

            FGameObjectNode node = new FGameObjectNode( "Prefabs/FX/FXEndGameGains");
            node.sortZ = 1000;
            // The effect takes the total label's position and is parented to the item's panel, so
            // it appears over the stat value.
            node.Position = statsItem.mTotal.Position;
            statsItem.mPanel.AddChild(node);
        }
    }
    
    public void DisableUpgradeFX()
    {
        if( mUpgradeFXList != null )
        {
            // Removes nodes from the end of the list, cleaning each one up, until the list is
            // empty.
            while( mUpgradeFXList.Count > 0 )
            {
                FNode node = mUpgradeFXList[ mUpgradeFXList.Count - 1];
                mUpgradeFXList.Remove( node );
                FNode.Cleanup( node );
                node = null;
            }
            mUpgradeFXList.Clear();
            mUpgradeFXList = null;
        }
    }
    
    protected void HandleButtonRelease( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        TransitionOut( mDialog );
    }
    
    protected void HandleCollider( FUICollider collider, FTouch touch )
    {
        TransitionOut( mDialog );
    }
    
    protected void EnableSimpleBuffList(FItemType itemType)
    {
        // A null item type or a missing list returns before the list is cleared, so the current
        // items stay in place.
        if( itemType == null || mStatScrollList == null )
        {
            return;
        }
        else
        {
            mStatScrollList.RemoveItems( true );
        }
        // A null buff list returns after the clear, which leaves the scroll list empty.
        List< FBuffData > buffList = itemType.GetBuffsData();
        if( buffList == null )
        {
            return;
        }
        
        foreach( FBuffData buff in buffList )
        {
            FStatsListItem item = new FStatsListItem();
            item.Initialize( mItemSize, new Vector2( 64, 64 ) );
            item.SetStatName( buff.Name );
            item.SetStatIcon( buff.Icon );
            // Totals are rounded to whole numbers for display, so 2.6 shows as 3.
            item.SetStatTotal( Mathf.Round( buff.Total ).ToString() );
            
            // Range buffs with a total of at most 1 plus FUtil.Epsilon are built but never added,
            // so they do not appear in the list.
            if (buff.Name == "Range")
            {
                try {
                    if (buff.Total <= 1f + FUtil.Epsilon)
                    {
                        continue;
                    }
                } catch {}
            }
            
            mStatScrollList.AddItem( item );
        }
    
        // Rows are laid out again after the items change, and the scroll position is then set to
        // the maximum X and minimum Y extents.
        mStatScrollList.LayoutRows( mItemScrollListSize, mItemSize, 2, true );
        mStatScrollList.SetScrollPosition( new Vector2( mStatScrollList.MaxScrollX, mStatScrollList.MinScrollY ) );
    }
    
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);
        if( HandleTransitionOutComplete != null )
        {
            HandleTransitionOutComplete();
        }
    }
}
