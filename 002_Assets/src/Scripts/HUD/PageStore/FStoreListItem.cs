using System;
using System.Text;
using UnityEngine;
using Valleza.Server;
using Valleza.Shared.Data;

// StoreListItem is a node that shows up in the Store Panel
public class FStoreListItem : FUIScrollListItem
{
    protected FNode mPanel;
    protected FUIButton mItemButton;
    protected FLabel mName;
    protected FLabel mDescription;
    protected FStoreItem mStoreItem;
    protected FSprite mCostIcon;
    protected FLabel mCost;
    protected FSprite mItemImage;
    protected FIAPPack mIAPPack;
    protected FSlicedSprite mBuyButton;
    protected FLootTable mLootTable;

    public FStoreListItem()
    {
    }

    /// <summary>
    /// Builds or rebuilds the row for one store item. Child nodes are created only while still
    /// null, so a second call reuses them and reapplies only their layout constraints. The item is
    /// shown greyed out when buying it would exceed the player's storage.
    /// </summary>
    public void Initialize(Vector2 size, FStoreItem item)
    {
        base.Initialize();
        mStoreItem = item;

        mIAPPack = null;
        if (item.IsIAP)
        {
            mIAPPack = FIAPManager.GetPack(item.IAPName);
        }

        mLootTable = null;
        if (item.IsCraftingPack)
        {
            mLootTable = FApp.LootTableManager.GetLootTable(item.LootTable);
        }

        // The panel is what everything lives in. 
        if (mPanel == null)
        {
            mPanel = new FNode("StoreItemPanel");
        }
        // We're going to create a constraint where the node's width is fitted between the top and bottom of the screen (there won't
        // be any space above or below when instantiated)
        mPanel.AddSimpleConstraintX(size.x, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        mPanel.AddSimpleConstraintY(size.y, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Pixels);
        AddChild(mPanel);

        // The button stuff
        if (mItemButton == null)
        {
            mItemButton = new FUIButton("ItemButton" + item.Name);
            mItemButton.SetBackground("VectorBox04.png", false);
            // Removing the handler before adding it keeps exactly one subscription, so a single
            // release never fires a purchase twice.
            mItemButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleItemButton);
            mItemButton.HandleRelease += new Action<FUIButton, FTouch>(HandleItemButton);
            mItemButton.ColliderHeightScale = 1.2f;
        }
        mItemButton.AddSimpleConstraintX(size.x * 0.95f, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        // The height of each button needs to be this scroll item height minus the extra height - this is because we need a bit of a gap between the buttons
        mItemButton.AddSimpleConstraintY(size.y - FPageStore.cExtraHeight, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Pixels);
        mPanel.AddChild(mItemButton);

        // Set up the name label for the display
        string nameString = "";
        // Gem IAP packs are titled by the number of gems they give. Other items with a positive
        // Count use that count, and anything else falls back to the localized title.
        if (mIAPPack != null && mIAPPack.Item == FIAPPack.Items.Gems)
        {
            nameString = mIAPPack.ItemCount.ToString();
        }
        else if (item.Count > 0)
        {
            nameString = item.Count.ToString();
        }
        else
        {
            nameString = FLoc.GetString("StoreItem." + item.Name + ".Title");
        }

        if (mName == null)
        {
            mName = new FLabel(FHUD.DefaultFontStyle, nameString, 36);
        }
        mName.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        mName.AddSimpleConstraintY(55, null, FNode.Sides.Center, FNode.Sides.Center, 15, FNode.ScaleControls.Pixels);
        mItemButton.AddChild(mName);

        // Keep button enabled unless there's something to stop it - will be set to false below
        Color = Color.white;
        FResourceType resourceType = null;
        int resourceAmountToGrant = 0;
        bool canBuyResourceItem = true;
        string detailsString = "";
        // Set up the description for the display

        if (item.IsCraftingPack)
        {
            // Crafting packs are limited by Inventory capacity rather than by the item's Resource,
            // because opening a pack fills inventory slots.
            resourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Inventory);
            if (resourceType != null)
            {
                int amount = FApp.PlayerData.GetResourceAmount(resourceType);
                int max = FApp.PlayerData.GetResourceMax(resourceType);
                // Check and see if there's any space to add any of this with regards to value
                if (amount >= max)
                {
                    canBuyResourceItem = false;
                }
                if (!canBuyResourceItem)
                {
                    detailsString = FLoc.GetString("StoreItem.InventoryFull");
                    Color = Color.grey;
                }
                else
                {
                    detailsString = FLoc.GetString("StoreItem." + item.Name + ".Details");
                }
            }
        }
        else if (FUtil.Valid(item.Resource))
        {
            resourceType = FApp.ResourceManager.GetType(item.Resource);
            if (resourceType != null)
            {
                // Let's see if the player has a specific amount or wants the vault filled
                int amount = FApp.PlayerData.GetResourceAmount(resourceType);
                int max = FApp.PlayerData.GetResourceMax(resourceType);
                if (item.Percent > 0)
                {
                    // Integer percent of capacity, truncated. For example, max 999 at 10% grants
                    // 99. With max 1000 at 25% the grant is 250, so a player already holding 800
                    // is blocked because 800 + 250 exceeds 1000.
                    resourceAmountToGrant = (max * item.Percent) / 100;
                    if (amount + resourceAmountToGrant > max)
                    {
                        canBuyResourceItem = false;
                    }
                }
                else if (item.Fill)
                {
                    // Fill grants exactly the missing amount. For example, max 1000 with 700 held
                    // grants 300. Being at or above max leaves nothing to buy.
                    resourceAmountToGrant = max - amount;
                    if (amount >= max)
                    {
                        canBuyResourceItem = false;
                    }
                }
                if (!canBuyResourceItem)
                {
                    detailsString = FLoc.GetString("StoreItem.NotAvailable");
                    Color = Color.grey;
                }
                else
                {
                    detailsString = resourceAmountToGrant.ToString() + " " + resourceType.VisibleName;
                }
            }
        }
        else
        {
            detailsString = FLoc.GetString("StoreItem." + item.Name + ".Details");
        }
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, "", 24);
            mDescription.JustificationY = FNode.Sides.Bottom;
            mDescription.ClipAndWrap(true);
        }
        mDescription.Text = detailsString;
        
        mDescription.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        mDescription.AddSimpleConstraintY(80, mName, FNode.Sides.Top, FNode.Sides.Bottom, 0, FNode.ScaleControls.Pixels);
        mItemButton.AddChild(mDescription);

        // Set up the 'buy' button which is just a sprite of a number of items and the cost of them in gems
        if (mBuyButton == null)
        {
            mBuyButton = new FSlicedSprite("BuyButton", "InnerButtonGreen.png", -1);
        }
        mBuyButton.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        mBuyButton.AddSimpleConstraintY(55, null, FNode.Sides.Top, FNode.Sides.Top, 15, FNode.ScaleControls.Pixels);
        mItemButton.AddChild(mBuyButton);
       
        // Set up the cost for the display
        if (mCost == null)
        {
            string costString = "";
            if (mIAPPack != null)
            {
                costString = mIAPPack.ExternalCostString;
            }
            else if (item.IsCraftingPack)
            {
                costString = item.Cost.ToString();
            }
            else if (resourceType != null && resourceAmountToGrant > 0)
            {
                costString = FApp.ResourceManager.GetGemCostForGold(resourceAmountToGrant).ToString();
            }
            else
            {
                costString = item.Cost.ToString();
            }
            mCost = new FLabel(FHUD.DefaultFontStyle, costString, 36);
        }
        mCost.AddSimpleConstraintX(size.x * 0.9f, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
        mCost.AddSimpleConstraintY(50, mBuyButton, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Pixels);
        mItemButton.AddChild(mCost);

        // SpendResource decides which currency icon is drawn next to the cost. IAP items skip the
        // icon because their cost string comes from the pack.
        FResourceType cResourceType = FApp.ResourceManager.GetType(mStoreItem.SpendResource);

        if (!item.IsIAP)
        {
            if (mCostIcon == null)
            {
                string costIconString = cResourceType.Icon;
                mCostIcon = new FSprite("CostIcon", costIconString);
            }
            mCostIcon.AddSimpleConstraintX(64, mCost, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Pixels);
            mCostIcon.AddSimpleConstraintY(64, mCost, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Pixels);
            mItemButton.AddChild(mCostIcon);
        }

        // The image which is a representation of the store item
        string imageString = "";
        if (mIAPPack != null)
        {
            imageString = mIAPPack.Icon;
        }
        else
        {
            imageString = item.Icon;
        }
        if (FUtil.Valid(imageString))
        {
            // Icons may be configured with or without the extension. The suffix is added only when
            // it is missing, so it is never doubled.
            if (!imageString.EndsWith(".png"))
            {
                imageString += ".png";
            }
            if (mItemImage == null)
            {
                mItemImage = new FSprite("ItemImage", imageString);
            }
            mItemImage.AddSimpleConstraintX(150, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Pixels);
            mItemImage.AddSimpleConstraintY(150, mName, FNode.Sides.Bottom, FNode.Sides.Top, 5, FNode.ScaleControls.Pixels);
            mItemButton.AddChild(mItemImage);
        }
        ResizeChildren();
    }

    protected void HandleItemButton(FUIButton button, FTouch touch)
    {
        // While the story popup is up, only the button whose name the current story step expects,
        // and only when the story can advance, gets through. Every other tap is ignored.
        if (FApp.HUD.PageStoryPopup.On)
        {
            // This is bad - but it works for now - let's see if there's a story "next" command with
            // the name matching this item name - if there is not a story, this will be skipped
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }

        FPageOkDialog popup = null;

        // Play an audio clip, new UIButton2 plays a really quite pop, you can hardly hear it.
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        FApp.HUD.PageStore.ClearPopups();

        FResourceType resourceType = FApp.ResourceManager.GetType(mStoreItem.SpendResource);

        // A non-IAP item whose spend resource cannot be resolved stops here. Both dialog paths
        // below read resourceType.VisibleName.
        if (!mStoreItem.IsIAP && resourceType == null)
        {
            return;
        }

        if (mIAPPack != null)
        {
            FIAPManager.BuyPack(mIAPPack.Name, ConfirmIAPPurchase, CancelIAPPurchase);
            FApp.HUD.PageStore.StartSpinner();
        }
        else if (mStoreItem.IsCraftingPack)
        {
            if (mLootTable != null)
            {
                int amount = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Inventory);
                int max = FApp.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Inventory);
                // Check and see if there's any space to add any of this with regards to value
                if (amount < max)
                {
                    if (FApp.PlayerData.CanPayCost(mStoreItem.SpendResource, mStoreItem.Cost))
                    {
                        int cost = mStoreItem.Cost;

                        // Ask the player if they want to Buy
                        string title = FLoc.GetString("StoreItem." + mStoreItem.Name + ".Title");
                        // The dialog transition is suppressed while the story popup is showing.
                        bool transition = !FApp.HUD.PageStoryPopup.On;

                        popup = FApp.HUD.OpenYesNoDialog(FLoc.Format("StorePurchase.Buy.Title", title),
                            FLoc.Format("StorePurchase.Buy.Body", 1, title, cost, resourceType.VisibleName),
                            FLoc.GetString("BuyButton"), delegate { ConfirmBuyCraftingPacks(mStoreItem, 1, cost); },
                            FLoc.GetString("CancelButton"), null,
                            FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top,
                            FPageOkDialog.AndroidBackButtonType.Button1, null, transition);
                    }
                    else if (mStoreItem.SpendResource == "Gems")
                    {
                        popup = FApp.HUD.OpenYesNoDialog(FLoc.GetString("StorePurchase.NotEnoughGems.Title"),
                            FLoc.GetString("StorePurchase.NotEnoughGems.Body"),
                            FLoc.GetString("YesButton"), GetGems,
                            FLoc.GetString("NoButton"), null,
                            FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade,
                            FPageOkDialog.AndroidBackButtonType.Button1, null, true);
                    }
                    else
                    {
                        FApp.HUD.PageStore.CenterScreenMessage(FLoc.Format("StorePurchase.NotEnoughResource", resourceType.VisibleName),
                            FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                    }
                }
                else
                {
                    FApp.HUD.PageStore.CenterScreenMessage(FLoc.GetString("StoreItem.InventoryFull"),
                        FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                }
            }
        }
        else
        {
            // If we're buying a prepackaged item from the gem store now such as 100 gold, 500 gold, 1000 gold,
            // we need to make sure we don't buy too much of an item, i.e. more than the total amount of gold, so this code
            // alters how big the sale is based on what is legal; note we still need to make sure we have enough gems available
            // for the purchase.
            FResourceType rType = null;
            int amount = 0;
            bool canBuy = true;
            bool isFull = false;
            if (FUtil.Valid(mStoreItem.Resource))
            {
                rType = FApp.ResourceManager.GetType(mStoreItem.Resource);
                if (rType != null)
                {
                    int playerAmount = FApp.PlayerData.GetResourceAmount(rType);
                    int max = FApp.PlayerData.GetResourceMax(rType);
                    // Check and see if there's any space to add any of this with regards to value
                    if (playerAmount >= max)
                    {
                        isFull = true;
                        canBuy = false;
                    }
                    else if (mStoreItem.Percent > 0)
                    {
                        amount = (max * mStoreItem.Percent) / 100;
                        if (playerAmount + amount > max)
                        {
                            canBuy = false;
                        }
                    }
                    else if (mStoreItem.Fill)
                    {
                        amount = max - playerAmount;
                    }
                }
            }
            if (!canBuy)
            {
                if (isFull)
                {
                    FApp.HUD.PageStore.CenterScreenMessage(FLoc.Format("StoreItem.VaultFull", rType.VisibleName),
                        FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                }
                else
                {
                    FApp.HUD.PageStore.CenterScreenMessage(FLoc.Format("StoreItem.NotEnoughSpace", rType.VisibleName),
                        FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                }
            }
            else if (!FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, mStoreItem.Cost))
            {
                popup = FApp.HUD.OpenYesNoDialog(FLoc.GetString("StorePurchase.NotEnoughGems.Title"),
                    FLoc.GetString("StorePurchase.NotEnoughGems.Body"),
                    FLoc.GetString("YesButton"), GetGems,
                    FLoc.GetString("NoButton"), null,
                    FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button1, null, true);
            }
            else
            {
                // Gem to resource exchange
                int gemCost = mStoreItem.Cost;
                int count = mStoreItem.Count;
                // A grant from Percent or Fill replaces the configured Cost and Count with a price
                // computed for the actual amount. Fixed bundles keep the item's own values.
                if (rType != null && amount > 0)
                {
                    gemCost = FApp.ResourceManager.GetGemCostForResource(rType.ID, amount);
                    count = amount;
                }
                bool transition = !FApp.HUD.PageStoryPopup.On;
                popup = FApp.HUD.OpenYesNoDialog(FLoc.Format("StorePurchase.Buy.Title", rType.VisibleName),
                    FLoc.Format("StorePurchase.Buy.Body", count, rType.VisibleName, gemCost),
                    FLoc.GetString("BuyButton"), delegate { ConfirmBuyItem(rType, count, gemCost); },
                    FLoc.GetString("CancelButton"), null,
                    FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top,
                    FPageOkDialog.AndroidBackButtonType.Button1, null, transition);
            }
        }

        // The story popup is raised above the dialog just opened. The button the story step names
        // inside that dialog is chosen to bounce. Paths that opened no dialog leave popup null,
        // which clears BounceNode.
        if (FApp.HUD.PageStoryPopup.On)
        {
            FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
            if (storyEvent != null)
            {
                FApp.HUD.PageStoryPopup.MoveToTop();
                FApp.HUD.PageStoryPopup.UnDarken(false);
                FApp.HUD.PageStore.BounceNode = popup != null ? popup.FindChildWithName(storyEvent.ButtonName, true) : null;
                if (FApp.HUD.PageStore.BounceNode != null)
                {
                    FApp.HUD.PageStore.BounceTimer = FPageStore.cTimeBetweenBounces;
                }
            }
        }
    }

    // Determine what gets sent back after the IAP purchase - this is a delegate for FIAPManager.BuyPack()
    protected void ConfirmIAPPurchase()
    {
        // The spinner is stopped before the null check, so it is turned off even when there is no
        // pack.
        FApp.HUD.PageStore.StopSpinner();

        if (mIAPPack == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
        FApp.HUD.RefreshPages(); // not optimal, just a quick fix to refresh everything on success
    }

    protected void CancelIAPPurchase()
    { // this doesn't cancel anything really, it just turns off the Unitycash thing
        FApp.HUD.PageStore.StopSpinner();
    }

    protected void GetGems()
    {
        FApp.HUD.PageStore.OpenToTab("Gems");
    }

    protected void ConfirmBuyCraftingPacks(FStoreItem packName, int count, int cost)
    {
        // If we've got a store popup going on, skip this
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        // Only gem spending is reported to the server. Any other spend resource is sent as 0.
        int gemsToServer = mStoreItem.SpendResource
            == "Gems" ? cost : 0;

        // The cost is deducted locally before the server request. Saving happens in the server
        // callback, or immediately when the server is disabled.
        FApp.PlayerData.PayCost(mStoreItem.SpendResource, cost);

        FApp.HUD.PageStore.StartSpinner();
        FApp.HUD.PageStore.Darken();

        if (FServer.EnableServer)
        {
            // The spinner and the darkening are undone only inside this callback, after the pack
            // contents have been handed to the pack-open page.
            FServer.Player.PurchaseStoreItem(StoreItemCategory.GearPack, packName.Name, count, gemsToServer, delegate(FMatchLootCollection purchases)
            {
                FApp.PlayerData.Save();
                FApp.HUD.PageCraftingPackOpen.OpenPack(purchases);

                FApp.HUD.PageStore.StopSpinner();
                FApp.HUD.PageStore.UnDarken(false);

                var pack_open_event = new Valleza.Analytics.Events.PackOpenEvent();
                pack_open_event.SetData(purchases.recipes);
                pack_open_event.Send();
            });
        }
        else
        {
            FApp.PlayerData.Save();
        }
    }

    protected void ConfirmBuyItem(FResourceType rType, int count, int gemCost)
    {
        // Gems are deducted, then count units of rType are granted. Both values were fixed when
        // the dialog opened and are not checked again here.
        FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
        FApp.PlayerData.EarnResource(rType, count);

        FApp.HUD.PageStore.TransitionOut();
    }
}
