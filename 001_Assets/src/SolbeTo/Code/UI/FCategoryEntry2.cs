/*
 * Drives one row of the upgrades page's category list: it shows a category's visual on a stone
 * background and turns taps on the row into selecting or clearing that category on the page.
 * Initialize must run first, because it stores the page and category and builds the collider,
 * background, highlight, visual and lock that every other method uses. A press marks a tap as in
 * progress. Release or cancel then ends it with Select or Unselect, which tell the page through
 * SelectCategory and attach or detach the highlight. Refresh shows or hides the highlight from
 * mSelected, and HandleResize lays out the row and then each child.
 */
using corgisdk;
using UnityEngine;


public class FCategoryEntry2 : FUIScrollListItem
{
    protected FUpgradeCategory  mCategory;
    protected FSprite           mBackground;
    protected FSprite           mHighLight;
    protected FUICollider       mCollider;
    protected FNode             mVisual;
    protected FSprite           mLock;
    protected FPageUpgrades2    mUpgradePage;
    /// <summary>
    /// Set by a press and cleared by release or cancel, so a release or cancel with no press before
    /// it is ignored.
    /// </summary>
    protected bool              mTapInProgress;
    protected bool              mSelected;

    protected Color             mBackgroundColor = Color.white;

    public FCategoryEntry2()
    {
    }
    
    public FUpgradeCategory Category
    {
        get
        {
            return mCategory;
        }
    }

    public FUICollider Collider
    {
        get
        {
            return mCollider;
        }
    }

    public bool Selected
    {
        get
        {
            return mSelected;
        }
        set
        {
            mSelected = value;
        }
    }

    public void Initialize(FPageUpgrades2 p, FUpgradeCategory c)
    {
        // If either argument is null, the entry is left uninitialized and no child nodes are
        // built.
        if (p == null || c == null)
        {
            return;
        }

        Initialize();

        // This name is also handed to the collider when the collider is first created.
        Name = "Category" + c.Name;

        mUpgradePage = p;
        mCategory = c;

        AddSimpleConstraintX(mUpgradePage.ListCategoryEntrySize.x, null, Sides.Center, Sides.Center);
        AddSimpleConstraintY(mUpgradePage.ListCategoryEntrySize.y, null, Sides.Middle, Sides.Middle);

        // The collider is created only once, so its three handlers are subscribed once even if
        // Initialize runs again on a reused entry.
        if (mCollider == null)
        {
            mCollider = new FUICollider(Name, false);
            mCollider.SignalPress += HandlePress;
            mCollider.SignalRelease += HandleRelease;
            mCollider.SignalCancel += HandleCancel;
            mCollider.ReleaseActivationDistance = 40.0f;
        }

        mCollider.AddSimpleConstraintX(mUpgradePage.ListCategoryEntrySize.x, null, Sides.Center, Sides.Center);
        mCollider.AddSimpleConstraintY(mUpgradePage.ListCategoryEntrySize.y, null, Sides.Middle, Sides.Middle);
        AddChild(mCollider);

        if (mBackground == null)
        {
            mBackground = new FSprite("DialogBGStoneInset.png");
        }

        mBackground.AddSimpleConstraintX(mUpgradePage.ListCategoryEntryBackgroundSize.x, null, Sides.Center, Sides.Center);
        mBackground.AddSimpleConstraintY(mUpgradePage.ListCategoryEntryBackgroundSize.y, null, Sides.Middle, Sides.Middle);
        AddChild(mBackground);

        if (mHighLight == null)
        {
            mHighLight = new FSprite("DialogBGStoneInsetHighlite.png");
        }

        // The highlight is 5 units smaller than the background on each axis, so a 200x100
        // background gives a 195x95 highlight. It is not added here; Refresh and Select attach it
        // to the background.
        mHighLight.AddSimpleConstraintX(mUpgradePage.ListCategoryEntryBackgroundSize.x - 5.0f, null,Sides.Center,Sides.Center);
        mHighLight.AddSimpleConstraintY(mUpgradePage.ListCategoryEntryBackgroundSize.y - 5.0f, null, Sides.Middle, Sides.Middle);

        // Returns the visual from an earlier Initialize to its definition before a new node is
        // allocated.
        if (mVisual != null)
        {
            FVisualDefinition.ReleaseNode(mVisual);
            mVisual = null;
        }

        mVisual = mCategory.VisualDefinition.AllocateNode();       
        mVisual.AddSimpleConstraintX(mUpgradePage.ListCategoryEntryVisualSize.x, mBackground, Sides.Center, Sides.Center, 0.0f);
        mVisual.AddSimpleConstraintY(mUpgradePage.ListCategoryEntryVisualSize.y, mBackground, Sides.Middle, Sides.Middle);
        mVisual.SetAnimSpeed(1.0f);
        AddChild(mVisual);
      
        if (mLock == null)
        {
            mLock = new FSprite("MetaMapLock.png");
        }

        // The lock is half the visual size and sits in the background's bottom-right corner.
        mLock.AddSimpleConstraintX(mUpgradePage.ListCategoryEntryVisualSize.x / 2.0f, mBackground, Sides.Right, Sides.Right);
        mLock.AddSimpleConstraintY(mUpgradePage.ListCategoryEntryVisualSize.y / 2.0f, mBackground, Sides.Bottom, Sides.Bottom);
        AddChild(mLock);

        // Refresh attaches or detaches the highlight before the layout pass, so a selected row is
        // laid out with its highlight.
        Refresh();

        HandleResize();
    }

