// Stand-in for Futile's FLabel: text measured with a fixed glyph (half as wide as high) scaled by PointSize, wrapped at a clip width, justified in its extents.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Layout runs lazily: setters mark the text dirty, and the size getters, RedrawInternal and
/// CreateTextQuads rerun LayoutText, which splits the text into lines, counts non-space characters
/// as facets and scales by PointSize over line height, shrinking to fit when asked.
/// </summary>
public class FTextParams
{
	// in font units (node units divided by the label's LocalScale); 0 means the label's extents
	public float ClipWidth;
}

public class FLabel : FFacetElementNode
{
	public const float cDefaultPointSize = 24.0f;
	public const float cFontLineHeight = 32.0f;
	public const float cFontGlyphWidth = 16.0f;

	protected string mFontStyleName;
	protected string mText = string.Empty;
	protected float mPointSize;
	protected FTextParams mTextParams = new FTextParams();
	protected Sides mJustificationX = Sides.CenterX;
	protected Sides mJustificationY = Sides.CenterY;
	protected bool mWrap;
	protected bool mShrinkToFit;
	protected float mMinPointSize;
	protected Color mOutlineColor = new Color(0, 0, 0, 0);

	protected bool mTextDirty = true;
	protected float mLaidOutClipWidth = -1;
	protected Vector2 mLaidOutExtentsSize;
	protected List<string> mLines = new List<string>();
	protected Vector2 mLocalScale = Vector2.one;
	protected float mTextWidth;
	protected float mTextHeight;

	public FLabel(string fontStyleName, string text) : this(null, fontStyleName, text, cDefaultPointSize)
	{
	}

	public FLabel(string fontStyleName, string text, float pointSize) : this(null, fontStyleName, text, pointSize)
	{
	}

	public FLabel(string name, string fontStyleName, string text, float pointSize) : base(name)
	{
		mFontStyleName = fontStyleName;
		mPointSize = pointSize;
		Text = text;
	}

	public string FontStyleName
	{
		get { return mFontStyleName; }
	}

	public string Text
	{
		get { return mText; }
		set
		{
			string newText = value ?? string.Empty;
			if (mText != newText)
			{
				mText = newText;
				mTextDirty = true;
			}
		}
	}

	public float PointSize
	{
		get { return mPointSize; }
		set
		{
			if (mPointSize != value)
			{
				mPointSize = value;
				mTextDirty = true;
			}
		}
	}

	public FTextParams TextParams
	{
		get { return mTextParams; }
	}

	public Sides JustificationX
	{
		get { return mJustificationX; }
		set { mJustificationX = value; }
	}

	public Sides JustificationY
	{
		get { return mJustificationY; }
		set { mJustificationY = value; }
	}

	public bool Wrap
	{
		get { return mWrap; }
		set
		{
			mWrap = value;
			mTextDirty = true;
		}
	}

	public Color OutlineColor
	{
		get { return mOutlineColor; }
		set { mOutlineColor = value; }
	}

	public Vector2 LocalScale
	{
		get
		{
			LayoutText();
			return mLocalScale;
		}
	}

	public float TextWidth
	{
		get
		{
			LayoutText();
			return mTextWidth;
		}
	}

	public float TextHeight
	{
		get
		{
			LayoutText();
			return mTextHeight;
		}
	}

	public void Justify(Sides justificationX, Sides justificationY)
	{
		mJustificationX = justificationX;
		mJustificationY = justificationY;
	}

	// wrap the text at the clip width (TextParams.ClipWidth, else the extents' width)
	public void ClipAndWrap(bool doClipAndWrap)
	{
		Wrap = doClipAndWrap;
	}

	// scale the text down, to minPointSize at the least, until it fits the extents
	public void ShrinkToFitContainer(bool shrink, float minPointSize)
	{
		mShrinkToFit = shrink;
		mMinPointSize = minPointSize;
		mTextDirty = true;
	}

