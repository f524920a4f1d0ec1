/*
 * Builds a tappable card for a scripted tutorial opponent and launches the fight against it. The
 * constructor sets the opponent's XP, win loot and town from the tutorial level, and Init then
 * lays out a portrait, a level badge, the name and one icon per loot entry on a background button.
 * Tapping the background calls HandlePlayButton, which looks up the campaign level by TownName,
 * stores it in mLevelToStart and pushes the loading page. When the loading transition completes,
 * OnLoadPageFinished waits one frame, closes the pre-game page and calls StartLevel, which either
 * shows the level's comic or starts the level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valleza.Server;
using UnityEngine;

//This is used for seting up the interactive tutorial in FVP. Fights fake CPUs.
public class FFakeOpponent : FNode
{
	protected FUIButton				mBackground;
	protected FSprite				mOpponentPic;
	protected FLabel				mOpponentName;
	protected FUIButton				mPlayButton;
	
	protected FCampaignLevel		mLevelToStart;
	protected FUIVisualText			mPlayerLevel;
	protected FLabel				mRewards;
	protected FUIVisualText			mReward1;
	protected FUIVisualText			mReward2;
	
	public string FakeName = "";
	public int FakeXP = 245;
	public int FVPLevel = 1;
	public string TownName = "Town021";

	public Dictionary<string, int> WinLoot = new Dictionary<string, int>();

	static protected float cPicSize = 100;
	static protected float cLevelSize = 48;
	static protected float cNamePtSize = 28;
	
	/// <summary>
	/// Picks a town from a candidate array by level: levels 2 and 5 take the second entry, 3 and 6
	/// take the third, and anything else takes the first. A level whose slot lies past the array's
	/// end falls through to the first entry, and a null or empty array keeps "Town021".
	/// </summary>
	public static string FVPLevelToTownName(int fvpLevel)
	{
		string name = "Town021";
		
		string[] townMaybeArray = null;
		int townMaybeArrayLength = 0;
		if (null != townMaybeArray)
		{
			townMaybeArrayLength = townMaybeArray.Length;
		}
		
		if ( ( fvpLevel == 2 || fvpLevel == 5 ) && (townMaybeArrayLength >= 2))
		{
			name = townMaybeArray[1];
		}
		else if ( ( fvpLevel == 3 || fvpLevel == 6) && (townMaybeArrayLength >= 3))
		{
			name = townMaybeArray[2];
		}
		else if (townMaybeArrayLength >= 1)
		{
			name = townMaybeArray[0];
		}
		
		return name;
		
	}

	/// <summary>
	/// XP and loot depend on the tutorial level. Level 2 gives 325 XP, 240 gold and 22 gems, and
	/// levels 3 to 5 share 500 XP, 550 gold and 48 gems. Any other level, including 1 and 6, gets
	/// 245 XP, 100 gold and 16 gems. WinLoot starts empty here, so Add never meets a duplicate key.
	/// </summary>
	public FFakeOpponent(string name, int tFVPLevel)
	{
		FakeName = name;
		FVPLevel = tFVPLevel;

		TownName = FVPLevelToTownName(tFVPLevel);
		
		
		if(FVPLevel == 2)
		{
			FakeXP = 325;
			WinLoot.Add("Resource.Gold", 240);
			WinLoot.Add("Resource.Gems", 22);
		}
		else if(FVPLevel == 3)
		{
			FakeXP = 500;
			WinLoot.Add("Resource.Gold", 550);
			WinLoot.Add("Resource.Gems", 48);
		}
		else if(FVPLevel == 4)
		{
			FakeXP = 500;
			WinLoot.Add("Resource.Gold", 550);
			WinLoot.Add("Resource.Gems", 48);
		}
		else if(FVPLevel == 5)
		{
			FakeXP = 500;
			WinLoot.Add("Resource.Gold", 550);
			WinLoot.Add("Resource.Gems", 48);
		}
		else
		{
			FakeXP = 245;
			WinLoot.Add("Resource.Gold", 100);
			WinLoot.Add("Resource.Gems", 16);
		}
			
		
	}

	/// <summary>
	/// Creates each child only once, behind null checks, but re-adds its layout constraints and
	/// re-parents it on every call. It must run after the constructor, because the badge and reward
	/// icons read FakeXP and WinLoot.
	/// </summary>
	public void Init()
	{
		Vector2 buttonSize = new Vector2(170, 300);
		
		//  Add background
		if(mBackground == null)
		{
			mBackground = new FUIButton("BackroundButton");
			mBackground.SetBackground("BGTrans.png");
			// Removing the handler before adding it keeps exactly one subscription. The whole
			// background acts as the play trigger.
			mBackground.HandleRelease -= HandlePlayButton;
			mBackground.HandleRelease += HandlePlayButton;
		}
		mBackground.AddSimpleConstraintX(buttonSize.x, null, Sides.CENTER_X, Sides.CENTER_X);
		mBackground.AddSimpleConstraintY(buttonSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, -20);
		AddChild(mBackground);
		
		if(mOpponentPic == null)
		{
			mOpponentPic = new FSprite("OpponentPic", "ButtonInternalFacebook.png");
		}
		mOpponentPic.AddSimpleConstraintX(cPicSize, null, Sides.CENTER_X, Sides.CENTER_X);
		mOpponentPic.AddSimpleConstraintY(cPicSize, null, Sides.TOP, Sides.TOP, -20);
		mBackground.AddChild(mOpponentPic);
			
		// add portate icon
		int xp = FakeXP;
		// The badge icon is chosen from the player level that FakeXP maps to.
		int playerLevel = FApp.PlayerData.GetPlayerLevel(xp);
		if(mPlayerLevel == null)
		{
			mPlayerLevel = new FUIVisualText("LevelIndicator");
			
			mPlayerLevel.SetBackground(FApp.HUD.GetCastleLevelIcon(playerLevel, false));
			mPlayerLevel.SetTextColor(Color.white);
			mPlayerLevel.JustifyText(cLevelSize, cLevelSize, Sides.CENTER_X, Sides.CENTER_X, -1, Sides.CENTER_Y, Sides.CENTER_Y, 0);
		}
		mPlayerLevel.AddSimpleConstraintX(cLevelSize, mOpponentPic, Sides.LEFT, Sides.CENTER_X, 10);
		mPlayerLevel.AddSimpleConstraintY(cLevelSize, mOpponentPic, Sides.TOP, Sides.CENTER_Y, -15);
		mBackground.AddChild(mPlayerLevel);

		// add player name
		if(mOpponentName == null)
		{
			string userName = FakeName;
			if(string.IsNullOrEmpty(userName))
				userName = FLoc.GetString("Anonymous");
			mOpponentName = new FLabel(FHUD.DefaultStrokeFontStyle, userName, cNamePtSize);
		}
		mOpponentName.AddSimpleConstraintX(buttonSize.x, null, Sides.CENTER_X, Sides.CENTER_X);
		mOpponentName.AddSimpleConstraintY(cNamePtSize + 10, mOpponentPic, Sides.BOTTOM, Sides.TOP, 0);
		mBackground.AddChild(mOpponentName);
		
		//	Rewards
		float mheight = 50;
		if(mRewards == null)
		{
			mRewards = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Rewards"), 24);
			mRewards.Justify(Sides.LEFT, Sides.BOTTOM);
		}
		mRewards.AddSimpleConstraintX(buttonSize.x - 20, null, Sides.LEFT, Sides.RIGHT, -100);
		mRewards.AddSimpleConstraintY(mheight, mOpponentPic, Sides.TOP, Sides.TOP, 0);
		mBackground.AddChild(mRewards);
		
		// Each reward icon is anchored below the previous node, starting from the Rewards label,
		// so the icons stack in WinLoot's enumeration order.
		FNode prev = mRewards;
		
		float btnSize = 36;
		
		Dictionary<string, int> loot = WinLoot;
		foreach(KeyValuePair<string, int> kvp in loot)
		{
			FUIVisualText rewardButton = new FUIVisualText("Reward");
			string rewardType = kvp.Key;
			int amount = kvp.Value;
			string icon = null;
			
			// Keys have the form "Category.Name". For example, "Resource.Gold" splits into
			// Resource and Gold, and Gold is passed to the icon lookup. A key of any other shape,
			// or one with no icon, is skipped without moving prev.
			string[] tokens = rewardType.Split('.');
			if(tokens.Length == 2 && tokens[0] == "Resource")
			{
				icon = FApp.ResourceManager.GetResourceIcon(tokens[1]);
			}
			
			if(icon == null)
				continue;
				
			rewardButton.SetBackground(icon);
			rewardButton.SetText(amount.ToString(), FHUD.DefaultFontStyle, btnSize);
			rewardButton.SetTextColor(Color.white);
			
			rewardButton.JustifyText(buttonSize.x, btnSize, Sides.RIGHT, Sides.LEFT, 5, Sides.CENTER_Y, Sides.CENTER_Y, 0);
			rewardButton.AddSimpleConstraintX(mheight, prev, Sides.LEFT, Sides.LEFT, 10);
			rewardButton.AddSimpleConstraintY(mheight, prev, Sides.BOTTOM, Sides.TOP, -5);

			mBackground.AddChild(rewardButton);
			prev = rewardButton;
		}
		
		// Add Play button
		if(mPlayButton == null)
		{
			mPlayButton = new FUIButton("PlayButton");
		
			mPlayButton.SetBackground(FHUD.DefaultButton1BGImage, true);
			mPlayButton.HandleRelease -= HandlePlayButton;
			mPlayButton.HandleRelease += HandlePlayButton;
			mPlayButton.SetText(FLoc.GetString("PlayButton"), FHUD.DefaultFontStyle, btnSize, 14);
		}
		mPlayButton.AddSimpleConstraintX(250, null, Sides.CENTER_X, Sides.CENTER_X);
		mPlayButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.BOTTOM, Sides.BOTTOM, 10);
		mBackground.AddChild(mPlayButton);
		// The play button is built and laid out but hidden, so taps reach HandlePlayButton through
		// the background instead.
		mPlayButton.Visible = false;
	}
	
	/// <summary>
	/// If TownName names no campaign level, this returns silently without even playing the click
	/// sound. mLevelToStart must be set here, before the loading page finishes, because StartLevel
	/// reads it.
	/// </summary>
	public void HandlePlayButton(FUIButton button, FTouch touch)
	{
		// get level by town name
		FCampaignLevel level = FApp.CampaignManager.GetLevel(TownName);
		if(level == null)
			return;
		FApp.SoundManager.PlaySoundSet("UIButton");
		mLevelToStart = level;
		
		// Show the loading screen as we start up
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;
		FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinished;
		FApp.HUD.PushPage(FApp.HUD.PageLoading);
	}
	
	/// <summary>
	/// Unsubscribing first keeps later transitions of the shared loading page from running this
	/// launch again.
	/// </summary>
	protected void OnLoadPageFinished()
	{
		// Remove the listener
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;

		// Transition out the pages in 1 frame: it allows the first screen to finish loading.
		FNodeActionSequence sequence = new FNodeActionSequence(
		new FNodeActionDelayFrame(1),
		new FNodeActionCallMethod(delegate() { FApp.HUD.PageFVPPreGame.TransitionOut(); }, true),
		new FNodeActionCallMethod(delegate() { StartLevel(); }, true));
		
		AddAction(sequence);
		
	}
	
	protected void StartLevel()
	{
		// Save the current level in case we quit out of the game.
		FApp.PlayerData.BoatFVPLevel = FApp.HUD.PageFVPPreGame.LevelName;

		// A level with a comic file hands itself to the comic page instead of starting here.
		if (!string.IsNullOrEmpty(mLevelToStart.ComicFile))
		{
			FApp.HUD.PageComic.SetCampaignLevel(mLevelToStart);
			FApp.HUD.PushPage(FApp.HUD.PageComic);
		}
		else
		{
			// Meta map updates are paused while the start is attempted. On success, the pre-game
			// page is pushed beneath the meta map, which then transitions out to reveal it.
			FApp.HUD.PageMetaMap.AllowUpdates = false;
			bool success = FApp.StartLevel(mLevelToStart, FWorld.MapSubtype.FVP);
			if (success)
			{
				FApp.HUD.PushPageUnder(FApp.HUD.PagePreGame, FApp.HUD.PageMetaMap);
				FApp.HUD.PageMetaMap.TransitionOut();
			}
			else
			{
				// Re-enable this if it failed.
				FApp.HUD.PageMetaMap.AllowUpdates = true;
			}
		}
	}
}