    public void RefreshVisual()
    {
        // Does nothing until Initialize has built a visual. It then allocates a new node from the
        // category's current VisualDefinition.
        if (mVisual != null)
        {
            FVisualDefinition.ReleaseNode(mVisual);
            mVisual = mCategory.VisualDefinition.AllocateNode();
            mVisual.AddSimpleConstraintX(mUpgradePage.ListCategoryEntryVisualSize.x, mBackground, Sides.Center, Sides.Center, 0.0f);
            mVisual.AddSimpleConstraintY(mUpgradePage.ListCategoryEntryVisualSize.y, mBackground, Sides.Middle, Sides.Middle);
            AddChild(mVisual);
            Refresh();
            HandleResize();
        }
    }

    public override void Refresh()
    {
        if (mCategory == null)
        {
            return;
        }     

        // The lock is hidden whenever Refresh runs with a category.
        if (mLock != null)
        {
            mLock.Visible = false;
        }     

        // The background's children are resized only after the highlight is added, so the
        // highlight gets laid out inside the background.
        if (mSelected)
        {
            mBackground.AddChild(mHighLight);
            mBackground.ResizeChildren();
        }
        else
        {
            mBackground.RemoveChild(mHighLight);
        }
    }

    public override void HandleResize()
    {
        // The row centres itself on its extents only when it has constraints and the extents could
        // be calculated. Its children are resized either way.
        if (HasConstraints() && CalculateExtents())
        {
            Position = mExtents.center;
        }

        for (int i = 0; i < mChildNodes.Count; i++)
        {
            mChildNodes[i].HandleResize();
        }
    }

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        mTapInProgress = true;
    }

    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (!mTapInProgress)
        {
            return;
        }

        mTapInProgress = false;

        // If the list has scrolled past its deselect distance, the release counts as a drag and
        // clears the page's category selection.
        if (!List.ExceedsDeselectDistance())
        {
            Select();
        }
        else
        {
            Unselect(true);
        }
    }

    protected void HandleCancel(FUICollider collider, FTouch touch)
    {
        if (!mTapInProgress)
        {
            return;
        }

        mTapInProgress = false;

        Unselect(true);
    }

    public void Select()
    {
        mSelected = true;
        // The page is told about the new selection before the highlight is attached and Refresh
        // runs.
        mUpgradePage.SelectCategory(mCategory);

        mBackground.AddChild(mHighLight);
        mBackground.ResizeChildren();

        Refresh();
    }

    /// <summary>
    /// With notifyPage false, only this row's state and highlight are cleared, and the page's
    /// SelectCategory is not called.
    /// </summary>
    public void Unselect(bool notifyPage = true)
    {
        mSelected = false;

        if (notifyPage)
        {
            mUpgradePage.SelectCategory(null);
        }

        mBackground.RemoveChild(mHighLight);
    }
}
