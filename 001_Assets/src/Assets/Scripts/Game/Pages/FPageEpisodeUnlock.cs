/*
 * Shows a modal dialog over the map that explains one episode's lock status and offers ways to
 * unlock it: free by default, with enough stars, by an in-app purchase, or by asking friends for
 * unlock tokens. When the page is added to the stage, UpdateDialogData reads the episode named by
 * EpisodeName along with the player's stars, current level and tokens. It writes the texts and
 * sets EpisodeState. Layout then builds or reuses every widget and adds or removes each one from
 * the dialog according to that state. The button handlers unlock and save, start a purchase, or
 * send a token request, and every close path calls TransitionOut on the dialog background.
 */
using Brimedor;
using System.Collections.Generic;
using UnityEngine;
using Yodo1;
using Yodo1SDK;
using Yodo1SDK.KRSNS;

/// <summary>
/// Layout creates the widgets on first use and keeps them in these fields. UpdateDialogData writes
/// to them without null checks, so Layout must have run once before it, as Initialize does.
/// </summary>
public class FPageEpisodeUnlock : FUIPage
{
    protected FUICollider mBackground;
    protected FUICollider mDialogCollider;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FSprite mFlavorSprite;
    protected FLabel mTitle;
    protected FLabel mDescription;
    protected FUIButton mBackButton;

    protected FNode mLockedScreen;
    protected FLabel mSubTitle;
    protected FLabel mEarnStarsText;
    protected FLabel mUnlockSoonerText;
    protected FUIButton mStarButton;
    protected FSprite mLockIcon;
    protected FSprite mStarsIcon;

    protected FSprite mTitleStarsIcon;

    protected FUIButton mRequestEpisodeTokenButton;
    protected FUIButton mBuyEpisodeButton;

    protected List<FSprite> mEpisodeTokenIndicators;
    /// <summary>
    /// Number of token dots on the request button. The indicator list is filled to exactly this
    /// count once, and both Layout and UpdateDialogData index it from 0 to this value minus one.
    /// </summary>
    protected int cNumTokenIndicators = 3;

    /// <summary>
    /// The background and the dialog node share the same 512 by 400 size, so the dialog content
    /// node exactly covers the sliced background that parents it.
    /// </summary>
    protected static Vector2 cDialogBackgroundSize = new Vector2(512f, 400f);
    protected static Vector2 cDialogFlavorSize = new Vector2(151f, 200f);
    protected static Vector2 cDialogSize = new Vector2(512f, 400f);
    protected static float cLabelPtSize = 30f;
    protected static float cButtonLabelXBorder = 10f;

    protected static float cTitleYOffset = 20f;
    protected static Vector2 cTitleSize = new Vector2(360f, 48f);
    protected static Vector2 cStarButtonSize = new Vector2(240f, 65f);
    protected static Vector2 cStarIconSize = new Vector2(64f, 64f);

    /// <summary>
    /// The 'new' modifier hides a base member of the same name. UpdateDialogData sets it to false
    /// for every non-coming-soon dialog and to true only in the TryingToUnlock branch.
    /// </summary>
    new protected bool ShowLockedScreen { get; set; }
    /// <summary>
    /// UpdateDialogData chooses this value, and Layout reads it to decide which widgets belong to
    /// the dialog and how the title is aligned.
    /// </summary>
    protected enum EpisodeStates
    {
        FirstPass,
        FreeByDefault,
        FreeWithStars,
        Locked,
        TryingToUnlock,
        Unlocked,
        ComingSoon
    };
    protected EpisodeStates EpisodeState { get; set; }
    /// <summary>
    /// Read each time the page is added to the stage and by both button handlers. It is the
    /// campaign lookup key and also forms per-episode text keys such as
    /// "Episode.&lt;name&gt;.Locked".
    /// </summary>
    public string EpisodeName { get; set; }
    /// <summary>
    /// When true, UpdateDialogData skips every episode lookup and shows coming-soon texts with no
    /// unlock buttons.
    /// </summary>
    public bool ComingSoonDialog { get; set; }

