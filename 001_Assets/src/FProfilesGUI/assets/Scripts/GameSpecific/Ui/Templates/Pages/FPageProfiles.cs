/*
 * Lists all saved profiles in a scroll list, each shown as a button that opens an FPageProfile,
 * along with Create and close buttons. Layout builds the widgets once and reapplies their
 * constraints on every call. HandleAddedToStage fills the list and subscribes PopulateProfiles to
 * both ActiveChanged and ProfileListChanged, and HandleRemovedFromStage removes both
 * subscriptions. PopulateProfiles rebuilds every entry from FProfileManager.ProfilesSorted and
 * enables Create only below MaxProfiles. The nested ProfileEntry reads its button size from the
 * parent page through EntrySize.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * 
 * Futile Template
 * 
 **/

public class FPageProfiles : FUIPage
{
    /// <summary>
    /// Create is enabled while fewer profiles exist than this: 7 profiles leave it enabled, 8
    /// disable it.
    /// </summary>
    protected const int MaxProfiles = 8;

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSprite mFade;
    protected FLabel mTitle;
    protected FSlicedSprite mDialogBackground;

    protected FUIButton mBackButton;
    protected Vector2 mScrollSize = new Vector2(512f, 512f);
    /// <summary>
    /// Size shared by the Create button, the list layout and every ProfileEntry button.
    /// </summary>
    protected Vector2 mEntrySize = new Vector2(300f, 96f);
    protected FUIScrollList mProfileScrollList;
    protected List<FUIButton> mProfileButtons;

    protected FUIButton mCreateButton;

    public FPageProfiles(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackEaseOut;
        TransitionDialogOutEaseType = GoEaseType.SineEaseIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
         
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;

        // settings this defaults to true to prevent users from touching behind the dialog
        // set to false if you want to allow clicking outside the dialog
        DarkenLowerPages = true;
    }

