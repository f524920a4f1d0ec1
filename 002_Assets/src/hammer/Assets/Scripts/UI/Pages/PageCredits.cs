using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

using System.Xml;

#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;

/**
 * A UI page for displaying a list of credits.
 *
 * It gets the text from the Data/TextNuggets xml asset.
 */
public class FPageCredits : FUIPage
{
	/** Dialog box that holds and aligns all the elements of the panel. */
	protected FNode			mDialog					= null;

	/** Title label */
	protected FLabel			mTitleLabel				= null;

	/** Close button */
	protected FUIButton		mCloseButton			= null;

	/** Scroll list that will hold all of the credits */
	protected FUIScrollList		mScrollList				= null;

	/** Background texture */
	protected string			mBackgroundTexture		= "VectorBox06.png";

	/** The size of the scroll list */
	protected Vector2			mScrollListSize			= new Vector2(660.0f, 510.0f);

	/** The size of each item in the list */
	protected Vector2			mScrollListItemSize		= new Vector2(640.0f, 200.0f);

	/** The space between items in the list */
	protected float				mBetweenItemSpacing		= 60.0f;	

	/**
	 * Base constructor
	 */
	public FPageCredits() : base("Credits")
	{
	}
	
	/**
	 * Called to initialize this instance.
	 */
	public override void Initialize()
	{
		DarkenLowerPages = true;
		
		base.Initialize();
		
		FUICollider collider = new FUICollider("CreditsCollider", false);
		collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		collider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		collider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		
		AddChild(collider);	
		
		mDialog = new FNode("CreditsDialog");
		
		mDialog.AddSimpleConstraintX(700.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDialog.AddSimpleConstraintY(640.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);

		AddChild(mDialog);
		
		FSlicedSprite backgroundSprite = new FSlicedSprite(mBackgroundTexture, -1.0f);
		backgroundSprite.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0.0f);
		backgroundSprite.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0.0f);
		backgroundSprite.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0.0f);
		backgroundSprite.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0.0f);	
		mDialog.AddChild(backgroundSprite);
		
		mTitleLabel = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Credits"), 64.0f);
		mTitleLabel.AddSimpleConstraintX(430.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mTitleLabel.AddSimpleConstraintY(64.0f, null, FNode.Sides.Top, FNode.Sides.Top, -30.0f);
		mDialog.AddChild(mTitleLabel);
		
		float buttonOffsetY 		= 7.0f;
		
		mCloseButton = new FUIButton("Resume");
		mCloseButton.SetBackground(FHUD.DefaultButton1BGImage, true);
		mCloseButton.SetText(FLoc.GetString("OkButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize);
		mCloseButton.HandleRelease -= HandleCloseButton;
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(250.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mCloseButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, backgroundSprite, FNode.Sides.Bottom, FNode.Sides.Middle, buttonOffsetY);
		mDialog.AddChild(mCloseButton);
		
		mScrollList = new FUIScrollList("CreditsScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mScrollList.AddConstraint(FNode.Sides.Top, mTitleLabel, FNode.Sides.Bottom, -30.0f);
		mScrollList.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 30.0f);
		mDialog.AddChild(mScrollList);	
		
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		
		TransitionStyle				= TransitionStyles.Fade;
		
		HandleResize();		
		
		AddCreditsItemsToList();
	}

	/**
	 * Called to layout this instance based on screen metrics.
	 *
	 * style - provide LayoutStyles.Default to layout automatically.
	 */	
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		
		RefreshListSize();
	}

	/**
	 * This callback is performed when the object is added to the stage.
	 */
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
		
		RefreshListSize();
	}
	
	/**
	 * Handler for the close button.
	 */
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{	
		FApp.SoundManager.PlaySoundSet("UIButton");

		TransitionOut(mDialog);
	}

	/**
	 * Handler for android back button input
	 */
	public override bool HandleAndroidBackButton()
	{
		// just close the page
		TransitionOut(mDialog);

		// we have handled the input
		return true;
	}

	/**
	 * Adds the credit text data to the list.
	 */
	protected void AddCreditsItemsToList()
	{
		mScrollList.RemoveItems(true);
		
		XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");

		if (root != null)
		{
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				
				XmlElement element = (node as XmlElement);
				
				string groupCategory = element.GetAttrib("Category");
			
				// ignore the entry if we don't have a category.
				if (string.IsNullOrEmpty(groupCategory))
				{
					continue;
				}
				
				if (string.Compare(groupCategory, "Credit", StringComparison.OrdinalIgnoreCase) == 0)
				{
					string title = element.GetAttrib("Title");
					
					string locTitle = element.GetAttrib("LocTitle");
					
					if (!title.Valid() && locTitle.Valid())
					{
						title = FLoc.GetString(locTitle);
					}	
					
					string text = element.GetAttrib("Text");
					
					string locText = element.GetAttrib("LocText");
					
					if (!text.Valid() && locText.Valid())
					{
						text = FLoc.GetString(locText);	
					}
					
					// unescape the string
					if (!string.IsNullOrEmpty(text))
					{
						text = Regex.Unescape(text);
					}
					
					FCreditsListItem item = new FCreditsListItem();
					item.Initialize();
					item.SetData(mScrollListItemSize, title, text, mBetweenItemSpacing);
					
					// add the item to the list
					mScrollList.AddItem(item);
				}	
			}
		}
		
		// layout the items and update the container
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);

		mScrollList.Container.HandleResize();

		// reset the scroll position
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}

	/** 
	 * Refreshes the size of the scroll list after the dialog window had been resized.
	 */
	protected void RefreshListSize()
	{
		// resize all the items in the list first
		for (int i = 0; i < mScrollList.GetNumItems(); i++)
		{
			FUIScrollListItem item = mScrollList.GetItem(i);
			
			if (item != null && item is FCreditsListItem)
			{
				FCreditsListItem creditsItem = (item as FCreditsListItem);
				
				creditsItem.RefreshSize();
			}
		}
		
		// get the new scroll list extents
		mScrollListSize.x = mScrollList.Extents.width;
		mScrollListSize.y = mScrollList.Extents.height;
	
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		
		mScrollList.Container.HandleResize();
		
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}
	
}
