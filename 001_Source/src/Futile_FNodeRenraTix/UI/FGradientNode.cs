/*
 * Both colors start white. ParseXmlAttributes runs the base parse first and stops with false if it
 * fails. It then reads TopColor and BottomColor as optional hex strings, and each one replaces its
 * color only when the attribute is present and valid.
 */
using System.Xml;
using UnityEngine;

// A rectangle filled with a vertical gradient from BottomColor to TopColor ("Gradient" nodes of the XML layouts)
public class FGradientNode : FDimNode
{
	protected Color mTopColor = Color.white;
	protected Color mBottomColor = Color.white;

	public FGradientNode() : base()
	{
	}

	public Color TopColor
	{
		get { return mTopColor; }
		set { mTopColor = value; }
	}

	public Color BottomColor
	{
		get { return mBottomColor; }
		set { mBottomColor = value; }
	}

	protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
	{
		if (!base.ParseXmlAttributes(parent, xmlNode))
		{
			return false;
		}
		string top = xmlNode.GetAttrib("TopColor", string.Empty);
		if (FUtil.Valid(top))
		{
			mTopColor = FUtil.FromHex(mTopColor, top);
		}
		string bottom = xmlNode.GetAttrib("BottomColor", string.Empty);
		if (FUtil.Valid(bottom))
		{
			mBottomColor = FUtil.FromHex(mBottomColor, bottom);
		}
		return true;
	}
}
