/*
 * Three map elements built from XML under an FNodeMap: a model showing an item type's visual with
 * an optional bouncing upgrade button, a single sprite, and a field of tiled sprites. Each
 * ParseXmlAttributes requires base parsing to succeed and the parent to be an FNodeMap. Each turns
 * grid coordinates GX and GY into a position using the map's cell size plus its origin offset,
 * then anchors the node with X and Y constraints. Width and Height are stored auto-properties,
 * read as they stand at parse time for sizing, tweens and tile counts. Refresh runs in each
 * constructor and again after parsing, once children exist.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine_Object = UnityEngine.Object;

public class FMapLevelGridModel : FNode
{
    protected FItemType mItemType;
    protected FNode mVisualNode;

	/// <summary>
	/// Created only during parsing, when an upgrade category is set and at least one upgrade is
	/// available and affordable. Later changes in availability do not add or remove it.
	/// </summary>
	protected FUIButton mUpgradeButton;
	protected string mUpgradeCategory = String.Empty;

    public FMapLevelGridModel() : base("MapLevelGridModel")
    {
        // Runs before parsing, when the button and visual are still null, so only the base Refresh
        // does anything.
        this.Refresh();
    }

    public override float Width
    {
        get;
        set;
    }

    public override float Height
    {
        get;
        set;
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool valid = base.ParseXmlAttributes(parent, xmlNode);
        if(!valid)
        {
            return false;
        }

        // Parsing fails unless this node is placed directly under an FNodeMap, since the grid size
        // and origin come from it.
        FNodeMap map = parent as FNodeMap;
        if(map == null)
        {
            return false;
        }

        string type = xmlNode.GetAttrib("ModelType");
        this.mItemType = FApp.ItemTypeManager.GetDefaultType(type);
        if(this.mItemType == null)
        {
            return false;
        }

        // Builds the visual at the default tile size; it then loads from the same XML element with
        // this node as parent, and its true result means success.
        this.mVisualNode = this.mItemType.CreateVisual(null, FWorld.cDefaultTileSize);

        if(this.mVisualNode == null)
        {
            return false;
        }

        bool error = this.mVisualNode.LoadXml(this, xmlNode);
        if(!error)
        {
            return false;
        }

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);

        // Example: GX 2, GY 1, cell size 64 by 64 and origin offset (10, 0) give the position
        // (138, 64).
        var position = new Vector2(gridX * map.GridCellSize.x, gridY * map.GridCellSize.y);
        position += map.GridOriginOffset;

		mUpgradeCategory = xmlNode.GetAttrib("UpgradeCategory", String.Empty);

		// is there an availabe upgrade?
		if(!String.IsNullOrEmpty(mUpgradeCategory) && FApp.UpgradeManager.GetAvailableAndAffordableUpgradeCount(FApp.PlayerData, mUpgradeCategory, true) > 0) {
			mUpgradeButton = new FUIButton("MMGMUpgradeButton");
			mUpgradeButton.SetBackground("MetaMapUpgrade.png", false);
			mUpgradeButton.HandleRelease += HandleUpgradePress;
			mUpgradeButton.AddSimpleConstraintX(40f, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Absolute);
			mUpgradeButton.AddSimpleConstraintY(66.25f, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 0, FNode.ScaleControls.Absolute);

            // Animates the button's y to Height times 1.2 and back over 0.9 seconds, ping-ponging
            // with no iteration limit. Refresh below kills it and starts a new one.
            var bouncing = new GoTween(this.mUpgradeButton, 0.9f, new GoTweenConfig()
								  .floatProp("y", this.Height * 1.2f, false)
								  .setIterations(-1, GoLoopType.PingPong)
								  .setEaseType(GoEaseType.SineInOut)
								 );
			
			Go.addTween(bouncing);

			AddChild(mUpgradeButton);
		}

        this.AddChild(this.mVisualNode);
        this.AddSimpleConstraintX(this.Width, null, FNode.Sides.Left, FNode.Sides.Right, position.x, FNode.ScaleControls.Absolute);
        this.AddSimpleConstraintY(this.Height, null, FNode.Sides.Bottom, FNode.Sides.Top, position.y, FNode.ScaleControls.Absolute);

		// Restarts the button tween and queues the idle animation now that the visual and button
		// exist.
		Refresh();

        return true;
    }

	public override void Refresh()
	{
		base.Refresh();

		if(mUpgradeButton != null) {
			// Killing first keeps repeated Refresh calls from stacking several bouncing tweens on
			// the button.
			mUpgradeButton.KillTweens(false);

			var bouncing = new GoTween(this.mUpgradeButton, 0.9f, new GoTweenConfig()
								  .floatProp("y", this.Height * 1.2f, false)
								  .setIterations(-1, GoLoopType.PingPong)
								  .setEaseType(GoEaseType.SineInOut)
								 );
			Go.addTween(bouncing);
		}

		if(this.mVisualNode != null)
        	this.mVisualNode.AddAction(new FNodeActionPlayAnimType( AnimTypes.Idle, 1.0f, true, null, true, false ));
	}

	/// <summary>
	/// Only plays the button sound; pressing has no other effect here.
	/// </summary>
	protected void HandleUpgradePress(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

}

public class FMapLevelGridSprite : FNode
{
    protected FSprite mBackground;

    public FMapLevelGridSprite() : base("MapLevelGridSprite")
    {
        this.ForegroundSprite = false;
        this.Refresh();
    }

    public override float Width
    {
        get;
        set;
    }

    public override float Height
    {
        get;
        set;
    }

    public bool ForegroundSprite
    {
        get;
        set;
    }

    /// <summary>
    /// The first call creates the sprite and adds it as a child. Later calls swap the image and
    /// resize the same sprite, so no second child is added.
    /// </summary>
    public void SetBackground(string background, float width, float height)
    {
        bool needsContainer = true;
        if(this.mBackground == null)
        {
            this.mBackground = new FSprite(background);
        }
        else
        {
            this.mBackground.SetSprite(background);
            needsContainer = false;
        }

        mBackground.Width = width;
        mBackground.Height = height;
        if(needsContainer)
        {
            this.AddChild(this.mBackground);
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool valid = base.ParseXmlAttributes(parent, xmlNode);
        if(!valid)
        {
            return false;
        }

        FNodeMap map = parent as FNodeMap;
        if(map == null)
        {
            return false;
        }

        string sprite = xmlNode.GetAttrib("Sprite");
        if(!sprite.Valid())
        {
            return false;
        }

        // ".png" is appended unless the name already contains it anywhere.
        if(!sprite.Contains(".png"))
        {
            sprite = sprite + ".png";
        }
        this.SetBackground(sprite, this.Width, this.Height);
        this.sortZ = 100f;

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);

        var position = new Vector2(gridX * map.GridCellSize.x, gridY * map.GridCellSize.y);
        position += map.GridOriginOffset;

        bool flipX = xmlNode.GetAttrib("FlipX", false);
        bool flipY = xmlNode.GetAttrib("FlipY", false);
        if(flipX)
        {
            // Negating the scale mirrors the sprite; parsing the same node twice would flip it
            // back.
            this.mScaleX *= -1f;
        }
        if(flipY)
        {
            this.mScaleY *= -1f;
        } 

        // Ties left and bottom sides to the grid position, unlike the model and tiled sprite,
        // which pair Left with Right and Bottom with Top.
        this.AddSimpleConstraintX(this.Width, null, FNode.Sides.Left, FNode.Sides.Left, position.x, FNode.ScaleControls.Absolute);
        this.AddSimpleConstraintY(this.Height, null, FNode.Sides.Bottom, FNode.Sides.Bottom, position.y, FNode.ScaleControls.Absolute);

        this.ForegroundSprite = xmlNode.GetAttrib("ForegroundSprite", false); //For map bridge type things
        this.Refresh();

        return true;
    }
}

public class FMapLevelGridTiledSprite : FNode
{
    /// <summary>
    /// Holds every tile, so the whole field is rotated by Angle as one node.
    /// </summary>
    protected FNode mTopLevel;
    protected float mAngle;

    public FMapLevelGridTiledSprite() : base("MapLevelGridTiledSprite")
    {
        this.Refresh();
    }

    /// <summary>
    /// The setter only stores the value; it takes effect when tiles are next built, after
    /// ClearBackground and SetBackground.
    /// </summary>
    public float Angle
    {
        get
        {
            return this.mAngle;
        }
        set
        {
            this.mAngle = value;
        }
    }

    public override float Width
    {
        get;
        set;
    }

    public override float Height
    {
        get;
        set;
    }

    //Allow draw unoptimized
    public override bool CanCull()
    {
        return false;
    }

    /// <summary>
    /// Removing the container lets the next SetBackground build the tiles again.
    /// </summary>
    public void ClearBackground()
    {
        if(this.mTopLevel != null)
        {
            this.RemoveChild(this.mTopLevel);
            this.mTopLevel = null;
        }
    }

    /// <summary>
    /// Does nothing if tiles already exist. Fractional counts round up through the loop test; for
    /// example, size.x 5.3 gives columns 0 to 5, placed at width times i from the container's
    /// origin.
    /// </summary>
    public void SetBackground(string background, float width, float height, Vector2 size)
    {
        if(this.mTopLevel == null)
        {
            mTopLevel = new FNode("MapLevelGridTiledSpriteTopLevel");
            for(int i = 0; i < size.x; i++)
            {
                for(int j = 0; j < size.y; j++)
                {
                    FSprite sprite = new FSprite(background);
                    sprite.Width = width;
                    sprite.Height = height;
                    sprite.Position = new Vector2(width * i, height * j);
                    mTopLevel.AddChild(sprite);
                }
            }
            mTopLevel.Rotation = mAngle;
            this.AddChild(mTopLevel);
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool valid = base.ParseXmlAttributes(parent, xmlNode);
        if(!valid)
        {
            return false;
        }

        var map = parent as FNodeMap;
        if(map == null)
        {
            return false;
        }

        string sprite = xmlNode.GetAttrib("Sprite");
        if(!sprite.Valid())
        {
            return false;
        }

        if(!sprite.Contains(".png"))
        {
            sprite = sprite + ".png";
        }

        // Rejecting a zero size prevents division by zero in the tile counts below.
        if(this.Width == 0 || this.Height == 0)
        {
            return false;
        }

        this.mAngle = xmlNode.GetAttrib("Angle", 0f);

        // Example: a map 1000 wide with tiles 300 wide gives 5.33, which SetBackground turns into
        // 6 columns.
        float tiles_x = map.Width/this.Width + 2; //we always seem to lose one in there somehow..
        float tiles_y = map.Height/this.Height + 2;

        Vector2 tile_size = new Vector2(tiles_x, tiles_y);    

        this.SetBackground(sprite, this.Width, this.Height, tile_size);
        this.sortZ = 100f;

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);
        float offsetX = xmlNode.GetAttrib("OffsetX", 0f);
        float offsetY = xmlNode.GetAttrib("OffsetY", 0f);
        // Offsets are added in pixels after grid scaling, before the map origin offset.
        var position = new Vector2(gridX * map.GridCellSize.x + offsetX, gridY * map.GridCellSize.y + offsetY);
        position += map.GridOriginOffset;


        this.AddSimpleConstraintX(this.Width, null, FNode.Sides.Left, FNode.Sides.Right, position.x, FNode.ScaleControls.Absolute);
        this.AddSimpleConstraintY(this.Height, null, FNode.Sides.Bottom, FNode.Sides.Top, position.y, FNode.ScaleControls.Absolute);

        this.Refresh();

        return true;
    }
}
