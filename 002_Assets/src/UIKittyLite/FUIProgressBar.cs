/*
 * Draws a horizontal bar from stacked sliced sprites (background, an optional midground, a
 * foreground and an optional trim) and shows a 0 to 1 value through the horizontal scale of the
 * midground and foreground. SetData has to run first: it creates or re-skins the sprites, places
 * the two fill sprites at the bar's left side and sizes the node. Before that, SetPercentage only
 * stores the value. SetPercentage clamps the value and picks colours from two sorted lists of
 * threshold points. It then uses Go tweens so one fill sprite jumps to the new value while the
 * other animates behind it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FUIProgressBar : FNode
{
    /// <summary>
    /// Tween timings in seconds, static and so shared by every bar. The Down length drives the
    /// foreground colour tween when the value drops or stays the same. The Up length drives the
    /// foreground tween when the value rises. When the value drops, the midground waits the delay
    /// and then animates over its length.
    /// </summary>
    public static float cForegroundAnimationLengthDown = 0.2f;
    public static float cForegroundAnimationLengthUp = 0.4f;
    public static float cMidgroundAnimationDelay = 0.1f;
    public static float cMidgroundAnimationLength = 0.1f;

    protected FSlicedSprite mBackground;
    protected FSlicedSprite mMidground;
    protected FSlicedSprite mForeground;
    protected FSlicedSprite mTrim;
    protected Vector2 mBackgroundSize = new Vector2(0,0);
    protected Vector2 mForegroundSize = new Vector2(0,0);
    /// <summary>
    /// Current value, kept inside 0..1 by SetPercentage; a new bar starts full.
    /// </summary>
    protected float mPercentage = 1.0f;
    /// <summary>
    /// Threshold points kept sorted ascending by percentage; each point colours the range above the
    /// previous point up to and including its own percentage.
    /// </summary>
    protected List<FUIProgressBarPoint> mMidgroundPoints = new List<FUIProgressBarPoint>();
    protected List<FUIProgressBarPoint> mForegroundPoints = new List<FUIProgressBarPoint>();
    /// <summary>
    /// Colours used above the highest point or when a list is empty; the midground default is also
    /// applied once, when the midground sprite is created.
    /// </summary>
    protected Color mDefaultMidgroundColor = Color.white;
    protected Color mDefaultForegroundColor = Color.white;

    public FUIProgressBar(string name = "") : base(name)
    {
    }

    public float Percentage 
    {
        get { return mPercentage; }
        // Plain assignment takes the animated path and ignores values that have not changed.
        set { SetPercentage(value, false, false); }
    }

    public Color DefaultMidgroundColor 
    {
        get { return mDefaultMidgroundColor; }
        set { mDefaultMidgroundColor = value; }
    }

    public Color DefaultForegroundColor 
    {
        get { return mDefaultForegroundColor; }
        set { mDefaultForegroundColor = value; }
    }

    /// <summary>
    /// Inserts before the first point with a strictly greater percentage so the list stays sorted.
    /// A duplicate percentage lands after the existing equal point, where its range (p, p] is
    /// empty, so its colour is never returned.
    /// </summary>
    public void AddMidgroundPoint(float percentage, Color color)
    {
        for (int i = 0; i < mMidgroundPoints.Count; ++i)
        {
            if (mMidgroundPoints[i].Percentage > percentage)
            {
                mMidgroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }

        mMidgroundPoints.Add(new FUIProgressBarPoint(percentage, color));
    }

    public void ClearMidgroundPoints()
    {
        mMidgroundPoints.Clear();
    }

    /// <summary>
    /// Walks the sorted points: the first point matches anything at or below it, and each later
    /// point matches values above its predecessor and at or below itself. With points 0.25 red and
    /// 0.5 yellow, 0.1 gives red, 0.3 gives yellow and 0.6 falls through to the default.
    /// </summary>
    public Color GetMidgroundColor(float percentage)
    {
        for (int i = 0; i < mMidgroundPoints.Count; ++i)
        {
            if (i == 0)
            {
                if (percentage <= mMidgroundPoints[i].Percentage)
                {
                    return mMidgroundPoints[i].Color;
                }
            }
            else
            {
                if (percentage > mMidgroundPoints[i-1].Percentage && percentage <= mMidgroundPoints[i].Percentage)
                {
                    return mMidgroundPoints[i].Color;
                }
            }
        }

        return DefaultMidgroundColor;
    }

    /// <summary>
    /// Same sorted insert as AddMidgroundPoint, on the foreground list.
    /// </summary>
    public void AddForegroundPoint(float percentage, Color color)
    {
        for (int i = 0; i < mForegroundPoints.Count; ++i)
        {
            if (mForegroundPoints[i].Percentage > percentage)
            {
                mForegroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }

        mForegroundPoints.Add(new FUIProgressBarPoint(percentage, color));
    }

    public void ClearForegroundPoints()
    {
        mForegroundPoints.Clear();
    }

    /// <summary>
    /// Same range lookup as GetMidgroundColor, on the foreground list.
    /// </summary>
    public Color GetForegroundColor(float percentage)
    {
        for (int i = 0; i < mForegroundPoints.Count; ++i)
        {
            if (i == 0)
            {
                if (percentage <= mForegroundPoints[i].Percentage)
                {
                    return mForegroundPoints[i].Color;
                }
            }
            else
            {
                if (percentage > mForegroundPoints[i-1].Percentage && percentage <= mForegroundPoints[i].Percentage)
                {
                    return mForegroundPoints[i].Color;
                }
            }
        }

        return DefaultForegroundColor;
    }

    /// <summary>
    /// Can be called again to re-skin: sprites that already exist keep their place as children and
    /// only get the new sprite names and sizes.
    /// </summary>
    public void SetData(string background, Vector2 backgroundSize, string midground, Vector2 midgroundSize, string foreground, Vector2 foregroundSize, string trim = null)
    {
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite(background);
            AddChild(mBackground);
        }
        else
        {
            mBackground.SetSprite(background);
        }
        mBackground.SetSize(backgroundSize);
        mBackgroundSize = backgroundSize;


        if (mMidground == null)
        {
            mMidground = new FSlicedSprite(midground);
            mMidground.AnchorX = 0;
            mMidground.Position = new Vector2(-midgroundSize.x/2, 0);
            // The midground colour is set only at creation; after that, SetPercentage changes it.
            mMidground.Color = DefaultMidgroundColor;
            AddChild(mMidground);
        }
        else
        {
            mMidground.SetSprite(midground);
            mMidground.Position = new Vector2(-midgroundSize.x/2, 0);
        }
        // The midground is sized with foregroundSize, so both fill sprites share the same
        // dimensions.
        mMidground.SetSize(foregroundSize);


        if (mForeground == null)
        {
            mForeground = new FSlicedSprite(foreground);
            // AnchorX 0 together with the offset of minus half the width is what lets the ScaleX
            // changes in SetPercentage fill from one side instead of from the centre.
            mForeground.AnchorX = 0;
            mForeground.Position = new Vector2(-foregroundSize.x/2, 0);
            AddChild(mForeground);
        }
        else
        {
            mForeground.SetSprite(foreground);
            mForeground.Position = new Vector2(-foregroundSize.x/2, 0);
        }
        mForeground.SetSize(foregroundSize);
        mForegroundSize = foregroundSize;

        // A null or empty trim name removes any trim sprite left from an earlier call.
        if (string.IsNullOrEmpty(trim))
        {
            if (mTrim != null) RemoveChild(mTrim);
            mTrim = null;
        }
        else
        {
            if (mTrim == null)
            {
                mTrim = new FSlicedSprite(trim);
                AddChild(mTrim);
            }
            else
            {
                mTrim.SetSprite(trim);
            }
            mTrim.SetSize(backgroundSize);
        }


        // Fixes the node's own size to the background size in native units, then HandleResize
        // positions it and its children.
        AddSimpleConstraintX(backgroundSize.x, scale:FNode.ScaleControls.ConstantNative);
        AddSimpleConstraintY(backgroundSize.y, scale:FNode.ScaleControls.ConstantNative);
        HandleResize();
    }

    /// <summary>
    /// Two-sprite variant with no midground or trim; a midground or trim created earlier by the
    /// other overload is left as it was.
    /// </summary>
    public void SetData(string background, Vector2 backgroundSize, string foreground, Vector2 foregroundSize)
    {
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite(background);
            AddChild(mBackground);
        }
        else
        {
            mBackground.SetSprite(background);
        }
        mBackground.SetSize(backgroundSize);
        mBackgroundSize = backgroundSize;

        if (mForeground == null)
        {
            mForeground = new FSlicedSprite(foreground);
            mForeground.AnchorX = 0;
            mForeground.Position = new Vector2(-foregroundSize.x/2, 0);
            AddChild(mForeground);
        }
        else
        {
            mForeground.SetSprite(foreground);
            mForeground.Position = new Vector2(-foregroundSize.x/2, 0);
        }
        mForeground.SetSize(foregroundSize);
        mForegroundSize = foregroundSize;

        AddSimpleConstraintX(backgroundSize.x, scale:FNode.ScaleControls.ConstantNative);
        AddSimpleConstraintY(backgroundSize.y, scale:FNode.ScaleControls.ConstantNative);
        HandleResize();
    }

    /// <summary>
    /// Only swaps the image, and does nothing before SetData has created the sprite.
    /// </summary>
    public void SetForeground(string foreground)
    {
        if (mForeground != null)
        {
            mForeground.SetSprite(foreground);
        }
    }

    public void SetMidground(string midground)
    {
        if (mMidground != null)
        {
            mMidground.SetSprite(midground);
        }
    }

    /// <summary>
    /// When the node has constraints and its extents can be computed, it moves to the centre of
    /// those extents. Children are then resized in list order, whether or not that first step ran.
    /// </summary>
    public override void HandleResize()
    {
        if (HasConstraints() && CalculateExtents())
        {
            Position = mExtents.center;
        }

        for (int i = 0; i < mChildNodes.Count; ++i)
        {
            mChildNodes[i].HandleResize();
        }
    }

    /// <summary>
    /// force bypasses the unchanged-value check; skipTween applies the final scale and colour at
    /// once.
    /// </summary>
    public void SetPercentage(float v, bool force = false, bool skipTween = false)
    {
        if (!force && Mathf.Abs(mPercentage - v) < FUtil.Epsilon)
        {
            return;
        }

        // The flag named increasing stays true when the new value is lower than or equal to the
        // current one, and is false only when it rises.
        var increasing = true;
        if (mPercentage < v)
        {
            increasing = false;
        }

        mPercentage = v;
        if (mPercentage < 0)
        {
            mPercentage = 0.0f;
        }
        else if (mPercentage > 1.0f)
        {
            mPercentage = 1.0f;
        }

        // Colours are looked up with the unclamped argument, so -0.5 or 1.5 can select different
        // points than the clamped 0 or 1.
        var midgroundColor = GetMidgroundColor(v);
        var foregroundColor = GetForegroundColor(v);

        // Stopping running tweens on both sprites first keeps an unfinished earlier animation from
        // overwriting the new scale or colour.
        if (mMidground != null) Go.killAllAbstractTweensWithTarget(mMidground);
        if (mForeground != null) Go.killAllAbstractTweensWithTarget(mForeground);

        // Value dropped or unchanged: the foreground jumps to the new width while the midground
        // holds the old one and shrinks after the delay. Going from 0.8 to 0.5, the foreground
        // shows 0.5 at once, and the midground stays at 0.8 for 0.1 s, then tweens to 0.5 over 0.1
        // s, closing the band between them.
        if (increasing == true)
        {
            if (mForeground != null) mForeground.ScaleX = mPercentage;

            if (skipTween)
            {
                if (mMidground != null)
                {
                    mMidground.ScaleX = mPercentage;
                    mMidground.Color = midgroundColor;
                }

                if (mForeground != null)
                {
                    mForeground.Color = foregroundColor;
                }
            }
            else
            {
                if (mMidground != null)
                {
                    var tween = new GoTween(
                        mMidground, 
                        cMidgroundAnimationLength, 
                        new GoTweenConfig().floatProp("ScaleX", mPercentage).colorProp("Color", midgroundColor));
                    var chain = new GoTweenChain();
                    chain.appendDelay(cMidgroundAnimationDelay).append(tween);
                    chain.play();
                }

                if (mForeground != null)
                {
                    var tween = new GoTween(
                        mForeground, 
                        cForegroundAnimationLengthDown, 
                        new GoTweenConfig().colorProp("Color", foregroundColor));
                    // Registered with Go before playing; the midground chain above is only played.
                    Go.addTween(tween);
                    tween.play();
                }
            }
        }
        else
        {
            // Value rose: the midground jumps to the new width and the foreground catches up.
            // Going from 0.5 to 0.8, the midground shows 0.8 at once and the foreground tweens
            // from 0.5 to 0.8 over 0.4 s.
            if (mMidground != null) mMidground.ScaleX = mPercentage;

            if (skipTween)
            {
                if (mMidground != null)
                {
                    mMidground.Color = midgroundColor;
                }

                if (mForeground != null)
                {
                    mForeground.ScaleX = mPercentage;
                    mForeground.Color = foregroundColor;
                }
            }
            else
            {
                if (mMidground != null)
                {
                    // Without skipTween, the midground colour still changes at once; only the
                    // foreground is animated.
                    mMidground.Color = midgroundColor;
                }

                if (mForeground != null)
                {
                    var tween = new GoTween(
                        mForeground, 
                        cForegroundAnimationLengthUp, 
                        new GoTweenConfig().colorProp("Color", foregroundColor).floatProp("ScaleX", mPercentage));
                    Go.addTween(tween);
                    tween.play();
                }
            }
        }
    }
}
