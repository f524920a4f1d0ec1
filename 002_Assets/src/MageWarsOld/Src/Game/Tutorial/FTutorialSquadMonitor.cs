/*
 * Drives a tutorial step that asks the player to select a squad, or look at a world point, and
 * then send it to a target squad or target position. StartMonitoring stores the squads, positions
 * and localized prompts. Each Update call checks the squad's selection and whether it is already
 * heading for the target. From that it sets squad highlights, ground position highlights,
 * off-screen arrows and one high priority tip. StopMonitoring removes all of these; position
 * highlight names come from a static counter that StartGame resets.
 */
using UnityEngine;

public class FTutorialSquadMonitor
{
	/// <summary>
	/// Shared by all instances and used for both position highlights, so names run
	/// "TutorialSquadMonitor0", "TutorialSquadMonitor1" and so on after StartGame.
	/// </summary>
	protected static int mNextPositionHighlightID = 0;
	protected static Vector3 cWorldToScreenPosOffset = new Vector3(0.0f, 2.0f, 0.0f);

	protected bool mEnabled = false;
	protected FSquad mSquad;
	/// <summary>
	/// Point shown instead of a squad when no squad name is given.
	/// </summary>
	protected Vector3 mPosition = Vector3.zero;
	protected bool mNameHighlight = false;

	protected string mOffScreenMessage;
	protected string mSelectMessage;

	protected string mOffScreenArrowName;

	protected string mPositionHighlightName;

	/// <summary>
	/// Only used when there is no target squad; while a target squad exists, Update copies its
	/// position into mTargetPosition on each call.
	/// </summary>
	protected bool mTargetPositionValid = false;
	protected Vector3 mTargetPosition = Vector3.zero;
	protected bool mSelectHighlight = true;

	protected FSquad mTargetSquad;
	protected string mTargetOffScreenMessage;
	protected string mTargetCommandMessage;

	protected string mTargetOffScreenArrowName;
	protected string mTargetPositionHighlightName;

	public FTutorialSquadMonitor()
	{
	}

	public static void StartGame()
	{
		mNextPositionHighlightID = 0;
	}

	public void StartMonitoring(string squadName, Vector3 position, string offScreenStringID, string selectStringID, bool selectHighlight, bool nameHighlight, bool targetValid, string targetSquadName, Vector3 targetPosition, string targetOffScreenStringID, string targetCommandStringID)
	{
		if (mEnabled)
		{
			StopMonitoring();
		}

		mSquad = null;
		// An empty squad name is allowed and switches to position mode, but a name that does not
		// resolve disables the monitor.
		if (FApp.World != null && !string.IsNullOrEmpty(squadName))
		{
			mSquad = FApp.World.GetSquadByTriggerName(squadName);
			if (null == mSquad)
			{
				mEnabled = false;
				return;
			}
		}

		mPosition = position;
		mSelectHighlight = selectHighlight;
		mNameHighlight = nameHighlight;

		mTargetSquad = null;
		// An unresolved target squad name leaves mTargetSquad null, and the step falls back to
		// mTargetPosition if targetValid is set.
		if (FApp.World != null && !string.IsNullOrEmpty(targetSquadName))
		{
			mTargetSquad = FApp.World.GetSquadByTriggerName(targetSquadName);
		}

		mTargetPositionValid = targetValid;
		mTargetPosition = targetPosition;

		//localize strings
		mOffScreenMessage = FLoc.GetStringOrNull(offScreenStringID);
		if (null == mOffScreenMessage)
			mOffScreenMessage = offScreenStringID;

		mSelectMessage = FLoc.GetStringOrNull(selectStringID);
		if (null == mSelectMessage)
			mSelectMessage = selectStringID;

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
		mEnabled = false;
		mPosition = Vector3.zero;

		//remove squad highlight
		if (mSquad != null)
		{
			// Highlights are switched off before the references are dropped, since they can't be
			// reached afterwards.
			mSquad.Highlight(false, false, "FXSelectionPrompt");
		}
		mSquad = null;

		//remove target squad highlight
		if (mTargetSquad != null)
		{
			mTargetSquad.Highlight(false, false, "FXSelectionPrompt");
		}
		mTargetSquad = null;

		//remove off screen arrow
		if (mOffScreenArrowName != null)
		{
			FApp.HUD.PageGame.RemoveOffScreenArrow(mOffScreenArrowName);
			mOffScreenArrowName = null;
		}

		//remove target off screen arrow
		if (mTargetOffScreenArrowName != null)
		{
			FApp.HUD.PageGame.RemoveOffScreenArrow(mTargetOffScreenArrowName);
			mTargetOffScreenArrowName = null;
		}

		//kill instructions
		if (FApp.HUD.PageGame != null && FApp.HUD.PageGame.ObjectivesHUD != null)
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}

