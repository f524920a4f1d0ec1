/*
 * A grid-space map node loaded from XML. It reads an origin offset that child grid sprites add to
 * their positions, and adds a collider sized to the map. Each "ItemType" element becomes the
 * visual of that item type's default, loaded with this map as its parent, which is why grid
 * sprites can cast their parent to FWorldMap. Refresh events from the meta-map page are forwarded
 * only to FMapLevelGridModel children, which AddChild records.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map in grid space, where 1 unit equals 1 terrain define (input tile)
/// </summary>
public class FWorldMap : FDimNode
{
    protected FUICollider mCollider;

    public FWorldMap()
    {
        mGridModelNodes = new List<FNode>();
        // Removing the handler before adding it stops this instance from subscribing twice.
        FApp.HUD.PageMetaMap.RefreshEvent -= Refresh;
        FApp.HUD.PageMetaMap.RefreshEvent += Refresh;

        ShouldSortByZ = true;
        GridOriginOffset = new Vector2(0f, 0f);
    }

    protected List<FNode> mGridModelNodes;

    public Vector2 GridOriginOffset { get; set; }

    public FUICollider Collider
    {
        get { return mCollider; }
    }

    public override void AddChild(FNode node)
    {
        FMapLevelGridModel gridModel = node as FMapLevelGridModel;
        if (gridModel != null)
        {
            // Grid models are tracked separately so that Refresh reaches them without walking
            // every child.
            mGridModelNodes.Add(gridModel);
        }

        base.AddChild(node);
    }

    protected override bool ParseXmlAttributes(FNode parent, System.Xml.XmlElement xmlNode)
    {
        if(base.ParseXmlAttributes(parent, xmlNode) == false)
        {
            return false;
        }

        float x = xmlNode.GetAttrib("OriginX", 0);
        float y = xmlNode.GetAttrib("OriginY", 0);
        GridOriginOffset = new Vector2(x,y);
        
        mCollider = new FUICollider("WorldMapColliderFoo", false);
        mCollider.SetSize(Width, Height);
        AddChild(mCollider);

        return true;
    }

    /// <summary>
    /// An unknown type, a missing visual or a failed child load makes this element fail. Other
    /// element names go to the base parser.
    /// </summary>
    protected override bool ParseXmlElement(FNode parent, XmlElement element)
    {
        if (element.Name == "ItemType")
        {
            // figure out what tpe this is
            string type = element.GetAttrib("Type");
            FItemType itemType = FApp.ItemTypeManager.GetDefaultType(type);
            if (itemType == null)
            {
                return false;
            }

            // create it
            FNode itemTypeVisual = itemType.CreateVisual(null, FWorld.cDefaultTileSize);
            if (itemTypeVisual == null)
            {
                return false;
            }

            // parse it
            bool returnValue = itemTypeVisual.LoadXml(this, element);
            if (returnValue == false)
            {
                return false;
            }

            AddChild(itemTypeVisual);
            return true;
        }

        return base.ParseXmlElement(parent, element);
    }

    public override void Refresh()
    {
        for (int i = 0; i < mGridModelNodes.Count; i++)
        {
            mGridModelNodes[i].Refresh();
        }
    }
}
