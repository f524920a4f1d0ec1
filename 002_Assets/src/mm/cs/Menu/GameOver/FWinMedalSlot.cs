/*
 * A game-over scroll-list slot that shows one medal: a fixed hero-XP icon over a dark background,
 * with the localized title below it. When the medal was not earned, Init dims the icon and turns
 * the title red. The nodes are built lazily on the first Init and reused after that, while their
 * constraints are added again on every call. The pop-in effect methods work as they do for item
 * slots.
 */
using UnityEngine;

public class FWinMedalSlot : FUIScrollListItem {
    protected FCardDisplay mCardDisplay;
    protected FSlicedSprite mItemBG;
    protected FSprite mItem;
    protected FLabel mText;
    protected FNode mPopInFX;

    protected static Vector2 cIconSize = new Vector2(64, 64);
    /// <summary>
    /// title is a localization key looked up through FLoc.GetString. earned only changes colours,
    /// and only when it is false; an earned medal keeps the colours it already has.
    /// </summary>
    public void Init(string title, bool earned) {
        if (mItemBG == null) {
            mItemBG = new FSlicedSprite("ItemBG", "WhiteBlock.png");
            mItemBG.Color = FUtil.FromHex(Color, "252525");
        }
        // Uses the card node size, so medal slots match the size of item and card slots in the
        // same list.
        mItemBG.AddSimpleConstraintX(FCardDisplay.cNodeSize.x, null,
                FNode.Sides.CENTER_X, FNode.Sides.CENTER_X,
                0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
        mItemBG.AddSimpleConstraintY(FCardDisplay.cNodeSize.y, null,
                FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y,
                0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
        AddChild(mItemBG);

        if (mItem == null) {
            mItem = new FSprite("Icon", "IconHeroXP.png");
        }
        mItem.AddSimpleConstraintX(cIconSize.x, mItemBG, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
        // The icon is raised 20 units off the background's centre, which leaves the bottom band
        // for the title label.
        mItem.AddSimpleConstraintY(cIconSize.y, mItemBG, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 20.0f, FNode.ScaleControls.RELATIVE_DEPTH);
        AddChild(mItem);

        float margin = 8.0f;
        string title_loc = FLoc.GetString(title);

        if (mText == null) {
            // The title text is set only at creation, so a reused slot keeps its first title.
            mText = new FLabel(FHUD.DefaultStrokeFontStyle, title_loc, 24);
        }
        mText.AddConstraint(FNode.Sides.LEFT, mItemBG, FNode.Sides.LEFT, margin, FNode.ScaleControls.RELATIVE_DEPTH);
        mText.AddConstraint(FNode.Sides.RIGHT, mItemBG, FNode.Sides.RIGHT, -margin, FNode.ScaleControls.RELATIVE_DEPTH);
        mText.AddSimpleConstraintY(30.0f, mItemBG, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5, FNode.ScaleControls.RELATIVE_DEPTH);
        AddChild(mText);

        if (!earned) {
          // The icon gets a colour from a hex string and the label turns red, which marks the
          // medal as not earned.
          mItem.Color = FUtil.FromHex(Color, "444444");
          mText.Color = Color.red;
        }
    }
    
    public void EnablePopInFX(bool inWinState) {
        // Which prefab is used is fixed at first creation; DisablePopInFX must be called before
        // another state can take effect.
        if (mPopInFX == null) {
            if(inWinState) {
                mPopInFX = new FGameObjectNode("Prefabs/FX/FXEndGameGains");
            }
            else {
                mPopInFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsDefeat");
            }
        }
        mPopInFX.sortZ = 1000;
        AddChild(mPopInFX);
        mPopInFX.MoveToBottom();
    }
    
    public void DisablePopInFX() {
        if (mPopInFX != null) {
            FNode.Cleanup(mPopInFX);
            mPopInFX = null;
        }
    }
}
