/*
 * Lays out a battle card for a real candidate opponent and launches the fight against them. Init
 * stacks a title, the level's visible name, a castle-level badge showing the opponent's user name,
 * and a rewards panel whose tiles run left to right. Opponent exposes the candidate passed to the
 * constructor. HandlePlayButton, OnLoadPageFinished and StartLevel follow the same sequence as the
 * tutorial card: loading page, a one-frame delay, then comic or start. Here the level comes from
 * the candidate, and the candidate is stored as FServer.Game.SelectedOpponent before starting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valleza.Server;
using Valleza.Server.Data;
using UnityEngine;

//Fights people you've competed against.
public class FOpponent : FNode
{
	protected FSlicedSprite			mBackground;
	protected FSprite				mOpponentPic;
	protected FLabel				mOpponentName;
	protected FUIButton				mPlayButton;
	
	protected FCampaignLevel		mLevelToStart;
	protected FUIIconAndTextButton	mPlayerLevel;
	protected FLabel				mRewards;
	protected FUIVisualText			mReward1;
	protected FUIVisualText			mReward2;
	
	protected FCandidateOpponent	mOpponent;
	
	public FCandidateOpponent Opponent
	{
		get
		{	return mOpponent;	}
	}

	static protected float cPicSize = 100;
	static protected float cLevelSize = 48;
	static protected float cNamePtSize = 28;

	public FOpponent(FCandidateOpponent opponent)
	{
		mOpponent = opponent;
	}

	/// <summary>
	/// size.y sets the height of the rewards panel, while its width comes from the parent's left
	/// and right edges. Init reads mOpponent, so the constructor must have been given a candidate.
	/// </summary>
	public void Init(Vector2 size)
	{
        // Battleground
        FLabel label = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Battleground"), 48);
        label.AddConstraint(Sides.LEFT, null, Sides.LEFT);
        label.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
        label.AddSimpleConstraintY(44, null, Sides.TOP, Sides.TOP, 0);
		
		AddChild(label);
		
		//  Add name of combat
		
		FCampaignLevel level = FApp.CampaignManager.GetLevel(mOpponent.Level);
		FLabel combatName = new FLabel(FHUD.DefaultFontStyle, level.VisibleName(FWorld.MapSubtype.FVP), 24);
		combatName.AddConstraint(Sides.LEFT, null, Sides.LEFT);
		combatName.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
		combatName.AddSimpleConstraintY(34, label, Sides.BOTTOM, Sides.TOP, -5);

		AddChild(combatName);
		
		float pad = 8;
		//  Add level
		int playerLevel = FApp.PlayerData.GetCandidateOpponentCastleLevel(mOpponent);
		if(mPlayerLevel == null)
		{
			mPlayerLevel = new FUIIconAndTextButton("LevelIndicator");
		
			string userName = mOpponent.Player.UserName;
			if(string.IsNullOrEmpty(userName))
				userName = FLoc.GetString("Anonymous");
				
			mPlayerLevel.AddIconAndLabel(FApp.HUD.GetCastleLevelIcon(playerLevel, false), userName, 64, FHUD.DefaultFontStyle, 24, 0, 0);
			mPlayerLevel.JustifyLabel(Sides.LEFT, Sides.CENTER_Y);
		
			mPlayerLevel.Collider.Enabled = false;
		}
		// The badge width fits its content: the label's text width plus the 8 pad plus the
		// 64-point icon. For example, text 100 wide gives a width of 172. This is computed outside
		// the null check, so repeated calls reuse the existing label.
		float width = mPlayerLevel.ButtonLabel.TextWidth + pad + 64;
		mPlayerLevel.AddSimpleConstraintX(width, combatName, Sides.CENTER_X, Sides.CENTER_X);
		mPlayerLevel.AddSimpleConstraintY(64, combatName, Sides.BOTTOM, Sides.TOP, -5);
			
		AddChild(mPlayerLevel);
				
		//  Rewards
		if(mBackground == null)
		{
			mBackground = new FSlicedSprite("BackroundButton", "BGTrans.png");	
		}
		mBackground.AddConstraint(Sides.LEFT, null, Sides.LEFT);
		mBackground.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
		// The panel hangs 10 points below the badge and takes the height passed in as size.
		mBackground.AddSimpleConstraintY(size.y, mPlayerLevel, Sides.BOTTOM, Sides.TOP, -10);

		AddChild(mBackground);
		
		FLabel rewardLabel = new FLabel(FHUD.DefaultStrokeTitleFontStyle, "Rewards", 40);
		rewardLabel.AddConstraint(Sides.LEFT, null, Sides.LEFT);
		rewardLabel.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
		rewardLabel.AddSimpleConstraintY(50, mBackground, Sides.TOP, Sides.TOP, -10);
		mBackground.AddChild(rewardLabel);
		
		// Add Image Container
		FNode rewardContainer = new FNode("rewardsContainer");
		rewardContainer.AddSimpleConstraintY(200, rewardLabel, Sides.BOTTOM, Sides.TOP, -5);
		mBackground.AddChild(rewardContainer);
		
		// Add Icons
		float startPad = 110;
		float middlePad = 60;
		float total = startPad;
		
		float iconPad = 50;
		
		// The first tile is fixed: a castle portrait with a medal reading "3". It does not come
		// from WinLoot.
		FSprite prevReward = new FSprite("rewardSprite", "CastlePortrait.png");
		prevReward.AddSimpleConstraintX(startPad, rewardContainer, Sides.LEFT, Sides.LEFT, 0);
		prevReward.AddSimpleConstraintY(startPad, rewardContainer, Sides.TOP, Sides.TOP, 0);
		rewardContainer.AddChild(prevReward);
		
		FUIIconAndTextButton xpReward = new FUIIconAndTextButton("Medal");
		
		xpReward.AddIconAndLabel("HeroXP000.png", "3", iconPad, FHUD.DefaultFontStyle, 24, 0, 0);
		xpReward.JustifyLabel(Sides.LEFT, Sides.CENTER_Y);
		xpReward.Collider.Enabled = false;
		
		xpReward.AddSimpleConstraintX(startPad, prevReward, Sides.CENTER_X, Sides.CENTER_X);
		xpReward.AddSimpleConstraintY(75, prevReward, Sides.BOTTOM, Sides.TOP, -10);
		// The width is recalculated from the label's text width once the text is set, then applied
		// as a second X constraint.
		width = xpReward.ButtonLabel.TextWidth + pad + iconPad;
		
		xpReward.AddSimpleConstraintX(width, prevReward, Sides.CENTER_X, Sides.CENTER_X);
		
		prevReward.AddChild(xpReward);
		
		FNode prev = prevReward;
		
		// This local mRewards hides the field of the same name for the rest of Init.
		Dictionary<string, int> mRewards = mOpponent.WinLoot;
		foreach(KeyValuePair<string, int> kvp in mRewards)
		{
			string rewardType = kvp.Key;
			int amount = kvp.Value;
			string icon = null;
			
			// A Resource key adds a gold-mine tile with the resource icon and amount. A Recipe key
			// adds a barracks tile with a recipe display and its name. Each new tile is placed 60
			// to the right of prev.
			string[] tokens = rewardType.Split('.');
			if(tokens.Length == 2 && tokens[0] == "Resource")
			{
				prevReward = new FSprite("rewardSprite", "GoldMinePortrait.png");
				prevReward.AddSimpleConstraintX(startPad, prev, Sides.RIGHT, Sides.LEFT, middlePad);
				prevReward.AddSimpleConstraintY(startPad, prev, Sides.TOP, Sides.TOP, 0);
				rewardContainer.AddChild(prevReward);
				
				icon = FApp.ResourceManager.GetResourceIcon(tokens[1]);
				FUIIconAndTextButton button = new FUIIconAndTextButton("Reward");
				
				button.AddIconAndLabel(icon, amount.ToString(), iconPad, FHUD.DefaultFontStyle, 24, 0, 0);
				button.JustifyLabel(Sides.LEFT, Sides.CENTER_Y);
				button.Collider.Enabled = false;
				
				width = button.ButtonLabel.TextWidth + pad + iconPad;
		
				button.AddSimpleConstraintX(width, prevReward, Sides.CENTER_X, Sides.CENTER_X);
				button.AddSimpleConstraintY(75, prevReward, Sides.BOTTOM, Sides.TOP, -10);
				prevReward.AddChild(button);
			}
			else if (tokens.Length == 2 && tokens[0] == "Recipe")
			{
				FRecipe recipe = FApp.RecipeManager.GetRecipe(tokens[1]);
				// An unknown recipe leaves icon null, so no tile is added and the entry is skipped
				// below.
				if (recipe != null)
				{
					prevReward = new FSprite("rewardSprite", "BarracksPortrait.png");
					prevReward.AddSimpleConstraintX(startPad, prev, Sides.RIGHT, Sides.LEFT, middlePad);
					prevReward.AddSimpleConstraintY(startPad, prev, Sides.TOP, Sides.TOP, 0);
					rewardContainer.AddChild(prevReward);
					
					icon = recipe.Icon;
					FRecipeDisplay button = new FRecipeDisplay();
					UnityEngine.Vector2 buttonSize = new Vector2(60, 60);
					button.BorderSize = buttonSize;
					// The icon is drawn at 45 × 45, three quarters of the 60-point border.
					button.IconSize = new Vector2(buttonSize.x*0.75f, buttonSize.x*0.75f);
					
					button.Initialize(recipe.Name, null, false);
					button.SetText("");
					button.Icon.Collider.Enabled = false;
					
					button.AddSimpleConstraintX(buttonSize.x, null, Sides.CENTER_X, Sides.CENTER_X);
					button.AddSimpleConstraintY(buttonSize.y, prevReward, Sides.BOTTOM, Sides.TOP, -10);
					prevReward.AddChild(button);
					
					FLabel recipeLabel = new FLabel("recipeLabel", FHUD.DefaultFontStyle, recipe.DisplayName, 20);
					recipeLabel.AddConstraint(Sides.LEFT, null, Sides.LEFT);
					recipeLabel.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
					recipeLabel.AddSimpleConstraintY(45, button, Sides.BOTTOM, Sides.TOP, 0);
					recipeLabel.ClipAndWrap(true);
					prevReward.AddChild(recipeLabel);
				}
			}
			
			// An entry with neither prefix also leaves icon null. As a result, prev and total
			// advance only for rewards that got a tile.
			if(icon == null)
				continue;
				
			prev = prevReward;
			total += startPad + middlePad;
		}
		
		// The container is centred using the accumulated row width.
		rewardContainer.AddSimpleConstraintX(total, null, Sides.CENTER_X, Sides.CENTER_X);
	}
	
	/// <summary>
	/// This returns without any sound or page change if there is no candidate or its level is not
	/// found. Otherwise it stores the level for StartLevel.
	/// </summary>
	public void HandlePlayButton(FUIButton button, FTouch touch)
	{
		if (mOpponent == null)
		{	return;	}
		
		FCampaignLevel level = FApp.CampaignManager.GetLevel(mOpponent.Level);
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
	/// Unsubscribing first keeps later transitions of the shared loading page from starting this
	/// fight again.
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
		
		// The opponent is set before branching, so it is recorded whether the comic or the level
		// comes next.
		FServer.Game.SelectedOpponent = mOpponent;

		if (!string.IsNullOrEmpty(mLevelToStart.ComicFile))
		{
			FApp.HUD.PageComic.SetCampaignLevel(mLevelToStart);
			FApp.HUD.PushPage(FApp.HUD.PageComic);
		}
		else
		{
			// Meta map updates are paused during the attempt and turned back on only if the start
			// fails.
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
