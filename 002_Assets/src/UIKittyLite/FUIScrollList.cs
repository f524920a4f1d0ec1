/*
 * Scrolling list built on FScrollNode. Items derived from FUIScrollListItem are children of one
 * container, mNodeToScroll, whose position is the scroll offset. Each layout method places every
 * item with edge constraints and then sizes the container to the total extent. Initialize has to
 * run before items are added, since it creates the item list and the container. Adding or removing
 * items does not move anything, so a layout method has to be called afterwards. Touch and glide
 * callbacks from the base class are passed on as events, and SignalDeselect fires once the content
 * has been dragged more than DeselectDistance from where the touch began.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base for list entries. List points back to the owning list while the item belongs to it. An
/// ItemSize set here overrides the list's default size in LayoutHorizontal and LayoutVertical only;
/// the grid layouts ignore it.
/// </summary>
public class FUIScrollListItem : FNode
{
    protected Vector2 mItemSize;
    protected bool mHasItemSize;

    public FUIScrollListItem()
    {
        List = null;
        mItemSize = new Vector2(0,0);
        mHasItemSize = false;
    }

    public FUIScrollList List { get; set; }

    /// <summary>
    /// Setting a size also sets the flag; only Initialize clears it and returns the item to the
    /// list default.
    /// </summary>
    public Vector2 ItemSize { get { return mItemSize; } set { mItemSize = value; mHasItemSize = true; } }

    public bool HasItemSize { get { return mHasItemSize; } }

    /// <summary>
    /// Resets the item to its constructor state so it can be reused; it does not remove the node
    /// from any container.
    /// </summary>
    public virtual void Initialize()
    {
        List = null;
        mItemSize = new Vector2(0,0);
        mHasItemSize = false;
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void Select(bool v, bool force = false)
    {

    }
}

// A uniform itemized scrolling list.  Items must each contain constraints that anchor and
// size them in the horizontal or vertical axis.  Items are laid out in one or the other
// based on if the size is taller than it is wide or vice versa.
// Node Hierarchy:
// FUIScrollList (this)
//  -FNode mNodeToScroll
public class FUIScrollList : FScrollNode
{
    /// <summary>
    /// Records the axis chosen by Initialize or the last layout call; LayoutColumns sets Vertical
    /// and LayoutRows sets Horizontal.
    /// </summary>
    protected LayoutStyles mLayoutStyle;
    protected List<FUIScrollListItem> mListItems;
    protected bool mTapInProgress;
    public event System.Action SignalDeselect;
    public event System.Action SignalTapStart;
    public event System.Action SignalTapEnd;
    public event System.Action SignalGlideStart;
    public event System.Action SignalGlideStop;

    /// <summary>
    /// Zoom is disabled and its scale is fixed at 1.
    /// </summary>
    public FUIScrollList(string name = "") : base(name)
    {
        CanZoom = false;
        MinZoomScale = 1;
        MaxZoomScale = 1;
    }

    public LayoutStyles LayoutStyle { get { return mLayoutStyle; } }

    public Vector2 ItemSize { get; set; }

    public bool TapInProgress { get { return mTapInProgress; } }

    public Vector2 ListContainerPosition { get { return mNodeToScroll.Position; } }

    public float DeselectDistance { get; set; }

    public List<FUIScrollListItem> ListItems { get { return mListItems; } }

    public void Initialize(Vector2 size, Vector2 itemSize)
    {
        base.Initialize();

        // default layout horizontal
        if (size.x <= size.y)
        {
            mLayoutStyle = LayoutStyles.Horizontal;
        }
        else
        {
            mLayoutStyle = LayoutStyles.Vertical;
        }
        mListItems = new List<FUIScrollListItem>();
        mTapInProgress = false;

        ItemSize = itemSize;
        // DeselectDistance is half the viewport along the chosen axis, for example 150 for a
        // horizontal list 300 wide.
        if (mLayoutStyle == LayoutStyles.Horizontal)
        {
            DeselectDistance = size.x/2;
        }
        else
        {
            DeselectDistance = size.y/2;
        }

        // The container starts at the viewport size until a layout call resizes it to fit the
        // content.
        mNodeToScroll = new FDimNode(Name + "ListContainer");
        mNodeToScroll.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        AddChild(mNodeToScroll);
    }

    public bool Layout(LayoutStyles layout, Vector2 size, Vector2 itemSize)
    {
        // Any other layout value returns false and changes nothing.
        switch (layout)
        {
            case LayoutStyles.Horizontal:
                return LayoutHorizontal(size, itemSize);
            case LayoutStyles.Vertical:
                return LayoutVertical(size, itemSize);
        }

        return false;
    }

    /// <summary>
    /// Places items left to right: each item's left edge sits at the running total of the earlier
    /// widths, using an item's own ItemSize over the default. Widths 100, 150 and 100 give offsets
    /// 0, 100 and 250 and a container 350 wide; the container's height stays the viewport height.
    /// </summary>
    public bool LayoutHorizontal(Vector2 size, Vector2 itemSize)
    {
        mLayoutStyle = LayoutStyles.Horizontal;
        ItemSize = itemSize;

        // The collider takes the viewport size, and the container is reset to the start position
        // before items are placed.
        mCollider.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        mCollider.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.Position = Vector2.zero;

        var totalx = 0.0f;

        for (int i = 0; i < mListItems.Count; ++i)
        {
            var item = mListItems[i];
            var size2 = ItemSize;
            if (item.HasItemSize) size2 = item.ItemSize;
            item.AddSimpleConstraintX(size2.x, FNode.Sides.LEFT, FNode.Sides.LEFT, totalx, scaleControl:FNode.ScaleControls.ConstantNative);
            item.AddSimpleConstraintY(size2.y, scale:FNode.ScaleControls.ConstantNative);
            totalx += size2.x;
        }

        mNodeToScroll.AddSimpleConstraintX(totalx, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);

        // Until the node has extents, the constraints are only recorded and no resize runs here.
        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    /// <summary>
    /// Grid with numberColumns across. Here currRow indexes the horizontal slot and currCol the
    /// vertical one. For 5 items in 2 columns (totalRows 3), the default order gives (x,y) slots
    /// (0,0), (1,0), (0,1), (1,1), (0,2). With columnFirst the grid fills downward first: (0,0),
    /// (0,1), (0,2), (1,0), (1,1).
    /// </summary>
    public bool LayoutColumns(Vector2 size, Vector2 itemSize, int numberColumns, bool columnFirst = false)
    {
        mLayoutStyle = LayoutStyles.Vertical;
        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        mCollider.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.Position = Vector2.zero;

        var totalRows = Mathf.CeilToInt((float)mListItems.Count/(float)numberColumns);
        var currRow = 0;
        var currCol = 0;

        for (int i = 0; i < mListItems.Count; ++i)
        {
            var item = mListItems[i];
            item.AddSimpleConstraintX(ItemSize.x, FNode.Sides.LEFT, FNode.Sides.LEFT, ItemSize.x*currRow, scaleControl:FNode.ScaleControls.ConstantNative);
            item.AddSimpleConstraintY(ItemSize.y, FNode.Sides.TOP, FNode.Sides.TOP, -ItemSize.y*currCol, scaleControl:FNode.ScaleControls.ConstantNative);

            if (columnFirst)
            {
                ++currCol;
                if (currCol >= totalRows)
                {
                    ++currRow;
                    currCol = 0;
                }
            }
            else
            {
                ++currRow;
                if (currRow >= numberColumns)
                {
                    ++currCol;
                    currRow = 0;
                }
            }
        }

        mNodeToScroll.AddSimpleConstraintX(ItemSize.x * numberColumns, scale:FNode.ScaleControls.ConstantNative);
        // The container height is the grid height but never less than the viewport; 3 rows of 80
        // in a viewport 300 tall gives 300.
        if (ItemSize.y * totalRows < size.y)
        {
            mNodeToScroll.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        }
        else
        {
            mNodeToScroll.AddSimpleConstraintY(ItemSize.y * totalRows, scale:FNode.ScaleControls.ConstantNative);
        }

        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    /// <summary>
    /// Grid with numberRows down, and totalColumns = ceil(count / numberRows), so 5 items in 2 rows
    /// give 3. rowFirst fills across first: (0,0), (1,0), (2,0), (0,1), (1,1). Otherwise it fills
    /// down each column: (0,0), (0,1), (1,0), (1,1), (2,0).
    /// </summary>
    public bool LayoutRows(Vector2 size, Vector2 itemSize, int numberRows, bool rowFirst = true)
    {
        mLayoutStyle = LayoutStyles.Horizontal;
        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        mCollider.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.Position = Vector2.zero;

        var totalColumns = Mathf.CeilToInt((float)mListItems.Count/(float)numberRows);
        var currRow = 0;
        var currCol = 0;

        for (int i = 0; i < mListItems.Count; ++i)
        {
            var item = mListItems[i];
            item.AddSimpleConstraintX(ItemSize.x, FNode.Sides.LEFT, FNode.Sides.LEFT, ItemSize.x*currRow, scaleControl:FNode.ScaleControls.ConstantNative);
            item.AddSimpleConstraintY(ItemSize.y, FNode.Sides.TOP, FNode.Sides.TOP, -ItemSize.y*currCol, scaleControl:FNode.ScaleControls.ConstantNative);

            if (rowFirst)
            {
                ++currRow;
                if (currRow >= totalColumns)
                {
                    ++currCol;
                    currRow = 0;
                }
            }
            else
            {
                ++currCol;
                if (currCol >= numberRows)
                {
                    ++currRow;
                    currCol = 0;
                }
            }
        }

        // The container is exactly totalColumns by numberRows items in size and is not padded to
        // the viewport.
        mNodeToScroll.AddSimpleConstraintX(ItemSize.x * totalColumns, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.AddSimpleConstraintY(ItemSize.y * numberRows, scale:FNode.ScaleControls.ConstantNative);

        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    /// <summary>
    /// Places items top to bottom: each item's top edge sits at minus the running height. Heights
    /// 50 and 80 give offsets 0 and -50 and a total of 130. In a viewport 300 tall the container
    /// stays 300; content taller than the viewport sets the height instead.
    /// </summary>
    public bool LayoutVertical(Vector2 size, Vector2 itemSize)
    {
        mLayoutStyle = LayoutStyles.Vertical;
        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        mCollider.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        mNodeToScroll.Position = Vector2.zero;

        var totaly = 0.0f;

        for (int i = 0; i < mListItems.Count; ++i)
        {
            var item = mListItems[i];
            var size2 = ItemSize;
            if (item.HasItemSize) size2 = item.ItemSize;
            item.AddSimpleConstraintX(size2.x, scale:FNode.ScaleControls.ConstantNative);
            item.AddSimpleConstraintY(size2.y, FNode.Sides.TOP, FNode.Sides.TOP, -totaly, scaleControl:FNode.ScaleControls.ConstantNative);
            totaly += size2.y;
        }

        mNodeToScroll.AddSimpleConstraintX(size.x, scale:FNode.ScaleControls.ConstantNative);
        if (totaly < size.y)
        {
            mNodeToScroll.AddSimpleConstraintY(size.y, scale:FNode.ScaleControls.ConstantNative);
        }
        else
        {
            mNodeToScroll.AddSimpleConstraintY(totaly, scale:FNode.ScaleControls.ConstantNative);
        }

        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    public bool ContainsPoint(Vector2 point)
    {
        return mCollider.ContainsPoint(point);
    }

    /// <summary>
    /// Compares squared distances, so no square root is needed. With DeselectDistance 100 and the
    /// container moved by (60, 90) since the drag began, 3600 + 8100 = 11700 &gt; 10000 gives true.
    /// Returns false while no touch has started.
    /// </summary>
    public bool ExceedsDeselectDistance()
    {
        if (!mTouchStarted)
        {
            return false;
        }

        var currentPosition = mNodeToScroll.Position;
        var dist = (currentPosition - mDragStartScrollPos).sqrMagnitude;
        return dist > (DeselectDistance*DeselectDistance);
    }



    /// <summary>
    /// Returns 0 before Initialize has created the list.
    /// </summary>
    public int GetNumItems()
    {
        if (mListItems != null)
        {
            return mListItems.Count;
        }

        return 0;
    }

    /// <summary>
    /// Returns null for a negative index, an index past the end, or a call made before Initialize.
    /// </summary>
    public FUIScrollListItem GetItem(int index)
    {
        if (mListItems != null && index >= 0 && index < mListItems.Count)
        {
            return mListItems[index];
        }

        return null;
    }

    /// <summary>
    /// Rejects null, items already in the list, and calls made before the container exists. The
    /// item is only appended and parented; it stays unplaced until a layout method runs again.
    /// </summary>
    public bool AddItem(FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }

        if (mListItems.Contains(node))
        {
            return false;
        }

        mListItems.Add(node);
        mNodeToScroll.AddChild(node);
        node.List = this;

        return true;
    }

    /// <summary>
    /// Inserts at index+1, so -1 puts the node first; an index+1 beyond Count makes List.Insert
    /// throw ArgumentOutOfRangeException. Layout order follows mListItems, not the order of the
    /// container's children.
    /// </summary>
    public bool AddItemAfter(int index, FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }

        if (mListItems.Contains(node))
        {
            return false;
        }

        mListItems.Insert(index+1, node);
        mNodeToScroll.AddChild(node);
        node.List = this;

        return true;
    }

    /// <summary>
    /// Removes the node from the container and clears its List before the optional Dispose; returns
    /// false for null or a node not in this list.
    /// </summary>
    public bool RemoveItem(FUIScrollListItem node, bool disposeItem = true)
    {
        if (node == null)
        {
            return false;
        }

        if (!mListItems.Contains(node))
        {
            return false;
        }

        mListItems.Remove(node);
        mNodeToScroll.RemoveChild(node);
        node.List = null;

        if (disposeItem)
        {
            node.Dispose();
        }

        return true;
    }

    /// <summary>
    /// Removes from the end, so no removal shifts the remaining elements.
    /// </summary>
    public void RemoveItems(bool disposeItems = true)
    {
        while (mListItems.Count > 0)
        {
            RemoveItem(mListItems[mListItems.Count-1], disposeItems);
        }
    }

    /// <summary>
    /// Jumps straight to the centred position; AnimateToNode reaches the same position over
    /// duration seconds.
    /// </summary>
    public void ScrollToItem(FUIScrollListItem node)
    {
        var pos = GetScrollPositionForCentering(node.Position, false, false);
        SetScrollPosition(pos);
    }

    public void AnimateToNode(FUIScrollListItem node, float duration = 0.2f)
    {
        var pos = GetScrollPositionForCentering(node.Position, false, false);
        AnimateToScrollPosition(pos, duration);
    }

    /// <summary>
    /// Each override runs the base handler first, then raises its event if anyone has subscribed.
    /// </summary>
    protected override void HandleTapStart(FUICollider collider, FTouch touch)
    {
        base.HandleTapStart(collider, touch);

        if (SignalTapStart != null)
        {
            SignalTapStart();
        }
    }

    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        base.HandleTapMove(collider, touch);

        // Fires on every move event while the drag is past the distance, so a listener can be
        // called many times in one drag.
        if (ExceedsDeselectDistance() && SignalDeselect != null)
        {
            SignalDeselect();
        }
    }

    protected override void HandleTapEnd(FUICollider collider, FTouch touch)
    {
        base.HandleTapEnd(collider, touch);

        if (SignalTapEnd != null)
        {
            SignalTapEnd();
        }
    }

    protected override void HandleGlideStart()
    {
        base.HandleGlideStart();

        if (SignalGlideStart != null)
        {
            SignalGlideStart();
        }
    }

    protected override void HandleGlideStop()
    {
        base.HandleGlideStop();

        if (SignalGlideStop != null)
        {
            SignalGlideStop();
        }
    }
}
