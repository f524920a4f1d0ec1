/*
 * Holds the settings for one layer of a UI icon, read from the attributes of an XML element.
 * CreateFromXmlNode allocates an empty definition and fills it through LoadXml. Missing attributes
 * fall back to defaults: a 64 by 64 size, 24-point text, the default stroke font, centered sides,
 * zero offset and white color.
 */
using System;
using System.Xml;
using UnityEngine;

public class FUIIconLayerDefinition
{
	public FUIIconLayerDefinition()
	{
	}
	public string Name{ get; set; }
	public string Sprite{ get; set; }
	public string SlicedSprite{ get; set; }
	public string GOTreeName{ get; set; }
	public string Text{ get; set; }
	public int PointSize{ get; set; }
	public string Font{ get; set; }
	public FAnimDef AnimDef{ get; set; }
	public float SortZ{ get; set; }
	public Vector2 Size{ get; set; }
	public FNode.Sides ParentSideX{ get; set; }
	public FNode.Sides ParentSideY{ get; set; }
	public FNode.Sides JustifySideX{ get; set; }
	public FNode.Sides JustifySideY{ get; set; }
	public Vector2 Offset{ get; set; }
	public Color Color{ get; set; }
	/// <summary>
	/// Returns an empty definition without reading the element; CreateFromXmlNode fills it
	/// afterwards.
	/// </summary>
	public static FUIIconLayerDefinition AllocateForXmlNode(XmlElement root)
	{
		FUIIconLayerDefinition iconLayerDef = new FUIIconLayerDefinition();
		return iconLayerDef;
	}

	public static FUIIconLayerDefinition CreateFromXmlNode(XmlElement root)
	{
		FUIIconLayerDefinition iconLayerDef = AllocateForXmlNode(root);
		if (iconLayerDef == null)
		{
			return null;
		}
		// LoadXml as shown always returns true, so this path returns the filled definition.
		bool createFromXmlSuccess = iconLayerDef.LoadXml(root);
		if (!createFromXmlSuccess)
		{
			return null;
		}
		return iconLayerDef;
	}
	
	public bool LoadXml(XmlElement root)
	{ 
		Name = root.GetAttrib("Name", string.Empty);
		
		Sprite = root.GetAttrib("Sprite", string.Empty);
		// Appends the extension only when it is missing: Icon becomes Icon.png, and Icon.png stays
		// as it is.
		if (FUtil.Valid(Sprite) && !Sprite.Contains(".png"))
		{
			Sprite += ".png";
		}
		
		SlicedSprite = root.GetAttrib("SlicedSprite", string.Empty);
		if (FUtil.Valid(SlicedSprite) && !SlicedSprite.Contains(".png"))
		{
			SlicedSprite += ".png";
		}

		GOTreeName = root.GetAttrib("GOTreeName", string.Empty);

		string animDefString = root.GetAttrib("AnimDef", string.Empty);
		AnimDef = FAnimDefManager.GetAnimDef(animDefString);

		Text = root.GetAttrib("Text", string.Empty);
		
		PointSize = root.GetAttrib("PointSize", 24);
		
		Font = root.GetAttrib("Font", FHUD.DefaultStrokeFontStyle);

		float sizeX = root.GetAttrib("SizeX", 64);
		float sizeY = root.GetAttrib("SizeY", 64);
		Size = new Vector2(sizeX, sizeY);
		
		SortZ = root.GetAttrib("SortZ", 0);

		// Enum.IsDefined with a string matches names exactly and is case-sensitive, so an unknown
		// or miscased value such as centerx falls back to the center side instead of throwing.
		string side = root.GetAttrib("ParentSideX", "CenterX");
		if (!string.IsNullOrEmpty(side) && Enum.IsDefined(typeof(FNode.Sides), side))
		{
			ParentSideX = (FNode.Sides)Enum.Parse(typeof(FNode.Sides), side);
		}
		else
		{
			ParentSideX = FNode.Sides.CenterX;
		}

		side = root.GetAttrib("ParentSideY", "CenterY");
		if (!string.IsNullOrEmpty(side) && Enum.IsDefined(typeof(FNode.Sides), side))
		{
			ParentSideY = (FNode.Sides)Enum.Parse(typeof(FNode.Sides), side);
		}
		else
		{
			ParentSideY = FNode.Sides.CenterY;
		}

		side = root.GetAttrib("JustifySideX", "CenterX");
		if (!string.IsNullOrEmpty(side) && Enum.IsDefined(typeof(FNode.Sides), side))
		{
			JustifySideX = (FNode.Sides)Enum.Parse(typeof(FNode.Sides), side);
		}
		else
		{
			JustifySideX = FNode.Sides.CenterX;
		}
		
		side = root.GetAttrib("JustifySideY", "CenterY");
		if (!string.IsNullOrEmpty(side) && Enum.IsDefined(typeof(FNode.Sides), side))
		{
			JustifySideY = (FNode.Sides)Enum.Parse(typeof(FNode.Sides), side);
		}
		else
		{
			JustifySideY = FNode.Sides.CenterY;
		}

		// Only the first Align attribute present applies, checked in this order, and it overrides
		// the explicit side attributes read above. For example, with both AlignRight and AlignTop,
		// only the X sides become Right, and the Y sides keep their parsed values.
		if (root.HasAttribute("AlignRight"))
		{
			ParentSideX = FNode.Sides.Right;
			JustifySideX = FNode.Sides.Right;
		}
		else if (root.HasAttribute("AlignLeft"))
		{
			ParentSideX = FNode.Sides.Left;
			JustifySideX = FNode.Sides.Left;
		}
		else if (root.HasAttribute("AlignTop"))
		{
			ParentSideY = FNode.Sides.Top;
			JustifySideY = FNode.Sides.Top;
		}
		else if (root.HasAttribute("AlignBottom"))
		{
			ParentSideY = FNode.Sides.Bottom;
			JustifySideY = FNode.Sides.Bottom;
		}
		else if (root.HasAttribute("AlignTopLeft"))
		{
			ParentSideX = FNode.Sides.Left;
			JustifySideX = FNode.Sides.Left;
			ParentSideY = FNode.Sides.Top;
			JustifySideY = FNode.Sides.Top;
		}
		else if (root.HasAttribute("AlignTopRight"))
		{
			ParentSideX = FNode.Sides.Right;
			JustifySideX = FNode.Sides.Right;
			ParentSideY = FNode.Sides.Top;
			JustifySideY = FNode.Sides.Top;
		}
		else if (root.HasAttribute("AlignBottomLeft"))
		{
			ParentSideX = FNode.Sides.Left;
			JustifySideX = FNode.Sides.Left;
			ParentSideY = FNode.Sides.Bottom;
			JustifySideY = FNode.Sides.Bottom;
		}
		else if (root.HasAttribute("AlignBottomRight"))
		{
			ParentSideX = FNode.Sides.Right;
			JustifySideX = FNode.Sides.Right;
			ParentSideY = FNode.Sides.Bottom;
			JustifySideY = FNode.Sides.Bottom;
		}

		float offsetX = root.GetAttrib("OffsetX", 0);
		float offsetY = root.GetAttrib("OffsetY", 0);
		Offset = new Vector2(offsetX, offsetY);
		
		// A Color attribute that is absent or fails FUtil.Valid leaves the layer white.
		string colorHexString = root.GetAttrib("Color", string.Empty);
		if (FUtil.Valid(colorHexString))
		{
			Color = FUtil.ColorFromHex(colorHexString);
		}
		else
		{
			Color = Color.white;
		}

		return true;
	}
}