		//kill position highlight
		if (mPositionHighlightName != null)
		{
			// Names are cleared even without a world, so a later Update creates fresh highlights.
			if (FApp.World != null)
			{
				FApp.World.RemovePositionHighlight(mPositionHighlightName);
			}
			mPositionHighlightName = null;
		}

		//kill target position highlight
		if (mTargetPositionHighlightName != null)
		{
			if (FApp.World != null)
			{
				FApp.World.RemovePositionHighlight(mTargetPositionHighlightName);
			}
			mTargetPositionHighlightName = null;
		}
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

		if (FApp.HUD.PageGame == null || FApp.HUD.PageGame.ObjectivesHUD == null)
		{
			return;
		}

		//calculate screen position of squad
		Vector2 squadScreenPos = Vector2.zero;
		Vector3 squadWorldPosition = Vector3.zero;
		bool squadOffScreen = false;
		bool squadSelected = false;
		if (mSquad != null)
		{
			Vector3 temp = FApp.World.GetScreenPosition(mSquad.Position + cWorldToScreenPosOffset);
			squadScreenPos = new Vector2(temp.x, temp.y);
			squadOffScreen = !IsPosOnScreen(squadScreenPos);
			squadSelected = false;
			for (int i = 0; i < FApp.World.SelectedSquads.Count; ++i)
			{
				if (mSquad == FApp.World.SelectedSquads[i])
				{
					squadSelected = true;
					break;
				}
			}
			squadWorldPosition = mSquad.Position;
		}
		else
		{
			// Position mode: the stored point stands in for the squad, and squadSelected stays
			// false.
			Vector3 temp = FApp.World.GetScreenPosition(mPosition + cWorldToScreenPosOffset);
			squadScreenPos = new Vector2(temp.x, temp.y);
			squadOffScreen = !IsPosOnScreen(squadScreenPos);
			squadWorldPosition = mPosition;
		}

		//calculate screen position of target
		Vector2 targetScreenPos = Vector2.zero;
		bool targetOffScreen = false;
		bool targetSquadTargeted = false;
		if (mTargetSquad != null)
		{
			// The squad counts as heading to the target when it is working on the target squad, or
			// moving to the target position within 3.0 of it.
			if (mSquad != null && mSquad.IsWorkingOnSquad(mTargetSquad))
			{
				targetSquadTargeted = true;
			}
			Vector3 temp = FApp.World.GetScreenPosition(mTargetSquad.Position + cWorldToScreenPosOffset);
			targetScreenPos = new Vector2(temp.x, temp.y);
			targetOffScreen = !IsPosOnScreen(targetScreenPos);
		}
		else if (mTargetPositionValid)
		{
			if (mSquad != null && mSquad.IsMovingToPosition(mTargetPosition, 3.0f))
			{
				targetSquadTargeted = true;
			}
			Vector3 temp = FApp.World.GetScreenPosition(mTargetPosition + cWorldToScreenPosOffset);
			targetScreenPos = new Vector2(temp.x, temp.y);
			targetOffScreen = !IsPosOnScreen(targetScreenPos);
		}

