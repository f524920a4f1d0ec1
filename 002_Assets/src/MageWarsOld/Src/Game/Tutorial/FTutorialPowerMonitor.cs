/*
 * Drives a tutorial step that walks the player through using a squad's power on a target squad.
 * StartMonitoring looks up both squads by trigger name, picks a power tool, records its use count
 * and localizes the prompts; any failed lookup leaves the monitor disabled. Each Update call works
 * out the current step from the selection and the squad's action (select the squad, pick the
 * power, choose the target). It then shows the matching tip, highlights and off-screen arrows.
 * StopMonitoring removes all of these, and StartGame resets the static counter used to name
 * power-button teach taps.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTutorialPowerMonitor
{
	/// <summary>
	/// Shared by all instances so every teach tap gets its own name; after StartGame the first name
	/// is "TutorialPowerMonitor0".
	/// </summary>
	protected static int mNextButtonHighlightID = 0;
	/// <summary>
	/// Added to a squad's world position before projecting, so on-screen checks and arrows use a
	/// point 2 units above the squad.
	/// </summary>
	protected static Vector3 cWorldToScreenPosOffset = new Vector3(0.0f, 2.0f, 0.0f);

	protected bool mEnabled = false;
	protected FSquad mSquad;
	/// <summary>
	/// Update compares the current use count against this value and treats any change as the player
	/// using the power outside the guided flow.
	/// </summary>
	protected int mStartingPowerUseCount = 0;
	protected bool mNameHighlight = false;

	protected string mOffScreenMessage;
	protected string mSelectMessage;

	protected string mOffScreenArrowName;

	protected string mPowerToolName;
	protected string mPowerSelectMessage;

	/// <summary>
	/// Name of the active power-button teach tap, or null when none is shown.
	/// </summary>
	protected string mButtonHighlightName;

	protected FSquad mTargetSquad;
	protected string mTargetOffScreenMessage;
	protected string mTargetCommandMessage;

	protected bool mSelectHighlight = true;

	protected string mTargetOffScreenArrowName;

	public FTutorialPowerMonitor()
	{
	}

	public static void StartGame()
	{
		mNextButtonHighlightID = 0;
	}

	public void StartMonitoring(string squadName,
		string offScreenStringID, string selectStringID, bool selectHighlight, bool nameHighlight,
		string powerSelectStringID,
		string targetSquadName,
		string targetOffScreenStringID, string targetCommandStringID)
	{
		// Restarting first tears down the previous run's highlights, arrows and tip.
		if (mEnabled)
		{
			StopMonitoring();
		}

		if (FApp.World == null)
		{
			mEnabled = false;
			return;
		}

		//locate squad
		mSquad = null;
		// An empty or unknown squad name disables the monitor, as do a squad with no power list,
		// no usable tool, or an empty or unknown target squad name.
		if (!string.IsNullOrEmpty(squadName))
		{
			mSquad = FApp.World.GetSquadByTriggerName(squadName);
			if (null == mSquad)
			{
				mEnabled = false;
				return;
			}
		}
		else
		{
			mEnabled = false;
			return;
		}

		//find power tool
		mPowerToolName = null;
		List<FPowerEntry> powerEntries = mSquad.Powers;
		if (powerEntries == null)
		{
			mEnabled = false;
			return;
		}
		// Takes the first non-null entry whose tool type, for the squad's player, is an unlocked
		// squad power tool.
		for (int i = 0; i < powerEntries.Count; ++i)
		{
			if (powerEntries[i] == null)
			{
				continue;
			}
			FItemType toolType = powerEntries[i].GetToolType(mSquad.Player);
			if (toolType != null && toolType.SquadPowerTool && toolType.SquadPowerUnlocked)
			{
				mPowerToolName = toolType.Name;
				break;
			}
		}
		if (null == mPowerToolName)
		{
			mEnabled = false;
			return;
		}
		mStartingPowerUseCount = mSquad.Player.GetPowerUseCount(mPowerToolName);

		mSelectHighlight = selectHighlight;
		mNameHighlight = nameHighlight;

		//locate target squad
		mTargetSquad = null;
		if (!string.IsNullOrEmpty(targetSquadName))
		{
			mTargetSquad = FApp.World.GetSquadByTriggerName(targetSquadName);
			if (null == mTargetSquad)
			{
				mEnabled = false;
				return;
			}
		}
		else
		{
			mEnabled = false;
			return;
		}

		//localize strings
		mOffScreenMessage = FLoc.GetStringOrNull(offScreenStringID);
		if (null == mOffScreenMessage)
			mOffScreenMessage = offScreenStringID;

		mSelectMessage = FLoc.GetStringOrNull(selectStringID);
		if (null == mSelectMessage)
			mSelectMessage = selectStringID;

		mPowerSelectMessage = FLoc.GetStringOrNull(powerSelectStringID);
		if (null == mPowerSelectMessage)
			mPowerSelectMessage = powerSelectStringID;

		mTargetOffScreenMessage = FLoc.GetStringOrNull(targetOffScreenStringID);
		if (null == mTargetOffScreenMessage)
			mTargetOffScreenMessage = targetOffScreenStringID;

		mTargetCommandMessage = FLoc.GetStringOrNull(targetCommandStringID);
		if (null == mTargetCommandMessage)
			mTargetCommandMessage = targetCommandStringID;

		mEnabled = true;
	}

	public void StopMonitoring()
	{
		// Highlights are turned off before mSquad and mTargetSquad are cleared, because
		// UpdateHighlights only reaches squads it still references.
		mEnabled = false;

		//none of the things are highlighted anymore
		UpdateHighlights(false, false, false);

		//dump references
		mSquad = null;
		mTargetSquad = null;

		//get rid of offscreen arrows
		if (mOffScreenArrowName != null)
		{
			FApp.HUD.PageGame.RemoveOffScreenArrow(mOffScreenArrowName);
			mOffScreenArrowName = null;
		}
		if (mTargetOffScreenArrowName != null)
		{
			FApp.HUD.PageGame.RemoveOffScreenArrow(mTargetOffScreenArrowName);
			mTargetOffScreenArrowName = null;
		}

		//remove message
		ShowTip(null);

		mButtonHighlightName = null;
	}

	public void Update()
	{
		if (!mEnabled)
		{
			return;
		}

		if (FApp.World == null)
		{
			return;
		}

		// Nothing is shown until the game page and its objectives HUD exist.
		if (FApp.HUD.PageGame == null || FApp.HUD.PageGame.ObjectivesHUD == null)
		{
			return;
		}

		//is power squad still valid/alive
		if (mSquad == null || mTargetSquad == null)
		{
			return;
		}

		//calculate screen position of squad
		Vector2 squadScreenPos = Vector2.zero;
		bool squadOffScreen = false;
		bool squadSelected = false;
		if (mSquad != null)
		{
			Vector3 temp = FApp.World.GetScreenPosition(mSquad.Position + cWorldToScreenPosOffset);
			squadScreenPos = new Vector2(temp.x, temp.y);
			squadOffScreen = !IsPosOnScreen(squadScreenPos);
			squadSelected = false;
			// Selected means this exact squad object is in the world's current selection list.
			for (int i = 0; i < FApp.World.SelectedSquads.Count; ++i)
			{
				if (mSquad == FApp.World.SelectedSquads[i])
				{
					squadSelected = true;
					break;
				}
			}
		}

		//are we ready to cast
		bool canCastPower = false;
		bool castingPower = false;
		bool playerPickedPower = false;
		// Any selected power name counts as ready to cast.
		if (FUtil.Valid(FApp.World.SelectedPowerName))
		{
			canCastPower = true;
		}
		if (mSquad != null && mSquad.AI != null)
		{
			// Casting means the squad's control action is a work action flagged as a squad power
			// attack.
			FSquadActionWork workAction = mSquad.AI.GetControlAction() as FSquadActionWork;
			if (workAction != null && workAction.SquadPowerAttack)
			{
				castingPower = true;
			}
			if (mSquad.Player.GetPowerUseCount(mPowerToolName) != mStartingPowerUseCount)
			{
				playerPickedPower = true;
			}
		}

		//calculate screen position of target
		Vector2 targetScreenPos = Vector2.zero;
		bool targetOffScreen = false;
		bool targetSquadTargeted = false;
		if (mTargetSquad != null)
		{
			if (mSquad != null && mSquad.IsWorkingOnSquad(mTargetSquad))
			{
				targetSquadTargeted = true;
			}
			Vector3 temp = FApp.World.GetScreenPosition(mTargetSquad.Position + cWorldToScreenPosOffset);
			targetScreenPos = new Vector2(temp.x, temp.y);
			targetOffScreen = !IsPosOnScreen(targetScreenPos);
		}

		// A changed use count ends the step, and the disabled monitor then returns at the top of
		// every later Update.
		if (playerPickedPower)
		{
			//something did not go according to plan; give up
			StopMonitoring();
			return;
		}

		bool squadWantsHighlight = false;
		bool powerWantsHighlight = false;
		bool targetWantsHighlight = false;
		// First match wins: casting at the target clears the tip; otherwise an unselected squad is
		// highlighted, then the power button, then the target. Example: squad selected, power name
		// set, target off screen gives the target highlight with the target off-screen tip.
		if (targetSquadTargeted && castingPower)
		{
			ShowTip(null);
		}
		else if (!squadSelected)
		{
			squadWantsHighlight = true;

			if (squadOffScreen)
			{
				ShowTip(mOffScreenMessage);
			}
			else
			{
				ShowTip(mSelectMessage);
			}
		}
		else if (!canCastPower)
		{
			powerWantsHighlight = true;
			ShowTip(mPowerSelectMessage);
		}
		else
		{
			targetWantsHighlight = true;
			if (targetOffScreen)
			{
				ShowTip(mTargetOffScreenMessage);
			}
			else
			{
				ShowTip(mTargetCommandMessage);
			}
		}

		UpdateHighlights(squadWantsHighlight, powerWantsHighlight, targetWantsHighlight);
		// An arrow appears only for the item the current step highlights, and only while it is off
		// screen; otherwise an existing arrow is removed.
		UpdateOffscreenIndicator(squadOffScreen && squadWantsHighlight, squadScreenPos, mSquad, mSquad.Position, ref mOffScreenArrowName);
		UpdateOffscreenIndicator(targetOffScreen && targetWantsHighlight, targetScreenPos, mTargetSquad, mTargetSquad.Position, ref mTargetOffScreenArrowName);
	}

	/// <summary>
	/// When asked for, a squad gets the configured select and name flags; otherwise both are off,
	/// which clears any earlier highlight.
	/// </summary>
	protected void UpdateHighlights(bool squadHighlight, bool powerHighlight, bool targetHighlight)
	{
		//update squad highlighting
		if (mSquad != null)
		{
			bool temp1 = false;
			bool temp2 = false;
			if (squadHighlight)
			{
				temp1 = mSelectHighlight;
				temp2 = mNameHighlight;
			}
			mSquad.Highlight(temp1, temp2, "FXSelectionPrompt");
		}

		//update power button highlighting
		HighlightPowerButton(powerHighlight);

		//update target highlighting
		if (mTargetSquad != null)
		{
			bool temp1 = false;
			bool temp2 = false;
			if (targetHighlight)
			{
				temp1 = mSelectHighlight;
				temp2 = mNameHighlight;
			}
			mTargetSquad.Highlight(temp1, temp2, "FXSelectionPrompt");
		}
	}

	/// <summary>
	/// A null or empty message clears the high priority tip; any other text replaces it with a new
	/// tip.
	/// </summary>
	protected void ShowTip(string message)
	{
		if (FApp.HUD.PageGame == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(message))
		{
			FObjectiveTip objectiveTip = new FObjectiveTip();
			objectiveTip.TipText = message;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(objectiveTip);
		}
		else
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}
	}

	/// <summary>
	/// The arrow is created once per name and then only moved; show false removes it and nulls the
	/// caller's field through the ref parameter.
	/// </summary>
	public void UpdateOffscreenIndicator(bool show, Vector2 screenPos, FSquad squad, Vector3 worldPosition, ref string offScreenArrowName)
	{
		if (FApp.HUD == null || FApp.HUD.PageGame == null)
		{
			return;
		}

		if (!show)
		{
			if (null != offScreenArrowName)
			{
				FApp.HUD.PageGame.RemoveOffScreenArrow(offScreenArrowName);
				offScreenArrowName = null;
			}
		}
		else
		{
			if (null == offScreenArrowName)
			{
				bool isPlayer = false;
				Color color = Color.white;
				bool isFriendly = true;
				// Squads with a player use its colour and count as friendly unless the controlled
				// player treats them as enemies; otherwise the arrow is white and friendly.
				if (squad != null && squad.Player != null)
				{
					isPlayer = true;
					color = squad.Player.Color;
					if (FApp.World != null && FApp.World.ControlPlayer != null)
					{
						isFriendly = !FApp.World.ControlPlayer.IsEnemy(squad.PlayerID);
					}
				}
				offScreenArrowName = FApp.HUD.PageGame.CreateOffScreenArrow(squad, worldPosition, isFriendly, isPlayer, color);
			}

			// Moving uses the squad's live position; worldPosition is only passed at creation.
			Vector3 position = Vector3.zero;
			if (squad != null)
			{
				position = squad.Position;
			}
			FApp.HUD.PageGame.UpdateOffScreenArrowPosition(offScreenArrowName, screenPos, position);
		}
	}

	public void HighlightPowerButton(bool show)
	{
		if (FApp.HUD == null || FApp.HUD.PageGame == null)
		{
			return;
		}

		if (show)
		{
			// If the hero panel or its power button is not on stage, no name is set, so the next
			// call with show true tries again.
			if (mButtonHighlightName == null)
			{
				if (FApp.HUD.PageGame.HeroSelectionPanel != null && FApp.HUD.PageGame.HeroSelectionPanel.OnStage)
				{
					FNode powerButton = FApp.HUD.PageGame.HeroSelectionPanel.PowerButton;
					if (powerButton != null && powerButton.OnStage)
					{
						mButtonHighlightName = "TutorialPowerMonitor" + mNextButtonHighlightID.ToString();
						++mNextButtonHighlightID;
						FApp.HUD.PageGame.AddRepeatingTeachTap(mButtonHighlightName, powerButton);
					}
				}
			}
		}
		else if (mButtonHighlightName != null)
		{
			FApp.HUD.PageGame.RemoveRepeatingTeachTap(mButtonHighlightName);
			mButtonHighlightName = null;
		}
	}

	/// <summary>
	/// Without a game page every position counts as on screen, so no arrow is asked for.
	/// </summary>
	protected bool IsPosOnScreen(Vector2 screenPos)
	{
		if (FApp.HUD.PageGame != null)
		{
			return FApp.HUD.PageGame.IsPosOnScreen(screenPos);
		}

		return true;
	}
}
