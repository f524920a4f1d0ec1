// A popup that a page keeps open (FUIPage.FinishPopup) and closes on ClearPopups.
public interface IUIPopup
{
    /// <summary>
    /// Squad the popup is about.
    /// </summary>
    FSquad Squad { get; }
    FNode Node { get; }
    FNode DismissNode { get; }
    
    /// <summary>
    /// Exit step the page runs for each popup it clears.
    /// </summary>
    void TransitionOut();
}
