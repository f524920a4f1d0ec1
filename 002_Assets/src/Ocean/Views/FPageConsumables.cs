/*
 * Shows a small popup of consumable buttons, one per consumable prototype, placed next to the HUD
 * node named ConsumableButton. Layout sizes the popup as a column above that node or a row to its
 * left, builds the buttons with owned counts, and anchors the dialog; HandleAddedToStage refreshes
 * the counts and fades the popup in. Tapping a button uses one of that consumable in the current
 * world, or offers to buy more when none are owned. Tapping the background, pressing back or
 * rotating the screen closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class FPageConsumables : FUIPage
{
	/// <summary>
	/// Entry slot size and the gap between slots; the popup dimensions and button offsets are built
	/// from these.
	/// </summary>
	static public Vector2 cEntrySize = new Vector2(72, 72);
	static public Vector2 cEntryVisualSize = new Vector2(72, 72);
	static public Vector2 cEntryBuffer = new Vector2(8, 8);
	static public float cEntryCountPointSize = 36;
	
	/// <summary>
	/// Full-screen collider behind the dialog; a press on it closes the popup.
	/// </summary>
	protected FUICollider mBackground;
	protected FNode mDialog;
	
	protected FNode mEntryPanel;
	protected FSlicedSprite mEntryBackground;
	
	protected List<FUIVisualText> mButtons;
	
	protected Vector2 mDialogSize = Vector2.zero;

	public FPageConsumables() : base("PageConsumables") 
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		
		TransitionStyle = TransitionStyles.FadePosition;

		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		
		Layout(LayoutStyles.PositionMenuBottomRight);
	}
	
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		// Add the background.
		if(mBackground == null)
		{
			mBackground = new FUICollider("BackgroundConsumables");
			mBackground.SignalPress -= HandleBackgroundTap;
			mBackground.SignalPress += HandleBackgroundTap;
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		AddChild(mBackground);
		
		if(style == LayoutStyles.PositionMenuBottomRight) {
			// Column form: one entry wide plus a gap, and N entries tall with a gap above, below
			// and between. With 3 prototypes that gives 80 by 3*72 + 4*8 = 248. The row form swaps
			// the axes.
			mDialogSize = new Vector2(cEntrySize.x + cEntryBuffer.x, cEntrySize.y * FApp.ConsumableManager.NumberConsumableProtos + cEntryBuffer.y * (FApp.ConsumableManager.NumberConsumableProtos + 1));
		}
		else {
			mDialogSize = new Vector2(cEntrySize.x * FApp.ConsumableManager.NumberConsumableProtos + cEntryBuffer.x * (FApp.ConsumableManager.NumberConsumableProtos + 1), cEntrySize.y + cEntryBuffer.y); 
		}
		
		if(mDialog == null)
		{
			mDialog = new FNode("DialogConsumables");
		}
		
		mDialog.AddSimpleConstraintX(mDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mDialog.AddSimpleConstraintY(mDialogSize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		AddChild(mDialog);
		
		if(mEntryPanel == null) {
			mEntryPanel = new FNode("DialogConsumablesEntryPanel");
		}
		
		mEntryPanel.AddSimpleConstraintX(mDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
		mEntryPanel.AddSimpleConstraintY(mDialogSize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
		mDialog.AddChild(mEntryPanel);
		
        if(mEntryBackground == null)
        {
            mEntryBackground = new FSlicedSprite("ButtonInternal.png", -1f);
        }
        mEntryBackground.AddSimpleConstraintX(mDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
        mEntryBackground.AddSimpleConstraintY(mDialogSize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
        mEntryPanel.AddChild(mEntryBackground);
		
		if(mButtons == null) {
			mButtons = new List<FUIVisualText>();
		}
		// Buttons are rebuilt only when their count differs from the prototype count. A null
		// prototype is skipped and leaves the list short; the list is then rebuilt on every
		// Layout, and UpdateInventory does nothing.
		if(mButtons.Count != FApp.ConsumableManager.NumberConsumableProtos) {
			mButtons.Clear();
			
			for(int i = 0; i < FApp.ConsumableManager.NumberConsumableProtos; ++i) {
				
				FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(i);
				if(pc == null) {
					continue;
				}
				
				FUIVisualText button = new FUIVisualText("ConsumableButton" + i);
				// Data holds the prototype index that HandleButton looks up.
				button.Data = i;
				button.SetVisual(pc.VisualDefinition);
				
				int count = FApp.PlayerData.GetConsumableAmount(pc.Name);
				// Counts over 99 show a localized label at size 36 instead of the number at size
				// 28.
				if(count > 99) {
					button.SetText(FLoc.GetString("AmountOneHundredOrMore"), FHUD.DefaultStrokeFontStyle, 36);
				}
				else {
					button.SetText(count.ToString(), FHUD.DefaultStrokeFontStyle, 28);
				}
				button.JustifyText(cEntrySize.x, cEntrySize.y, Sides.Right, Sides.Right, 0, Sides.Bottom, Sides.Bottom, 0);
				button.AddCollider();
				button.HandleRelease -= HandleButton;
				button.HandleRelease += HandleButton;
				
				mButtons.Add(button);
			}
		}
		
		if(style == LayoutStyles.PositionMenuBottomRight) {
			for(int i = 0; i < mButtons.Count; ++i) {
				mButtons[i].AddSimpleConstraintX(cEntrySize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Internal);
				// Buttons stack upward from the bottom: button i sits 8 + 80*i above it, which
				// gives 8, 88 and 168 for three buttons.
				mButtons[i].AddSimpleConstraintY(cEntrySize.y, null, Sides.Bottom, Sides.Bottom, cEntryBuffer.y + ((cEntrySize.y + cEntryBuffer.y) * i), ScaleControls.Internal);
				mEntryBackground.AddChild(mButtons[i]);
			}
		}
		else {
			for(int i = 0; i < mButtons.Count; ++i) {
				// The row form fills from right to left with the same 80-unit step.
				mButtons[i].AddSimpleConstraintX(cEntrySize.x, null, Sides.Right, Sides.Right, -cEntryBuffer.x - ((cEntrySize.x + cEntryBuffer.x) * i), ScaleControls.Internal);
				mButtons[i].AddSimpleConstraintY(cEntrySize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Internal);
				mEntryBackground.AddChild(mButtons[i]);
			}
		}

		Vector2 anchor = CalculateAnchorPoint();
		mDialog.Position = anchor;
		
		ResizeChildren();
	}
	
	protected Vector2 CalculateAnchorPoint()
	{
		FNode consumableButtons = FApp.HUD.GetNodeByName("ConsumableButton");
		// Without the HUD node or its extents, the dialog is anchored at the origin.
		if(consumableButtons == null || consumableButtons.HasExtents == false) {
			return Vector2.zero;
		}
		
		Vector2 anchor = Vector2.zero;
		
		if(LayoutStyle == LayoutStyles.PositionMenuBottomRight) {
			// The dialog centre is placed so its bottom edge meets the node's top edge; in the row
			// form its right edge meets the node's left edge.
			anchor.x = consumableButtons.Extents.center.x;
			anchor.y = consumableButtons.Extents.center.y + (consumableButtons.Extents.height / 2.0f) + (mDialogSize.y / 2.0f);
		}
		else {
			anchor.x = consumableButtons.Extents.center.x - (consumableButtons.Extents.width / 2.0f) - (mDialogSize.x / 2.0f);
			anchor.y = consumableButtons.Extents.center.y;
		}
		
		// Converts the point from the node's container space into this page's container space.
		anchor = mContainer.LocalToLocal(consumableButtons.Container, anchor);
		return anchor;
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Unsubscribing first keeps a single handler if the page is added again;
		// HandleRemovedFromStage drops it.
		Futile.Screen.SignalOrientationChange -= HandleOrientationChange;
		Futile.Screen.SignalOrientationChange += HandleOrientationChange;
		
		Vector2 anchor = CalculateAnchorPoint();
		// Both transition positions are the anchor, so the popup appears and leaves at the anchor.
		TransitionInPosition = anchor;
		TransitionOutPosition = anchor;
		
		UpdateInventory();
		
		TransitionIn(mDialog);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Screen.SignalOrientationChange -= HandleOrientationChange;
	}
	
	public virtual void HandleOrientationChange()
	{
		TransitionOut(mDialog);
	}
	
	protected void UpdateInventory()
	{
		// The popup updates only when the button list lines up with the prototypes, so that
		// mButtons[i] is the button for prototype i.
		if(mButtons.Count != FApp.ConsumableManager.NumberConsumableProtos) {
			return;
		}
		
		for(int i = 0; i < FApp.ConsumableManager.NumberConsumableProtos; ++i) {
			FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(i);
			if(pc == null) {
				continue;
			}
			
			int count = FApp.PlayerData.GetConsumableAmount(pc.Name);
			if(count > 99) {
				mButtons[i].SetText(FLoc.GetString("AmountOneHundredOrMore"));
			}
			else {
				mButtons[i].SetText(count.ToString());
			}
		}
	}
	
	protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIMenuDown");
		TransitionOut(mDialog);
	}
	
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
	
	protected void HandleButton(FUIVisualText button, FTouch touch)
	{
		if(button == null) {
			return;
		}
		
		FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(button.Data);
		if(pc == null) {
			return;
		}
		
		// With none owned, a yes/no dialog offers to buy pc.BuyAmount for pc.BuyCost. Yes buys by
		// pc.ID, and the popup stays open to show the new count.
		if(FApp.PlayerData.GetConsumableAmount(pc.Name) <= 0) {
				FApp.SoundManager.PlaySoundSet("UIButton");

			FApp.HUD.OpenYesNoDialog(
				FLoc.GetString("Consumable.Out.Title"),
				FLoc.Format("Consumable.Out.Details", pc.VisibleName, pc.BuyAmount, pc.BuyCost),
				FLoc.GetString("YesButton"), () =>
			{
				PurchaseConsumable(pc.ID);
			},
				FLoc.GetString("NoButton"), null,
				FPageOkDialog.Styles.Normal,
				TransitionStyles.Right,
				FPageOkDialog.AndroidBackButtonType.Button1, null, true);
			
			return;
		}
		
		// If the world refuses the consumable, a fail sound plays and the popup stays open. With
		// no world, the popup just closes without adding anything.
		if(FApp.World != null && FApp.World.AddConsumable(pc.Name) == false) {
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		
		TransitionOut(mDialog);
	}
	
	protected void PurchaseConsumable(int consumableID)
	{
		FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(consumableID);
		if(pc == null) {
			return;
		}
		
		// A failed purchase leaves the counts as they are; a successful one refreshes them.
		if(pc.Purchase() == false) {
			FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");
		UpdateInventory();
	}
}
