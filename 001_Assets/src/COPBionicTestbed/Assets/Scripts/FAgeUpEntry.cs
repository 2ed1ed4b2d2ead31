/*
 * Shows one item type as an entry in a scrollable age-up list, with the item's visual, a name
 * label, a background and a status icon, all tinted by a mode worked out from world and player
 * state. Initialize sets the entry up: it computes the mode with CalculateMode, builds or reuses
 * the child nodes, and wires the collider's touch signals to the Handle methods. A press closes
 * the page's popups and selects the entry. A second press on an already selected, unlocked entry
 * within the double-tap timeout asks the owning page to force the selection. A cancelled touch, or
 * a drag past the list's deselect distance, unselects the entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Path = System.IO.Path;

public class FAgeUpEntry : FUIScrollListItem {
    //============================================================================
    public enum Modes {
        Available = 0,
        LockedTeamMember = 1,
        LockedAge = 2,
        LockedLocked = 3,
        LockedForbidden = 4,
        LockedComingSoon = 5,
        Unlocked = Available,
    }

    //============================================================================
    protected FSlicedSprite mBackground;
    /// <summary>
    /// Rebuilt from the item type on each Initialize and disposed by ClearVisual, while the other
    /// child nodes are created once and reused.
    /// </summary>
    protected FNode mVisual;

    protected FItemType mItemType;

    protected FSprite mLockIcon;
    protected FLabel mItemName;
    protected FUICollider mCollider;
    /// <summary>
    /// Stays true from a press until the touch is released, cancelled or moves off both the entry
    /// and the list.
    /// </summary>
    protected bool mTapInProgress;
    /// <summary>
    /// Cleared after a drag unselects the entry, so the unselect happens at most once per touch.
    /// </summary>
    protected bool mCanSelect;
    protected bool mSelected;
    /// <summary>
    /// Time of the last press that reached the selection logic in Select; -1 means no press has
    /// been recorded since the last Initialize.
    /// </summary>
    protected float mSelectTime = -1f;
    protected FPageAgeUp2 mAgeUpPage;
    /// <summary>
    /// Set only when CalculateMode picks LockedAge, and passed to the page to build the locked
    /// message.
    /// </summary>
    protected FAge mItemAge;

    //============================================================================
    public FAgeUpEntry() {
        Mode = Modes.Available;
    }

    public FUICollider Collider {
        get {
            return mCollider;
        }
    }

    public FAge ItemAge {
        get {
            return mItemAge;
        }
    }

    public FItemType ItemType {
        get { return mItemType; }
    }

    public Modes Mode {
        get;
        set;
    }

    /// <summary>
    /// Every non-zero mode counts as locked, including LockedTeamMember, which blocks the
    /// double-tap in Select.
    /// </summary>
    public bool Locked {
        get { return Mode != Modes.Available; }
    }

    public bool Selected {
        get {
            return mSelected;
        }
    }

    //============================================================================
    public void Initialize(FPageAgeUp2 p, FItemType it) {
        base.Initialize();

        // Disposes the previous item's visual so that reinitializing for another item does not
        // leave it attached.
        ClearVisual();

        mItemType = it;
        mAgeUpPage = p;

        // With -1 the gap measured by the next double-tap check is large, so an earlier press
        // cannot combine with it.
        mSelectTime = -1f;

        CalculateMode();
        
        // The handlers are subscribed only when the collider is first created, so repeated
        // Initialize calls do not subscribe them twice.
        if (mCollider == null) {
            mCollider = new FUICollider("AgeUpEntry");
            if (mItemType != null) {
                mCollider.Name += mItemType.Name;
            }
            mCollider.SignalPress += HandlePress;
            mCollider.SignalRelease += HandleRelease;
            mCollider.SignalCancel += HandleCancel;
            mCollider.SignalMove += HandleMove;
            mCollider.ReleaseActivationDistance = 40f;
        }
        mCollider.AddSimpleConstraintX(FPageAgeUp2.cEntrySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsMax);
        mCollider.AddSimpleConstraintY(FPageAgeUp2.cEntrySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsMax);
        AddChild(mCollider);


        if (mBackground == null) {
            mBackground = new FSlicedSprite("ButtonInternalOutline.png");
        }
        mBackground.AddSimpleConstraintX(FPageAgeUp2.cEntryBackgroundSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsMax);
        mBackground.AddSimpleConstraintY(FPageAgeUp2.cEntryBackgroundSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsMax);
        AddChild(mBackground);

        if (mItemType != null) {
            mVisual = mItemType.CreateVisual(null, FPageAgeUp2.cEntryVisualSize);
        }
        if (mVisual != null) {
            mVisual.AddSimpleConstraintX(FPageAgeUp2.cEntryVisualSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsMax);
            // The visual is pinned to the entry's top edge with an offset of 8 units.
            mVisual.AddSimpleConstraintY(FPageAgeUp2.cEntryVisualSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -8f, FNode.ScaleControls.AbsMax);
            mVisual.SetAnimSpeed(1);
            AddChild(mVisual);
        }

        if (mLockIcon == null) {
            mLockIcon = new FSprite("WhiteSquare.png");
        }
        // The icon sits in the bottom-right corner of the visual.
        mLockIcon.AddSimpleConstraintX(FPageAgeUp2.cEntryResourceIconSize.x, mVisual, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.AbsMax);
        mLockIcon.AddSimpleConstraintY(FPageAgeUp2.cEntryResourceIconSize.y, mVisual, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.AbsMax);

        // Available and LockedComingSoon hide the icon; the three other handled modes each show
        // their own sprite.
        switch (Mode) {
            case Modes.Available:
                RemoveChild(mLockIcon);
                break;
            case Modes.LockedTeamMember:
                mLockIcon.SetSprite("Checkmark.png");
                AddChild(mLockIcon);
                break;
            case Modes.LockedLocked:
                mLockIcon.SetSprite("MetaMapLock.png");
                AddChild(mLockIcon);
                break;
            case Modes.LockedForbidden:
                mLockIcon.SetSprite("NoSymbol.png");
                AddChild(mLockIcon);
                break;
            case Modes.LockedComingSoon:
                RemoveChild( mLockIcon );
                break;
        }


        if (mItemName == null) {
            mItemName = new FLabel("DimboBody", string.Empty);
            mItemName.PointSize = FPageAgeUp2.cEntryNamePointSize;
            mItemName.Color = FLoc.GetFontColor("PageAgeUp.ItemNameAvailable", FUtil.FromHex(Color, "7B4700"));
        }
        if (mItemType != null) {
            mItemName.Text = mItemType.VisibleName;
        }
        float siX = FPageAgeUp2.cEntrySize.x;
        // The label row is 1.1 times the point size, so a point size of 20 gives a row 22 high;
        // the text may shrink down to 14 to fit.
        float siY = FPageAgeUp2.cEntryNamePointSize * 1.1f;
        mItemName.PointSize = FPageAgeUp2.cEntryNamePointSize;
        mItemName.ShrinkToFitContainer(true, FPageAgeUp2.cEntryNamePointSize, 14);
        mItemName.AddSimpleConstraintX(siX, mBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsMax);
        mItemName.AddSimpleConstraintY(siY, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 4f, FNode.ScaleControls.AbsMax);
        AddChild(mItemName);

        // Available and team-member entries stay white. Age-locked and coming-soon entries get a
        // grey background and the locked name colour. All remaining modes dim the whole entry to
        // half grey.
        if ((Mode == Modes.Available) || (Mode == Modes.LockedTeamMember)) {
            mBackground.Color = UnityEngine.Color.white;
            mItemName.Color = FLoc.GetFontColor("PageAgeUp.ItemNameAvailable", FUtil.FromHex(Color, "7B4700"));
            Color = UnityEngine.Color.white;
        } else if ((Mode == Modes.LockedAge) || (Mode == Modes.LockedComingSoon)) {
            mBackground.Color = new UnityEngine.Color(0.8f, 0.8f, 0.8f);
            mItemName.Color = FLoc.GetFontColor("PageAgeUp.ItemNameLocked", FUtil.FromHex(Color, "FD3737"));
            Color = UnityEngine.Color.white;
        } else {
            mBackground.Color = UnityEngine.Color.white;
            Color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
            mItemName.Color = FLoc.GetFontColor("PageAgeUp.ItemNameAvailable", FUtil.FromHex(Color, "7B4700"));
        }
  
        HandleResize();
    }

    protected void ClearVisual() {
        if (mVisual != null) {
            // Tweens targeting the visual are stopped before it is disposed.
            Go.killAllAbstractTweensWithTarget(mVisual);
            if (mVisual.OnStage) {
                mVisual.RemoveFromContainer();
            }
            mVisual.Dispose();
            mVisual = null;
        }
    }

    public void Select() {
        if (mItemType != null && mItemType.ComingSoon) {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        // When already selected, a press only checks for a double-tap and does not notify the page
        // again.
        if (mSelected) {
            if (!Locked && mAgeUpPage != null) {
                float tNow = UnityEngine.Time.time;
                float tDiff = tNow - mSelectTime;
                // For example, with a timeout of 0.3, presses at 10.0 and 10.25 differ by 0.25, so
                // the page forces the selection.
                if (tDiff <= FApp.PlayerData.DoubleTapTimeout) {
                    mAgeUpPage.ForceSelection();
                }
            }

            // This is updated on every repeat press, so each press is measured from the one before
            // it.
            mSelectTime = UnityEngine.Time.time;
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIMenuRise");

        mSelected = true;
        mSelectTime = UnityEngine.Time.time;

        if ( mBackground != null ) {
            // The yellow tint marks the selection until Unselect restores white.
            mBackground.Color = FUtil.FromHex(Color, "ffce00");
        }
        if ( mAgeUpPage != null ) {
            mAgeUpPage.SelectItem( this, mItemType );
        }
    }

    /// <summary>
    /// Only resets this entry's own state and background; the page is not told.
    /// </summary>
    public void Unselect() {
        if (!mSelected) {
            return;
        }

        mSelected = false;

        if ( mBackground != null ) {
            mBackground.Color = UnityEngine.Color.white;
        }
    }

    /// <summary>
    /// Does nothing without a page or when this entry already has popups. Otherwise it plays the
    /// fail sound and shows the page's locked text for this item, age and mode.
    /// </summary>
    protected void DoLockPopup() {
        if (mAgeUpPage == null) {
            return;
        }
        if (mAgeUpPage.HasPopups(this)) {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIFail");

        FUIPopup tPopup = mAgeUpPage.StartPopup();
        if (tPopup == null) {
            return;
        }

        string tString = mAgeUpPage.GetLockedString(mItemType, mItemAge, Mode);

        tPopup.SetString(this, true, Vector2.zero, string.Empty, tString);
        mAgeUpPage.FinishPopup(tPopup);
    }

    protected void HandlePress(FUICollider collider, FTouch touch) {
        // Open popups are closed on every press, before selection runs.
        mAgeUpPage.ClearPopups();

        mTapInProgress = true;
        mCanSelect = true;

        // Selection happens on press, not on release.
        Select();
    }

    protected void HandleRelease(FUICollider collider, FTouch touch) {
        if (!mTapInProgress) {
            return;
        }
        mTapInProgress = false;
    }

    /// <summary>
    /// Unlike a release, a cancelled touch also drops the selection.
    /// </summary>
    protected void HandleCancel(FUICollider collider, FTouch touch) {
        if (!mTapInProgress) {
            return;
        }
        mTapInProgress = false;
        Unselect();
    }

    protected void HandleMove(FUICollider collider, FTouch touch) {
        if (!mTapInProgress) {
            return;
        }

        // While the touch stays over the entry or the list, a drag that passes the list's deselect
        // distance unselects the entry. Leaving both ends the tap like a release, so the selection
        // is kept.
        if (collider.ContainsPoint(touch.Position) || List.ContainsPoint(touch.Position)) {
            if (mCanSelect && List.ExceedsDeselectDistance()) {
                Unselect();
                mCanSelect = false;
            }
            return;
        }

        HandleRelease(collider, touch);
    }

    /// <summary>
    /// Checks are made in priority order: coming soon, team member, not unlocked, forbidden, then
    /// age. A forbidden team member therefore shows as LockedTeamMember. A null item or world
    /// leaves the entry Available.
    /// </summary>
    protected void CalculateMode() {
        Mode = Modes.Available;

        if (mItemType == null || FApp.World == null) {
            return;
        }
        if (mItemType.ComingSoon) {
            Mode = Modes.LockedComingSoon;
        } else if (FApp.World.ControlPlayer.TeamMembers.Contains(mItemType)) {
            Mode = Modes.LockedTeamMember;
        } else if (!mItemType.IsUnlocked()) {
            Mode = Modes.LockedLocked;
        } else if ( FApp.World.IsItemForbidden(mItemType.Name) ) {
            Mode = Modes.LockedForbidden;
        } else if (!string.IsNullOrEmpty(mItemType.AgeRequirement)) {
            FAge tAge = FApp.AgeManager.GetAge(mItemType.AgeRequirement);
            // For example, if the required age has ID 3 and the player's age is 2, the entry
            // becomes LockedAge; at age 3 or more it stays Available.
            if (tAge != null && tAge.ID > FApp.World.ControlPlayer.Age) {
                Mode = Modes.LockedAge;
                mItemAge = tAge;
            }
        }
    }
}
