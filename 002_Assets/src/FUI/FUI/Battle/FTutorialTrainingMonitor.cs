/*
 * Guides the player through a tutorial step: find a squad by its trigger name, select it, select a
 * training entry for a given item type or research, then press the train button. StartMonitoring
 * resolves the squad, the type id, the research and the localized tips. Update, run each frame,
 * first re-resolves the squad and then picks one stage. Training in progress ends monitoring. A
 * selected train entry shows the confirm tip and highlights the train button. A selected squad
 * shows the press-button tip and highlights the entry. Otherwise the squad is highlighted and a
 * select tip or an off-screen tip with an arrow is shown. StopMonitoring removes every highlight,
 * the arrow and the tip.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class FTutorialTrainingMonitor
{
	/// <summary>
	/// Static counter shared by all monitors, so each teach-tap gets a unique name such as
	/// "TutorialTrainingMonitor3". StartGame resets it to 0.
	/// </summary>
	protected static int mNextButtonHighlightID = 0;
	/// <summary>
	/// Lifts the tracked point 2 world units above the squad's position before it is projected to
	/// screen space.
	/// </summary>
	protected static Vector3 cWorldToScreenPosOffset = new Vector3(0.0f, 2.0f, 0.0f);

	protected bool	 mEnabled;
	protected FSquad mSquad;
	protected bool mNameHighlight;
	protected string mOffScreenMessage;
	protected string mSelectMessage;
	protected string mOffScreenArrowName;
	/// <summary>
	/// Kept apart from mSquad so the squad can be looked up again after it dies or is rebuilt under
	/// the same trigger name.
	/// </summary>
	protected string mSquadTriggerName = String.Empty;
	protected bool mSelectHighlight = true;
	protected FResearch mResearch;
	/// <summary>
	/// -1 means no item type was resolved. Together with a null mResearch it makes the training
	/// checks return false and the entry highlight do nothing.
	/// </summary>
	protected int mTrainItemTypeID = -1;
	protected string mPressTrainButtonMessage;
	protected string mPressTrainButtonConfirmMessage;
	/// <summary>
	/// Names of the active teach-taps, or null when none is shown. The highlight methods add at
	/// most one each and remove only the one they stored.
	/// </summary>
	protected string mButtonHighlightName;
	protected string mButtonHighlightName2;

	public FTutorialTrainingMonitor ()
	{
	}

	public static void StartGame()
	{
		mNextButtonHighlightID = 0;
	}

	/// <summary>
	/// If a squad name is given but no squad has that trigger name, the monitor stays disabled.
	/// Otherwise it is enabled when the item type name resolves to an id of 0 or more, or when the
	/// squad's player has a research of that name. An empty squad name leaves mSquad null.
	/// </summary>
	public void StartMonitoring(string squadName, string offScreenStringID, string selectStringID, bool selectHighlight, bool nameHighlight, 
		string trainItemTypeName, string pressTrainButtonStringID, string pressTrainButtonConfirmStringID)
	{
		// Removes the previous step's highlights, arrow and tip before the fields are overwritten.
		if (mEnabled)
		{
			StopMonitoring();
		}

		mSquadTriggerName = squadName;
		mSquad = null;

		// get the squad from the world
		if ((FApp.World != null) && (!string.IsNullOrEmpty(squadName)))
		{
			mSquad = FApp.World.GetSquadByTriggerName(squadName);
			if (mSquad == null)
			{
				mEnabled = false;
				return;
			}
		}


		mEnabled = false;
		mTrainItemTypeID = FApp.ItemTypeManager.GetAbstractTypeID(trainItemTypeName);
		if (mTrainItemTypeID >= 0)
		{
			mEnabled = true;
		}

		// The research lookup needs the squad's player, so without a squad only the item type id
		// can enable the monitor.
		mResearch = (mSquad != null) ? mSquad.Player.GetResearch(trainItemTypeName) : null;
		if ((!mEnabled) && (mResearch != null))
		{
			mEnabled = true;
		}


		if (!mEnabled)
		{
			return;
		}

		mSelectHighlight = selectHighlight;
		mNameHighlight = nameHighlight;

		// get thes trings from the localized loc table (if possible)
		mOffScreenMessage = FLoc.GetStringOrNull(offScreenStringID);
		if (mOffScreenMessage == null)
		{
			mOffScreenMessage = offScreenStringID;
		}
		mSelectMessage = FLoc.GetStringOrNull(selectStringID);
		if (mSelectMessage == null)
		{
			mSelectMessage = selectStringID;
		}
		mPressTrainButtonMessage = FLoc.GetStringOrNull(pressTrainButtonStringID);
		if (mPressTrainButtonMessage == null)
		{
			mPressTrainButtonMessage = pressTrainButtonStringID;
		}
		mPressTrainButtonConfirmMessage = FLoc.GetStringOrNull(pressTrainButtonConfirmStringID);
		if (mPressTrainButtonConfirmMessage == null)
		{
			mPressTrainButtonConfirmMessage = pressTrainButtonConfirmStringID;
		}



		mEnabled = true;
	}

	/// <summary>
	/// Can be called repeatedly, because each helper removes only what its stored name refers to.
	/// mSquadTriggerName is left untouched, and UpdateMonitoredSquad relies on it to find the squad
	/// again right after stopping.
	/// </summary>
	public void StopMonitoring()
	{
		mEnabled = false;

		if (mSquad != null)
		{
			mSquad.Highlight(false, false);
		}
		mSquad = null;

		UpdateOffscreenIndicator(false, Vector2.zero, null, ref mOffScreenArrowName);
		mOffScreenArrowName = null;

		HighlightTrainButton(false);
		HighlightTrainButton2(false);

		mButtonHighlightName = null;
		mButtonHighlightName2 = null;

		if (FApp.HUD.PageGame != null)
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}
	}

	// ----------------------------------------------------------------------------------------
	public void Update ()
	{
		if (!mEnabled)
		{
			return;
		}

		// Runs before the world and HUD checks so that a dead or replaced squad is handled first.
		// It may stop monitoring and then re-enable it in the same call.
		UpdateMonitoredSquad();

		if (FApp.World == null)
		{
			return;
		}

		if (FApp.HUD.PageGame == null)
		{
			return;
		}

		// if there is no squad this monitor was following, chance are the building exploded, maybe the squad is constructing again
		if (mSquad == null)
		{
			return;
		}

		// Only x and y of the projected point are used for the on-screen test and for the arrow.
		Vector3 screenPos3 = FApp.World.GetScreenPosition(mSquad.Position + cWorldToScreenPosOffset);
		Vector2 screenPos = new Vector2(screenPos3.x, screenPos3.y);
		
		bool offScreen = !IsPosOnScreen(screenPos);


		// check if the squad is newly selected
		bool squadJustSelected = false;
		// This is true for as long as mSquad is in the current selection, not only on the frame it
		// became selected.
		for(int i = 0; i < FApp.World.SelectedSquads.Count; ++i)
		{
			if (FApp.World.SelectedSquads[i] == mSquad)
			{
				squadJustSelected = true;
				break;
			}
		}


		// The order of these checks sets stage priority. For example, once training starts the
		// monitor stops even though the squad is still selected and the entry may still be marked
		// selected.
		if (IsTrainingInProgress())
		{
			StopMonitoring();
			return;
		}
		else if (IsTrainingButtonPressed())
		{
			// don't make selectable and show the confirm message
			ShowTip(mPressTrainButtonConfirmMessage);
			UpdateOffscreenIndicator (false, screenPos, mSquad, ref mOffScreenArrowName);
			mSquad.Highlight(false, false);
			HighlightTrainButton(false);
			// Moves the teach-tap from the train entry to the panel's train button.
			HighlightTrainButton2(true);
		}
		else if (squadJustSelected)
		{
			// don't make selectable and show the press button message
			ShowTip(mPressTrainButtonMessage);
			UpdateOffscreenIndicator (false, screenPos, mSquad, ref mOffScreenArrowName);
			mSquad.Highlight(false, false);
			HighlightTrainButton2(false);
			HighlightTrainButton(true);
		}
		else
		{
			// make sure to be selectable
			mSquad.Highlight(mSelectHighlight, mNameHighlight);
			HighlightTrainButton(false);
			HighlightTrainButton2(false);

			// check if off screen
			if (offScreen)
			{
				// build off screen version of the message and show it as tip
				ShowTip(mOffScreenMessage);

				// create and update off screen indicator
				UpdateOffscreenIndicator (true, screenPos, mSquad, ref mOffScreenArrowName);
			}
			else
			{
				// build on screen version of the message and show it as tip
				ShowTip(mSelectMessage);

				// make sure to remove off screen indicator
				UpdateOffscreenIndicator (false, screenPos, mSquad, ref mOffScreenArrowName);
			}
		}
	}

	/// <summary>
	/// If the squad's trigger name changed or it died, monitoring continues only while a living
	/// "Constructing" squad with the same trigger name exists. Otherwise it stops. Then, with no
	/// squad, it looks the trigger name up again and re-enables on success, which is how a rebuilt
	/// building is picked up.
	/// </summary>
	protected void UpdateMonitoredSquad()
	{
		// check if the squad died or the trigger name matches a different squad now
		if (mSquad != null)
		{
			if ((mSquad.TriggerName != mSquadTriggerName) || (!mSquad.Alive))
			{
				FSquad constructingBuilding = FindConstructingBuilding();
				if (constructingBuilding != null)
				{
					// still constructing, keep monitoring
					return;
				}


				StopMonitoring();
			}
		}

		// we may have stopped monitoring and the new building may be there, try to monitor agina
		if ((mSquad == null) && (FApp.World != null) && (!string.IsNullOrEmpty(mSquadTriggerName)))
		{
			mSquad = FApp.World.GetSquadByTriggerName(mSquadTriggerName);
			if (mSquad != null)
			{
				mEnabled = true;
			}
		}
	}

	/// <summary>
	/// Checks the constructing replacement if there is one, otherwise mSquad, and scans its AI
	/// actions for FSquadActionTrain entries. When research is set, it returns the player's
	/// IsResearching result at the first such action. Otherwise it returns true as soon as any
	/// queued train type matches mTrainItemTypeID.
	/// </summary>
	protected bool IsTrainingInProgress()
	{
		if ((mTrainItemTypeID == -1) && (mResearch == null))
		{
			return false;
		}

		FSquad squadToCheck = mSquad;
		FSquad constructingBuilding = FindConstructingBuilding();
		if (constructingBuilding != null)
		{
			squadToCheck = constructingBuilding;
		}

		if ((squadToCheck == null) || (squadToCheck.AI == null) || (squadToCheck.AI.Actions == null))
		{
			return false;
		}

		for(int i = 0; i < squadToCheck.AI.Actions.Count; ++i)
		{
			FSquadActionTrain trainingAction = squadToCheck.AI.Actions[i] as FSquadActionTrain;
			if ((trainingAction == null) || 
				((trainingAction.TrainTypes == null) && mResearch == null))
			{
				continue;
			}

			if (mResearch != null)
			{
				float progress; // ignored

				return squadToCheck.Player.IsResearching(mResearch, out progress);
			}
			else
			{
				for(int j = 0; j < trainingAction.TrainTypes.Count; ++j)
				{
					if (trainingAction.TrainTypes[j].IsType(mTrainItemTypeID))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True only when the hero selection panel shows mSquad and a train entry matching either the
	/// item type or the research is marked selected.
	/// </summary>
	protected bool IsTrainingButtonPressed()
	{
		if ((mTrainItemTypeID == -1) && (mResearch == null))
		{
			return false;
		}

		if ((mSquad == null) || (mSquad.AI == null) || (mSquad.AI.Actions == null))
		{
			return false;
		}

		if (FApp.HUD.PageGame != null)
		{
			FUIHeroSelectionPanel selectionPanel = FApp.HUD.PageGame.HeroSelectionPanel;
			if ((selectionPanel != null) && (selectionPanel.TrainEntries != null) && (selectionPanel.Hero == mSquad))
			{
				for(int i = 0; i < selectionPanel.TrainEntries.Count; ++i)
				{
					FUIHeroSelectionPanelTrainEntry entry = selectionPanel.TrainEntries[i];
					if ((entry.ItemType != null) && (entry.ItemType.IsType(mTrainItemTypeID)) && (entry.Selected))
					{
						return true;
					}
					if ((entry.Research != null) && (entry.Research.Equals(mResearch)) && (entry.Selected))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Builds a new FObjectiveTip on every call. A null or empty message clears the high-priority
	/// tip instead.
	/// </summary>
	protected void ShowTip(string message)
	{
		if (FApp.HUD.PageGame == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(message))
		{
			FObjectiveTip tip = new FObjectiveTip();
			tip.TipText = message;
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(tip);
		}
		else
		{
			FApp.HUD.PageGame.ShowObjectiveHighPriorityTip(null);
		}
	}

	/// <summary>
	/// With show set, the arrow is created the first time and its name is stored through the ref,
	/// so later frames only move it. With show cleared, the arrow is removed and the name set to
	/// null. The arrow uses the owner's color and counts as friendly unless the control player
	/// treats the owner as an enemy. With no owner player it is white, marked as having no color,
	/// and friendly.
	/// </summary>
	protected void UpdateOffscreenIndicator(bool show, Vector2 screenPos, FSquad squad, ref string offScreenArrowName)
	{
		if ((FApp.HUD == null) || (FApp.HUD.PageGame == null))
		{
			return;
		}

		if (!show)
		{
			if (offScreenArrowName != null)
			{
				FApp.HUD.PageGame.RemoveOffScreenArrow(offScreenArrowName);
				offScreenArrowName = null;
			}
		}
		else
		{
			if (offScreenArrowName == null)
			{
				bool hasColor = false;
				Color color = Color.white;
				bool friendly = true;
				if ((squad != null) && (squad.Player != null))
				{
					hasColor = true;
					color = squad.Player.Color;

					if ((FApp.World != null) && (FApp.World.ControlPlayer != null))
					{
						friendly = !FApp.World.ControlPlayer.IsEnemy(squad.PlayerID);
					}
				}

				offScreenArrowName = FApp.HUD.PageGame.CreateOffScreenArrow(squad, new Vector3(-1, -1, -1), friendly, hasColor, color);
			}

			Vector3 trackedPos = Vector3.zero;
			if (squad != null)
			{
				trackedPos = squad.Position;
			}
			FApp.HUD.PageGame.UpdateOffScreenArrowPosition(offScreenArrowName, screenPos, trackedPos);
		}
	}

	/// <summary>
	/// Adds a teach-tap on the background of the first train entry matching the item type or
	/// research, and only while the panel shows mSquad. If no entry is found, the name stays null
	/// and the next Update tries again.
	/// </summary>
	protected void HighlightTrainButton(bool show)
	{
		if ((FApp.HUD == null) || (FApp.HUD.PageGame == null) || ((mTrainItemTypeID == -1) && (mResearch == null)))
		{
			return;
		}

		if (show)
		{
			if (mButtonHighlightName == null)
			{
				FNode button = null;
				FUIHeroSelectionPanel selectionPanel = FApp.HUD.PageGame.HeroSelectionPanel;
				if ((selectionPanel != null) && (selectionPanel.TrainEntries != null) && (selectionPanel.Hero == mSquad))
				{
					for(int i = 0; i < selectionPanel.TrainEntries.Count; ++i)
					{
						FUIHeroSelectionPanelTrainEntry entry = selectionPanel.TrainEntries[i];
						if ((entry.ItemType != null) && (entry.ItemType.IsType(mTrainItemTypeID)))
						{
							button = entry.Background;
							break;
						}
						else if ((entry.Research != null) && (entry.Research.Equals(mResearch)))
						{
							button = entry.Background;
							break;
						}
					}
				}

				if (button != null)
				{
					mButtonHighlightName = "TutorialTrainingMonitor" + mNextButtonHighlightID.ToString();
					// The counter advances only when a tap is actually added.
					++mNextButtonHighlightID;
					FApp.HUD.PageGame.AddRepeatingTeachTap(mButtonHighlightName, button);
				}
			}
		}
		else
		{
			if (mButtonHighlightName != null)
			{
				FApp.HUD.PageGame.RemoveRepeatingTeachTap(mButtonHighlightName);
				mButtonHighlightName = null;
			}
		}
	}

	/// <summary>
	/// Targets the panel's own train button, and only while both the panel and the button are on
	/// stage. Otherwise it retries on later calls.
	/// </summary>
	protected void HighlightTrainButton2(bool show)
	{
		if ((FApp.HUD == null) || (FApp.HUD.PageGame == null))
		{
			return;
		}

		if (show)
		{
			if (mButtonHighlightName2 == null)
			{
				if ((FApp.HUD.PageGame.HeroSelectionPanel != null) && (FApp.HUD.PageGame.HeroSelectionPanel.OnStage))
				{
					FNode button = FApp.HUD.PageGame.HeroSelectionPanel.TrainButton;
					if ((button != null) && (button.OnStage))
					{
						mButtonHighlightName2 = "TutorialTrainingMonitor" + mNextButtonHighlightID.ToString();
						++mNextButtonHighlightID;
						FApp.HUD.PageGame.AddRepeatingTeachTap(mButtonHighlightName2, button);
					}
				}

			}
		}
		else
		{
			if (mButtonHighlightName2 != null)
			{
				FApp.HUD.PageGame.RemoveRepeatingTeachTap(mButtonHighlightName2);
				mButtonHighlightName2 = null;
			}
		}
	}

	/// <summary>
	/// Without a game page every position counts as on screen, so no off-screen arrow is created.
	/// </summary>
	protected bool IsPosOnScreen(Vector2 screenPos)
	{
		// only check against the screen when actually playing in game
		if (FApp.HUD.PageGame != null)
		{
			return FApp.HUD.PageGame.IsPosOnScreen(screenPos);
		}
			
		return true;
	}

	/// <summary>
	/// Searches only when mSquad is a dead building. It returns the first living squad of abstract
	/// type "Constructing" with the same trigger name, or null.
	/// </summary>
	protected FSquad FindConstructingBuilding()
	{
		FSquad constructingBuilding = null;

		// trap for constructing blocking target
		if (((mSquad != null) && (!mSquad.Alive) && (mSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))))
		{
			int types = FApp.ItemTypeManager.GetAbstractTypeID("Constructing");
			for(int i = 0; i < FApp.World.Squads.Count; ++i)
			{
				FSquad squad = FApp.World.Squads[i];
				if ((squad != null) && (squad.Alive) && (squad.TriggerName == mSquad.TriggerName) && 
					(squad.IsType(types)) )
				{
					constructingBuilding = squad;
					break;
				}
			}
		}


		return constructingBuilding;
	}
}
