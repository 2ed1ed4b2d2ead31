/*
 * Base node for rows of an FUIScrollList, holding a reference back to the list and an optional
 * explicit size, with a flag that tells whether ItemSize was ever set.
 */
using UnityEngine;

public class FUIScrollListItem : FNode
{
    protected Vector2 mItemSize;
    protected bool mHasItemSize;

    public FUIScrollListItem()
    {
        List = null;
        mItemSize = new Vector2(0, 0);
        mHasItemSize = false;
    }

    public FUIScrollList List
    {
        get;
        set;
    }

    public Vector2 ItemSize
    {
        get { return mItemSize; }
        set { mItemSize = value; mHasItemSize = true; }
    }

    public bool HasItemSize
    {
        get { return mHasItemSize; }
    }

    /// <summary>
    /// Resets the item to the constructor's state.
    /// </summary>
    public virtual void Initialize()
    {
        List = null;
        mItemSize = new Vector2(0, 0);
        mHasItemSize = false;
    }

    public virtual void Select(bool v, bool force = false)
    {

    }
}
