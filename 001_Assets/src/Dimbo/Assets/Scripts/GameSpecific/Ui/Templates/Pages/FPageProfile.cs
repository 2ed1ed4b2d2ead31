/*
 * Shows one profile in a modal dialog, with its name, its status and buttons to activate it,
 * delete it or close the page. The constructor stores the profile and sets the transition timings.
 * Initialize lays the page out and subscribes to FProfileManager.ActiveChanged. Layout creates
 * each widget only on its first call but reapplies constraints on every call, so rerunning it on
 * an active-profile change refreshes positions and the enabled state of the buttons. The back
 * button, the Android back key and Delete all close the dialog through TransitionOut(mDialog,
 * mFade), and the parameterless TransitionOut override removes the event subscription.
 */
using UnityEngine;

/**
 * 
 * Futile Template
 * 
 **/

public class FPageProfile : FUIPage
{
    /// <summary>
    /// Profile this page is built for; its Name goes into both the page name and the title.
    /// </summary>
    protected FProfileManager.Profile mProfile;

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSprite mFade;
    protected FLabel mTitle;
    protected FSlicedSprite mDialogBackground;

    protected FUIButton mBackButton;
    protected FUIButton mActivateButton;
    protected FUIButton mDeleteButton;
    protected FLabel mStatus;

    /// <summary>
    /// The page name embeds the profile name, so a profile named P1 yields "ProfileP1". The dialog
    /// eases in over 0.5 s with a back overshoot and out over 0.35 s; the fade takes 0.25 s in and
    /// 0.2 s out.
    /// </summary>
    public FPageProfile(FProfileManager.Profile profile) : base("Profile"+profile.Name)
    {
        mProfile = profile;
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

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;
        TransitionStyle = FUIPage.TransitionStyles.Right;
        Layout(LayoutStyles.Tablet);
        // This handler stays attached until the TransitionOut override removes it.
        FProfileManager.ActiveChanged += OnActiveProfileChanged;
    }

    /// <summary>
    /// Widgets are created only while their fields are null, so repeated calls reuse them. Title
    /// and status text are fixed at creation and are not refreshed by later calls.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("Profiles", false);
        }

        // Floored to whole units, so a 1023.6-wide screen gives a 1023-wide collider.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));

        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.None);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogProfiles");
        }

        // Fixed 768x1024 node centred on the screen that every dialog widget below is attached to.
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
            mTitle = new FLabel("DimboBody", "Profile: "+mProfile.Name);
            mTitle.PointSize = 72;
            mTitle.Color = Color.white;
        }

        mTitle.AddSimpleConstraintX(368, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        // Raised 300 above the dialog centre.
        mTitle.AddSimpleConstraintY(72, null, Sides.CenterY, Sides.CenterY, 300, ScaleControls.None);
        mDialog.AddChild(mTitle);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(2, 2);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        
        // 56x56 close button inset 24 from the right and bottom edges of the dialog background.
        mBackButton.AddSimpleConstraintX(56, mDialogBackground, Sides.Right, Sides.Right, -24, ScaleControls.None);
        mBackButton.AddSimpleConstraintY(56, mDialogBackground, Sides.Bottom, Sides.Bottom, -24, ScaleControls.None);
        mDialog.AddChild(mBackButton);

        if (mStatus == null)
        {
            // If this is the active profile, Update it to see if it's still empty
            // This must only be done at creation, since HUD pages get destroyed when switching levels.
            if (mProfile.Active)
                mProfile.Update();
            // An empty profile reads "Empty" rather than its Status string.
            string status;
            if (mProfile.Empty)
                status = "Empty";
            else
                status = mProfile.Status;
            mStatus = new FLabel("Status", FHUD.DefaultBodyFont, status);
            mStatus.PointSize = 34;
            mStatus.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
        }
        mStatus.AddSimpleConstraintX(320, mTitle, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        // Placed against the title's Top/Bottom sides with a -10 offset, and horizontally centred
        // on the title.
        mStatus.AddSimpleConstraintY(170, mTitle, Sides.Top, Sides.Bottom, -10, ScaleControls.None);
        mDialog.AddChild(mStatus);

        if (mActivateButton == null)
        {
            mActivateButton = new FUIButton("Activate");
            mActivateButton.SetBackground("ButtonConfirm.png");
            mActivateButton.SetText("Activate Profile", "DimboBodyStroke", 42);
            mActivateButton.HandleRelease += HandleActivateButton;
        }
        mActivateButton.AddSimpleConstraintX(300, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        mActivateButton.AddSimpleConstraintY(96, mDialog, Sides.CenterY, Sides.CenterY, -8, ScaleControls.None);
        // Disabled when this profile is already active; because Layout reruns on ActiveChanged,
        // activating the profile greys the button out.
        mActivateButton.Enable(!mProfile.Active);
        mDialog.AddChild(mActivateButton);

        if (mDeleteButton == null)
        {
            mDeleteButton = new FUIButton("Activate");
            mDeleteButton.SetBackground("ButtonConfirm.png");
            mDeleteButton.SetText("Delete Profile", "DimboBodyStroke", 42);
            mDeleteButton.HandleRelease += HandleDeleteButton;
        }
        mDeleteButton.AddSimpleConstraintX(300, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.None);
        // Stacked against the Activate button's Top/Bottom sides with an 8-unit gap. It is enabled
        // only when the profile reports IsDeletable.
        mDeleteButton.AddSimpleConstraintY(96, mActivateButton, Sides.Top, Sides.Bottom, -8, ScaleControls.None);
        mDeleteButton.Enable(mProfile.IsDeletable);
        mDialog.AddChild(mDeleteButton);

        // Applies the constraints set above.
        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        ResizeChildren();

        // Constraints are applied again once the page is on stage, before the dialog animates in.
        TransitionIn(mDialog, mFade);
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, mFade);
    }

    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog, mFade);
        // Returning true reports the key as handled by this page.
        return true;
    }

    public override bool TransitionOut()
    {
        // Unsubscribing here keeps a closing page from rerunning Layout on later active-profile
        // changes.
        FProfileManager.ActiveChanged -= OnActiveProfileChanged;
        return base.TransitionOut();
    }

    protected void HandleActivateButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // When ActiveChanged is raised, OnActiveProfileChanged reruns Layout and the Activate
        // button becomes disabled.
        FProfileManager.ActiveProfile = mProfile;
    }

    protected void HandleDeleteButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The profile is removed by name before the dialog closes.
        FProfileManager.DeleteProfile(mProfile.Name);
        TransitionOut(mDialog, mFade);
    }

    public void OnActiveProfileChanged()
    {
        // Rebuilds the layout with the page's current style so the button states follow the new
        // active profile.
        Layout(LayoutStyle);
    }
}
