/*
 * Describes how a card is displayed: type, size, vertical offset, rotation and animation name.
 * Public static defaults feed both the constructor and the attribute fallbacks in
 * CreateFromXmlNode. FCard keeps one Display and one DetailedDisplay instance.
 */
using UnityEngine;
using System.Xml;

public class FVisualInfo
{
	public enum VisualInfoTypes
	{
		Display,
		DetailedDisplay,
	};

	/// <summary>
	/// The defaults are mutable statics, so changing them affects every instance created
	/// afterwards.
	/// </summary>
	public FVisualInfo()
	{
		Type = VisualInfoTypes.Display;
		Size = new Vector2(cSizeX, cSizeY);
		YOffset = cYOffset;
		Rotation = cRotation;
		Animation = cAnimation;
	}

	public VisualInfoTypes Type { get; set; }

	public static float cSizeX = 150.0f;
	public static float cSizeY = 150.0f;

	public Vector2 Size { get; set; }

	public static float cYOffset = -0.23f;

	public float YOffset { get; set; }

	public static float cRotation = 0f;

	public float Rotation { get; set; }

	public static string cAnimation = "Idle";

	public string Animation { get; set; }

	public static FVisualInfo CreateFromXmlNode(XmlElement root)
	{
		FVisualInfo newObject = new FVisualInfo();
		
		string type = root.GetAttrib("Type", "Display");

		VisualInfoTypes typeEnum = VisualInfoTypes.Display;
		// An unknown or misspelled Type falls back to Display, so FCard stores it as the normal
		// display info.
		if (!FUtil.EnumTryParse(type, ref typeEnum))
		{
			typeEnum = VisualInfoTypes.Display;
		}
		newObject.Type = typeEnum;

		float sizeX = root.GetAttrib("SizeX", cSizeX);
		float sizeY = root.GetAttrib("SizeY", cSizeY);

		newObject.Size = new Vector2(sizeX, sizeY);

		newObject.YOffset = root.GetAttrib("YOffset", cYOffset);

		newObject.Rotation = root.GetAttrib("Rotation", cRotation);

		newObject.Animation = root.GetAttrib("Animation", cAnimation);

		return newObject;
	}
} // FVisualInfo