    /// <summary>
    /// Read by ProfileEntry.Initialize so that entry buttons match the list's slot size.
    /// </summary>
    public Vector2 EntrySize { get { return mEntrySize; } }

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;
        TransitionStyle = FUIPage.TransitionStyles.Right;
        Layout(LayoutStyles.Tablet);
    }

    /// <summary>
    /// Follows the same create-once, constrain-every-call pattern as FPageProfile.Layout.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("Profiles", false);
        }

        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));

        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.None);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogProfiles");
        }

        mDialog.AddSimpleConstraintX(768, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mDialog.AddSimpleConstraintY(1024, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.None);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png", -1);
        }

        mDialogBackground.AddSimpleConstraintX(512, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mDialogBackground.AddSimpleConstraintY(718, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.None);
        mDialog.AddChild(mDialogBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel("DimboBody", "Profiles");
            mTitle.PointSize = 72;
            mTitle.Color = Color.white;
        }

        mTitle.AddSimpleConstraintX(368, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mTitle.AddSimpleConstraintY(72, null, Sides.CenterY, Sides.CenterY, 300, ScaleControls.None);
        mDialog.AddChild(mTitle);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(2, 2);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        
        mBackButton.AddSimpleConstraintX(56, mDialogBackground, Sides.Right, Sides.Right, -24, ScaleControls.None);
        mBackButton.AddSimpleConstraintY(56, mDialogBackground, Sides.Bottom, Sides.Bottom, -24, ScaleControls.None);
        mDialog.AddChild(mBackButton);

        if (mCreateButton == null)
        {
            mCreateButton = new FUIButton("Create");
            mCreateButton.SetBackground("ButtonConfirm.png");
            mCreateButton.SetText("Create Profile", "DimboBodyStroke", 42);
            mCreateButton.HandleRelease += HandleCreateButton;
        }
        mCreateButton.AddSimpleConstraintX(mEntrySize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        // Placed 300 below the dialog centre, opposite the title at +300.
        mCreateButton.AddSimpleConstraintY(mEntrySize.y, mDialog, Sides.CenterY, Sides.CenterY, -300, ScaleControls.None);
        mDialog.AddChild(mCreateButton);

        if (mProfileScrollList == null)
        {
            mProfileScrollList = new FUIScrollList("ButtonList");
            mProfileScrollList.Initialize(mScrollSize, mEntrySize);
        }

        mProfileScrollList.AddSimpleConstraintX(mScrollSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        // Anchored against the back button's Top/Bottom sides with a -10 offset.
        mProfileScrollList.AddSimpleConstraintY(mScrollSize.y, mBackButton, Sides.Top, Sides.Bottom, -10, ScaleControls.None);

        // Half the entry width, so 300 * 0.5 = 150.
        mProfileScrollList.DeselectDistance = mEntrySize.x * 0.5f;

        // set clip to extents to allow touches to be enabled
        mProfileScrollList.ClipToExtents = true;

        mDialog.AddChild(mProfileScrollList);

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The list is filled before the scroll position is set, so the scroll limits reflect the
        // current entries.
        PopulateProfiles();

        // Opens at the minimum Y scroll; HandleCreateButton instead forces the maximum Y.
        mProfileScrollList.SetScrollPosition(new Vector2(mProfileScrollList.MaxScrollX, mProfileScrollList.MinScrollY));
        TransitionIn(mDialog, mFade);
        // These subscriptions are added each time the page is put on stage and removed in
        // HandleRemovedFromStage, which keeps the additions and removals paired.
        FProfileManager.ActiveChanged += PopulateProfiles;
        FProfileManager.ProfileListChanged += PopulateProfiles;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FProfileManager.ActiveChanged -= PopulateProfiles;
        FProfileManager.ProfileListChanged -= PopulateProfiles;
    }

    protected void PopulateProfiles()
    {
        // All entries are discarded and rebuilt, not updated in place, so each call creates fresh
        // ProfileEntry objects.
        mProfileScrollList.RemoveItems();

        int i = 0;
        // Repopulate the contents of the scroll list
        foreach(FProfileManager.Profile profile in FProfileManager.ProfilesSorted) {
            ProfileEntry entry = new ProfileEntry(this);
            entry.Initialize(profile, i);
            mProfileScrollList.AddItem(entry);
            ++i;
        }

        // The limit uses Profiles.Count, not the sorted sequence iterated above.
        mCreateButton.Enable(FProfileManager.Profiles.Count < MaxProfiles);
        // Entries are laid out and resized only after all of them have been added.
        mProfileScrollList.LayoutVertical(mScrollSize, mEntrySize);
        mProfileScrollList.HandleResize();
    }
    
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, mFade);
    }

    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog, mFade);
        return true;
    }

    protected void HandleCreateButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // Passing null autonames the profile
        FProfileManager.AddProfile(null);
        // Force the scroll list to the bottom when adding a profile, in case the normal positioning does not have everything visible.
        mProfileScrollList.SetScrollPosition(new Vector2(mProfileScrollList.MaxScrollX, mProfileScrollList.MaxScrollY));
    }

    /// <summary>
    /// One row of the list: a single button for a profile, which pushes that profile's detail page.
    /// </summary>
    public class ProfileEntry : FUIScrollListItem
    {
        /// <summary>
        /// Parent page, used only to read EntrySize.
        /// </summary>
        protected FPageProfiles mParent;
        protected FProfileManager.Profile mProfile;

        public ProfileEntry(FPageProfiles parent)
            : base()
        {
            mParent = parent;
        }

        public FProfileManager.Profile Profile { get { return mProfile; } }
        
        /// <summary>
        /// The caller must supply the list index as offset. An active profile gets " *" appended,
        /// so an active P1 shows "P1 *".
        /// </summary>
        public void Initialize(FProfileManager.Profile profile, int offset)
        {
            base.Initialize();
            mProfile = profile;
            string text = profile.Name;
            if (profile.Active)
                text += " *";
            FUIButton button = new FUIButton("Profile_" + offset);
            button.SetBackground("ButtonConfirm.png");
            button.SetText(text, "DimboBodyStroke", 42);
            button.HandleRelease += HandleButton;
            button.AddSimpleConstraintX(mParent.EntrySize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
            button.AddSimpleConstraintY(mParent.EntrySize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.None);
            AddChild(button);
        }

        /// <summary>
        /// Each press builds a new FPageProfile and calls Initialize on it before PushPage, so its
        /// dialog widgets exist when the page is shown.
        /// </summary>
        protected void HandleButton(FUIButton button, FTouch touch)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            // we have a custom dialog with some custom functionality, so we push a new page on the top
            FPageProfile profilePage = new FPageProfile(mProfile);
            profilePage.Initialize();
            FApp.HUD.PushPage(profilePage);
        }

        /// <summary>
        /// Recentres the entry on its computed extents only when it has constraints and
        /// CalculateExtents succeeds, then passes the resize down.
        /// </summary>
        public override void HandleResize()
        {
            base.HandleResize();

            // We need to do this manually because this is not automatic for list entries
            if (HasConstraints() && CalculateExtents())
            {
                Position = mExtents.center;
            }

            // Propagates the resize so the child button's constraints are applied as well.
            for (int i = 0; i < mChildNodes.Count; i++)
            {
                mChildNodes[i].HandleResize();
            }
        }
    }
}
