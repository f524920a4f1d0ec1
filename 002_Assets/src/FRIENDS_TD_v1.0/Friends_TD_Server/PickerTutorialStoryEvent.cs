using System.Xml;

/// <summary>
/// 
/// PickerTutorialStoryEvent
/// 
/// Also show some text on the *hero* selection as a tutorial.
/// 
/// </summary>
public class PickerTutorialStoryEvent : FStoryEvent
{
    public int mSlot;

    public string mCardName = string.Empty;

    public PickerTutorialStoryEvent()
    {
    }

    /// <summary>
    /// A missing Slot becomes -1. A missing Card leaves the name empty, and FCampaignLevel then
    /// skips the card-name substitution.
    /// </summary>
    public override bool LoadXml( XmlElement root )
    {
        if ( !base.LoadXml( root ) )
            return false;

        mSlot = root.GetAttrib( "Slot", -1 );

        mCardName = root.GetAttrib( "Card", string.Empty );

        return true;
    }
}
