/*
 * Hosts a full-screen story panel above other pages and gives those pages access to it.
 * ShowStoryEvent queues events, AdvanceStory dismisses the current step when the panel allows it,
 * and the query methods let pages such as the store check whether a touched button or object is
 * the one the current step names. A full-screen collider advances the story on press, and it is
 * enabled per step from that step's UseCollider flag. StoryAdvanced is raised after each accepted
 * advance, and StoryComplete when the panel finishes animating out or the back button closes the
 * page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ----------------------------------------------------------------------------

public class FPageStoryPopup : FUIPage
{
    /// <summary>
    /// Receives the step that is current after the dismissal, which can be null.
    /// </summary>
    public event Action<FStoryEvent> StoryAdvanced;
    public event Action StoryComplete;

    protected FNode mDialog;

	protected FStoryPanel mStoryPanel;

    /// <summary>
    /// Enabled or disabled per step from FStoryEvent.UseCollider in ShowStoryEvent and
    /// AdvanceStory.
    /// </summary>
    protected FUICollider mCollider; // used to advance the story when you touch the panel

    public FPageStoryPopup() : base("StoryPopup")
    {
    }

#region Init / Layout

    public override void Initialize()
    {
        DarkenLowerPages = false;

        base.Initialize();

        // The collider is added before mDialog, so it sits beneath the story panel in child order.
        mCollider = new FUICollider("StoryPopupCollider", false);
        
        mCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        mCollider.SignalPress -= HandlePressStoryPanelContainerCollider;
        mCollider.SignalPress += HandlePressStoryPanelContainerCollider;
        AddChild(mCollider);

        // setup layout (get bg size from the bg graphic)
        mDialog = new FNode("StoryPopupDialog");
        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        AddChild(mDialog);


        if(mStoryPanel == null)
        {
            mStoryPanel = new FStoryPanel();
            // The panel's anim-out-complete callback goes to HandleStoryPanelAnimComplete, which
            // closes the page and raises StoryComplete.
            mStoryPanel.Init(null, new FStoryPanel.StoryPanelAnimOutCompleteFunc(HandleStoryPanelAnimComplete));
        }

        // Pins all four edges of the panel to its parent, the full-screen mDialog.
        mStoryPanel.AddConstraint(Sides.Left, null, Sides.Left, 0, ScaleControls.Manual);
        mStoryPanel.AddConstraint(Sides.Right, null, Sides.Right, 0, ScaleControls.Manual);
        mStoryPanel.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0, ScaleControls.Manual);
        mStoryPanel.AddConstraint(Sides.Top, null, Sides.Top, 0, ScaleControls.Manual);

        mDialog.AddChild(mStoryPanel);

        HandleResize();
    }

#endregion

#region Events

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        TransitionIn(mDialog);
    }

    /// <summary>
    /// The back button closes the dialog and raises StoryComplete in the same way as a finished
    /// story.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog);

        if(StoryComplete != null)
        {
            StoryComplete();
        }

        return true;
    }

    protected void HandlePressStoryPanelContainerCollider(FUICollider collider, FTouch touch)
    {
        AdvanceStory();
    }

    public void HandleStoryPanelAnimComplete()
    {
        TransitionOut(mDialog);


        //if it was the last story to display, then fire off the story complete
        if(StoryComplete != null)
        {
            StoryComplete();
        }   
    }

#endregion

#region API

    /// <summary>
    /// Does nothing before Initialize has created the panel. The history is cleared before the new
    /// events are queued. If there is no current story, the collider keeps its previous state.
    /// </summary>
    public void ShowStoryEvent(List<FStoryEvent> storyEvents)
    {
        if(mStoryPanel == null)
        {
            return;
        }

        if(!mStoryPanel.OnStage)
        {
            mStoryPanel.InitPos();
        }

        mStoryPanel.ClearStoryEventHistory();
        mStoryPanel.QueueStoryEvents(storyEvents, false);

        // start collider as defined by the storys property
        FStoryEvent story = mStoryPanel.GetCurrentStory();

        if(story != null)
        {
            mCollider.Enabled = story.UseCollider;
        }
    }


    /// <summary>
    /// Returns true only when the panel accepts a user dismissal; the collider is then set from the
    /// new step and listeners are told.
    /// </summary>
    public bool AdvanceStory()
    {
        if(mStoryPanel != null && mStoryPanel.TryToDismissStoryByUser())
        {
            FStoryEvent story = mStoryPanel.GetCurrentStory();

            // start collider as defined by the storys property
            if(story != null)
            {
                mCollider.Enabled = story.UseCollider;
            }

            // send callback that we advanced (so listeners like the store can update)
            if(StoryAdvanced != null)
            {
                StoryAdvanced(story);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks without dismissing; the store calls this before AdvanceStory so that a
    /// non-dismissable step ignores the tab press.
    /// </summary>
    public bool CanAdvanceStory()
    {
        if(mStoryPanel != null)
        {
            return mStoryPanel.CanDismissStory();
        }

        return false;
    }

    public FStoryEvent GetCurrentStory()
    {
        if(mStoryPanel == null)
        {
            return null;
        }

        return mStoryPanel.GetCurrentStory();
    }

    /// <summary>
    /// Uses an ordinal, case-sensitive comparison against the current step's GOName; returns false
    /// when there is no panel, no story, or no valid name.
    /// </summary>
    public bool IsMatchingGOInput(string name)
    {
        if(mStoryPanel == null)
        {
            return false;
        }

        FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();

        if(currentStory != null 
            && currentStory.GOName.Valid() 
            && string.Equals(currentStory.GOName, name))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same check against ButtonName; the store passes tab button names here.
    /// </summary>
    public bool IsMatchingButtonInput(string name)
    {
        if(mStoryPanel == null)
        {
            return false;
        }

        FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();

        if(currentStory != null 
            && currentStory.ButtonName.Valid()  
            && string.Equals(currentStory.ButtonName, name))
        {
            return true;
        }

        return false;
    }

#endregion



}
