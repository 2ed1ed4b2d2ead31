/*
 * Drives one upgrade row in the upgrades page's list: it shows the upgrade's visual, a name label,
 * a "new" label, a lock or checkmark, and pips for its rank, on a tinted background. Initialize
 * stores the page, category and upgrade and builds all these children once, sizing and placing
 * each one against the background from the page's size values. Refresh then chooses what to show
 * and how to tint it from whether the upgrade is owned, can be bought or is locked. A press tints
 * the background with the selected colour. Release selects the upgrade or clears the page's
 * selection, depending on how far the list has scrolled, and cancel clears it. Select also clears
 * the upgrade's new flag and stops the forced flow on the HUD's upgrades page.
 */
using corgisdk;
using System.Collections.Generic;
using UnityEngine;


public class FUpgradeEntry2 : FUIScrollListItem
{
    protected FUpgradeCategory  mUpgradeCategory;
    protected FUpgrade          mUpgrade;
    protected FSlicedSprite     mBackground;
    protected FUICollider       mCollider;
    protected FNode             mVisual;
    protected FLabel            mName;
    protected FLabel            mNew;
    protected FSprite           mLock;
    protected FSprite           mCheckmark;                     // Used for customization upgrades that are currently equipped.
    protected List<FSprite>     mPips;                          // Used to display upgrade rank.    
    protected FPageUpgrades2    mUpgradePage;
    protected bool              mTapInProgress;
    protected bool              mSelected;

    protected Color             mBackgroundColor = Color.white;
    /// <summary>
    /// The constructor replaces this default with a colour parsed from a hex string.
    /// </summary>
    protected Color             mBackgroundColorSelected = Color.yellow;

    public FUpgradeEntry2()
    {
        mBackgroundColorSelected = FUtil.FromHex(Color, "FFCE00");
    }

    public FUpgradeCategory UpgradeCategory
    {
        get
        {
            return mUpgradeCategory;
        }
    }

    public FUpgrade Upgrade
    {
        get
        {
            return mUpgrade;
        }
    }

    public FUICollider Collider
    {
        get
        {
            return mCollider;
        }
    }

