// Stand-in for GoKit's tweens: AbstractGoTween, GoTween (a target's properties over time) and GoTweenChain (tweens and delays in a row).
using System;
using System.Collections.Generic;

/// <summary>
/// Go keeps a list of tweens that a GoKit runner object advances each frame by Time.deltaTime; a
/// tween applies its clamped time, then finishes and calls its completion once it is past
/// TotalDuration, and it is dropped from the list when finished or killed, while a chain sets its
/// items' time itself.
/// </summary>
public abstract class AbstractGoTween
{
    internal bool mKilled;
    internal bool mFinished;
    protected float mElapsed;
    protected Action<AbstractGoTween> mOnComplete;

    public void play()
    {
        Go.addTween(this);
    }

    internal abstract float TotalDuration { get; }

    internal abstract bool Touches(object target);

    protected abstract void ApplyTime(float elapsed);

    internal void Advance(float deltaTime)
    {
        SetTime(mElapsed + deltaTime);
    }

    internal void SetTime(float elapsed)
    {
        if (mKilled || mFinished)
        {
            return;
        }
        mElapsed = elapsed;
        float total = TotalDuration;
        ApplyTime(Math.Min(elapsed, total));
        if (elapsed >= total && !mKilled)
        {
            mFinished = true;
            if (mOnComplete != null)
            {
                mOnComplete(this);
            }
        }
    }
}

public class GoTween : AbstractGoTween
{
    private float mDuration;
    private int mIterations;
    private GoLoopType mLoopType;
    private Func<float, float, float, float, float> mEase;
    private List<GoTweenProperty> mProperties = new List<GoTweenProperty>();
    private bool mStarted;

    public object target { get; private set; }

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        mDuration = duration;
        mIterations = config.mIterations;
        mLoopType = config.mLoopType;
        mEase = GoTweenUtils.easeFunctionForType(config.mEaseType);
        mOnComplete = config.mOnComplete;
        foreach (GoTweenProperty property in config.mProperties)
        {
            mProperties.Add(property.Bind(target));
        }
    }

    internal override float TotalDuration
    {
        get { return mDuration <= 0 ? 0 : mIterations < 0 ? float.PositiveInfinity : mDuration * mIterations; }
    }

    internal override bool Touches(object target)
    {
        return ReferenceEquals(this.target, target);
    }

    protected override void ApplyTime(float elapsed)
    {
        if (!mStarted)
        {
            mStarted = true;
            foreach (GoTweenProperty property in mProperties)
            {
                property.Begin(target);
            }
        }
        float position = mDuration;
        int iteration = mIterations > 0 ? mIterations - 1 : 0;
        if (mDuration > 0 && elapsed < TotalDuration)
        {
            iteration = (int)(elapsed / mDuration);
            position = elapsed - iteration * mDuration;
        }
        if (mLoopType == GoLoopType.PingPong && iteration % 2 == 1)
        {
            position = mDuration - position;
        }
        float fraction = mDuration > 0 ? mEase(position, 0, 1, mDuration) : 1;
        foreach (GoTweenProperty property in mProperties)
        {
            property.Apply(target, fraction);
        }
    }
}

public class GoTweenChain : AbstractGoTween
{
    private List<AbstractGoTween> mItems = new List<AbstractGoTween>();
    private List<float> mDurations = new List<float>();

    public GoTweenChain append(AbstractGoTween tween)
    {
        mItems.Add(tween);
        mDurations.Add(tween.TotalDuration);
        return this;
    }

    public GoTweenChain appendDelay(float delay)
    {
        mItems.Add(null);
        mDurations.Add(delay);
        return this;
    }

    internal override float TotalDuration
    {
        get
        {
            float total = 0;
            foreach (float duration in mDurations)
            {
                total += duration;
            }
            return total;
        }
    }

    internal override bool Touches(object target)
    {
        foreach (AbstractGoTween item in mItems)
        {
            if (item != null && item.Touches(target))
            {
                return true;
            }
        }
        return false;
    }

    protected override void ApplyTime(float elapsed)
    {
        float start = 0;
        for (int i = 0; i < mItems.Count && start <= elapsed && !mKilled; i++)
        {
            if (mItems[i] != null)
            {
                mItems[i].SetTime(elapsed - start);
            }
            start += mDurations[i];
        }
    }
}

public static class Go
{
    private static List<AbstractGoTween> sTweens = new List<AbstractGoTween>();
    private static GoKitRunner sRunner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (sRunner == null)
        {
            UnityEngine.GameObject runnerObject = new UnityEngine.GameObject("GoKit");
            UnityEngine.Object.DontDestroyOnLoad(runnerObject);
            sRunner = runnerObject.AddComponent<GoKitRunner>();
        }
        if (!sTweens.Contains(tween))
        {
            sTweens.Add(tween);
        }
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in sTweens)
        {
            if (tween is GoTween && tween.Touches(target))
            {
                tween.mKilled = true;
            }
        }
    }

    public static void killAllAbstractTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in sTweens)
        {
            if (tween.Touches(target))
            {
                tween.mKilled = true;
            }
        }
    }

    internal static void Update(float deltaTime)
    {
        int count = sTweens.Count;
        for (int i = 0; i < count; i++)
        {
            sTweens[i].Advance(deltaTime);
        }
        sTweens.RemoveAll(tween => tween.mKilled || tween.mFinished);
    }
}

internal class GoKitRunner : UnityEngine.MonoBehaviour
{
    private void Update()
    {
        Go.Update(UnityEngine.Time.deltaTime);
    }
}
