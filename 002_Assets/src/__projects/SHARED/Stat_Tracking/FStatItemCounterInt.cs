/*
 * Tracks an integer statistic across a level, a session and the whole lifetime. The generic base
 * counts level and session starts, then lets the int subclass reset its scoped values. Add feeds
 * one amount into every total and raises the maxima. All values round-trip through attributes on a
 * player XML element.
 */
using System.Xml;

public abstract class FStatItemCounter<T> : FStatItem {
    protected T mLifetimeTotal;
    /// <summary>
    /// mLifetimeLevelMax is the highest per-level value ever reached; mLifetimeSessionMax is the
    /// highest session total ever reached.
    /// </summary>
    protected T mLifetimeLevelMax;
    protected T mLifetimeSessionMax;
    protected T mSessionTotal;
    protected T mSessionLevelMax;
    protected T mCurrent;

    protected int mLifetimeLevelCount;
    protected int mLifetimeSessionCount;
    protected int mSessionLevelCount;
    public T LifetimeTotal { get { return mLifetimeTotal; } }
    public T LifetimeLevelMax { get { return mLifetimeLevelMax; } }
    public T LifetimeSessionMax { get { return mLifetimeSessionMax; } }
    public T SessionTotal { get { return mSessionTotal; } }
    public T SessionLevelMax { get { return mSessionLevelMax; } }
    public T Current { get { return mCurrent; } }

    public int LifetimeLevelCount { get { return mLifetimeLevelCount; } }
    public int LifetimeSessionCount { get { return mLifetimeSessionCount; } }
    public int SessionLevelCount { get { return mSessionLevelCount; } }
    /// <summary>
    /// The counts are raised before the subclass reset. SessionStart must come before the session's
    /// first LevelStart, because it zeroes mSessionLevelCount.
    /// </summary>
    public override void LevelStart() {
        mLifetimeLevelCount++;
        mSessionLevelCount++;
        InternalLevelStart();
    }
    public override void SessionStart() {
        mLifetimeSessionCount++;
        InternalSessionStart();
    }

    public abstract void Add(T amount);
    public abstract void Clear();   //Clears the stat
    public abstract void InternalLevelStart();
    public abstract void InternalSessionStart();
}
public class FStatItemCounterInt : FStatItemCounter<int> {
    /// <summary>
    /// With Current 5, SessionTotal 12 and Add(3), Current becomes 8, SessionTotal becomes 15,
    /// LifetimeTotal rises by 3, and both level maxima become at least 8. Negative amounts lower
    /// the current value and the totals but never lower a maximum.
    /// </summary>
    public override void Add(int amount) {
        mCurrent += amount;
        if (mCurrent > mLifetimeLevelMax) { mLifetimeLevelMax = mCurrent; }
        if (mCurrent > mSessionLevelMax) { mSessionLevelMax = mCurrent; }
        mSessionTotal += amount;
        if (mSessionTotal > mLifetimeSessionMax) { mLifetimeSessionMax = mSessionTotal; }
        mLifetimeTotal += amount;
    }
    public override void InternalLevelStart() {
        // Only the per-level value resets; session and lifetime values keep accumulating.
        mCurrent = 0;
    }
    /// <summary>
    /// Lifetime values and counts are left untouched.
    /// </summary>
    public override void InternalSessionStart() {
        mSessionTotal = 0;
        mSessionLevelMax = 0;

        mSessionLevelCount = 0;
    }
    /// <summary>
    /// Unlike the start methods, this also zeroes every lifetime value and both lifetime counts.
    /// </summary>
    public override void Clear() {
        mCurrent = 0;
        mSessionTotal = 0;
        mSessionLevelMax = 0;

        mSessionLevelCount = 0;
        mLifetimeTotal = 0;
        mLifetimeLevelMax = 0;
        mLifetimeSessionMax = 0;

        mLifetimeLevelCount = 0;
        mLifetimeSessionCount = 0;
    }

    public override void SavePlayerData(XmlElement root) {
        root.AddAttribute("Current", Current);
        root.AddAttribute("SessionTotal", SessionTotal);
        root.AddAttribute("SessionLevelMax", SessionLevelMax);
        root.AddAttribute("SessionLevelCount", SessionLevelCount);
        root.AddAttribute("LifetimeTotal", LifetimeTotal);
        root.AddAttribute("LifetimeLevelMax", LifetimeLevelMax);
        root.AddAttribute("LifetimeSessionMax", LifetimeSessionMax);
        root.AddAttribute("LifetimeLevelCount", LifetimeLevelCount);
        root.AddAttribute("LifetimeSessionCount", LifetimeSessionCount);
    }
    public override void LoadPlayerData(XmlElement root) {
        // Each missing attribute keeps the present value, since that value is passed as the
        // default.
        mCurrent = root.GetAttrib("Current", Current);
        mSessionTotal = root.GetAttrib("SessionTotal", SessionTotal);
        mSessionLevelMax = root.GetAttrib("SessionLevelMax", SessionLevelMax);
        mSessionLevelCount = root.GetAttrib("SessionLevelCount", mSessionLevelCount);
        mLifetimeTotal = root.GetAttrib("LifetimeTotal", LifetimeTotal);
        mLifetimeLevelMax = root.GetAttrib("LifetimeLevelMax", LifetimeLevelMax);
        mLifetimeSessionMax = root.GetAttrib("LifetimeSessionMax", LifetimeSessionMax);
        mLifetimeLevelCount = root.GetAttrib("LifetimeLevelCount", mLifetimeLevelCount);
        mLifetimeSessionCount = root.GetAttrib("LifetimeSessionCount", mLifetimeSessionCount);
    }

    public override void Log() {
    }
}