    public void Initialize(FPageUpgrades2 p, FUpgradeCategory uc, FUpgrade u)
    {
        // A null category does not stop initialization, but Refresh then returns at once, so the
        // lock, checkmark, pips and "new" label keep their default state.
        if (p == null || u == null)
        {
            return;
        }

        Initialize();

        Name = "Upgrade" + u.Name;

        mUpgradePage = p;
        mUpgradeCategory = uc;
        mUpgrade = u;

        AddSimpleConstraintX(mUpgradePage.ListUpgradeEntrySize.x, null, Sides.Center, Sides.Center);
        AddSimpleConstraintY(mUpgradePage.ListUpgradeEntrySize.y, null, Sides.Middle, Sides.Middle);

        if (mCollider == null)
        {
            mCollider = new FUICollider(Name, false);
            mCollider.SignalPress += HandlePress;
            mCollider.SignalRelease += HandleRelease;
            mCollider.SignalCancel += HandleCancel;
            mCollider.ReleaseActivationDistance = 40.0f;
        }

        mCollider.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntrySize.x, null, Sides.Center, Sides.Center);
        mCollider.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntrySize.y, null, Sides.Middle, Sides.Middle);
        AddChild(mCollider);

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("ButtonInternal.png");
        }

        mBackground.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryBackgroundSize.x, null, Sides.Center, Sides.Center);
        mBackground.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryBackgroundSize.y, null, Sides.Middle, Sides.Middle);
        // The background starts with the white default, before Refresh has looked at the upgrade's
        // state.
        mBackground.Color = mBackgroundColor;
        AddChild(mBackground);

        if (mVisual != null)
        {
            FVisualDefinition.ReleaseNode(mVisual);
            mVisual = null;
        }

        mVisual = mUpgrade.VisualDefinition.AllocateNode();
        mVisual.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x, mBackground, Sides.Center, Sides.Center, 0.0f);
        // The visual is centred on the background horizontally and offset by 8 units vertically
        // from its middle.
        mVisual.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryVisualSize.y, mBackground, Sides.Middle, Sides.Middle, 8.0f);
        // Customization upgrades show a still visual at anim speed 0, and other upgrades animate
        // at speed 1.
        if (u.IsCustomization)
        {
            mVisual.SetAnimSpeed(0.0f);
        }
        else
        {
            mVisual.SetAnimSpeed(1.0f);
        }
        AddChild(mVisual);

        if (mCheckmark == null)
        {
            mCheckmark = new FSprite("Checkmark.png");
        }

        // The checkmark is half the visual size and sits in the background's bottom-right corner,
        // where Refresh shows it for an equipped customization.
        mCheckmark.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x / 2.0f, mBackground, Sides.Right, Sides.Right);
        mCheckmark.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryVisualSize.y / 2.0f, mBackground, Sides.Bottom, Sides.Bottom);
        AddChild(mCheckmark);

        if (mLock == null)
        {
            mLock = new FSprite("MetaMapLock.png");
        }

        mLock.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x / 2.0f, mBackground, Sides.Center, Sides.Center);
        mLock.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryVisualSize.y / 2.0f, mBackground, Sides.Top, Sides.Middle, -16.0f);
        AddChild(mLock);

        if (mName == null)
        {
            mName = new FLabel("DimboBodyStroke", string.Empty);
            mName.PointSize = 24.0f;
            mName.ClipAndWrap(true);
            mName.Justify(Sides.Center, Sides.Bottom);
        }

        mName.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x, mBackground, Sides.Center, Sides.Center);
        mName.AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryVisualSize.y, mBackground, Sides.Middle, Sides.Middle);
        AddChild(mName);

        if (mNew == null)
        {
            // The localized text is fetched only when the label is first created, not again on
            // later Initialize calls.
            mNew = new FLabel("DimboBodyStroke", FLoc.GetString("NewExclamation",false));
            mNew.Color = FUtil.FromHex(Color, "F8FE00");
            mNew.PointSize = 32.0f;
        }

        mNew.AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x, mBackground, Sides.Center, Sides.Center);
        mNew.AddSimpleConstraintY(48.0f, mBackground, Sides.Top, Sides.Middle, -10.0f);
        AddChild(mNew);

        // Six pips are created once, all with the background sprite. Refresh decides which ones
        // show and which are filled.
        if (mPips == null)
        {
            mPips = new List<FSprite>();
            for (int i = 0; i < 6; i++)
            {
                FSprite p2 = new FSprite("PipBG.png");
                mPips.Add(p2);

            }
        }

        for (int i = 0; i < mPips.Count; i++)
        {
            // Each pip is one fifth of the visual width, and they are placed left to right. With a
            // visual width of 100, each pip is 20 wide, pip 0 sits 4 units from the background's
            // left edge and pip 2 sits 44 units from it.
            mPips[i].AddSimpleConstraintX(mUpgradePage.ListUpgradeEntryVisualSize.x / 5.0f, mBackground, Sides.Left, Sides.Left, (i * mUpgradePage.ListUpgradeEntryVisualSize.x / 5.0f) + 4.0f);
            mPips[i].AddSimpleConstraintY(mUpgradePage.ListUpgradeEntryVisualSize.y / 5.0f, mBackground, Sides.Bottom, Sides.Bottom, 4.0f);
            AddChild(mPips[i]);
        }

        Refresh();

        HandleResize();
    }

    public override void Refresh()
    {
        // Both an upgrade and a category are needed, because the equipped check reads the
        // category's ItemType.
        if (mUpgrade == null || mUpgradeCategory == null)
        {
            return;
        }

        // There are three states in order: owned, then available for purchase, then locked. Only
        // the locked state shows the lock and tints grey.
        if (mUpgrade.IsOwned())
        {
            if (mCheckmark != null)
            {
                if (mUpgrade.IsCustomization)
                {
                    mCheckmark.Visible = mUpgrade.IsCustomizationEquipped(mUpgradeCategory.ItemType);
                }
                else
                {
                    mCheckmark.Visible = false;
                }
            }

            if (mLock != null)
            {
                mLock.Visible = false;
            }

            // Refresh tints only the visual straight away. The background takes mBackgroundColor
            // later, when Unselect tweens to it.
            mBackgroundColor = Color.white;
            if (mVisual != null)
            {
                mVisual.Color = Color.white; 
            }
        }

        else if (mUpgrade.AvailableForPurchase())
        {
            if (mCheckmark != null)
            {
                mCheckmark.Visible = false;
            }
            if (mLock != null)
            {
                mLock.Visible = false;
            }

            mBackgroundColor = Color.white;
            if (mVisual != null)
            {
                mVisual.Color = Color.white;
            }

        }
        else
        {
            if (mCheckmark != null)
            {
                mCheckmark.Visible = false;
            }

            if (mLock != null)
            {
                mLock.Visible = true;
            }

            mBackgroundColor = Color.grey;
            if (mVisual != null)
            {
                mVisual.Color = Color.grey;
            }


        }

        if (mNew != null)
        {
            mNew.Visible = mUpgrade.IsNew();
        }

        // Both loops share i, so the second loop hides every pip the first did not show. For
        // customizations i stays 0, so all six pips are hidden.
        int i = 0;
        if (!mUpgrade.IsCustomization)
        {
            int rank = mUpgrade.Rank;
            if (mUpgrade.IsOwned())
            {
                // An owned upgrade fills one more pip than its Rank. For example, Rank 2, owned,
                // with MaximumRank 3 gives rank 3: pips 0 to 2 are filled, pip 3 is empty, and
                // pips 4 and 5 are hidden. The loop runs up to MaximumRank inclusive but never
                // past the six pips.
                rank++;
            }

            for (; i <= mUpgrade.MaximumRank && i < mPips.Count; i++)
            {
                if (i < rank)
                {
                    mPips[i].SetSprite("PipFront.png");
                }
                else
                {
                    mPips[i].SetSprite("PipBG.png");
                }

                mPips[i].Visible = true;
            }
        }

        for (; i < mPips.Count; i++)
        {
            mPips[i].Visible = false;
        }
    }

    public override void HandleResize()
    {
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

        // The background tweens to the selected colour over 0.025 while the touch is down. Release
        // and cancel decide whether it tweens back.
        mBackground.AddAction(new FNodeActionTweenPropertyByColor(0.025f, "Color", mBackgroundColorSelected));
    }

    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (!mTapInProgress)
        {
            return;
        }

        mTapInProgress = false;

        // If the list has scrolled past its deselect distance, the release counts as a drag and
        // clears the page's selection.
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

        // The new flag is cleared before Refresh, so the "new" label hides in the same step.
        mUpgrade.SetNew(false);

        mUpgradePage.Select(mUpgrade);

        Refresh();

        // The forced flow is stopped through the global HUD upgrades page, not through
        // mUpgradePage.
        FApp.HUD.PageUpgrades.StopForcedFlow();
    }

    public void Unselect(bool notifyPage = true)
    {
        mSelected = false;

        if (notifyPage)
        {
            mUpgradePage.Select(null);
        }

        // The background tweens back to the colour from the last Refresh, which is grey for a
        // locked upgrade. Select does not tween it back, so a selected row keeps the selected
        // tint.
        mBackground.AddAction(new FNodeActionTweenPropertyByColor(0.025f, "Color", mBackgroundColor));
    }
}
