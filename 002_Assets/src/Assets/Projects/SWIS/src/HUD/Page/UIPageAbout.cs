using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Page for showing the About dialog.
/// </summary>
public class FPageAbout : FUIPage
{
    protected FNode mDialog;                // Area where the content of the popup is arranged
    protected FLabel mTitleLabel;           // Label containing the title
    protected FUIButton mCloseButton;       // Button to close the dialog
    protected FUIScrollList mScrollList;    // List of text items

    /// <summary>
    /// Stretched as a sliced sprite to fill the 700x640 dialog node.
    /// </summary>
    protected string mBackgroundTexture = "VectorBox06.png";
    /// <summary>
    /// Only the starting size for Initialize. RefreshListSize overwrites it with the list's
    /// resolved extents.
    /// </summary>
    protected Vector2 mScrollListSize = new Vector2(660, 510);
    /// <summary>
    /// 640 wide inside the 660-wide list, leaving 10 px on each side.
    /// </summary>
    protected Vector2 mScrollListItemSize = new Vector2(640, 200);
    /// <summary>
    /// Passed to every FAboutListItem as its spacing value.
    /// </summary>
    protected float mBetweenItemSpacing = 60f;

    public FPageAbout()
        : base("About")
    {
    }

    public override void Initialize()
    {
        DarkenLowerPages = true;

        base.Initialize();

        // Create a collider that dims the background and captures any touch that might otherwise make it through
        FUICollider fullScreenCollider = new FUICollider("AboutCollider", false);
        // SetSize takes whole pixels, so the screen size is floored before use.
        fullScreenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        fullScreenCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        fullScreenCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(fullScreenCollider);

        // Contains the About popup
        mDialog = new FNode("AboutDialog");
        mDialog.AddSimpleConstraintX(700, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDialog.AddSimpleConstraintY(640, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mDialog);

        // Background sprite behind the popup, and as big as the parent node
        FSlicedSprite bgSprite = new FSlicedSprite(mBackgroundTexture);
        bgSprite.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT);
        bgSprite.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT);
        bgSprite.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP);
        bgSprite.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM);
        mDialog.AddChild(bgSprite);
        
        // Title
        mTitleLabel = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("About"), 64f);
        mTitleLabel.AddSimpleConstraintX(430, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        // 64 px tall, with its top 36 px below the dialog's top edge. Its bottom therefore sits
        // 100 px down.
        mTitleLabel.AddSimpleConstraintY(64f, null, FNode.Sides.TOP, FNode.Sides.TOP, -36.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mTitleLabel);

        // Close button
        float closeButtonYOffset = 7;
        mCloseButton = new FUIButton("Resume");
        mCloseButton.SetBackground(FHUD.DefaultButton1BGImage);
        mCloseButton.SetText(FLoc.GetString("OkButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14f);
        // Removing first keeps the handler from being attached twice if Initialize runs again.
        // Removing a handler that was never attached does nothing.
        mCloseButton.HandleRelease -= HandleCloseButton;
        mCloseButton.HandleRelease += HandleCloseButton;
        mCloseButton.AddSimpleConstraintX(250, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        // The button's vertical centre sits 7 px above the background's bottom edge, so the button
        // straddles the dialog border.
        mCloseButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, bgSprite, FNode.Sides.BOTTOM, FNode.Sides.CENTER_Y, closeButtonYOffset, FNode.ScaleControls.NONE);
        mDialog.AddChild(mCloseButton);

        // Scroll list to place the text items in
        mScrollList = new FUIScrollList("AboutScrollList");
        mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
        mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        // The list height comes from these two constraints, not from mScrollListSize.y. It is 640
        // - 100 - 30 - 30 = 480 px.
        mScrollList.AddConstraint(FNode.Sides.TOP, mTitleLabel, FNode.Sides.BOTTOM, -30.0f);
        mScrollList.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 30.0f);
        mDialog.AddChild(mScrollList);
        mScrollList.ClipToExtents = true;
        mScrollList.CanScrollX = false;
        mScrollList.CanScrollY = true;

        TransitionStyle = TransitionStyles.Fade;
        HandleResize();

        AddAboutItemsToList();
    }

    /// <summary>
    /// Redo the layout for this page
    /// </summary>
    /// <param name="style">The layout style to use</param>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);
        RefreshListSize();
    }

    /// <summary>
    /// Called when this UIPage has appeared onstage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        TransitionIn(mDialog);
        // Runs after the page is on stage so the list uses its resolved extents.
        RefreshListSize();
    }

    /// <summary>
    /// Handle the user pressing the close button, and close the About page.
    /// </summary>
    /// <param name="button">The FUIButton instance clicked on.</param>
    /// <param name="touch">The current touch event.</param>
    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
    }

    /// <summary>
    /// The user pressed the hardware back key (Android).
    /// </summary>
    /// <returns>If back was consumed, return true to avoid using the default behavior.</returns>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog);
        // Returning true consumes the back key, so the default back behaviour does not also run.
        return true;
    }

    /// <summary>
    /// Populate the list with the About text entries.
    /// </summary>
    protected void AddAboutItemsToList()
    {
        // Clears earlier entries so calling this again does not duplicate them.
        mScrollList.RemoveItems(true);

        XmlElement textNuggetTexts = FUtil.LoadXmlAsset("Data/TextNuggets");
        // If the asset is missing, the list stays empty but is still laid out and scrolled to the
        // start.
        if (textNuggetTexts != null)
        {
            foreach (XmlNode childNode in textNuggetTexts.ChildNodes)
            {
                // Comments and whitespace nodes are skipped. The cast below relies on this.
                if (childNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                XmlElement el = childNode as XmlElement;
                string category = el.GetAttrib("Category");
                if (string.IsNullOrEmpty(category))
                {
                    continue;
                }

                // Case-insensitive, so "about" and "ABOUT" also match.
                if (string.Compare(category, "About", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string title = el.GetAttrib("Title");
                    string locTitle = el.GetAttrib("LocTitle");
                    // A literal Title wins. LocTitle is looked up only when Title is not Valid.
                    if (!title.Valid() && locTitle.Valid())
                    {
                        title = FLoc.GetString(locTitle);
                    }
                    string text = el.GetAttrib("Text");
                    string locText = el.GetAttrib("LocText");
                    if (!text.Valid() && locText.Valid())
                    {
                        text = FLoc.GetString(locText);
                    }
		            if (!string.IsNullOrEmpty(text))
		            {
			            // Turns escape sequences in the attribute text, such as \n, into real
			            // characters. A malformed escape makes Regex.Unescape throw
			            // ArgumentException.
			            text = System.Text.RegularExpressions.Regex.Unescape(text);
		            }

                    FAboutListItem newEntry = new FAboutListItem();
                    newEntry.Initialize();
                    newEntry.SetData(mScrollListItemSize, title, text, mBetweenItemSpacing);
                    mScrollList.AddItem(newEntry);
                }
            }
        }

        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();
        // Starts the view at the minimum scroll position, i.e. the first item.
        mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
    }

    /// <summary>
    /// Update the width of the scrolllist to fit its contents, 
    /// but do not change the height(to respect screen estate).
    /// </summary>
    protected void RefreshListSize()
    {
        for (int i = 0; i < mScrollList.GetNumItems(); ++i )
        {
            FUIScrollListItem item = mScrollList.GetItem(i);

            // Only FAboutListItem entries are resized. Other item types keep their size.
            if (item != null && item is FAboutListItem)
            {
                FAboutListItem aboutItem = item as FAboutListItem;
                aboutItem.RefreshSize();
            }
        }

        // Adopts the size the constraints actually produced, so the vertical layout matches the
        // list on screen.
        mScrollListSize.x = mScrollList.Extents.width;
        mScrollListSize.y = mScrollList.Extents.height;

        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();
        mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
    }
}