	public void CreateTextQuads()
	{
		mTextDirty = true;
		LayoutText();
	}

	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		LayoutText();
		base.RedrawInternal(shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);
	}

	// the text's box in the node's own coordinates, placed by the justification within the extents (or around the node's origin)
	internal Rect GetTextRect()
	{
		float width = TextWidth;
		float height = TextHeight;
		float halfWidth = HasExtents ? mExtents.width * 0.5f : 0.0f;
		float halfHeight = HasExtents ? mExtents.height * 0.5f : 0.0f;

		float left = -width * 0.5f;
		if (mJustificationX == Sides.Left)
		{
			left = -halfWidth;
		}
		else if (mJustificationX == Sides.Right)
		{
			left = halfWidth - width;
		}

		float bottom = -height * 0.5f;
		if (mJustificationY == Sides.Top)
		{
			bottom = halfHeight - height;
		}
		else if (mJustificationY == Sides.Bottom)
		{
			bottom = -halfHeight;
		}
		return new Rect(left, bottom, width, height);
	}

	protected void LayoutText()
	{
		// With fixed glyphs, 24 points gives a scale of 0.75, so a line of 10 characters is 120
		// wide and 24 high whatever the font style.
		float baseScale = mPointSize / cFontLineHeight;
		Vector2 extentsSize = HasExtents ? new Vector2(mExtents.width, mExtents.height) : Vector2.zero;
		float clipWidth = 0.0f;
		if (mWrap)
		{
			clipWidth = mTextParams.ClipWidth;
			if (clipWidth <= 0.0f && extentsSize.x > 0.0f && baseScale > 0.0f)
			{
				clipWidth = extentsSize.x / baseScale;
			}
		}
		if (!mTextDirty && clipWidth == mLaidOutClipWidth && extentsSize == mLaidOutExtentsSize)
		{
			return;
		}
		mTextDirty = false;
		mLaidOutClipWidth = clipWidth;
		mLaidOutExtentsSize = extentsSize;

		int maxChars = clipWidth > 0.0f ? Mathf.Max(1, Mathf.FloorToInt(clipWidth / cFontGlyphWidth)) : int.MaxValue;
		mLines.Clear();
		if (mText.Length > 0)
		{
			string[] paragraphs = mText.Replace("\r", string.Empty).Split('\n');
			for (int i = 0; i < paragraphs.Length; i++)
			{
				WrapParagraph(paragraphs[i], maxChars);
			}
		}

		int longest = 0;
		int glyphs = 0;
		for (int i = 0; i < mLines.Count; i++)
		{
			longest = Mathf.Max(longest, mLines[i].Length);
			glyphs += mLines[i].Replace(" ", string.Empty).Length;
		}
		mNumberOfFacetsNeeded = glyphs;

		float width = longest * cFontGlyphWidth;
		float height = mLines.Count * cFontLineHeight;
		float scale = baseScale;
		if (mShrinkToFit && extentsSize.x > 0.0f && extentsSize.y > 0.0f && width > 0.0f && scale > 0.0f)
		{
			float fit = Mathf.Min(1.0f, Mathf.Min(extentsSize.x / (width * scale), extentsSize.y / (height * scale)));
			float minFit = mMinPointSize > 0.0f ? Mathf.Min(1.0f, mMinPointSize / mPointSize) : 0.0f;
			scale *= Mathf.Max(fit, minFit);
		}
		mLocalScale = new Vector2(scale, scale);
		mTextWidth = width * scale;
		mTextHeight = height * scale;
	}

	protected void WrapParagraph(string paragraph, int maxChars)
	{
		string line = string.Empty;
		string[] words = paragraph.Split(' ');
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			while (word.Length > maxChars)
			{
				if (line.Length > 0)
				{
					mLines.Add(line);
					line = string.Empty;
				}
				mLines.Add(word.Substring(0, maxChars));
				word = word.Substring(maxChars);
			}
			string candidate = line.Length > 0 ? line + " " + word : word;
			if (candidate.Length > maxChars)
			{
				mLines.Add(line);
				line = word;
			}
			else
			{
				line = candidate;
			}
		}
		mLines.Add(line);
	}
}
