/*
 * A map node that shows one background sprite at a grid cell, configured from XML.
 * ParseXmlAttributes requires an FWorldMap parent and reads the sprite name, cell and flip flags.
 * It then anchors the node at the centre of the cell, shifted by the map's origin offset.
 * SetBackground creates the sprite once and reuses it on later calls, so it is never added as a
 * child twice.
 */
using System.Xml;
using UnityEngine;

public class FWorldGridSprite : FNode
{
    protected FSprite mBackground;

    public FWorldGridSprite()
        : base("WorldGridSprite")
    {
    }

    public override float Width { get; set; }
    public override float Height { get; set; }

    public void SetBackground(string background, float width, float height)
    {
        bool add = true;
        if (mBackground == null)
        {
            mBackground = new FSprite(background);
        }
        else
        {
            mBackground.SetSprite(background);
            add = false;
        }

        mBackground.Width = width;
        mBackground.Height = height;

        if (add == true)
        {
            AddChild(mBackground);
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool returnValue = base.ParseXmlAttributes(parent, xmlNode);
        if (returnValue == false)
        {
            return false;
        }

        // Loading fails outside an FWorldMap, because the position depends on that map's
        // GridOriginOffset.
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

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);

        // apply our attributes
        SetBackground(sprite, Width, Height);

        // This gives the cell centre. With a tile size of 64 and GX = 2, x = 128 + 32 = 160.
        Vector2 position = new Vector2((gridX * FWorld.cDefaultTileSize.x) + FWorld.cDefaultTileSize.x / 2, (gridY * FWorld.cDefaultTileSize.y) + FWorld.cDefaultTileSize.y / 2);
        position += map.GridOriginOffset;

        bool flipX = xmlNode.GetAttrib("FlipX", false);
        bool flipY = xmlNode.GetAttrib("FlipY", false);
        if (flipX == true)
        {
            // A negative scale mirrors the sprite on that axis.
            mScaleX *= -1f;
        }
        if (flipY == true)
        {
            mScaleY *= -1f;
        }

        AddSimpleConstraintX(Width, null, Sides.Left, Sides.Center, position.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Middle, position.y);

        return true;
    }
}
