/*
 * Shows a full-screen celebration for each hero card that has been recruited or upgraded, one card
 * at a time. Cards are queued with AddCard and shown by StartCelebration, which takes the most
 * recently added entry, builds an animated hero model with its portrait and level textures swapped
 * in, and plays its Intro. The model's end-of-animation callbacks drive the rest: when Intro ends,
 * Idle plays, the labels fade in and a tap on the background is armed. That tap plays Outro, and
 * when Outro ends the model is disposed, the hero stats page opens for that card and the entry is
 * removed. When the stats page finishes closing, the next entry is celebrated, until the list is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One pending celebration, holding the card and its level minus one, so 0 means a freshly
/// recruited card and any higher value means an upgrade.
/// </summary>
public class HeroUpgradeInfo
{
	public FCard mCard;
	public int mLevel;
}

public class FPageCelebrateHeroUpgrade : FUIPage, IAnimTagResponder
{
	protected FUICollider mBackgroundCollider;
	protected FUICollider mDummyCollider;

	protected enum CelebrationAnimation
	{
		None = -1,

		Intro,
		Idle,
		Outro,
	}
	
	protected FNode mDialog;
	
	protected FLabel mTitle;
	protected FLabel mDescription;
	protected FLabel mTapToContinue;
	
	/// <summary>
	/// Pending celebrations, used as a stack: entries are added at the end and every reader takes
	/// the last one, so the card added last is celebrated first. It stays null until the first
	/// AddCard and is set back to null once drained.
	/// </summary>
	protected List<HeroUpgradeInfo> mUpgradeList;
	/// <summary>
	/// The hero model for the current celebration. DoIntroAnimation creates it only when it is
	/// null, and it is disposed and nulled when Outro ends, so each celebration builds a fresh one.
	/// </summary>
	protected FGameObjectNode mHeroCelebrationGON;
	
    /// <summary>
    /// Static, so the screen size is read once when the class is first used, and every label width
    /// is fixed at that width minus 10.
    /// </summary>
    protected static Vector2 cDialogSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
	
	public FPageCelebrateHeroUpgrade(string name) : base(name) 
	{
		DarkenLowerPages = true;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.25f;
		
		TransitionStyle = TransitionStyles.Position;
		TransitionInPosition = new Vector2(0,0);
		// Slides out to 400 units below the bottom edge of the screen.
		TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400);
		
		DarkenLowerPages = true;
		
		Layout(LayoutStyles.PerspectiveReference);
	}
	
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		// Each control is created only once, so Layout can run again without duplicating them;
		// constraints and parenting are applied on every call.
		if(mBackgroundCollider == null)
		{
			mBackgroundCollider = new FUICollider("BackgroundCollider");
		}
		mBackgroundCollider.AddConstraint(Sides.Left, null, Sides.Left, 0, ScaleControls.Internal);
		mBackgroundCollider.AddConstraint(Sides.Right, null, Sides.Right, 0, ScaleControls.Internal);
		mBackgroundCollider.AddConstraint(Sides.Top, null, Sides.Top, 0, ScaleControls.Internal);
		mBackgroundCollider.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0, ScaleControls.Internal);
		AddChild(mBackgroundCollider);
		
		if(mDialog == null)
		{
			mDialog = new FNode("CelebrateHeroUpgradeDialog");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		AddChild(mDialog);
		
		if(mDummyCollider == null) {
			mDummyCollider = new FUICollider("DummyCollider");
		}
		mDummyCollider.AddConstraint(Sides.Left, null, Sides.Left, 0, ScaleControls.Internal);
		mDummyCollider.AddConstraint(Sides.Right, null, Sides.Right, 0, ScaleControls.Internal);
		mDummyCollider.AddConstraint(Sides.Top, null, Sides.Top, 0, ScaleControls.Internal);
		mDummyCollider.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0, ScaleControls.Internal);
		
		if(mTitle == null)
		{
			mTitle = new FLabel("Title", FHUD.DefaultTitleFontStyle, "Card Name Goes Here", 24);
		}
		mTitle.AddSimpleConstraintX(cDialogSize.x - 10, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mTitle.AddSimpleConstraintY(50, null, Sides.Top, Sides.Top, -20, ScaleControls.Internal);
		mDialog.AddChild(mTitle);
		
		if(mDescription == null)
		{
			mDescription = new FLabel("Description", FHUD.DefaultTitleFontStyle, "Description goes here", 72);
		}
		mDescription.AddSimpleConstraintX(cDialogSize.x - 10, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mDescription.AddSimpleConstraintY(80, mTitle, Sides.Bottom, Sides.Top, 10, ScaleControls.Internal);
		mDialog.AddChild(mDescription);
		
		if(mTapToContinue == null)
		{
			mTapToContinue = new FLabel("TapToContinue", FHUD.DefaultTitleFontStyle, FLoc.GetString ("TapToContinue"), 20);
		}
		mTapToContinue.AddSimpleConstraintX(cDialogSize.x - 10, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mTapToContinue.AddSimpleConstraintY(50, null, Sides.Bottom, Sides.Bottom, 50, ScaleControls.Internal);
		mTapToContinue.Alpha = 0;
		mDialog.AddChild(mTapToContinue);
		
		if(FApp.HUD.PageShowHeroStats != null) {
			// Removing before adding keeps a single subscription however often Layout runs. This
			// hook restarts the celebration chain when the stats page closes, and it is made only
			// if that page exists when Layout runs.
			FApp.HUD.PageShowHeroStats.HandleTransitionOutComplete -= HandlePageShowHeroStatsTransitionOutComplete;
			FApp.HUD.PageShowHeroStats.HandleTransitionOutComplete += HandlePageShowHeroStatsTransitionOutComplete;
		}
	}
	
	public void AddCard(FCard card)
	{
		if(card == null) {
			return;
		}
		// Card level 1 gives 0 (recruit) and level 3 gives 2 (upgrade); a card level of 0 or below
		// gives a negative value and the card is dropped.
		int level = card.GetLevel(FApp.PlayerData.HumanPlayer) - 1;
		if(level < 0) {
			// No need to celebrate this card, it's lowest level, and we've already seen this celebration.
			return;
		}
		
		if(mUpgradeList == null) {
			mUpgradeList = new List<HeroUpgradeInfo>();
		}
		
		HeroUpgradeInfo info = new HeroUpgradeInfo();
		info.mCard = card;
		info.mLevel = level;
		
		mUpgradeList.Add(info);
	}

	public void StartCelebration()
	{
		// With nothing queued, the page is not pushed at all.
		if(mUpgradeList == null || mUpgradeList.Count <= 0) {
			return;
		}
		
		// Pushes the page if it is not showing; otherwise raises it above any page opened over it.
		if(On == false) {
			FApp.HUD.PushPage(this);
		}
		else if(IsTopPage == false) {
			MoveToTop();
		}
		
		HeroUpgradeInfo heroInfo = mUpgradeList[mUpgradeList.Count - 1];
		
		// Level 0 uses the recruit model and text. Otherwise the upgrade model is used: for
		// example, mLevel 2 shows level 3 (mLevel + 1), which is the card's actual level.
		if(heroInfo.mLevel == 0) {
			DoIntroAnimation("HeroPurchase");
			mTitle.Text = FLoc.Format("YouveRecruited");
			mDescription.Text = heroInfo.mCard.VisibleName;
		}
		else {
			DoIntroAnimation("HeroUpgrade");
			mTitle.Text = FLoc.Format("CardIsNow", heroInfo.mCard.VisibleName);
			mDescription.Text = FLoc.Format("CardNewLevel", (heroInfo.mLevel + 1).ToString());
		}
		
		// DoIntroAnimation adds the model as the page's last child; moving it to the bottom places
		// it behind the collider and the dialog.
		mHeroCelebrationGON.MoveToBottom();
		
		// Labels start hidden and are faded in by DoIdleAnimation once Intro ends.
		mTitle.Alpha = 0;
		mDescription.Alpha = 0;
		mTapToContinue.Alpha = 0;
		
		ResizeChildren();
		
		TransitionIn(mDialog);
	}

	public void FireTag(FAnimTag tag)
	{

	}

	public void FireLoopTag(int actionID)
	{

	}

	public void FireEndTag(int actionID)
	{
		// actionID is the value passed to PlayAnimType, so it maps back to the
		// CelebrationAnimation that finished. Idle is played without this page as responder.
		if((CelebrationAnimation)actionID == CelebrationAnimation.Intro) {
			DoIdleAnimation();
		}
		else if((CelebrationAnimation)actionID == CelebrationAnimation.Outro) {
			
			// We're done, remove the character from the dialog and rip down the controls.
			if(mHeroCelebrationGON != null) {
				mHeroCelebrationGON.RemoveFromContainer();
				mHeroCelebrationGON.Dispose();
				mHeroCelebrationGON = null;
			}
			
			// Move the dialog off the screen.
			TransitionOut(mDialog, 0.001f, 0, TransitionStyles.Position);
			
			if(mUpgradeList == null || mUpgradeList.Count <= 0) {
				return;
			}
			
			// The last entry is still the card just celebrated, so the stats page is set up for it
			// before being pushed.
			HeroUpgradeInfo heroInfo = mUpgradeList[mUpgradeList.Count - 1];
			
			FApp.HUD.PageShowHeroStats.Setup(heroInfo.mCard);
			FApp.HUD.PushPage(FApp.HUD.PageShowHeroStats);
			
			// Removing the entry only after the push means the stats page's close hook sees just
			// the entries still pending.
			mUpgradeList.RemoveAt(mUpgradeList.Count - 1);
		}
	}

	public void DoIntroAnimation(string goName)
	{
		if(mUpgradeList == null || mUpgradeList.Count <= 0) {
			return;
		}
		
		HeroUpgradeInfo heroInfo = mUpgradeList[mUpgradeList.Count - 1];
		
		if(heroInfo.mCard == null) {
			return;
		}
		
		if(mHeroCelebrationGON == null) {
			// The portrait, and for upgrades both level-number materials, are replaced before
			// Build so the built model shows this card; the portrait path drops its .png. For
			// mLevel 2, LevelNum0 gets LevelNum2 (the previous level) and LevelNum1 gets LevelNum3
			// (the new level).
			FGOTreeManager.ReplaceTexture("Portrait01", "Prefabs/Metamap/HeroCelebration/" + heroInfo.mCard.GetPortrait().Replace(".png", string.Empty));
			
			if(heroInfo.mLevel > 0) {
				FGOTreeManager.ReplaceMaterial("LevelNum1", "Prefabs/Metamap/HeroCelebration/LevelNum" + (heroInfo.mLevel + 1).ToString());
				FGOTreeManager.ReplaceMaterial("LevelNum0", "Prefabs/Metamap/HeroCelebration/LevelNum" + heroInfo.mLevel.ToString());
			}
			
			FGOTreeInstance go = FGOTreeManager.Build(goName);
			// If the model cannot be built, no node is made and no Intro is played.
			if(go == null) {
				return;
			}
			go.Base.transform.localScale = go.MetaMapScale;
			mHeroCelebrationGON = new FGameObjectNode(go.Base, false, go.BasePrefab);
			mHeroCelebrationGON.AnimDef = go.AnimDef;
	        mHeroCelebrationGON.AnchorX = go.AnchorOffset.x;
	        mHeroCelebrationGON.AnchorY = go.AnchorOffset.y;
	        mHeroCelebrationGON.CanonicalSizeX = go.CanonicalSize.x;
	        mHeroCelebrationGON.CanonicalSizeY = go.CanonicalSize.y;
	        mHeroCelebrationGON.CanonicalRotation = go.CanonicalRotation;
			
			mHeroCelebrationGON.sortZ = 0;
			mHeroCelebrationGON.Scale = 1f;

			AddChild(mHeroCelebrationGON);
		}
		
		int introAnim = FAnimDefManager.GetAnimTypeID("Intro");
		
		// Passing this page as responder, with the Intro ID, makes FireEndTag run when Intro ends.
		mHeroCelebrationGON.PlayAnimType(introAnim, -1, 1.0f, (int)CelebrationAnimation.Intro, true, this);
	}

	public void DoIdleAnimation()
	{
		if(mHeroCelebrationGON != null) 
		{
			int idleAnim = FAnimDefManager.GetAnimTypeID("Idle");
			mHeroCelebrationGON.PlayAnimType(idleAnim, -1, 1.0f, (int)CelebrationAnimation.Idle, true);
			
			// Re-subscribing this way arms exactly one tap. HandleCollider unsubscribes on the
			// first release, so further taps during Outro do nothing.
			mBackgroundCollider.SignalRelease -= HandleCollider;
			mBackgroundCollider.SignalRelease += HandleCollider;
			
			// The fade-ins are queued as a page action that adds a 0.25-second alpha tween to each
			// label.
			FNodeActionSequence sequence = new FNodeActionSequence(new FNodeAction[] { new FNodeActionCallMethod(()=>{
				mTitle.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f));
				mDescription.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f));
				mTapToContinue.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f));
			})});
			AddAction(sequence);
		}
	}

	public void DoOutroAnimation()
	{
		if(mHeroCelebrationGON != null)  {
			int outroAnim = FAnimDefManager.GetAnimTypeID("Outro");
			// This page is passed as responder again, so the end of Outro reaches FireEndTag and
			// advances the chain.
			mHeroCelebrationGON.PlayAnimType(outroAnim, -1, 1.0f, (int)CelebrationAnimation.Outro, true, this);
			
			FNodeActionSequence sequence = new FNodeActionSequence(new FNodeAction[] { new FNodeActionCallMethod(()=>{
				mTitle.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 0f));
				mDescription.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 0f));
				mTapToContinue.AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 0f));
			})});
			AddAction(sequence);
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
	}

	protected void HandleCollider(FUICollider collider, FTouch touch)
	{
		mBackgroundCollider.SignalRelease -= HandleCollider;
		
		DoOutroAnimation();
	}
	
	protected void HandlePageShowHeroStatsTransitionOutComplete()
	{
		// We're back so check to see if we have more upgrades to show.
		if(mUpgradeList != null && mUpgradeList.Count > 0) {
			StartCelebration();
		}
		else if(mUpgradeList != null) {
			mUpgradeList.Clear();
			mUpgradeList = null;
		}
	}
}
