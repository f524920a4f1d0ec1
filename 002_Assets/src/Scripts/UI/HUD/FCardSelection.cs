/*
 * HUD node that shows a player's loadout as a row of card panels on a sliced background: first an
 * ambassador panel, then one panel per equipped card slot. RefreshCards rebuilds the row from the
 * player's EquippedCards and the human player's unlocked slot count. The slot panels are kept in
 * mEquippedCards with list index equal to slot index, which FindEmptySlot, FindCardSlot and
 * GetSlotDisplay rely on; the ambassador panel is not in that list.
 */
using UnityEngine;
using System.Collections.Generic;
using Valleza.Server;

public class FCardSelection : FNode
{
    /// <summary>
    /// Passed to every slot panel; the ambassador panel uses AmbassadorCardTapped instead.
    /// </summary>
    protected FCardDisplay.CardClickedFunc mCardClickedFunc;
    protected FCardDisplay.CardClickedFunc mCardDoubleClickedFunc;
    protected FPlayer mPlayer;

    protected FSlicedSprite mBackground;
    /// <summary>
    /// Index i holds the panel for slot i; filled only by RefreshCards.
    /// </summary>
    protected List<FCardDisplay> mEquippedCards;

    public FCardSelection()
    {
    }
    /// <summary>
    /// Stores the callbacks and player, sizes the background to the given size centred on the
    /// parent, then builds the card row, so callers need nothing else before using the slot
    /// queries.
    /// </summary>
    public void Init(FCardDisplay.CardClickedFunc cardClickedFunc, FCardDisplay.CardClickedFunc cardDoubleClickedFunc, FPlayer player, Vector2 size)
    {
        mCardClickedFunc = cardClickedFunc;
        mCardDoubleClickedFunc = cardDoubleClickedFunc;
        mPlayer = player;
        // The background is created once and reused if Init runs again.
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("CardTitleBG", "VectorBox03.png", -1f);
        }
        mBackground.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.ScaleBoth);
        mBackground.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.ScaleBoth);

        AddChild(mBackground);

        RefreshCards();
    }

    public FPlayer Player
    {
        get { return mPlayer; }
        set { mPlayer = value; }
    }

    #region Functions

    public void RefreshCards()
    {
        // Without a player or an equipped-card map the row is left as it is, and only the child
        // layout runs.
        if (mPlayer != null && mPlayer.EquippedCards != null)
        {
            if (mEquippedCards == null)
            {
                mEquippedCards = new List<FCardDisplay>();
            }
            else
            {
                // Old slot panels are taken off the background before new ones are made, so
                // refreshing does not stack duplicates.
                for (int i = 0; i < mEquippedCards.Count; ++i)
                {
                    mEquippedCards[i].RemoveFromContainer();
                }
                mEquippedCards.Clear();
            }

            // Each panel takes its card width plus a 2 unit gap.
            float width = FCardDisplay.cDisplaySize.x + 2.0f;
            // Centres the row. Example with five slots and a width of 102: xoff = -255 + 51 =
            // -204, and the shift below makes it -255, so the ambassador sits at -255 and the
            // slots at -153, -51, 51, 153 and 255, which is symmetric about zero.
            float xoff = -(FPlayer.cDefaultNumCards * 0.5f) * width + (width * 0.5f);
            // Only a human player's slot panels respond to input.
            bool interactable = mPlayer.IsHuman;

            float vertoffset = 20.0f;
            // Shifts left by half a panel to make room for the ambassador panel in front of the
            // slots.
            xoff -= width * 0.5f;

            // AMBASSADOR:
            FCard ambassadorCard = null;
            bool isAmSelected = false;
            // Only a human player gets the card currently offered by the ambassador service;
            // otherwise the panel is built with no card.
            if (mPlayer.IsHuman && FUtil.Valid(FServer.Ambassador.CurrentOfferedCardName))
            {
                ambassadorCard = FApp.CardManager.GetCard(FServer.Ambassador.CurrentOfferedCardName);
            }

            // Tapping is wired only for a human player, and the tap opens an information dialog,
            // not a picker.
            FCardDisplay ambassadorCardPanel = new FCardDisplay(mPlayer, false, true);
            FCardDisplay.CardClickedFunc cardClickProc = null;
            if (mPlayer.IsHuman) cardClickProc = new FCardDisplay.CardClickedFunc(AmbassadorCardTapped);
            ambassadorCardPanel.Init(cardClickProc, null, -1, ambassadorCard, isAmSelected, false, null);
            ambassadorCardPanel.AddSimpleConstraintX(FCardDisplay.cDisplaySize.x, null, Sides.CenterX, Sides.CenterX, xoff, ScaleControls.ScaleBoth);
            ambassadorCardPanel.AddSimpleConstraintY(FCardDisplay.cDisplaySize.y, null, Sides.CenterY, Sides.CenterY, -vertoffset, ScaleControls.ScaleBoth);

            mBackground.AddChild(ambassadorCardPanel);
            xoff += width;

            ambassadorCardPanel.SetCard(ambassadorCard, mPlayer);

            // Loop through the number of card slots and create entries
            for (int i = 0; i < FPlayer.cDefaultNumCards; ++i)
            {
                // A slot with no entry in EquippedCards stays null and shows as empty.
                FCard card = null;

                bool isLocked = false;
                if (mPlayer.EquippedCards.ContainsKey(i))
                {
                    card = mPlayer.EquippedCards[i];
                }

                // Lock state applies only to the human player; slots at or past the unlocked count
                // are locked and drawn grey.
                if (mPlayer.IsHuman == true)
                {
                    if (i >= FApp.PlayerData.NumCardSlotsUnlocked)
                    {
                        isLocked = true;
                    }
                }

                FCardDisplay cardPanel = new FCardDisplay(mPlayer, false, false);
                cardPanel.Init(mCardClickedFunc, mCardDoubleClickedFunc, i, card, isLocked, interactable, null);
                cardPanel.AddSimpleConstraintX(FCardDisplay.cDisplaySize.x, null, Sides.CenterX, Sides.CenterX, xoff, ScaleControls.ScaleBoth);
                cardPanel.AddSimpleConstraintY(FCardDisplay.cDisplaySize.y, null, Sides.CenterY, Sides.CenterY, -vertoffset, ScaleControls.ScaleBoth);
                mBackground.AddChild(cardPanel);
                xoff += width;

                cardPanel.SetCard(card, mPlayer);

                if (isLocked)
                {
                    cardPanel.Color = Color.grey;
                }
                mEquippedCards.Add(cardPanel);
            }
        }

        ResizeChildren();
    }

    /// <summary>
    /// Returns the lowest slot with no card, searching only unlocked slots; expects RefreshCards to
    /// have filled mEquippedCards.
    /// </summary>
    public bool FindEmptySlot(out int slot)
    {
        bool found = false;
        slot = -1;
        for (int i = 0; i < mEquippedCards.Count && i < FApp.PlayerData.NumCardSlotsUnlocked; ++i)
        {
            if (mEquippedCards[i].Card == null)
            {
                slot = i;
                found = true;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// Finds the slot under a dragged card by comparing the screen position of its drag image with
    /// each slot's. The card's own slot and locked slots are skipped, and the first hit wins.
    /// </summary>
    public bool FindCardSlot(FCardDisplay card, out int slot)
    {
        bool found = false;
        slot = -1;
        for (int i = 0; i < mEquippedCards.Count && i < FApp.PlayerData.NumCardSlotsUnlocked; ++i)
        {
            if (i == card.Index)
            {
                continue;
            }
            float dx = Mathf.Abs(card.DragImage.ScreenConcatenatedMatrix.tx - mEquippedCards[i].ScreenConcatenatedMatrix.tx);
            float dy = Mathf.Abs(card.DragImage.ScreenConcatenatedMatrix.ty - mEquippedCards[i].ScreenConcatenatedMatrix.ty);

            // A hit needs the centres to be closer than half a card width horizontally and 0.8 of
            // a card height vertically; with a 100 by 140 card that is under 50 and 112 units.
            if (dx < FCardDisplay.cDisplaySize.x * 0.5f && dy < FCardDisplay.cDisplaySize.y * 0.8f)
            {
                slot = i;
                found = true;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// Returns null for an out-of-range slot or before the row exists, instead of throwing.
    /// </summary>
    public FCardDisplay GetSlotDisplay(int slot)
    {
        if (mEquippedCards != null)
        {
            if (slot >= 0 && slot < mEquippedCards.Count)
            {
                return mEquippedCards[slot];
            }
        }
        return null;
    }

    /// <summary>
    /// Always reports the tap as handled and leaves outPos at zero.
    /// </summary>
    public bool AmbassadorCardTapped(FCardDisplay card, out Vector2 outPos)
    {
        outPos = Vector2.zero;

        FApp.HUD.OpenOkDialog("Pick Your Ambassador", "This is where you choose which Ambassador you want to bring with you on this fight", null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
        return true;
    }

    #endregion
}