    public FPageEpisodeUnlock(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;

        TransitionDialogInTime = 0.35f;
        TransitionDialogOutTime = 0.15f;

        TransitionFadeInTime = 0.35f;
        TransitionFadeOutTime = 0.15f;

        DarkenLowerPages = true;

        ComingSoonDialog = false;

        // FirstPass lasts until UpdateDialogData first runs, so the Layout called from Initialize
        // adds both the request and buy buttons before any episode data is read.
        EpisodeState = EpisodeStates.FirstPass;// unlock story
    }

    public override void Initialize()
    {
        base.Initialize();
        DarkenLowerPages = true;
        TransitionStyle = TransitionStyles.ScalePosition;
        TransitionInPosition = new Vector2(0, 0);
        TransitionOutPosition = new Vector2(400, 0);

        // Running Layout here makes every widget exist before HandleAddedToStage calls
        // UpdateDialogData, which sets their texts directly.
        Layout(LayoutStyles.ConstraintLayout);
    }

    /// <summary>
    /// Every creation is guarded by a null check, so repeated calls only reapply constraints and
    /// reattach or detach children for the current EpisodeState. In each constraint call the first
    /// side belongs to the reference node and the second to the widget itself. For example,
    /// "Bottom, Top, -10" puts the widget's top 10 units below the reference's bottom.
    /// ResizeChildren at the end applies the new constraints.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        //darkened background
        if (mBackground == null)
        {
            mBackground = new FUICollider("UnlockEpisodeDialogCollider");
            // Pressing anywhere on this full-screen collider calls HandlePress, which closes the
            // dialog.
            mBackground.SignalPress += HandlePress;
        }
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        // This collider is a direct child of the page. The transitions animate mDialogBackground,
        // which parents the flavor art and mDialog, not this collider.
        AddChild(mBackground);

