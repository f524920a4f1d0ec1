/*
 * Covers the parent FWorldMap with a rotated grid of copies of one sprite, configured from XML.
 * ParseXmlAttributes works out how many tiles fit across the map, builds them through
 * SetBackground, and anchors the node at the grid cell plus any offsets and the map origin. The
 * tile grid is built only on the first SetBackground call; later calls change nothing.
 */
using System.Xml;
using UnityEngine;


public class FWorldGridTiledSprite : FNode
{
    protected FNode mTopLevel;
    protected float mAngle;

    public FWorldGridTiledSprite()
        : base("WorldGridTiledSprite")
    {
    }

    public override float Width { get; set; }
    public override float Height { get; set; }

    /// <summary>
    /// The loops compare integers with float counts, so a fractional count rounds up. A count of
    /// 4.33 produces five columns.
    /// </summary>
    public void SetBackground(string background, float width, float height, Vector2 size)
    {
        if (mTopLevel == null)
        {
            mTopLevel = new FNode("WorldGridTiledSpriteTopLevel");
            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    FSprite sprite = new FSprite(background);
                    sprite.Width = width;
                    sprite.Height = height;
                    sprite.Position = new Vector2(width * i, height * j);
                    mTopLevel.AddChild(sprite);
                }
            }

            // mAngle must be parsed before this runs; ParseXmlAttributes reads it before calling
            // SetBackground.
            mTopLevel.Rotation = mAngle;
            AddChild(mTopLevel);
            
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool returnValue = base.ParseXmlAttributes(parent, xmlNode);
        if (returnValue == false)
        {
            return false;
        }

        FWorldMap map = parent as FWorldMap;
        if (map == null)
        {
            return false;
        }

        // grab our attributes
        string sprite = xmlNode.GetAttrib("Sprite");
        if (FUtil.Valid(sprite) == false)
        {
            return false;
        }
        if (sprite.Contains(".png") == false)
        {
            sprite += ".png";
        }

        // A zero tile size is rejected, which also keeps the tile-count divisions below from
        // dividing by zero.
        if (Width == 0 || Height == 0)
        {
            return false;
        }

        mAngle = xmlNode.GetAttrib("Angle", 0f);

        // The extra tile covers the remainder. For example, a map 1000 wide with 300-wide tiles
        // gives 3.33 + 1 = 4.33, which is five columns.
        float countX = (map.Width / Width) + 1f;
        float countY = (map.Height / Height) + 1f;
        Vector2 size = new Vector2(countX, countY);

        SetBackground(sprite, Width, Height, size);

        // This gives a fixed depth for the z sorting that FWorldMap turns on.
        sortZ = 100f;

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);

        //holdover from old system
        //allow ourselves to be offset by some amount
        float offsetX = xmlNode.GetAttrib("OffsetX", 0f);
        float offsetY = xmlNode.GetAttrib("OffsetY", 0f);

        Vector2 position = new Vector2((gridX * FWorld.cDefaultTileSize.x) + FWorld.cDefaultTileSize.x / 2 + offsetX, (gridY * FWorld.cDefaultTileSize.y) + FWorld.cDefaultTileSize.y / 2 + offsetY);
        position += map.GridOriginOffset;

        AddSimpleConstraintX(Width, null, Sides.Left, Sides.Center, position.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Middle, position.y);

        return true;
    }
}
