/*
 * Builds the event-log row for one attack report. LayoutEntry reads report.AttackerWon to choose a
 * defeat or a victory layout. A defeat gets a revenge button and a panel of lost medals, gold and
 * any stolen recipe. A victory gets a disabled rewards button and a fixed "nothing lost" label. A
 * Details button is added only when the report has an Attackers list. LostLootEntry is the
 * icon-plus-text row used in the defeat panel and can be ordered by its lostCount.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FUIEventLogAttackEntry : FUIEventLogEntry
{
	/// <summary>
	/// Report data kept for the whole entry: the layout reads it, and OnClickDetails later passes
	/// the same object to the details page.
	/// </summary>
	protected FPageEvents.AttackEntryData mAttackData;

	public FUIEventLogAttackEntry(FPageEvents.AttackEntryData data, FPageEvents page, System.DateTime time)
		: base(page, time)
	{
		mAttackData = data;
	}

	protected override void LayoutEntry()
	{
		string title = string.Empty;
		string details = string.Empty;

		// The level's display name is found through a built key, so LevelName "Forest" is looked
		// up as "Map.Forest.Name".
		string levelName = FLoc.GetString("Map."+mAttackData.report.LevelName+".Name");

		// AttackerWon true means this player's base lost, so it gets the defeat strings; any other
		// result gets the victory branch.
		if (mAttackData.report.AttackerWon)
		{
			title = FLoc.GetString("EventLog.Attack.Defeat.Title");
			details = FLoc.Format("EventLog.Attack.Defeat.Details", mAttackData.report.Player.UserName, levelName);
			LayoutStandardButton(FLoc.GetString("EventLog.Attack.Defeat.Revenge"), OnClickRevenge);
			LayoutLostResources();
		}
		else
		{
			title = FLoc.GetString("EventLog.Attack.Victory.Title");
			details = FLoc.Format("EventLog.Attack.Victory.Details", mAttackData.report.Player.UserName, levelName);
			LayoutStandardButton(FLoc.GetString("EventLog.Attack.Victory.Rewards"), null);
			LayoutGainedResources();
			// The victory button is laid out with a null click handler and then disabled, so it is
			// shown but cannot be pressed.
			mButton.Enable(false, false);
		}

		LayoutStandardIconAndText("UIAttacklog.png", title, details);
		// The "new" badge shows only while the report's newEntry flag is set.
		mNewLabel.Visible = mAttackData.newEntry;

		// Reports without an Attackers list get no Details button, so OnClickDetails can only run
		// for reports that have one.
		if(mAttackData.report.Attackers != null)
		{
			LayoutDetailsButton(FLoc.GetString("EventLog.Attack.Details"), OnClickDetails);
		}
	}

	//Used for defeats to present lost resources
	//Lost Resources
	protected const float cLostResourceHeight = 24f;
	/// <summary>
	/// Both layout methods share this title label: it is created once, then constrained and added
	/// on each call.
	/// </summary>
	protected FLabel mStolenTitle;
	protected FNode mLostResourcesRoot;
	protected List<LostLootEntry> mLostResourceEntries;
	/// <summary>
	/// Defeat panel: a title is anchored to the background, and under it a root node holds one row
	/// for medals and one for gold, plus the stolen recipe if there is one.
	/// </summary>
	protected void LayoutLostResources()
	{
		if (mStolenTitle == null)
		{
			mStolenTitle = new FLabel("Stolen Label", FHUD.DefaultTitleFontStyle, FLoc.GetString("EventLog.Attack.Defeat.Stolen"), cLostResourceHeight);
		}
		mStolenTitle.AddSimpleConstraintX(105, mBackground, Sides.RIGHT, Sides.CENTER_X, -62.5f);
		mStolenTitle.AddSimpleConstraintY(30, mBackground, Sides.TOP, Sides.TOP, -20);
		AddChild(mStolenTitle);

		if (mLostResourcesRoot == null)
		{
			mLostResourcesRoot = new FNode("Lost Resources Root");
		}
		mLostResourcesRoot.AddSimpleConstraintX(105.0f, mStolenTitle, Sides.CENTER_X, Sides.CENTER_X, 0);
		// The root is as tall as the entry minus 30 and hangs from the bottom of the title.
		mLostResourcesRoot.AddSimpleConstraintY(mParent.EntrySize.y - 30.0f, mStolenTitle, Sides.BOTTOM, Sides.TOP);
		AddChild(mLostResourcesRoot);

		//Since we want ALL resources available to show up, even if they weren't lost, we need something iterating over them
		//Since we're only showing two X currency, I'm just manually doing it.
		int medalsLost = 0;
		int goldLost = 0;
		if (mAttackData.report.ResourcesWereStolen)
		{
			if (mAttackData.report.ResourcesStolen.ContainsKey("Medals"))
			{
				medalsLost = mAttackData.report.ResourcesStolen["Medals"];
			}
			if (mAttackData.report.ResourcesStolen.ContainsKey("Gold"))
			{
				goldLost = mAttackData.report.ResourcesStolen["Gold"];
			}
		}
		// A resource row is skipped if the manager returns no type for that id.
		FResourceType fX0 = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Medals);
		if (fX0 != null)
		{
			LostLootEntry entry = new LostLootEntry(fX0, medalsLost);
			entry.AddSimpleConstraintX(85.0f, mLostResourcesRoot, Sides.CENTER_X, Sides.CENTER_X, 0.0f);
			entry.AddSimpleConstraintY(cLostResourceHeight, mLostResourcesRoot, Sides.TOP, Sides.TOP, 0.0f);
			mLostResourcesRoot.AddChild(entry);
		}
		fX0 = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
		if (fX0 != null)
		{
			LostLootEntry entry = new LostLootEntry(fX0, goldLost);
			entry.AddSimpleConstraintX(85.0f, mLostResourcesRoot, Sides.CENTER_X, Sides.CENTER_X, 0.0f);
			// Rows stack down from the root's top: medals at offset 0 and gold at -(24 + 3) = -27.
			entry.AddSimpleConstraintY(cLostResourceHeight, mLostResourcesRoot, Sides.TOP, Sides.TOP, -cLostResourceHeight -3.0f);
			mLostResourcesRoot.AddChild(entry);
		}

		// The recipe is shown only when the report names a valid recipe and the recipe manager can
		// resolve it.
		if (FUtil.Valid(mAttackData.report.StolenRecipe))
		{
			FRecipe rr = FApp.RecipeManager.GetRecipe(mAttackData.report.StolenRecipe);
			if (rr != null)
			{
				//Add the icon and name
				float iconSize = 50.0f;
				float overlayPadding = 17.0f;

				FRecipeDisplay icon = new FRecipeDisplay();
				Vector2 bordSize = new Vector2(iconSize, iconSize);
				icon.BorderSize = bordSize;
				// The icon is inset inside its 50-unit border by the padding: 50 - 17 = 33.
				icon.IconSize = new Vector2(iconSize - overlayPadding, iconSize - overlayPadding);
				icon.Initialize(rr.Name, null, false, null);
				icon.SetText(string.Empty);
				// The recipe icon's collider is turned off so it does not respond to touches here.
				icon.Icon.Collider.Enabled = false;
				icon.AddSimpleConstraintX(iconSize, mLostResourcesRoot, Sides.CENTER_X, Sides.CENTER_X, 0.0f);
				// The icon sits under both resource rows, at -2 * (24 + 3) = -54 from the root's
				// top.
				icon.AddSimpleConstraintY(iconSize, mLostResourcesRoot, Sides.TOP, Sides.TOP, -2.0f * (cLostResourceHeight + 3.0f));
				mLostResourcesRoot.AddChild(icon);

				FLabel recipeLabel = new FLabel("recipeLabel", FHUD.DefaultFontStyle, rr.DisplayName, 16.0f);
				recipeLabel.AddConstraint(Sides.LEFT, null, Sides.LEFT);
				recipeLabel.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
				// The recipe name is a 20-high label placed just below the icon, clipped and
				// wrapped to fit.
				recipeLabel.AddSimpleConstraintY(20.0f, icon, Sides.BOTTOM, Sides.TOP);
				recipeLabel.ClipAndWrap(true);
				mLostResourcesRoot.AddChild(recipeLabel);
			}
		}
	}

	protected FLabel mNothingLostText;
	/// <summary>
	/// Victory panel: the shared title label, with a fixed "nothing lost" text under it instead of
	/// resource rows.
	/// </summary>
	protected void LayoutGainedResources()
	{
		if (mStolenTitle == null)
		{
			mStolenTitle = new FLabel("Stolen Label", FHUD.DefaultTitleFontStyle, FLoc.GetString("EventLog.Attack.Victory.Gained"), cLostResourceHeight);
		}
		mStolenTitle.AddSimpleConstraintX(105, mBackground, Sides.RIGHT, Sides.CENTER_X, -62.5f);
		mStolenTitle.AddSimpleConstraintY(30, mBackground, Sides.TOP, Sides.TOP, -20);
		AddChild(mStolenTitle);

		if (mNothingLostText == null)
		{
			mNothingLostText = new FLabel("Nothing Lost", FHUD.DefaultFontStyle, FLoc.GetString("EventLog.Attack.NothingLost"), 20.0f);
		}
		mNothingLostText.AddSimpleConstraintX(105.0f, mStolenTitle, Sides.CENTER_X, Sides.CENTER_X, 0);
		mNothingLostText.AddSimpleConstraintY(30, mStolenTitle, Sides.BOTTOM, Sides.TOP);
		AddChild(mNothingLostText);
	}

	/// <summary>
	/// One loot row: a 24-unit icon on the left, with a label 5 units to its right that holds
	/// either a count or a recipe name.
	/// </summary>
	public class LostLootEntry : FNode, System.IComparable
	{
		protected const float cIconSize = 24.0f;
		protected const float cPointSize = 18.0f;
		/// <summary>
		/// Used only by CompareTo for ordering rows.
		/// </summary>
		public int lostCount = 0;		//Just track this for sorting purposes

		protected FSprite mIcon;
		protected FLabel mQuantity;
		public LostLootEntry(FResourceType rType, int quantityLost)
		{
			lostCount = quantityLost;

			if (mIcon == null)
			{
				string icon = rType.MiniIcon;
				// A resource with no valid MiniIcon falls back to a gem icon, so the row is never
				// left without a sprite.
				if (!FUtil.Valid(icon))
				{
					icon = "IconCurrencyGems.png";
				}
				mIcon = new FSprite("Icon", icon);
			}
			mIcon.AddSimpleConstraintX(cIconSize, this, Sides.LEFT, Sides.LEFT, 0.0f);
			mIcon.AddSimpleConstraintY(cIconSize, this, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f);
			AddChild(mIcon);

			if (mQuantity == null)
			{
				mQuantity = new FLabel("Quantity", FHUD.DefaultFontStyle, quantityLost.ToString(), cPointSize);
				mQuantity.JustificationX = Sides.LEFT;
				mQuantity.JustificationY = Sides.CENTER_Y;
			}
			mQuantity.AddSimpleConstraintX(50.0f, mIcon, Sides.RIGHT, Sides.LEFT, 5.0f);
			mQuantity.AddSimpleConstraintY(cIconSize, this, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f);
			AddChild(mQuantity);
		}

		public LostLootEntry(FRecipe recipe)
		{
			// Setting lostCount to int.MaxValue puts recipe rows after every resource row in an
			// ascending sort.
			lostCount = int.MaxValue;

			//Make the sprite to be placed in icon
			//Make the text
			if (mIcon == null)
			{
				string icon = recipe.Icon;
				if (!FUtil.Valid(icon))
				{
					// A recipe with no valid icon falls back to a water icon.
					icon = "IconCurrencyWater.png";
				}
				mIcon = new FSprite("Icon", icon);
			}
			mIcon.AddSimpleConstraintX(cIconSize, this, Sides.LEFT, Sides.LEFT, 0.0f);
			mIcon.AddSimpleConstraintY(cIconSize, this, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f);
			AddChild(mIcon);

			if (mQuantity == null)
			{
				mQuantity = new FLabel("Quantity", FHUD.DefaultFontStyle, recipe.DisplayName, cPointSize);
				mQuantity.JustificationX = Sides.LEFT;
				mQuantity.JustificationY = Sides.CENTER_Y;
			}
			mQuantity.AddSimpleConstraintX(50.0f, mIcon, Sides.RIGHT, Sides.LEFT, 5.0f);
			mQuantity.AddSimpleConstraintY(cIconSize, this, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f);
			AddChild(mQuantity);
		}

		// Compare stuff for sorting
		public int CompareTo(object obj)
		{
			if (obj == null) return 1;		// Other entry is not a valid object

			LostLootEntry otherEntry = obj as LostLootEntry;
			if (otherEntry == null) return 1;		// Other entry is not a valid object

			return lostCount.CompareTo(otherEntry.lostCount);
		}
	}

	//Actions
	protected void OnClickRevenge(FUIButton button, FTouch touch)
	{
		// Revenge only opens a placeholder OK dialog.
		FApp.HUD.OpenOkDialog("Get Revenge!", "\nFeature coming soon!", null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top);
	}
	protected void OnClickDetails(FUIButton button, FTouch touch)
	{
		// The data is set before the page is pushed so that the details page has it when it opens.
		FApp.HUD.PageAttackDetails.SetupData(mAttackData);
		FApp.HUD.PushPage(FApp.HUD.PageAttackDetails);
	}
}
