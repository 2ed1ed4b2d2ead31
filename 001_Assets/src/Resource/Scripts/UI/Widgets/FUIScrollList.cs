/*
 * Scrolling list whose items are children of a single container node, mNodeToScroll, which the
 * inherited scroll logic moves. Initialize must run first: it creates the item list and the
 * container. Add and Remove keep only mListItems, parenting and each item's List back-reference in
 * step. A Layout method must then be called to constrain each item and size the container, and the
 * order in mListItems decides placement. During a drag, moving the container farther than
 * DeselectDistance from its start position raises SignalDeselect.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIScrollList : FScrollNode
{
    /* PUBLIC */

    public event System.Action SignalDeselect;

    public FUIScrollList(string name = "")
        : base(name)
    {
        // Zoom is turned off and pinned to scale 1, so only panning applies.
        CanZoom = false;
        MinZoomScale = 1f;
        MaxZoomScale = 1f;
    }

    public FNode.LayoutStyles LayoutStyle
    {
        get { return mLayoutStyle; }
    }
    public Vector2 ItemSize
    {
        get;
        set;
    }
    public bool TapInProgress
    {
        get { return mTapInProgress; }
    }
    /// <summary>
    /// Offset of the scrolling container; every Layout call resets it to zero.
    /// </summary>
    public Vector2 ListContainerPosition
    {
        get
        {
            return mNodeToScroll.Position;
        }
    }
    /// <summary>
    /// Compared in ExceedsDeselectDistance against how far the container has moved since the drag
    /// began. Initialize sets it to half the list size along the layout axis, and callers may
    /// override it afterwards.
    /// </summary>
    public float DeselectDistance
    {
        get;
        set;
    }
    public List<FUIScrollListItem> ListItems
    {
        get { return mListItems; }
    }

    /// <summary>
    /// Must run before the Add, Remove and Layout methods, which rely on the mListItems and
    /// mNodeToScroll created here.
    /// </summary>
    public void Initialize(Vector2 size, Vector2 itemSize)
    {
        base.Initialize();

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

        // Example: size (800, 300) has x above y, so the style is Vertical and DeselectDistance is
        // 150.
        if (mLayoutStyle == LayoutStyles.Horizontal)
        {
            DeselectDistance = size.x / 2f;
        }
        else
        {
            DeselectDistance = size.y / 2f;
        }

        // The container starts at the full list size; the Layout calls later resize it to fit the
        // items.
        mNodeToScroll = new FDimNode(Name + "ListContainer");
        mNodeToScroll.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);
        AddChild(mNodeToScroll);
    }

    /// <summary>
    /// Dispatches only Horizontal and Vertical; any other style changes nothing and returns false.
    /// Grids go through LayoutRows directly.
    /// </summary>
    public bool Layout(FNode.LayoutStyles layout, Vector2 size, Vector2 itemSize)
    {
        switch (layout)
        {
            case LayoutStyles.Horizontal:
                return LayoutHorizontal(size, itemSize);
            case LayoutStyles.Vertical:
                return LayoutVertical(size, itemSize);
            default:
                return false;
        }
    }

    /// <summary>
    /// The collider gets the visible size while the container is sized to the content. Items are
    /// placed left to right, and an item with HasItemSize uses its own size instead of ItemSize.
    /// Example: widths 100, 100 and 150 get left offsets 0, 100 and 200 and a container 350 wide.
    /// </summary>
    public bool LayoutHorizontal(Vector2 size, Vector2 itemSize)
    {
        mLayoutStyle = LayoutStyles.Horizontal;

        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mCollider.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.Position = Vector2.zero;

        float xOffset = 0f;
        for (int iterator = 0; iterator < mListItems.Count; iterator++)
        {
            FUIScrollListItem item = mListItems[iterator];

            Vector2 nodeSize = ItemSize;

            if (item.HasItemSize)
            {
                nodeSize = item.ItemSize;
            }

            item.AddSimpleConstraintX(nodeSize.x, null, Sides.Left, Sides.Left, xOffset, FNode.ScaleControls.Unscaled);
            item.AddSimpleConstraintY(nodeSize.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

            xOffset += nodeSize.x;
        }

        mNodeToScroll.AddSimpleConstraintX(xOffset, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    /// <summary>
    /// Grid layout that ignores per-item sizes and always records Horizontal. Columns = ceil(count
    /// / numberRows), so numberRows must be above zero. Example: 7 items in 3 rows give 3 columns.
    /// Row-first puts items 0-2 in row 0, 3-5 in row 1 and 6 at row 2, column 0. Column-first puts
    /// 0-2 in column 0, 3-5 in column 1 and 6 at column 2, row 0.
    /// </summary>
    public bool LayoutRows(Vector2 size, Vector2 itemSize, int numberRows, bool rowFirst = true)
    {
        mLayoutStyle = LayoutStyles.Horizontal;

        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mCollider.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.Position = Vector2.zero;

        int horizontalNumber = Mathf.CeilToInt((float)mListItems.Count / (float)numberRows);
        int columnIter = 0;
        int rowIter = 0;
        for (int iterator = 0; iterator < mListItems.Count; iterator++)
        {
            FUIScrollListItem item = mListItems[iterator];

            item.AddSimpleConstraintX(ItemSize.x, null, Sides.Left, Sides.Left, ItemSize.x * columnIter, FNode.ScaleControls.Unscaled);
            item.AddSimpleConstraintY(ItemSize.y, null, Sides.Top, Sides.Top, -ItemSize.y * rowIter, FNode.ScaleControls.Unscaled);

            if (rowFirst)
            {
                columnIter++;
                if (columnIter >= horizontalNumber)
                {
                    rowIter++;
                    columnIter = 0;
                }
            }
            else
            {
                rowIter++;
                if (rowIter >= numberRows)
                {
                    columnIter++;
                    rowIter = 0;
                }
            }
        }

        // Sized to the full grid even when the last row or column is partly empty; 3 by 3 cells of
        // 100 give 300 by 300.
        mNodeToScroll.AddSimpleConstraintX(ItemSize.x * horizontalNumber, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.AddSimpleConstraintY(ItemSize.y * numberRows, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

        if (mHasExtents)
        {
            HandleResize();
        }

        return true;
    }

    /// <summary>
    /// Items stack downward from the container top and are centered on x. yOffset sums the heights
    /// so mixed sizes do not overlap, and the container height equals that sum.
    /// </summary>
    public bool LayoutVertical(Vector2 size, Vector2 itemSize)
    {
        mLayoutStyle = LayoutStyles.Vertical;

        ItemSize = itemSize;

        mCollider.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mCollider.AddSimpleConstraintY(size.y, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.Position = Vector2.zero;

        float yOffset = 0f;
        for (int iterator = 0; iterator < mListItems.Count; iterator++)
        {
            FUIScrollListItem item = mListItems[iterator];

            Vector2 nodeSize = ItemSize;

            if (item.HasItemSize)
            {
                nodeSize = item.ItemSize;
            }

            item.AddSimpleConstraintX(nodeSize.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
            item.AddSimpleConstraintY(nodeSize.y, null, Sides.Top, Sides.Top, -yOffset, FNode.ScaleControls.Unscaled);

            yOffset += nodeSize.y;
        }

        mNodeToScroll.AddSimpleConstraintX(size.x, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        mNodeToScroll.AddSimpleConstraintY(yOffset, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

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
    /// False when no touch has started. Squared lengths avoid a square root: with DeselectDistance
    /// 150 and a move of (100, 120), 24400 exceeds 22500, so the result is true.
    /// </summary>
    public bool ExceedsDeselectDistance()
    {
        if (!mTouchStarted)
        {
            return false;
        }

        Vector2 pos = mNodeToScroll.Position;
        float dist = (pos - mDragStartScrollPos).sqrMagnitude;

        if (dist > (DeselectDistance * DeselectDistance))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 before Initialize; GetItem likewise returns null for an out-of-range index or an
    /// uninitialized list.
    /// </summary>
    public int GetNumItems()
    {
        if (mListItems != null)
        {
            return mListItems.Count;
        }

        return 0;
    }

    public FUIScrollListItem GetItem(int index)
    {
        if (mListItems != null && index >= 0 && index < mListItems.Count)
        {
            return mListItems[index];
        }

        return null;
    }

    /// <summary>
    /// Rejects null, an uninitialized list and an item already present. The item is appended and
    /// parented but gets no constraints, so it is not positioned until the next Layout call.
    /// </summary>
    public bool AddItem(FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }

        if (mListItems.Contains(node) == true)
        {
            return false;
        }

        mListItems.Add(node);
        mNodeToScroll.AddChild(node);

        node.List = this;

        return true;
    }

    /// <summary>
    /// Inserts at index + 1; List.Insert throws if that exceeds Count. The node is still appended
    /// as a container child, so only the list order reflects the position.
    /// </summary>
    public bool AddItemAfter(int index, FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }

        if (mListItems.Contains(node) == true)
        {
            return false;
        }

        mListItems.Insert(index + 1, node);
        mNodeToScroll.AddChild(node);

        node.List = this;

        return true;
    }

    public bool AddItemAtIndex(int index, FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }

        if (mListItems.Contains(node) == true)
        {
            return false;
        }

        // index may equal Count to append; a larger index throws from List.Insert.
        mListItems.Insert(index, node);
        mNodeToScroll.AddChild(node);

        node.List = this;

        return true;
    }

    /// <summary>
    /// Clears the back-reference and then disposes the item, so a removed item must not be reused.
    /// The remaining items keep their old constraints until the next Layout call.
    /// </summary>
    public bool RemoveItem(FUIScrollListItem node)
    {
        if (node == null)
        {
            return false;
        }

        if (mListItems.Contains(node) == false)
        {
            return false;
        }

        mListItems.Remove(node);
        mNodeToScroll.RemoveChild(node);

        node.List = null;
        node.Dispose();

        return true;
    }

    public void RemoveItems()
    {
        // Removes from the end so no elements shift; each item is disposed through RemoveItem.
        while (mListItems.Count > 0)
        {
            RemoveItem(mListItems[mListItems.Count - 1]);
        }
    }

    /// <summary>
    /// A null node throws here; the item's Position is the target used for centering.
    /// </summary>
    public void ScrollToItem(FUIScrollListItem node)
    {
        Vector2 centerItemPos = GetScrollPositionForCentering(node.Position, false);
        SetScrollPosition(centerItemPos);
    }

    /// <summary>
    /// Raises SignalDeselect on every move event while the drag stays beyond DeselectDistance, not
    /// only the first time it crosses, so handlers must tolerate repeats.
    /// </summary>
    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        base.HandleTapMove(collider, touch);

        if (ExceedsDeselectDistance() == true)
        {
            if (SignalDeselect != null)
            {
                SignalDeselect();
            }
        }
    }

    /* PROTECTED */

    protected FNode.LayoutStyles mLayoutStyle;
    /// <summary>
    /// Items in layout order; created by Initialize and null before it.
    /// </summary>
    protected List<FUIScrollListItem> mListItems;
    protected bool mTapInProgress;
}
