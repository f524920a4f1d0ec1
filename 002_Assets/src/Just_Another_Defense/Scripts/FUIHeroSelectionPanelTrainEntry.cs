/*
 * Builds one buyable button in the hero selection panel that trains or upgrades a squad type or
 * starts a research, showing its icon, a framed background and up to two cost icons. Initialize
 * must run first; it creates the holder, a touch collider, the background and two reusable cost
 * icons. SetData then fills the entry for a mode and rebuilds the visual and the cost layout. Each
 * frame on stage, HandleUpdate recomputes affordability and availability from the control player
 * and the panel, and recolors the cost text only when those change. Touches reach HandlePress,
 * HandleCancel and HandleRelease through the collider; these tween the holder and pass purchase
 * requests to the panel through DoTrain.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIHeroSelectionPanelTrainEntry : FNode
{
	/// <summary>
	/// Footprint of the whole entry; the holder, collider and background are each constrained to
	/// this size around the entry's center.
	/// </summary>
	public static Vector2 cSize = new Vector2(92, 116);
	public static Vector2 cVisualBackgroundSize = new Vector2(84, 84);
	public static Vector2 cVisualBackgroundOffset = new Vector2(0, -4);
	public static Vector2 cVisualSize = new Vector2(72, 72);
	public static Vector2 cVisualOffset = new Vector2(0, 16);
	public static Vector2 cCostIconSize = new Vector2(32, 32);
	public static Vector2 cCostSingleTextSize = new Vector2(52, 40);
	/// <summary>
	/// Offsets for a single cost, measured from the left and bottom edges. The x value is negated
	/// when applied, so -6 becomes 6 in from the left.
	/// </summary>
	public static Vector2 cCostSingleOffset = new Vector2(-6, 4);
	/// <summary>
	/// With two costs, the icons sit 14 left and 22 right of center, each 4 from the bottom.
	/// </summary>
	public static Vector2 cCostDoubleOffset1 = new Vector2(-14, 4);
	public static Vector2 cCostDoubleOffset2 = new Vector2(22, 4);
	public static Color cNormalTintColor = new Color(0, 0, 0, 0);
	public static Color cConfirmTintColor = new Color(0.3f, 0.3f, 0.3f, 0);

	public enum Modes
	{
		None,
		Train,
		Upgrade,
		Research
	}
	protected Modes mMode = Modes.None;
	protected bool mInitialized = false;
	protected FUIHeroSelectionPanel mRecipient;
	protected FNode mHolder;
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FNode mVisual;
	protected FLabel mItemName;
	protected List<FUIVisualText> mResourceIcons;
	protected FItemType mItemType = null;
	protected FResearch mResearch = null;
	protected FSquad mSquad = null;
	/// <summary>
	/// Recomputed every frame in HandleUpdate. mSyncedVisualBuy being false forces a recolor of the
	/// cost text on the next update even when neither flag changes.
	/// </summary>
	protected bool mCanAfford = false;
	protected bool mCanBuy = false;
	protected bool mSyncedVisualBuy = false;
	protected bool mSelected = false;
	/// <summary>
	/// When false, SyncVisualBuy leaves the cost text colors as they are.
	/// </summary>
	protected bool mEnableResourceTextColor = true;

	public FUIHeroSelectionPanelTrainEntry(FUIHeroSelectionPanel p)
	{
		mRecipient = p;
	}

	public FItemType ItemType
	{ 
		get
		{ 
			return mItemType;
		} 
	}
	
	public FResearch Research
	{ 
		get
		{ 
			return mResearch;
		} 
	}

	public FSquad Squad
	{ 
		get
		{ 
			return mSquad;
		} 
	}

	public bool Selected
	{
		get
		{
			return mSelected;
		}
	}
	
	public bool CanBuy
	{
		get
		{
			return mCanBuy;
		}
	}

	public FSlicedSprite Background
	{
		get 
		{
			return mBackground;
		}
	}
	
	/// <summary>
	/// Must run before SetData, which returns false until mInitialized is set. Each child is
	/// created only if it is missing, but it is constrained and re-added on every call.
	/// </summary>
	public void Initialize()
	{
		mInitialized = true;
		
		if (mHolder == null)
		{
			mHolder = new FNode("HeroSelectionPanelTrainEntryHolder");
		}
		mHolder.AddSimpleConstraintX(cSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Both);
		mHolder.AddSimpleConstraintY(cSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Both);
		AddChild(mHolder);
		
		if (mCollider == null)
		{
			mCollider = new FUICollider("HeroSelectionPanelTrainEntry", false);
			// Detaching before attaching keeps exactly one subscription per signal.
			mCollider.SignalPress -= HandlePress;
			mCollider.SignalPress += HandlePress;
			mCollider.SignalCancel -= HandleCancel;
			mCollider.SignalCancel += HandleCancel;
			mCollider.SignalRelease -= HandleRelease;
			mCollider.SignalRelease += HandleRelease;
			mCollider.ReleaseActivationDistance = 40.0f;
		}
		mCollider.AddSimpleConstraintX(cSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Both);
		mCollider.AddSimpleConstraintY(cSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Both);
		mHolder.AddChild(mCollider);

		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBoxPowerAll.png");
		}
		mBackground.AddSimpleConstraintX(cSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Both);
		mBackground.AddSimpleConstraintY(cSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Both);
		mHolder.AddChild(mBackground);

		// Background gets synced in SetData().
		mSyncedVisualBuy = false;

		// Two cost icons are pooled, one for each slot of the one- and two-resource layouts. They
		// start as Food with the text 0 and are attached to the holder only by
		// LayoutResourceIcons.
		if (mResourceIcons == null)
		{
			mResourceIcons = new List<FUIVisualText>();
			for (int ii = 0; ii < 2; ++ii)
			{
				FUIVisualText resourceIcon = new FUIVisualText(string.Empty);
				resourceIcon.SetSpriteResource(FApp.ResourceManager.ResourceIDs.Food, true);
				resourceIcon.SetText("0", FHUD.DefaultStrokeFontStyle, 16);
				resourceIcon.SetTextColor(Color.white);
				resourceIcon.JustifyText(cCostIconSize.x, cCostIconSize.y, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.Sides.Bottom, FNode.Sides.Bottom, -4);
				mResourceIcons.Add(resourceIcon);
			}
		}
	}
	
	/// <summary>
	/// Returns false without changes when the entry is not initialized, has no holder or there is
	/// no world. After ClearVisual, a Train or Upgrade call with no type, or a Research call with
	/// no research, also returns false and leaves the entry without a visual.
	/// </summary>
	public bool SetData(Modes mode, FItemType it, FResearch r, FSquad squad = null)
	{
		if (!mInitialized)
		{
			return false;
		}
		if (mHolder == null)
		{
			return false;
		}
		if (FApp.World == null)
		{
			return false;
		}
		
		ClearVisual();
		if (mode == Modes.Train || mode == Modes.Upgrade)
		{
			if (it == null)
			{
				return false;
			}
		}
		
		if (mode == Modes.Research)
		{
			if (r == null)
			{
				return false;
			}
		}
		
		mMode = mode;
		mItemType = it;
		mResearch = r;
		mSquad = squad;
		
		// The node name comes from the mode and the type name; for example, Train mode with a type
		// named Archer gives ButtonTrainArcher, and a research gives ButtonResearch.
		string namePrefix = string.Empty;
		if (mode == Modes.Train)
		{
			namePrefix = "Train";
		}
		else if (mode == Modes.Upgrade)
		{
			namePrefix = "Upgrade";
		}
		else if (mode == Modes.Research)
		{
			namePrefix = "Research";
		}

		if (it != null && !string.IsNullOrEmpty(it.Name))
		{
			namePrefix += it.Name;
		}
		Name = "Button" + namePrefix;
		
		// ClearVisual has just nulled mVisual, so a fresh node is built here from the item type's
		// icon, or otherwise from the research's visual definition.
		if (mVisual == null)
		{
			if (mItemType != null)
			{
				mVisual = new FSprite(mItemType.Icon);
			}
			else if (mResearch != null)
			{
				mVisual = mResearch.VisualDefinition.AllocateNode();
			}
		}
		mVisual.AddSimpleConstraintX(cVisualSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cVisualOffset.x, FNode.ScaleControls.Both);
		mVisual.AddSimpleConstraintY(cVisualSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, cVisualOffset.y, FNode.ScaleControls.Both);
		mVisual.SetAnimSpeed(1.0f, true);
		mHolder.AddChild(mVisual);
		
		FResourceBucket cost = null;
		if (mItemType != null)
		{
			cost = mItemType.Cost;
		}
		else if (mResearch != null)
		{
			cost = mResearch.Cost;
		}
		// Both purchase flags start false until HandleUpdate recomputes them from the player.
		mCanAfford = false;
		mCanBuy = false;
		mSyncedVisualBuy = false;

		LayoutResourceIcons(cost);

		SyncVisualBuy();

		// A newly set entry starts unselected, with the background that matches its mode.
		mSelected = false;
		SyncBackground();
		
		HandleResize();
		
		return true;
	}
	
	/// <summary>
	/// Kills tweens on the old visual before disposing it, so no tween keeps driving a disposed
	/// node.
	/// </summary>
	protected void ClearVisual()
	{
		if (mVisual != null)
		{
			Go.killAllAbstractTweensWithTarget(mVisual);
			if (mVisual.OnStage)
			{
				mVisual.RemoveFromContainer();
			}
			mVisual.Dispose();
			mVisual = null;
		}
	}

	/// <summary>
	/// Only costs with exactly one or two nonzero resources get icons. A null cost, zero resources,
	/// or three or more leave every pooled icon detached. The single layout anchors to the left and
	/// bottom edges with 24-point text beside the icon; the double layout centers 16-point labels
	/// under both icons.
	/// </summary>
	protected void LayoutResourceIcons(FResourceBucket cost)
	{
		if (mHolder == null || mResourceIcons == null)
		{
			return;
		}

		if (cost == null)
		{
			for (int ii = 0; ii < mResourceIcons.Count; ++ii)
			{
				mHolder.RemoveChild(mResourceIcons[ii]);
			}
			return;
		}

		int nonZeroResources = cost.GetNumberNonZeroResources();
		// Counts the icons actually attached so the final loop can detach the rest; for example, a
		// single cost attaches index 0, and index 1 is removed.
		int actualNonZeroResources = 0;
		int resourceType = -1;
		float resourceAmount = 0.0f;
		FUIVisualText resourceIcon = null;
		if (nonZeroResources == 1)
		{
			if (cost.GetNonZeroResource(0, out resourceType, out resourceAmount))
			{
				resourceIcon = mResourceIcons[0];
				// The left offset is the negated x, so -(-6) places the icon 6 in from the left
				// edge.
				resourceIcon.AddSimpleConstraintX(cCostIconSize.x, null, FNode.Sides.Left, FNode.Sides.Left, -cCostSingleOffset.x, FNode.ScaleControls.Both);
				resourceIcon.AddSimpleConstraintY(cCostIconSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cCostSingleOffset.y, FNode.ScaleControls.Both);
				resourceIcon.SetSpriteResource(resourceType, true);
				resourceIcon.SetText(Mathf.FloorToInt(resourceAmount).ToString(), FHUD.DefaultStrokeFontStyle, 24);
				resourceIcon.JustifyText(cCostSingleTextSize.x, cCostSingleTextSize.y, FNode.Sides.Right, FNode.Sides.Left, 0, FNode.Sides.CenterY, FNode.Sides.CenterY, 2);
				mHolder.AddChild(resourceIcon);

				++actualNonZeroResources;
			}
		}
		else if (nonZeroResources == 2)
		{
			if (cost.GetNonZeroResource(0, out resourceType, out resourceAmount))
			{
				resourceIcon = mResourceIcons[0];
				resourceIcon.AddSimpleConstraintX(cCostIconSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cCostDoubleOffset1.x, FNode.ScaleControls.Both);
				resourceIcon.AddSimpleConstraintY(cCostIconSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cCostDoubleOffset1.y, FNode.ScaleControls.Both);
				resourceIcon.SetSpriteResource(resourceType, true);
				resourceIcon.SetText(Mathf.FloorToInt(resourceAmount).ToString(), FHUD.DefaultStrokeFontStyle, 16);
				resourceIcon.JustifyText(cCostIconSize.x, cCostIconSize.y, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.Sides.Bottom, FNode.Sides.Bottom, 0);
				mHolder.AddChild(resourceIcon);
				
				++actualNonZeroResources;
			}
			if (cost.GetNonZeroResource(1, out resourceType, out resourceAmount))
			{
				resourceIcon = mResourceIcons[1];
				resourceIcon.AddSimpleConstraintX(cCostIconSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cCostDoubleOffset2.x, FNode.ScaleControls.Both);
				resourceIcon.AddSimpleConstraintY(cCostIconSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cCostDoubleOffset2.y, FNode.ScaleControls.Both);
				resourceIcon.SetSpriteResource(resourceType, true);
				resourceIcon.SetText(Mathf.FloorToInt(resourceAmount).ToString(), FHUD.DefaultStrokeFontStyle, 16);
				resourceIcon.JustifyText(cCostIconSize.x, cCostIconSize.y, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.Sides.Bottom, FNode.Sides.Bottom, 0);
				mHolder.AddChild(resourceIcon);
				
				++actualNonZeroResources;
			}
		}

		// Remove unneeded resourceIcons
		for (int ii = actualNonZeroResources; ii < mResourceIcons.Count; ++ii)
		{
			mHolder.RemoveChild(mResourceIcons[ii]);
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.SignalUpdate -= HandleUpdate;
	}
	
	/// <summary>
	/// Upgrading needs the panel's CanUpgrade, and training also needs the panel not to be full;
	/// both are blocked while the panel is stunned. Research availability comes from the research
	/// itself, and the entry turns grey while that research is in progress.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (FApp.World == null)
		{
			return;
		}
		if (FApp.World.ControlPlayer == null)
		{
			return;
		}
		if (mRecipient == null)
		{
			return;
		}

		bool oldCanAfford = mCanAfford;
		bool oldCanBuy = mCanBuy;

		if (mItemType != null)
		{
			mCanAfford = FApp.World.ControlPlayer.CanPayResourceAmount(mItemType.Cost);
			if (mMode == Modes.Upgrade)
			{
				mCanBuy = mRecipient.CanUpgrade(mItemType) && !mRecipient.IsStunned();
			}
			else
			{
				mCanBuy = mRecipient.CanTrain(mItemType) && !mRecipient.IsFull() && !mRecipient.IsStunned();
			}
			Color = Color.white;
		}
		else if (mResearch != null)
		{
			mCanAfford = FApp.World.ControlPlayer.CanPayResourceAmount(mResearch.Cost);
			mCanBuy = mResearch.Available();
			float percentLeft = 0.0f;
			if (FApp.World.ControlPlayer.IsResearching(mResearch, out percentLeft))
			{
				Color = Color.grey;
			}
			else
			{
				Color = Color.white;
			}
		}
		else
		{
			Color = Color.white;
			mCanAfford = false;
			mCanBuy = false;
		}

		// Recolors only on a change, or once after SetData has reset the sync flag.
		if (oldCanAfford != mCanAfford || oldCanBuy != mCanBuy || !mSyncedVisualBuy)
		{
			SyncVisualBuy();
		}
	}
	
	/// <summary>
	/// Refuses a research that is already in progress and plays the fail sound. Otherwise it sends
	/// the purchase request to the panel at once, then dims the holder and shrinks it to 0.95 over
	/// 0.1 seconds.
	/// </summary>
	public void Select(bool playSound = true)
	{
		if (FApp.World == null)
		{
			return;
		}
		if (FApp.World.ControlPlayer == null)
		{
			return;
		}

		if (mSelected)
		{
			return;
		}

		float percentLeft = 0.0f;
		if (mResearch != null)
		{
			if (FApp.World.ControlPlayer.IsResearching(mResearch, out percentLeft))
			{
				// Research is in progress.
				if (playSound)
				{
					FApp.SoundManager.PlaySoundSet("UIFail");
				}
				return;
			}
		}

		DoTrain();
		
		if (playSound)
		{
			FApp.SoundManager.PlaySoundSet("UIBuildMenuSelect");
		}
		
		GoTweenConfig parms = new GoTweenConfig()
			.colorProp("Color", new Color(0.8f, 0.8f, 0.8f))
				.floatProp("Scale", 0.95f);
		// Killing the holder's existing tweens first stops the press and release tweens from
		// competing over Color and Scale.
		Go.killAllTweensWithTarget(mHolder);
		Go.to(mHolder, 0.1f, parms);
	}
	
	public void Unselect(bool playSound = true, bool instant = false)
	{
		if (!mSelected)
		{
			return;
		}

		if (playSound)
		{
			FApp.SoundManager.PlaySoundSet("UIBuildMenuCancel");
		}
		
		mSelected = false;
		SyncBackground();
	}
	
	/// <summary>
	/// The sprite name is the prefix, then Selected if the entry is selected, then .png; for
	/// example, prefix X while selected gives XSelected.png. PortraitBgWater covers mode None or a
	/// missing type or research.
	/// </summary>
	protected void SyncBackground()
	{
		if (mBackground == null)
		{
			return;
		}
		
		string bgString = "PortraitBgWater";
		if (mItemType != null && (mMode == Modes.Train || mMode == Modes.Upgrade))
		{
			bgString = mItemType.GetButtonBackgroundPrefix();
		}
		else if (mResearch != null && mMode == Modes.Research)
		{
			bgString = mResearch.GetButtonBackgroundPrefix();
		}

		if (mSelected)
		{
			bgString += "Selected";
		}
		bgString += ".png";

		mBackground.SetSprite(bgString);
	}
	
	/// <summary>
	/// Tapping a selected entry unselects it and tells the panel to clear the other entries and the
	/// power selection; otherwise it calls Select, which also buys.
	/// </summary>
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		if (FApp.World == null)
		{
			return;
		}
		if (FApp.World.ControlPlayer == null)
		{
			return;
		}
		
		if (Selected)
		{
			Unselect();
			if (mRecipient != null)
			{
				mRecipient.UnselectOtherTrainEntries(null, false);
				mRecipient.UnselectPower();
			}
		}
		else
		{
			Select();
		}
	}
	
	public void DoTrain()
	{
		if (FApp.World == null)
		{
			return;
		}
		if (FApp.World.ControlPlayer == null)
		{
			return;
		}
		if (mRecipient == null)
		{
			return;
		}

		if (mMode == Modes.Train)
		{
			mRecipient.TrainSquad(mItemType, this);
		}
		else if (mMode == Modes.Upgrade)
		{
			mRecipient.UpgradeSquad(mItemType, this);
		}
		else if (mMode == Modes.Research)
		{
			mRecipient.Research(mResearch, this);
		}
	}
	
	/// <summary>
	/// A cancelled touch clears selections the same way and restores the holder's full color and
	/// scale, undoing the press tween.
	/// </summary>
	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
		Unselect();
		if (mRecipient != null)
		{
			mRecipient.UnselectOtherTrainEntries(null, false);
			mRecipient.UnselectPower();
		}
		
		StopAllActions();
		GoTweenConfig parms = new GoTweenConfig()
			.colorProp("Color", new Color(1, 1, 1))
				.floatProp("Scale", 1.0f);
		Go.killAllTweensWithTarget(mHolder);
		Go.to(mHolder, 0.1f, parms);
	}

	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		GoTweenConfig parms = new GoTweenConfig()
			.colorProp("Color", new Color(1, 1, 1))
				.floatProp("Scale", 1.0f);
		Go.killAllTweensWithTarget(mHolder);
		Go.to(mHolder, 0.1f, parms);
	}

	/// <summary>
	/// Compares each nonzero cost resource with the player's stock; for example, a cost of 50
	/// against 30 held turns that label red, while 50 or more keeps it white. Icon index ii follows
	/// the same order that LayoutResourceIcons used. The sync flag is set even when nothing gets
	/// recolored.
	/// </summary>
	protected void SyncVisualBuy()
	{
		mSyncedVisualBuy = true;
		if (FApp.World != null && FApp.World.ControlPlayer != null && mEnableResourceTextColor)
		{
			FResourceBucket cost = null;
			if (mItemType != null)
			{
				cost = mItemType.Cost;
			}
			else if (mResearch != null)
			{
				cost = mResearch.Cost;
			}
			
			if (cost != null)
			{
				int nonZeroResources = cost.GetNumberNonZeroResources();
				int resourceType = -1;
				float resourceAmount = 0.0f;
				for (int ii = 0; ii < nonZeroResources; ++ii)
				{
					if (cost.GetNonZeroResource(ii, out resourceType, out resourceAmount))
					{
						if (FApp.World.ControlPlayer.GetResourceAmount(resourceType) < resourceAmount)
						{
							mResourceIcons[ii].SetTextColor(Color.red);
						}
						else
						{
							mResourceIcons[ii].SetTextColor(Color.white);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Resets the additive tint to zero, then ping-pongs it to the invalid tint and back over two
	/// 0.15-second iterations.
	/// </summary>
	public void FlashInvalid()
	{
		Go.killAllTweensWithTarget(this);
		AdditiveTintColor = new Color(0, 0, 0, 0);
		GoTween tween = new GoTween(this, 0.15f, new GoTweenConfig()
			.colorProp("AdditiveTintColor", FWorld.SelectionInvalidTint)
			.setIterations(2, GoLoopType.PingPong));
		Go.addTween(tween);
	}
	
	public void EnableCollider(bool enable)
	{
		if (mCollider != null)
		{
			mCollider.Enabled = enable;
		}
	}

	public void EnableResourceTextColor(bool enable)
	{
		mEnableResourceTextColor = enable;
	}
}
