/*
 * Queues a callback for the world map after a match, ordered by PostMatchEventOrder and then by
 * creation. CompareTo ranks a lower priority first and breaks ties with a sequence number taken
 * from a static counter. Events of the same kind therefore run in the order they were made, and a
 * LevelUp made after a StoryEvents event still ranks before it.
 */
using System;

// the order in which the world map plays its events after a match; events from StoryEvents on leave the map open to taps
public enum PostMatchEventOrder
{
    ZoomOut = 0,
    TownProgress = 1,
    LevelUp = 2,
    CardSlotUnlock = 3,
    GuitarPicks = 4,
    BattlegroundRebuild = 5,
    StoryEvents = 10
}

public class FMetaMapPostMatchEvent : IComparable<FMetaMapPostMatchEvent>
{
    public int priority;

    protected static int mNextSequence = 0;

    protected int mSequence;
    protected Action mCallback;
    protected Action<object> mDataCallback;
    protected object mData;

    public FMetaMapPostMatchEvent(PostMatchEventOrder order, Action callback)
    {
        priority = (int)order;
        mSequence = mNextSequence++;
        mCallback = callback;
    }

    public FMetaMapPostMatchEvent(PostMatchEventOrder order, Action<object> callback, object data)
    {
        priority = (int)order;
        mSequence = mNextSequence++;
        mDataCallback = callback;
        mData = data;
    }

    public void Trigger()
    {
        // Each constructor sets only one of the two callbacks, so Trigger calls just that one.
        if (mCallback != null)
        {
            mCallback();
        }
        if (mDataCallback != null)
        {
            mDataCallback(mData);
        }
    }

    public int CompareTo(FMetaMapPostMatchEvent other)
    {
        if (other == null)
        {
            // An event sorts before a null one.
            return -1;
        }
        if (priority != other.priority)
        {
            return priority.CompareTo(other.priority);
        }
        return mSequence.CompareTo(other.mSequence);
    }
}
