using Valleza.Server.Data;
using UnityEngine;

/**
 * FGuildSearchListItem, a guild found in a search.
 */
public class FGuildSearchListItem : FUIScrollListItem
{
    /** The guild find in the search. */
    protected FGuild mGuild;
    
    /** Show the guild in the search. */
    protected FUIButton mGuildButton;

    /** Ctor. */
    public FGuildSearchListItem()
    {
    }

    /** An outside class will call this method to set up this scroll item with its data. */
    public void Initialize(FGuild guild )
    {
        // store it
        mGuild = guild;

        // guild button
        if (mGuildButton == null)
        {
            // Made and subscribed once, so reusing this item for another guild does not attach the
            // handler twice.
            mGuildButton = new FUIButton("GuildButton");
            mGuildButton.SetBackground("InnerButtonBlue.png");
            mGuildButton.HandleRelease += HandleGuildButton;
        }
        // Text is set on every call, so a reused item shows the guild it now holds.
        mGuildButton.SetText(guild.Name, FHUD.DefaultFontStyle, 36f, 6);
        float gap = 5f;
        // Inset 5 units from every edge of the item. Left and top take +gap, right and bottom take
        // -gap, so each side moves inward.
        mGuildButton.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, gap, FNode.ScaleControls.WidthAndHeight);
        mGuildButton.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, -gap, FNode.ScaleControls.WidthAndHeight);
        mGuildButton.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, -gap, FNode.ScaleControls.WidthAndHeight);
        mGuildButton.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, gap, FNode.ScaleControls.WidthAndHeight);
        AddChild(mGuildButton);
    }

    /** Called when one clicks on the button. */
    protected void HandleGuildButton(FUIButton button, FTouch touch)
    {
        // check state
        if (mGuild == null) return;

        // The click only hands the guild to the guilds page. This item does nothing else with it.
        FApp.HUD.PageGuilds.FoundGuild = mGuild;
    }

} // class FGuildSearchListItem