		//update highlights
		if (targetSquadTargeted)
		{
			//we want to move the selected squad to its destination
			//show a highlight on the target point or squad and remove the selected squad highlight
			squadSelected = true;
			// Once the squad is on its way, the step acts as if it were selected and everything
			// were on screen, which hides both arrows.
			squadOffScreen = false;
			targetOffScreen = false;
		}
		if (mSquad != null)
		{
			bool temp1 = false;
			bool temp2 = false;
			// The squad is highlighted only before it is selected; the target only after selection
			// and before the squad heads there.
			if (!squadSelected && !targetSquadTargeted)
			{
				temp1 = mSelectHighlight;
				temp2 = mNameHighlight;
			}
			mSquad.Highlight(temp1, temp2, "FXSelectionPrompt");
		}
		else
		{
			// In position mode the ground highlight is added once and kept until StopMonitoring.
			if (mPositionHighlightName == null)
			{
				mPositionHighlightName = "TutorialSquadMonitor" + mNextPositionHighlightID.ToString();
				++mNextPositionHighlightID;
				if (FApp.World != null)
				{
					FApp.World.AddPositionHighlight(mPositionHighlightName, mPosition);
				}
			}
		}
		if (mTargetSquad != null)
		{
			bool temp1 = false;
			bool temp2 = false;
			if (squadSelected && !targetSquadTargeted)
			{
				temp1 = mSelectHighlight;
				temp2 = mNameHighlight;
			}
			mTargetSquad.Highlight(temp1, temp2, "FXSelectionPrompt");
			// Tracking the target squad's position here keeps the target arrow on the moving
			// squad.
			mTargetPosition = mTargetSquad.Position;
		}
		else if (mTargetPositionValid && FApp.World != null)
		{
			if (squadSelected && !targetSquadTargeted)
			{
				// The target ground highlight exists only between selection and the move order and
				// is removed again once the squad heads there.
				if (mTargetPositionHighlightName == null)
				{
					mTargetPositionHighlightName = "TutorialSquadMonitor" + mNextPositionHighlightID.ToString();
					++mNextPositionHighlightID;
					FApp.World.AddPositionHighlight(mTargetPositionHighlightName, mTargetPosition);
				}
				squadWorldPosition = mTargetPosition;
			}
			else
			{
				if (mTargetPositionHighlightName != null)
				{
					FApp.World.RemovePositionHighlight(mTargetPositionHighlightName);
					mTargetPositionHighlightName = null;
				}
			}
		}

		//update position indicators
		bool showSquadArrow = squadOffScreen;
		// The squad arrow is hidden once the squad is on its way, or is selected and has a target
		// to go to. Example: squad selected, target position valid and off screen, no move yet
		// gives no squad arrow, a target arrow and the target off-screen tip.
		if (targetSquadTargeted || (squadSelected && (mTargetSquad != null || mTargetPositionValid)))
		{
			showSquadArrow = false;
		}
		UpdateOffscreenIndicator(showSquadArrow, squadScreenPos, mSquad, squadWorldPosition, ref mOffScreenArrowName);
		bool showTargetArrow = false;
		// With neither a target squad nor a valid target position, no target arrow is ever
		// created.
		if (mTargetSquad != null || mTargetPositionValid)
		{
			showTargetArrow = targetOffScreen && squadSelected && !targetSquadTargeted;
			UpdateOffscreenIndicator(showTargetArrow, targetScreenPos, mTargetSquad, mTargetPosition, ref mTargetOffScreenArrowName);
		}

		//update instructions
		if (targetSquadTargeted)
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}
		else if (showSquadArrow && !string.IsNullOrEmpty(mOffScreenMessage))
		{
			FObjectiveTip objective = new FObjectiveTip();
			objective.TipText = mOffScreenMessage;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(objective);
		}
		else if (!squadSelected && !string.IsNullOrEmpty(mSelectMessage))
		{
			FObjectiveTip objective = new FObjectiveTip();
			objective.TipText = mSelectMessage;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(objective);
		}
		else if (showTargetArrow && !string.IsNullOrEmpty(mTargetOffScreenMessage))
		{
			FObjectiveTip objective = new FObjectiveTip();
			objective.TipText = mTargetOffScreenMessage;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(objective);
		}
		else if (!string.IsNullOrEmpty(mTargetCommandMessage))
		{
			FObjectiveTip objective = new FObjectiveTip();
			objective.TipText = mTargetCommandMessage;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(objective);
		}
		else
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}
	}

	/// <summary>
	/// Unlike the squad-position update in the power monitor, the arrow is moved to the
	/// worldPosition passed in, which can be a fixed point when there is no squad.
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

			FApp.HUD.PageGame.UpdateOffScreenArrowPosition(offScreenArrowName, screenPos, worldPosition);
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
