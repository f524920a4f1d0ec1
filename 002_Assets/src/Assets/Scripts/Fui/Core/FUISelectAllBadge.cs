/*
 * Shows a badge button that selects every squad of one item type owned by the controlling player.
 * Initialize stores the type name and builds the button once. While on stage the node calls Sync
 * every frame; Sync refreshes the squad list through GetItems and greys the badge when the player
 * has none. A single tap selects all those squads. A second tap within the player's double-tap
 * timeout centres the camera on the first of them that is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//------------------------------------------------------------------------------
// Public Class FUISelectAllBadge : FNode
//------------------------------------------------------------------------------
public class FUISelectAllBadge : FNode
{
	//----------------------------------
	// Protected Private Fields
	//----------------------------------
	protected bool mInitialized    = false;
	
	public static Vector2 cEdgeMargin     = new Vector2(-2f, 2f);
	
	public static Vector2 cSize       = new Vector2(80f, 80f);
	public static Vector2 cButtonSize = new Vector2(80f, 80f);
	
	public static Vector2 cButtonIconSize = new Vector2(64f, 64f);
	
	protected FUIVisualText mButton;
	
	protected string mItemTypeName = string.Empty;
	
	/// <summary>
	/// Time of the last release; starting at -1 makes the first release's gap Time.time plus one.
	/// </summary>
	protected float mTapTime  = -1f;
	
	/// <summary>
	/// Filled by GetItems; the IDs are kept alongside so a double tap can look each squad up again
	/// through the world.
	/// </summary>
	protected List<FSquad> mSquads               = new List<FSquad>();
	protected List<int> mSquadIDs = new List<int>();
	
	//----------------------------------
	// Public Getters/Setters
	//----------------------------------
	public string ItemTypeName
	{
		get { return mItemTypeName; }
	}

	//----------------------------------
	// Constructor / Destructor
	//----------------------------------
	public FUISelectAllBadge() : base("UISelectAllBadge")
	{
	}
	
	//----------------------------------
	// Public Methods
	//----------------------------------
	public void Initialize(string it, string background, string foreground)
	{
		// Marked initialized before the name check, so Layout still runs when the type name is
		// rejected and no button is built.
		mInitialized = true;
		
		if(!FUtil.Valid(it))
		{
			return;
		}
		
		mItemTypeName = it;
		
		//----------------------------------
		// Button
		//----------------------------------
		if(mButton == null)
		{
			// The button is created only on the first call; removing the handler before adding it
			// keeps it from being attached twice.
			mButton = new FUIVisualText("UIItemTypeBadgeButton");
			mButton.AddCollider();
			mButton.SetBackground(background);
			
			mButton.SetForegroundSprite(foreground);
			mButton.SetForegroundSpriteSize(cButtonIconSize.x, cButtonIconSize.y, 
											FNode.Sides.Center, FNode.Sides.Center,
											FNode.Sides.Middle, FNode.Sides.Middle);
			
			mButton.HandleRelease -= HandleRelease;
			mButton.HandleRelease += HandleRelease;
			
			mButton.SetForegroundSprite2("BorderGold2.png");
			mButton.SetForegroundSprite2Size(cButtonSize, 
											 FNode.Sides.Center, FNode.Sides.Center,
											 FNode.Sides.Middle, FNode.Sides.Middle);
		}
		AddChild(mButton);
		
		Layout();
		HandleResize();
	}
	
	//----------------------------------
	public bool Layout()
	{
		if(!mInitialized)
		{
			return false;
		}
		
		if(mButton != null)
		{
			mButton.AddSimpleConstraint(cButtonSize);
		}
		
		return true;
	}
	
	protected void HandleRelease(FUIVisualText button, FTouch touch)
	{
		//
		// Abort is not valid
		//
		if(FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return;
		}
		
		// A release counts as a double tap when it comes within the player's DoubleTapTimeout of
		// the previous release; the stored time is updated either way.
		bool doubleTap = false;
		float deltaTapTime = Time.time - mTapTime;
		
		if(deltaTapTime <= FApp.PlayerData.DoubleTapTimeout)
		{
			doubleTap = true;
		}
		
		mTapTime = Time.time;
		
		if(doubleTap)
		{
			// Uses the IDs gathered by the last GetItems, from Sync or an earlier tap, without
			// refreshing them. It centres on the first squad still found and selected, and plays
			// the button sound even if none is.
			if(mSquadIDs.Count <= 0)
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
				return;
			}
			
			for(int i = 0; i < mSquadIDs.Count; i++)
			{
				FSquad squad = FApp.World.GetSquadByID(mSquadIDs[i]);
				
				if(squad != null && squad.Selected)
				{
					FApp.World.CenterCameraOnSquad(squad);
					break;
				}
			}
			
			FApp.SoundManager.PlaySoundSet("UIButton");
			
		} //------- Double Tap -----------------
		else
		{
			// Refreshes the squad list, then selects all of them; the fail sound plays when there
			// are none.
			GetItems();
			
			if(mSquads.Count <= 0)
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
				return;
			}
			
			FApp.World.SelectSquads(mSquads, true);
		}
	}
	
	//----------------------------------
	public void Sync()
	{
		if(!FUtil.Valid(mItemTypeName))
		{
			return;
		}
		
		//
		// Abort is not valid
		//
		if(FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return;
		}
		
		if(mButton == null)
		{
			return;
		}
		
		//----------------------------------
		// Desatururate if we don't have any
		//----------------------------------
		int count = GetItems();
		
		// The badge is grey when the player has no squads of this type and white otherwise; since
		// this runs every frame, the cached IDs stay current.
		if(count <= 0)
		{
			Color = Color.gray;
		}
		else
		{
			Color = Color.white;
		}
	}
	
	//----------------------------------
	// FNode
	//----------------------------------
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;
		
		Sync();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
	}
	
	//----------------------------------
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		Sync();
	}
	
	//----------------------------------
	// Protected Methods
	//----------------------------------
	protected int GetItems()
	{
		// With no world or controlling player it returns 0 and leaves the cached lists untouched.
		if(FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return 0;
		}
		
		mSquads.Clear();
		mSquadIDs.Clear();
		
		// GetSquads fills mSquads and its return value is what this method returns; the IDs are
		// then copied from the filled list.
		int count = FApp.World.ControlPlayer.GetSquads(mItemTypeName, false, mSquads);
		
		for(int i = 0; i < mSquads.Count; i++)
		{
			mSquadIDs.Add(mSquads[i].ID);
		}
		
		return count;
	}
	
} // End of file