        //dialog background
        if (mDialogBackground == null)
            mDialogBackground = new FSlicedSprite("EpisodeUnlockBG", "DialogBG02.png");
        mDialogBackground.AddSimpleConstraintX(cDialogBackgroundSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        mDialogBackground.AddSimpleConstraintY(cDialogBackgroundSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        AddChild(mDialogBackground);

        // flavor sprite
        if (mFlavorSprite == null)
            mFlavorSprite = new FSprite("EpisodeUnlockFlavor", "EpisodeUnlockFlavor.png");
        float cCornerOffset = 10;
        // Puts the flavor art's right and bottom edges 10 units inside the dialog background's
        // bottom-right corner.
        mFlavorSprite.AddSimpleConstraintX(cDialogFlavorSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -cCornerOffset, FNode.ScaleControls.FloorPow2);
        mFlavorSprite.AddSimpleConstraintY(cDialogFlavorSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cCornerOffset, FNode.ScaleControls.FloorPow2);
        mDialogBackground.AddChild(mFlavorSprite);

        //dialog
        Vector2 s = cDialogSize;
        if (mDialog == null)
            mDialog = new FNode("UnlockEpisodeDialog");
        mDialog.AddSimpleConstraintX(s.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        mDialog.AddSimpleConstraintY(s.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        mDialogBackground.AddChild(mDialog);

        //title
        if (mTitle == null)
        {
            mTitle = new FLabel("Title", "DimboBodyStroke", string.Empty);
            mTitle.Color = FUtil.FromHex(this.Color, "FCF000");
            mTitle.JustificationX = FNode.Sides.Center;
            mTitle.JustificationY = FNode.Sides.Top;
        }
        float titlePt = 44;
        mTitle.PointSize = titlePt;
        // The title starts at 44 points and may shrink to as little as 14 points to fit its 360 by
        // 48 box.
        mTitle.ShrinkToFitContainer(true, titlePt, 14);
        // Title alignment depends on state: centered in TryingToUnlock, left with a 40-unit inset
        // in FreeWithStars, and left with a 30-unit inset otherwise.
        if (EpisodeState == EpisodeStates.TryingToUnlock)
        {
            mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
            mTitle.JustificationX = FNode.Sides.Center;
        }
        else if (EpisodeState == EpisodeStates.FreeWithStars)
        {
            mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 40, FNode.ScaleControls.FloorPow2);
            mTitle.JustificationX = FNode.Sides.Left;
        }
        else
        {
            mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 30, FNode.ScaleControls.FloorPow2);
            mTitle.JustificationX = FNode.Sides.Left;
        }
        mTitle.AddSimpleConstraintY(cTitleSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -cTitleYOffset, FNode.ScaleControls.FloorPow2);
        mDialog.AddChild(mTitle);

        //desc
        if (mDescription == null)
        {
            mDescription = new FLabel("Desc", "DimboBody", FLoc.GetString("Episode.UnlockDialogDesc"));
            mDescription.Color = FLoc.GetFontColor("PageEpisodeUnlock.Desc", FUtil.FromHex(this.Color, "4C260C"));
            mDescription.JustificationX = FNode.Sides.Center;
            mDescription.JustificationY = FNode.Sides.Top;
            mDescription.ClipAndWrap(true);
        }
        float descPt = 28;
        mDescription.PointSize = descPt;
        mDescription.ShrinkToFitContainer(true, descPt, 14);
        mDescription.AddSimpleConstraintX(300, mTitle, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.FloorPow2);
        // The description's top sits 10 units below the title's bottom, left-aligned with it, in a
        // 300 by 150 box. In TryingToUnlock it is removed and the locked screen fills this space.
        mDescription.AddSimpleConstraintY(150, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.FloorPow2);
        if (EpisodeState != EpisodeStates.TryingToUnlock)
            mDialog.AddChild(mDescription);
        else
        {
            mDialog.RemoveChild(mDescription);
        }

        //back "X" button
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(42, null, FNode.Sides.Right, FNode.Sides.Right, -18, FNode.ScaleControls.FloorPow2);
        mBackButton.AddSimpleConstraintY(42, null, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.FloorPow2);
        mDialog.AddChild(mBackButton);

        //episode locked screen
        if (mLockedScreen == null)
        {
            mLockedScreen = new FNode("EpisodeUnlockLockedScreen");
        }
        mLockedScreen.AddSimpleConstraintX(s.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        // Fills the dialog below the title band. Its height is 400 - 48 - 20 = 332, and its top is
        // pushed 48 + 20 = 68 units down from the dialog's top.
        mLockedScreen.AddSimpleConstraintY(s.y - cTitleSize.y - cTitleYOffset, null, FNode.Sides.Top, FNode.Sides.Top, -cTitleSize.y - cTitleYOffset, FNode.ScaleControls.FloorPow2);
        if (EpisodeState == EpisodeStates.TryingToUnlock)
            mDialog.AddChild(mLockedScreen);
        else
            mDialog.RemoveChild(mLockedScreen);

        if (mSubTitle == null)
        {
            mSubTitle = new FLabel("Desc", "DimboBodyStroke", FLoc.GetString("Episode.StarSubTitle"));
            mSubTitle.Color = Color.white;
        }
        mSubTitle.PointSize = descPt;
        mSubTitle.ShrinkToFitContainer(true, descPt, 14);
        mSubTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        // A one-line strip 28 * 1.1 = 30.8 units high at the very top of the locked screen.
        mSubTitle.AddSimpleConstraintY(descPt * 1.1f, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.FloorPow2);
        mLockedScreen.AddChild(mSubTitle);

        if (mStarButton == null)
        {
            mStarButton = new FUIButton("BackButton");
            mStarButton.SetBackground("ButtonConfirm.png");
            mStarButton.SetText(FLoc.GetString("Episode.DefaultName"), "DimboBodyStroke", cLabelPtSize);
            // Disabled at creation and given no release handler, so it only serves as a plate
            // showing the episode's visible name, which UpdateDialogData sets.
            mStarButton.Enable(false, false);
        }
        mStarButton.TextShrinkToFitContainer(true, cLabelPtSize);
        mStarButton.AddSimpleConstraintX(cStarButtonSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 100, FNode.ScaleControls.FloorPow2);
        // The star button's top sits 10 units below the subtitle's bottom, and its left edge is
        // 100 units in from the locked screen's left.
        mStarButton.AddSimpleConstraintY(cStarButtonSize.y, mSubTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.FloorPow2);
        mLockedScreen.AddChild(mStarButton);

        if (mEarnStarsText == null)
        {
            mEarnStarsText = new FLabel("Desc", "DimboBodyStroke", FLoc.GetString("Episode.StarsToEarn"));
            mEarnStarsText.Color = Color.white;
        }
        mEarnStarsText.PointSize = descPt;
        mEarnStarsText.ShrinkToFitContainer(true, descPt, 14);
        mEarnStarsText.AddSimpleConstraintX(250, mStarButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.FloorPow2);
        // This text hangs directly under the star button. UpdateDialogData fills it with the
        // number of stars still missing.
        mEarnStarsText.AddSimpleConstraintY(descPt * 1.1f, mStarButton, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.FloorPow2);
        mLockedScreen.AddChild(mEarnStarsText);

        if (mLockIcon == null)
        {
            mLockIcon = new FSprite("MetaMapLock.png");
        }
        // The lock icon's center sits on the star button's left edge, and the star icon below
        // centers on its right edge, so the two icons bracket the plate.
        mLockIcon.AddSimpleConstraintX(cStarIconSize.x, mStarButton, FNode.Sides.Left, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        mLockIcon.AddSimpleConstraintY(cStarIconSize.y, mStarButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        mLockedScreen.AddChild(mLockIcon);

        if (mStarsIcon == null)
        {
            mStarsIcon = new FSprite("ScoreStar3.png");
            // A negative X scale mirrors the star sprite horizontally.
            mStarsIcon.ScaleX = -1; // flipped
        }
        mStarsIcon.AddSimpleConstraintX(cStarIconSize.x, mStarButton, FNode.Sides.Right, FNode.Sides.Center, 0, FNode.ScaleControls.FloorPow2);
        mStarsIcon.AddSimpleConstraintY(cStarIconSize.y, mStarButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        mLockedScreen.AddChild(mStarsIcon);

        // stars on title
        if (mTitleStarsIcon == null)
        {
            mTitleStarsIcon = new FSprite("ScoreStar3.png");
            mTitleStarsIcon.ScaleX = -1; // flipped
            mTitleStarsIcon.AddSimpleConstraintX(cStarIconSize.x, mTitle, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.FloorPow2);
            mTitleStarsIcon.AddSimpleConstraintY(cStarIconSize.y, mTitle, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
        }
        if (EpisodeState == EpisodeStates.FreeWithStars)
        {
            float pad = 10;
            float scale = 1.6f;
            // In FreeWithStars the icon is 64 * 1.6 = 102.4 units square. Its center is placed 10
            // units right of the dialog's left edge and 10 units below its top, so it overlaps the
            // top-left corner.
            mTitleStarsIcon.AddSimpleConstraintX(cStarIconSize.x * scale, null, FNode.Sides.Left, FNode.Sides.Center, pad, FNode.ScaleControls.FloorPow2);
            mTitleStarsIcon.AddSimpleConstraintY(cStarIconSize.y * scale, null, FNode.Sides.Top, FNode.Sides.Middle, -pad, FNode.ScaleControls.FloorPow2);
            mDialog.AddChild(mTitleStarsIcon);
        }
        else
        {
            // In every other state the icon is detached from whatever container holds it.
            mTitleStarsIcon.RemoveFromContainer();
        }

        // add request button
        bool requestButtonCreated = false;
        if (mRequestEpisodeTokenButton == null)
        {
            requestButtonCreated = true;
            mRequestEpisodeTokenButton = new FUIButton("RequestTokenButton");
            mRequestEpisodeTokenButton.SetBackground("ButtonConfirm.png");
            mRequestEpisodeTokenButton.HandleRelease += HandleRequestEpisodeTokenButton;
        }
        mRequestEpisodeTokenButton.AddSimpleConstraintX(330, null, FNode.Sides.Left, FNode.Sides.Left, 15, FNode.ScaleControls.FloorPow2);
        mRequestEpisodeTokenButton.AddSimpleConstraintY(65, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 15, FNode.ScaleControls.FloorPow2);
        // Present only in TryingToUnlock and in the initial FirstPass layout. The free, locked,
        // unlocked and coming-soon states leave it out.
        if (EpisodeState == EpisodeStates.TryingToUnlock || EpisodeState == EpisodeStates.FirstPass)
            mDialog.AddChild(mRequestEpisodeTokenButton);
        else
            mDialog.RemoveChild(mRequestEpisodeTokenButton);

        // request button icon
        if (requestButtonCreated)
        {
            // Picks the icon by language to match the branch in HandleRequestEpisodeTokenButton:
            // the Sina image for Chinese, the Facebook image otherwise.
            FSprite customIcon = new FSprite(Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png");
            customIcon.AddSimpleConstraintX(45, null, FNode.Sides.Left, FNode.Sides.Left, 10, FNode.ScaleControls.FloorPow2);
            customIcon.AddSimpleConstraintY(45, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
            mRequestEpisodeTokenButton.AddChild(customIcon);

            FLabel getMoreLivesText = new FLabel("GetLivesButtonText", "DimboBodyStroke", FLoc.GetString("Episode.RequestFriendToken"));
            getMoreLivesText.PointSize = cLabelPtSize;
            getMoreLivesText.JustificationX = FNode.Sides.Center;
            getMoreLivesText.ShrinkToFitContainer(true, cLabelPtSize);
            // The label's left edge starts 5 units right of the icon's right edge.
            getMoreLivesText.AddSimpleConstraintX(165, customIcon, FNode.Sides.Right, FNode.Sides.Left, 5, FNode.ScaleControls.FloorPow2);
            getMoreLivesText.AddSimpleConstraintY(60, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
            mRequestEpisodeTokenButton.AddChild(getMoreLivesText);
        }

        // add indicators for tokens
        if (mEpisodeTokenIndicators == null)
        {
            // All indicators start with the "on" sprite. UpdateDialogData later switches each one
            // on or off from the player's token count.
            mEpisodeTokenIndicators = new List<FSprite>();
            for (int i = 0; i < cNumTokenIndicators; i++)
            {
                FSprite s2 = new FSprite("ButtonOn.png");
                mEpisodeTokenIndicators.Add(s2);
            }
        }
        // line up right side
        float cIndicatorSize = 30;
        float cPad = 3;
        float cPadX = 12;
        for (int i = 0; i < cNumTokenIndicators; i++)
        {
            // the last one sits at the right edge
            mEpisodeTokenIndicators[i].AddSimpleConstraintX(cIndicatorSize, null, FNode.Sides.Right, FNode.Sides.Right,
                (cIndicatorSize + cPad) * (cNumTokenIndicators - i - 1) * -1 - cPadX, FNode.ScaleControls.FloorPow2);
            // center it vertically, so middle of the button
            mEpisodeTokenIndicators[i].AddSimpleConstraintY(cIndicatorSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.FloorPow2);
            mRequestEpisodeTokenButton.AddChild(mEpisodeTokenIndicators[i]);
        }

        // This check does not depend on language. When the flag is set, the button is hidden and
        // disabled, but it is still added to the dialog in the states that include it.
        if (FConfig.DisableFacebook)
        {
            mRequestEpisodeTokenButton.Visible = false;
            mRequestEpisodeTokenButton.Enable(false, false);
        }

        // unlock button, above the request button (either by stars or by buying it)
        if (mBuyEpisodeButton == null)
        {
            // The field is typed FUIButton but holds an FGetLivesButton.
            mBuyEpisodeButton = new FGetLivesButton("BuyEpisodeButton");
            mBuyEpisodeButton.SetBackground("ButtonConfirm.png");
            mBuyEpisodeButton.SetText(FLoc.GetString("Episode.UnlockNow"), "DimboBodyStroke", cLabelPtSize, cButtonLabelXBorder);
            mBuyEpisodeButton.TextShrinkToFitContainer(true, cLabelPtSize);
            mBuyEpisodeButton.HandleRelease += HandleBuyEpisodeButton;
        }
        // Shares the request button's left edge, and its bottom rests on the request button's top,
        // with a width of 240.
        mBuyEpisodeButton.AddSimpleConstraintX(240, mRequestEpisodeTokenButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.FloorPow2);
        mBuyEpisodeButton.AddSimpleConstraintY(65, mRequestEpisodeTokenButton, FNode.Sides.Top, FNode.Sides.Bottom, 0, FNode.ScaleControls.FloorPow2);

        // Shown in FirstPass, FreeByDefault, FreeWithStars and TryingToUnlock. UpdateDialogData
        // sets its label per state.
        if (EpisodeState != EpisodeStates.ComingSoon
            && EpisodeState != EpisodeStates.Locked
            && EpisodeState != EpisodeStates.Unlocked)
            mDialog.AddChild(mBuyEpisodeButton);
        else
            mDialog.RemoveChild(mBuyEpisodeButton);

        // unlock sooner text
        if (mUnlockSoonerText == null)
        {
            mUnlockSoonerText = new FLabel("Desc", "DimboBody", FLoc.GetString("Episode.UnlockSooner"));
            mUnlockSoonerText.Color = FLoc.GetFontColor("PageEpisodeUnlock.Desc", FUtil.FromHex(this.Color, "4C260C"));
        }
        mUnlockSoonerText.PointSize = descPt;
        mUnlockSoonerText.ShrinkToFitContainer(true, descPt, 14);
        mUnlockSoonerText.AddSimpleConstraintX(250, mBuyEpisodeButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.FloorPow2);
        // The text's bottom sits on the buy button's top edge, and it appears only in
        // TryingToUnlock.
        mUnlockSoonerText.AddSimpleConstraintY(descPt * 1.5f, mBuyEpisodeButton, FNode.Sides.Top, FNode.Sides.Bottom, 0, FNode.ScaleControls.FloorPow2);
        if (EpisodeState == EpisodeStates.TryingToUnlock)
        {
            mDialog.AddChild(mUnlockSoonerText);
        }
        else
            mDialog.RemoveChild(mUnlockSoonerText);

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // UpdateDialogData must run before Layout so EpisodeState is current when Layout chooses
        // the children. The background is animated in only after both have run.
        UpdateDialogData();
        Layout(LayoutStyle);
        TransitionIn(mDialogBackground);
    }

    protected void UpdateDialogData()
    {
        // Coming-soon takes priority: EpisodeName is not looked up, and the buttons are removed.
        if (this.ComingSoonDialog)
        {
            mTitle.Text = FLoc.GetString("Episode.ComingSoonTitle");
            mDescription.Text = FLoc.GetString("Episode.ComingSoonDesc");
            mDialog.RemoveChild(mRequestEpisodeTokenButton);
            mDialog.RemoveChild(mBuyEpisodeButton);
            EpisodeState = EpisodeStates.ComingSoon;
        }
        else
        {
            // This reset happens before the lookup. If GetEpisode returns null, nothing below
            // runs, and the texts and EpisodeState keep whatever the previous showing left.
            ShowLockedScreen = false;

            FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(EpisodeName);
            if (episode != null)
            {
                // An unlocked episode just shows its name. Otherwise the branches are tested in
                // order: not reached yet, then StartsUnlocked, then enough stars, and finally the
                // stars-and-tokens screen.
                if (!FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
                {
                    // check if we're even far enough to see this episode.  If we are, present unlocking options,
                    // otherwise present episode is locked

                    // these are our defaults for the rest of this function
                    bool showHowToUnlock = true;   // do we show ways to unlock? (false if we haven't gotten to this episode yet in order)
                    bool starsToUnlockNow = episode.StartsUnlocked; // does this episode start unlocked?

                    // For example, StarsToUnlock of 30 with 25 stars gives false, and 30 or more
                    // stars gives true.
                    bool starsGranted = episode.StarsToUnlock <= FApp.PlayerData.Stars;  // do we have enough stars to just unlock without waiting? (for free with stars)

                    // is this level the current level or lower? -- highest unlocked episode
                    FCampaignLevel currLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel);
                    if (currLevel != null)
                    {
                        FCampaignEpisode currEpisode = FApp.CampaignManager.GetEpisodeForLevel(currLevel.Name);
                        // The episode counts as not reached only when the episode holding the
                        // player's current level has a lower ID. If the current level is not
                        // found, unlock options are shown.
                        if (currEpisode.ID < episode.ID) // current episode ID is lower than this episode id
                            showHowToUnlock = false;
                    }

                    if (!showHowToUnlock)
                    {
                        // show locked text
                        string lockedDesc = FLoc.GetStringOrNull(string.Format("Episode.{0}.Locked", EpisodeName));
                        if (lockedDesc == null)
                            lockedDesc = FLoc.GetString("Episode.EpisodeNotReachedYetDesc");
                        mTitle.Text = FLoc.Format("Episode.EpisodeNotReachedYetTitle", episode.GetVisibleName());
                        mDescription.Text = lockedDesc;
                        mDialog.RemoveChild(mRequestEpisodeTokenButton);
                        mDialog.RemoveChild(mBuyEpisodeButton);
                        EpisodeState = EpisodeStates.Locked;
                    }
                    else if (starsToUnlockNow)
                    {
                        mTitle.Text = FLoc.Format("Episode.UnlockDialogTitleFree", episode.GetVisibleName());
                        mDescription.Text = FLoc.GetString("Episode.UnlockDialogDescFree");
                        // The buy button's label is replaced in each branch, because the same
                        // widget serves the free, star and paid unlocks.
                        mBuyEpisodeButton.SetText(FLoc.GetString("Episode.UnlockNowFree"), "DimboBodyStroke", cLabelPtSize, cButtonLabelXBorder);
                        mBuyEpisodeButton.TextShrinkToFitContainer(true, cLabelPtSize);
                        mDialog.AddChild(mBuyEpisodeButton);
                        mDialog.RemoveChild(mRequestEpisodeTokenButton);
                        EpisodeState = EpisodeStates.FreeByDefault;
                    }
                    else if (starsGranted)
                    {
                        mTitle.Text = FLoc.GetString("Episode.UnlockNowWithStars");
                        mDescription.Text = FLoc.GetString("Episode.UnlockDialogDescFreeFromStars");
                        mBuyEpisodeButton.SetText(FLoc.GetString("Episode.UnlockNowWithStars"), "DimboBodyStroke", cLabelPtSize, cButtonLabelXBorder);
                        mBuyEpisodeButton.TextShrinkToFitContainer(true, cLabelPtSize);
                        mDialog.AddChild(mBuyEpisodeButton);
                        mDialog.RemoveChild(mRequestEpisodeTokenButton);
                        EpisodeState = EpisodeStates.FreeWithStars;
                    }
                    else
                    {
                        //  need stars and tokens to unlock
                        EpisodeState = EpisodeStates.TryingToUnlock;
                        ShowLockedScreen = true;

                        mTitle.Text = FLoc.GetString("Episode.UnlockDialogTitle2");
                        // With 25 of 30 stars, the subtitle is formatted with 25 and 30, and the
                        // earn-stars text with 30 - 25 = 5.
                        mSubTitle.Text = FLoc.Format("Episode.StarSubTitle", FApp.PlayerData.Stars, episode.StarsToUnlock);
                        mEarnStarsText.Text = FLoc.Format("Episode.StarsToEarn", episode.StarsToUnlock - FApp.PlayerData.Stars);
                        mStarButton.SetText(episode.GetVisibleName());


                        // Swaps the description for the locked screen. Layout repeats these
                        // choices from EpisodeState when HandleAddedToStage calls it next.
                        mDialog.RemoveChild(mDescription);
                        mDialog.AddChild(mLockedScreen);

                        // 2nd button
                        mDialog.AddChild(mUnlockSoonerText);
                        mBuyEpisodeButton.SetText(FLoc.GetString("Episode.UnlockNow"), "DimboBodyStroke", cLabelPtSize, cButtonLabelXBorder);
                        mBuyEpisodeButton.TextShrinkToFitContainer(true, cLabelPtSize);
                        mDialog.AddChild(mBuyEpisodeButton);
                        // 3rd button
                        mDialog.AddChild(mRequestEpisodeTokenButton);
                        int numTokens = FApp.PlayerData.GetNumUnlockTokens(episode.Name);
                        // With 2 tokens, indicators 0 and 1 turn on and indicator 2 turns off.
                        // With 0 tokens all turn off, and with 3 or more all turn on.
                        if (mEpisodeTokenIndicators != null && mEpisodeTokenIndicators.Count >= cNumTokenIndicators)
                        {
                            for (int i = 0; i < cNumTokenIndicators; i++)
                            {
                                if (mEpisodeTokenIndicators[i] != null)
                                {
                                    if (i < numTokens)
                                        mEpisodeTokenIndicators[i].SetSprite("ButtonOn.png");
                                    else
                                        mEpisodeTokenIndicators[i].SetSprite("ButtonOff.png");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A per-episode "Episode.<name>.Unlocked" string is preferred over the generic
                    // unlocked text.
                    string unlockedDesc = FLoc.GetStringOrNull(string.Format("Episode.{0}.Unlocked", EpisodeName));
                    if (unlockedDesc == null)
                        unlockedDesc = FLoc.GetString("Episode.UnlockDialogDescUnlocked");
                    mTitle.Text = episode.GetVisibleName();
                    mDescription.Text = unlockedDesc;
                    mDialog.RemoveChild(mRequestEpisodeTokenButton);
                    mDialog.RemoveChild(mBuyEpisodeButton);
                    EpisodeState = EpisodeStates.Unlocked;
                }
            }
        }
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The close button, a background press and the Android back key all end in the same
        // TransitionOut on the dialog background.
        TransitionOut(mDialogBackground);
    }

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        TransitionOut(mDialogBackground);
    }

    override public bool HandleAndroidBackButton()
    {
        TransitionOut(mDialogBackground);
        // Returns true after starting the same close transition as the close button.
        return true;
    }

    protected void HandleRequestEpisodeTokenButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(EpisodeName);
        // The episode is looked up again by name, and a missing episode ends the handler after the
        // click sound.
        if (episode == null)
            return;

        // For Chinese, a user already logged in to Sina gets the episode name stored in the SNS
        // manager and the episode request page opened. Otherwise a login starts first, and its
        // success callback does the same two steps. The failure callback is null.
        if (Yodo1Manager.IsLanguageChinese())
        {
            if (Yodo1SnsManager.Instance.IsLogin(KRSNSType.Sina))
            {
                Yodo1SnsManager.Instance.setEpisodeName(episode.Name);
                FApp.HUD.ShowRequests(FPageRequests.RequestType.RequestEpisode);
            }
            else
            {
                Yodo1SnsManager.Instance.Login(KRSNSType.Sina,
                    () =>
                {
                    Yodo1SnsManager.Instance.setEpisodeName(episode.Name);
                    FApp.HUD.ShowRequests(FPageRequests.RequestType.RequestEpisode);
                },
                    null);
            }
        }
        else
        {
            // Other languages get a Facebook request dialog whose data string is JSON carrying the
            // type "RequestEpisodeToken" and the episode name. The callback that receives a URL
            // closes this dialog, and the empty callback leaves it open.
            FFacebook.ShowRequestDialog(
          FLoc.GetString("Requests.Facebook.RequestEpisodeTokenMessage"),
          FLoc.GetString("Requests.Facebook.RequestEpisodeTokenTitle"),
          "{\"type\":\"" + "RequestEpisodeToken" + "\", \"episodeName\":\"" + episode.Name + "\"}",
          null,
          (string url) =>
          {
              TransitionOut(mDialogBackground);
          },
          () => { }
          );
        }
    }

    /// <summary>
    /// Unlockability is decided again from episode data, not from EpisodeState. A free or
    /// star-affordable episode is unlocked at once. In TryingToUnlock the stars fall short, so the
    /// press starts a purchase when the episode has an IAP name and otherwise does nothing beyond
    /// the sound.
    /// </summary>
    protected void HandleBuyEpisodeButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FCampaignEpisode ep = FApp.CampaignManager.GetEpisode(EpisodeName);
        if (ep != null)
        {
            bool starsToUnlockNow = ep.StartsUnlocked;
            bool starsGranted = ep.StarsToUnlock <= FApp.PlayerData.Stars;
            if (starsToUnlockNow || starsGranted)
            {
                FApp.PlayerData.UnlockEpisode(ep.Name);
                // The unlock is saved before the Chinese SNS update and the map refresh.
                FApp.PlayerData.Save();

                // 中文推广-episode unlock
                if (Yodo1Manager.IsLanguageChinese())
                {
                    Yodo1SnsManager.Instance.SetUserEpisodes(ep.Name, null, null);
                }

                // The meta map is told about the unlock before this dialog starts closing.
                FApp.HUD.PageMetaMap.EpisodeUnlocked();
                TransitionOut(mDialogBackground);
            }
            else if (!string.IsNullOrEmpty(ep.IAPName))
            {
                // buy episode unlock pack
                FIAPManager.BuyPack(ep.IAPName, PurchaseComplete);
            }
        }
    }

    /// <summary>
    /// Calls no UnlockEpisode itself. It only tells the meta map that an episode was unlocked and
    /// closes the dialog.
    /// </summary>
    protected void PurchaseComplete()
    {
        FApp.HUD.PageMetaMap.EpisodeUnlocked();
        TransitionOut(mDialogBackground);
    }
}
