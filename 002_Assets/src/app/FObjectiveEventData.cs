/*
 * Data records for the objective event panel. Each record has a base time stamp. The details type
 * adds an event kind, a title and a list of detail strings that can be reset or copied from
 * another record. The story type collects story events.
 */
using System.Collections.Generic;

// This wants to become a base class for all objective event panel data
public abstract class FObjectiveEventData
{
    protected FObjectiveEventData()
    {
    }
    
    public float EventTime { get; set; }
}

// ------------------------------------------------------------------------
public class FObjectiveEventDetailsData : FObjectiveEventData
{
    public enum EventTypes
    {
        CompleteObjective,
        Alert
    }

    /// <summary>
    /// The list is created once and exposed by reference through ObjectiveDetails. Reset and Copy
    /// clear it rather than replacing it.
    /// </summary>
    protected List<string> mObjectiveDetails = new List<string>();

    public FObjectiveEventDetailsData()
    {
    }

    public EventTypes EventType { get; set; }
    public string ObjectiveTitle { get; set; }
    public List<string> ObjectiveDetails { get { return mObjectiveDetails; } }

    // ------------------------------------------------------------------------
    public void Reset()
    {
        // Brings the record back to the default kind with an empty title and no details, so it can
        // be reused. EventTime is left unchanged.
        EventType = EventTypes.CompleteObjective;
        ObjectiveTitle = string.Empty;
        mObjectiveDetails.Clear();
    }

    // ------------------------------------------------------------------------
    public void AddObjectiveDetail(string detail)
    {
        mObjectiveDetails.Add(detail);
    }

    // ------------------------------------------------------------------------
    public void CopyObjectiveDetails(FObjectiveEventDetailsData sourceData)
    {
        // The current details are cleared first, so a null source leaves the list empty instead of
        // unchanged.
        mObjectiveDetails.Clear();
        if(sourceData == null)
        {
            return;
        }
        for(int i = 0; i < sourceData.mObjectiveDetails.Count; ++i)
        {
            mObjectiveDetails.Add(sourceData.mObjectiveDetails[i]);
        }
    }
}

// ------------------------------------------------------------------------
public class FObjectiveEventStoryData : FObjectiveEventData
{
    protected List<FStoryEvent> mStoryEvents = new List<FStoryEvent>();

    public FObjectiveEventStoryData()
    {
    }

    public List<FStoryEvent> StoryEvents { get { return mStoryEvents; } }

    // ------------------------------------------------------------------------
    public void SetStoryEvents(List<FStoryEvent> storyEvents)
    {
        // A null or empty list is ignored. Otherwise the events are appended to any already held,
        // without clearing them first.
        if(storyEvents == null || storyEvents.Count <= 0)
        {
            return;
        }

        for(int i = 0; i < storyEvents.Count; ++i)
        {
            mStoryEvents.Add(storyEvents[i]);
        }
    }
}
