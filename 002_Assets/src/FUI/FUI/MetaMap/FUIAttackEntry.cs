/*
 * Renders one row of the attacks list from an FAttackReport: end time, attacker name, campaign
 * level, stolen resources and duration. The background gets an additive red tint when the attacker
 * won and a green tint otherwise. Initialize(report) creates or reuses the labels and the
 * collider. CalculateContent then fills in the text and adds the horizontal constraints, which
 * depend on the report. Pressing, releasing or cancelling a touch on the row tweens its color. A
 * release also leaves the attacks page, opens the meta map and focuses the report's level.
 */
using Valleza.Server.Data;
using System;
using System.Linq;
using UnityEngine;

public class FUIAttackEntry : FUIScrollListItem
{
	#region Declarations

	protected const float	cRankPointSize = 36.0f;
	public const float		cNamePointSize = 36.0f;
	protected const float	cValuePointSize = 32.0f;
	protected const float	cGap = 10.0f;

	// -------------------------------------------------------------------------------------------------
	protected FSlicedSprite 		mBackground;
	protected FLabel		   		mTime;
	protected FLabel 				mName;
	protected FLabel 				mLevel;
	protected FLabel 				mResources;
	protected FLabel		   		mDuration;
	protected FUICollider			mCollider;
	protected FPageAttacks			mParent;
	protected FAttackReport 		mAttackReport;

	// -------------------------------------------------------------------------------------------------
	public static Vector2 sTimeSize = new Vector2(90, 42.0f);
	public static float sValueHeight = 80;
	
	#endregion

	#region Properties

	public FAttackReport AttackReport
	{
		get { return mAttackReport; }
	}

	public FCampaignLevel CampaignLevel
	{
		get
		{
			// Resolves the level filename through the campaign manager on every access, and
			// returns null when the report has no level name.
			return mAttackReport.LevelName != null ? FApp.CampaignManager.GetLevelFromFilename(mAttackReport.LevelName) : null;
		}
	}

	#endregion

	// -------------------------------------------------------------------------------------------------
	public FUIAttackEntry(FPageAttacks parent)
	{
		mParent = parent;
	}

	/// <summary>
	/// The argument is the attack report. The base Initialize runs first, and the report is stored
	/// before CalculateContent reads it. With a null report, CalculateContent returns early and the
	/// labels stay empty.
	/// </summary>
	public void Initialize(FAttackReport leaderboardPlayer)
	{
		Initialize();

		mAttackReport = leaderboardPlayer;

		// ----------
		// --- background
		// ----------
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBox04.png");
		}
		mBackground.AddSimpleConstraintX(mParent.BackgroundSize.x);
		mBackground.AddSimpleConstraintY(mParent.BackgroundSize.y);
		AddChild(mBackground);

		// ----------
		// --- time
		// ----------
		if (mTime == null)
		{
			mTime = new FLabel(FHUD.DefaultFontStyle, string.Empty, cValuePointSize);
			mTime.PointSize = 36.0f;
			mTime.Justify(FNode.Sides.Right, FNode.Sides.Middle);
		}
		// The time label is 85 wide (sTimeSize.x of 90 minus 5), right-justified so its lines
		// align at one edge.
		mTime.AddSimpleConstraintX(sTimeSize.x - 5.0f, mBackground, FNode.Sides.Left, FNode.Sides.Right, sTimeSize.x + (10.0f + 2.5f));
		mTime.AddSimpleConstraintY(sTimeSize.y, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mTime);

		// A row height of 39.6, shared by the level, name and resources labels. The level is
		// centered on the background, and name and resources are placed against opposite sides of
		// it.
		float nameCenterOffset = 55.0f - 15.4f;
		
