/*
 * Scroll-list row that holds a single card display filling the row. Init must run first, since it
 * creates the display and wires the click callbacks; SetCardData then puts a card in it and plays
 * the reveal animation when the player has not seen that card before.
 */
using UnityEngine;

public class FCardSlotPanel : FUIScrollListItem
{
    protected FCardDisplay mCardDisplay;

    public FCardSlotPanel()
    {
    }

    #region Members

    protected FPlayer Player
    {
        get;
        set;
    }

    public FCardDisplay Card
    {
        get { return mCardDisplay; }
    }
    /// <summary>
    /// Null until Init has created the card display.
    /// </summary>
    public FUICollider Collider
    {
        get
        {
            if (mCardDisplay == null)
            {
                return null;
            }
            return mCardDisplay.GetCollider();
        }
    }

    #endregion

    #region Functions

    /// <summary>
    /// The display is pinned to all four edges of the row, so it resizes with the row, and it
    /// starts with no card until SetCardData is called.
    /// </summary>
    public void Init(FPlayer player, FCardDisplay.CardClickedFunc cardClickedFunc, FCardDisplay.CardClickedFunc cardDoubleClickedFunc, FScrollNode scrollNode, int index = -1)
    {
        Player = player;
        mCardDisplay = new FCardDisplay(player, false, false);
        mCardDisplay.AddConstraint(Sides.Left, null, Sides.Left, 0f, ScaleControls.ScaleBoth);
        mCardDisplay.AddConstraint(Sides.Right, null, Sides.Right, 0f, ScaleControls.ScaleBoth);
        mCardDisplay.AddConstraint(Sides.Top, null, Sides.Top, 0f, ScaleControls.ScaleBoth);
        mCardDisplay.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0f, ScaleControls.ScaleBoth);
        mCardDisplay.Init(cardClickedFunc, cardDoubleClickedFunc, index, null, true, true, scrollNode);
        AddChild(mCardDisplay);
    }

    /// <summary>
    /// Expects Init to have run, since the display is used without a null check; a null item clears
    /// the card without the new-card check.
    /// </summary>
    public void SetCardData(FCard item, bool isEquipped)
    {
        // Rows built without a player fall back to the human player from player data.
        if (Player == null)
        {
            Player = FApp.PlayerData.HumanPlayer;
        }
        mCardDisplay.SetCard(item, Player);
        if (item != null)
        {
            // The reveal animation runs only for cards the player data still marks as new.
            if (FApp.PlayerData.IsCardNew(item.Name))
            {
                mCardDisplay.EnableRevealAnimation(0, 0);
            }
        }
        ResizeChildren();
    }

    public void SetCardLevelScale(float scale)
    {
        mCardDisplay.SetLevelScale(scale);
    }

    public void SetCardLevelOffset(float xoff, float yoff)
    {
        mCardDisplay.SetLevelOffset(xoff, yoff);
    }

    #endregion
}
