// Stand-in for Futile's renderer output: "prints the screen" as text, one visible node per line, for the player stand-in (PlayerHost.ScreenPrinter).
using System.Globalization;
using System.Text;
using UnityEngine;

public static class FScreenPrinter
{
	public static string Print()
	{
		StringBuilder builder = new StringBuilder();
		FScreen screen = Futile.Screen;
		if (screen == null)
		{
			builder.AppendLine("Futile is not initialized: nothing on the screen");
			return builder.ToString();
		}
		Futile.RedrawStages();
		builder.AppendLine(string.Format(CultureInfo.InvariantCulture,
			"screen {0}x{1} px; each visible node: type \"name\" at (x,y) = its center in screen pixels from the bottom-left corner (as taps are given), size w x h in screen pixels",
			screen.PixelWidth, screen.PixelHeight));
		Rect screenRect = new Rect(0, 0, screen.PixelWidth, screen.PixelHeight);
		for (int i = 0; i < Futile.Stages.Count; i++)
		{
			FStage stage = Futile.Stages[i];
			if (!stage.Visible || stage.Alpha <= 0.0f)
			{
				continue;
			}
			builder.AppendLine("stage \"" + stage.Name + "\"");
			for (int c = 0; c < stage.GetChildCount(); c++)
			{
				PrintNode(builder, stage, stage.GetChildAt(c), 1, screenRect);
			}
		}
		return builder.ToString();
	}

	// children of a node that clips to its extents are printed only where they overlap them
	private static void PrintNode(StringBuilder builder, FStage stage, FNode node, int indent, Rect clip)
	{
		if (!node.Visible || node.Alpha <= 0.0f)
		{
			return;
		}
		Rect local = GetLocalRect(node);
		Rect onScreen = ToScreen(stage, node.ConcatenatedMatrix, local);
		bool hasSize = local.width > 0.0f || local.height > 0.0f;
		if (hasSize && (onScreen.xMax < clip.xMin || onScreen.xMin > clip.xMax || onScreen.yMax < clip.yMin || onScreen.yMin > clip.yMax))
		{
			return;
		}

		builder.Append(' ', indent * 2);
		builder.Append(node.GetType().Name);
		if (!string.IsNullOrEmpty(node.Name))
		{
			builder.Append(" \"").Append(node.Name).Append('"');
		}
		builder.Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0},{1:0})", onScreen.center.x, onScreen.center.y));
		if (hasSize)
		{
			builder.Append(string.Format(CultureInfo.InvariantCulture, " size {0:0}x{1:0}", onScreen.width, onScreen.height));
		}
		FSprite sprite = node as FSprite;
		if (sprite != null && sprite.ElementName != null)
		{
			builder.Append(" image=").Append(sprite.ElementName);
		}
		FLabel label = node as FLabel;
		string text = label != null ? label.Text : (node.GetType().Name.Contains("Button") ? FindLabelText(node) : null);
		if (!string.IsNullOrEmpty(text))
		{
			builder.Append(" text=\"").Append(text.Replace("\n", "\\n")).Append('"');
		}
		builder.AppendLine();

		if (node.ClipToExtents && node.HasExtents && node.Container != null)
		{
			clip = Futile.Intersect(clip, ToScreen(stage, node.Container.ConcatenatedMatrix, node.Extents));
		}
		for (int i = 0; i < node.GetChildCount(); i++)
		{
			PrintNode(builder, stage, node.GetChildAt(i), indent + 1, clip);
		}
	}

	private static Rect GetLocalRect(FNode node)
	{
		FLabel label = node as FLabel;
		if (label != null)
		{
			return label.GetTextRect();
		}
		float width = node.Width;
		float height = node.Height;
		if (width <= 0.0f && height <= 0.0f && node.HasExtents)
		{
			width = node.Extents.width;
			height = node.Extents.height;
		}
		return new Rect(-width * 0.5f, -height * 0.5f, width, height);
	}

	private static Rect ToScreen(FStage stage, FMatrix matrix, Rect rect)
	{
		FScreen screen = Futile.Screen;
		float xMin = float.MaxValue;
		float yMin = float.MaxValue;
		float xMax = float.MinValue;
		float yMax = float.MinValue;
		for (int i = 0; i < 4; i++)
		{
			Vector2 corner = new Vector2(i % 2 == 0 ? rect.xMin : rect.xMax, i < 2 ? rect.yMin : rect.yMax);
			Vector2 point = stage.ScreenConcatenatedMatrix.GetNewTransformedVector(matrix.GetNewTransformedVector(corner));
			point = point * Futile.DisplayScale + new Vector2(screen.OriginX * screen.PixelWidth, screen.OriginY * screen.PixelHeight);
			xMin = Mathf.Min(xMin, point.x);
			yMin = Mathf.Min(yMin, point.y);
			xMax = Mathf.Max(xMax, point.x);
			yMax = Mathf.Max(yMax, point.y);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	private static string FindLabelText(FNode node)
	{
		for (int i = 0; i < node.GetChildCount(); i++)
		{
			FNode child = node.GetChildAt(i);
			FLabel label = child as FLabel;
			string text = label != null ? label.Text : FindLabelText(child);
			if (!string.IsNullOrEmpty(text))
			{
				return text;
			}
		}
		return null;
	}
}