		// ----------
		// --- level 
		// ----------
		if (mLevel == null)
		{
			mLevel = new FLabel(FHUD.DefaultFontStyle, string.Empty, cValuePointSize);
			mLevel.PointSize = 36.0f;
			mLevel.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mLevel.AddSimpleConstraintY(nameCenterOffset, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mLevel);
		
		// ----------
		// --- name 
		// ----------
		if (mName == null)
		{
			mName = new FLabel(FHUD.DefaultFontStyle, string.Empty, cValuePointSize);
			mName.PointSize = 36.0f;
			mName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mName.AddSimpleConstraintY(nameCenterOffset, mLevel, FNode.Sides.Top, FNode.Sides.Bottom, 0.0f);
		AddChild(mName);

		// ----------
		// --- resources 
		// ----------
		if (mResources == null)
		{
			mResources = new FLabel(FHUD.DefaultFontStyle, string.Empty, cValuePointSize);
			mResources.PointSize = 36.0f;
			mResources.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mResources.AddSimpleConstraintY(nameCenterOffset, mLevel, FNode.Sides.Bottom, FNode.Sides.Top, 0.0f);
		AddChild(mResources);
		
		// ----------
		// --- dration 
		// ----------
		if (mDuration == null)
		{
			mDuration = new FLabel(FHUD.DefaultStrokeFontStyle, string.Empty, cValuePointSize);
			mDuration.PointSize = cValuePointSize;
			mDuration.Justify(FNode.Sides.Right, FNode.Sides.Middle);
		}
		mDuration.AddSimpleConstraintY(sValueHeight, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mDuration);

		// ----------
		// --- collider 
		// ----------
		if (mCollider == null)
		{
			// Handlers are wired only when the collider is first created, and remove-then-add
			// keeps one subscription each.
			mCollider = new FUICollider("AttackItemCollider", false);
			mCollider.SignalPress -= HandlePress;
			mCollider.SignalPress += HandlePress;
			mCollider.SignalRelease -= HandleRelease;
			mCollider.SignalRelease += HandleRelease;
			mCollider.SignalCancel -= HandleCancel;
			mCollider.SignalCancel += HandleCancel;
			mCollider.ReleaseActivationDistance = 40.0f;
		}
		mCollider.AddSimpleConstraintX(mParent.BackgroundSize.x);
		mCollider.AddSimpleConstraintY(mParent.BackgroundSize.y);
		// The collider is added disabled, so touches on it raise none of the handlers while it
		// stays that way.
		mCollider.Enabled = false;
		AddChild(mCollider);

		CalculateContent();

		HandleResize();
	}

	#region Internal

	protected void CalculateContent()
	{
		if (mAttackReport == null)
		{
			return;
		}

		if (mTime != null)
		{
			// Puts each space-separated part of EndUtc's string on its own line, for example the
			// date above the time.
			mTime.Text = mAttackReport.EndUtc.ToString().Replace(" ", "\n");
		}

		if (mName != null)
		{
			// A null or empty user name is shown as the localized "Anonymous".
			string name = mAttackReport.Player.UserName;
			if (string.IsNullOrEmpty(name))
			{
				mName.Text = FLoc.GetString("Anonymous");
			}
			else
			{
				mName.Text = mAttackReport.Player.UserName;
			}
		}

		if (mLevel != null)
		{
			FCampaignLevel campaignLevel = CampaignLevel;
			// Left empty when the level cannot be resolved.
			mLevel.Text = campaignLevel == null ? string.Empty : CampaignLevel.VisibleName(FWorld.MapSubtype.None);
		}

		if (mAttackReport.AttackerWon)
		{
			mBackground.AdditiveTintColor = new Color(0.1f, 0.0f, 0.0f, 1.0f);
			if (mAttackReport.ResourcesWereStolen)
			{
				// Lists only resources with a positive amount as "key = value", joined by commas.
				// For example, Gold 50 and Wood 0 give "Resources stolen: Gold = 50".
				var values = from resource in mAttackReport.ResourcesStolen where resource.Value > 0 select resource.Key + " = " + resource.Value;
				mResources.Text = "Resources stolen: " + string.Join(", ", values.ToArray());
			}
			else
			{
				mResources.Text = "No losses!";
			}
		}
		else
		{
			mBackground.AdditiveTintColor = new Color(0.0f, 0.1f, 0.0f, 1.0f);
		}

		float durationWidth = 70.0f;
		mDuration.Text = mAttackReport.Duration.ToString();
		mDuration.AddSimpleConstraintX(durationWidth, mBackground, FNode.Sides.Right, FNode.Sides.Right, -10.0f);

		// The three text labels share the width left after the time column, the duration and 20
		// units of spacing. For example, a background 600 wide gives 600 - 90 - 70 - 20 = 420.
		float nameResourcesLevelWidth = mParent.BackgroundSize.x - sTimeSize.x - durationWidth - 20.0f;
		mName.AddSimpleConstraintX(nameResourcesLevelWidth, mTime, FNode.Sides.Right, FNode.Sides.Left, cGap);
		mLevel.AddSimpleConstraintX(nameResourcesLevelWidth, mTime, FNode.Sides.Right, FNode.Sides.Left,  cGap);
		mResources.AddSimpleConstraintX(nameResourcesLevelWidth, mTime, FNode.Sides.Right, FNode.Sides.Left, cGap);
	}

	#endregion

	#region HUD Events

	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		// Briefly darkens the row as press feedback. Release and cancel tween it back to white.
		Go.to(this, 0.025f, new GoTweenConfig()
			.colorProp("Color", new Color(0.8f, 0.8f, 0.8f)));
	}

	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		// The color is restored even though the page is about to transition out. Focusing the
		// level and showing its territory bubble happen only when the report's level resolves.
		Go.to(this, 0.05f, new GoTweenConfig()
			.colorProp("Color", Color.white));

		// Back out
		mParent.TransitionOut();

		// Transition
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

		FCampaignLevel campaignLevel = CampaignLevel;
		if(campaignLevel != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(CampaignLevel, false, false,  0.45f, true);

			FApp.HUD.PageMetaMap.EnableTerritoryBubble(FApp.HUD.PageMetaMap.GetTerritory(CampaignLevel));
		}
	}

	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
		Go.to(this, 0.05f, new GoTweenConfig()
			.colorProp("Color", Color.white));
	}

	#endregion
}
