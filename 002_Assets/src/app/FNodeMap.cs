/*
 * A map node that sorts its children by type as they are added. Territories become level buttons
 * keyed by level name, and level sprites, grid models and foreground grid sprites go into separate
 * lists. Territories named "Auto" take the key of the lowest campaign level that has no button
 * yet, and this index is recomputed after every territory is added. ItemType elements in the map
 * XML are turned into visuals and added through the same AddChild path. Refresh is hooked to the
 * meta-map page's refresh event and updates the level nodes and grid models.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FNodeMap : FDimNode
{
	/// <summary>
	/// Index of the first campaign level with no territory. It starts at 0 and is recomputed
	/// whenever a territory is added.
	/// </summary>
	protected int mLowestUnassignedLevelID;
	protected int mLowestUnassignedEpisodeID;

	public Dictionary <string, FMapTerritory> mLevelButtons;
	/// <summary>
	/// Territories and level sprites in the order they were added. GetPrevLevelButton depends on
	/// this order.
	/// </summary>
	protected List<FNode> mLevelNodes;
    protected List<FNode> mForegroundSpriteNodes;
	protected List<FNode> mGridModelNodes;

    #region Properties
	
	public Vector2 GridOriginOffset { get; set; }
    public Vector2 GridCellSize { get; set; }
    public Vector2 SpriteSize { get; set; }
    public float SortZIncrement { get; set; }
    public Vector2 LastLevelPathOffset { get; set; }
    public float LastLevelPathSortZ { get; set; }
	
	#endregion Properties 

    // ------------------------------------------------------------------------
    public FNodeMap()
    {
        mLevelButtons = new Dictionary<string, FMapTerritory>();
		mLevelNodes = new List<FNode>();
		mForegroundSpriteNodes = new List<FNode>(); 
		mGridModelNodes = new List<FNode>();
        FApp.HUD.PageMetaMap.RefreshEvent -= Refresh;
        FApp.HUD.PageMetaMap.RefreshEvent += Refresh;
        GridOriginOffset = new Vector2(0, 0);
        GridCellSize = new Vector2(50, 50);
        SpriteSize = new Vector2(265, 265);
        SortZIncrement = 10;
        LastLevelPathOffset = Vector2.zero;
        LastLevelPathSortZ = 0;
    }

    public int GetLowestUnassignedLevel()
    {
        // Returns the first level index that is null in the campaign or whose AlternateKey has no
        // button, or -1 when every level has one. For example, if levels 0 and 1 have territories,
        // the result is 1 after the first territory is added and 2 after the second.
        for (int i = 0; i < FApp.CampaignManager.NumberLevels; i++)
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(i);
            if (level == null)
            {
                return i;
            }

            FMapTerritory button = GetLevelButton(level.AlternateKey);
            if (button == null)
            {
                return i;
            }
        }
        return -1;
    }

    // ------------------------------------------------------------------------
    public override void AddChild(FNode node)
    {
        FMapTerritory territory = node as FMapTerritory;
        if (territory != null)
        {
            // An "Auto" territory with no unassigned level left is dropped completely. It is never
            // passed to base.AddChild.
            if (territory.LevelName == "Auto")
            {
                FCampaignLevel autoLevel = FApp.CampaignManager.GetLevel(mLowestUnassignedLevelID);
                if (autoLevel == null)
                {
                    return;
                }
                territory.LevelName = autoLevel.AlternateKey;
            }
            // Dictionary.Add throws if two territories use the same level name.
            mLevelButtons.Add(territory.LevelName, territory);
            mLevelNodes.Add(territory);
            mLowestUnassignedLevelID = this.GetLowestUnassignedLevel();

        }
		
		FMapLevelSprite levelSprite = node as FMapLevelSprite;
		if( levelSprite != null )
		{
			// The sprite takes the level that the next "Auto" territory would claim. The index is
			// not advanced here, so the next territory gets the same level.
			FCampaignLevel spriteLevel = FApp.CampaignManager.GetLevel(mLowestUnassignedLevelID);
            if (spriteLevel != null)
            {
                levelSprite.LevelName = spriteLevel.AlternateKey;
            }
			mLevelNodes.Add(levelSprite);
		}
		
		FMapLevelGridModel gridModel = node as FMapLevelGridModel;
		if(gridModel != null)
		{
			mGridModelNodes.Add(gridModel);
		}
		
		FMapLevelGridSprite gridSprite = node as FMapLevelGridSprite;
		if( gridSprite != null && gridSprite.ForegroundSprite )
		{
			mForegroundSpriteNodes.Add(gridSprite);
		}
		
        base.AddChild(node);
    }


	// ------------------------------------------------------------------------
	public FMapTerritory GetPrevLevelButton( FMapTerritory button ) 
	{
		// Because mLevelNodes also holds sprites, the result is null when the previous node is a
		// sprite, when the button is first, or when the button is not in the list (IndexOf gives
		// -1, so -2 fails the range check).
		int current = mLevelNodes.IndexOf( button );
		--current;
		if( current >= 0 && current < mLevelNodes.Count )
		{
			return mLevelNodes[ current ] as FMapTerritory;
		} 
		return null;
	}
	
	public FMapTerritory GetLevelButton(string levelName)
    {
        FMapTerritory button;
        if (mLevelButtons.TryGetValue(levelName, out button))
        {
            return button;
        }
        return null;
	}

	// Parse contents of xml element into this node
	// ------------------------------------------------------------------------
	protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
	{
        if (!base.ParseXmlAttributes(parent, xmlNode))
        {
            return false;
        }

        // OriginX and OriginY default to 0 when missing.
        var x = xmlNode.GetAttrib("OriginX", 0);
        var y = xmlNode.GetAttrib("OriginY", 0);
        
        GridOriginOffset = new Vector2(x, y);

		return true;
	}

	// ------------------------------------------------------------------------
    protected override bool ParseXmlElement(FNode parent, XmlElement element)
    {
        if (element.Name == "ItemType")
        {
            var type = element.GetAttrib("Type");

            var def = FApp.ItemTypeManager.GetDefaultType(type);
            if (def == null)
            {
                return false;
            }

            // The default item type creates the visual, then loads its own XML. Any failure makes
            // the element count as unparsed.
            FNode node = def.CreateVisual(null, FWorld.cDefaultTileSize);
            if (node == null)
            {
                return false;
            }

            var success = node.LoadXml(this, element);
            if (!success)
            {
                return false;
            }

            // This goes through the override above, so item visuals are sorted into the tracking
            // lists as well.
            AddChild(node);
            return true;
        }

        return base.ParseXmlElement(parent, element);
    }

	// ------------------------------------------------------------------------
    public override void Refresh()
    {
		// Continue to update the background no matter what...
		for( int i = 0; i < mLevelNodes.Count; ++i )
		{
			// Level nodes and grid models are refreshed on every refresh event, whatever the state
			// of the campaign.
			mLevelNodes[i].Refresh();
		}
        for( int i = 0; i < mGridModelNodes.Count; ++i )
        {
            mGridModelNodes[i].Refresh();
        }
            
		// Refresh the icons
        for (int i = 0; i < FApp.CampaignManager.NumberLevels; i++)
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(i);
            if(level == null)
            {
                continue;
            }

            FMapTerritory territory = null;
            mLevelButtons.TryGetValue(level.AlternateKey, out territory);
            if(territory == null)
            {
                continue;
            }
        }
    }

	// ------------------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

	// ------------------------------------------------------------------------
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }
}
