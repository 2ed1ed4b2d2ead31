/*
 * Builds the end-of-level dialog once and fills it from FApp.World each time it is shown.
 * Initialize sets the darkening and the top slide-in, then calls Layout, which creates each widget
 * only on its first run and reapplies the constraints on every run. HandleAddedToStage writes the
 * title, score and info box from the finished world, then slides mDialog in. Both buttons call
 * StopRain before the page goes away: Retry reloads the last level, and Continue returns to the
 * meta map.
 */
using UnityEngine;

/// <summary>
/// The end of a level: won or lost, the score and stars, the multi-use info box (friends' scores, an
/// upgrade or a tip), and Retry / Continue.
/// </summary>
public class FPageGameOver : FUIPage
{
    #region Members

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;

    protected FLabel mTitle;
    protected FLabel mScore;

    protected FNode mInfoBox;
    protected FMultiUseInfoDialog mInfo;

    protected FUIButton mRetryButton;
    protected FUIButton mContinueButton;

    #endregion

    #region Constructors

    public FPageGameOver(string name)
        : base(name)
    {
    }

    #endregion

    #region Overloads

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;

        TransitionStyle = TransitionStyles.Top;

        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogInTime = 0.3f;

        Layout(LayoutStyle);
    }

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        // Each widget is created only when its field is still null, so a later Layout call with
        // another style reuses it and just applies its constraints again.
        if (mBackground == null)
        {
            mBackground = new FUICollider("BackgroundGameOver");
        }
        // The collider is sized to the whole screen in whole pixels and centred on it, behind the
        // dialog.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0f);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0f);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogGameOver");
        }
        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0f);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0f);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG01.png");
        }
        mDialogBackground.AddSimpleConstraintX(560, null, Sides.Center, Sides.Center, 0f);
        mDialogBackground.AddSimpleConstraintY(700, null, Sides.Middle, Sides.Middle, 0f);
        mDialog.AddChild(mDialogBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel("DimboBody", string.Empty);
            mTitle.PointSize = 56;
            mTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
        }
        mTitle.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center);
        mTitle.AddSimpleConstraintY(64, null, Sides.Top, Sides.Top, -28f);
        mDialogBackground.AddChild(mTitle);

        if (mScore == null)
        {
            mScore = new FLabel("DimboBody", string.Empty);
            mScore.PointSize = 42;
            mScore.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
        }
        mScore.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center);
        // The score is constrained against mTitle, and the info box against mScore, so these three
        // are set up in this order.
        mScore.AddSimpleConstraintY(110, mTitle, Sides.Bottom, Sides.Top);
        mDialogBackground.AddChild(mScore);

        if (mInfoBox == null)
        {
            mInfoBox = new FNode("GameOverInfoBox");
            // mInfo is created together with mInfoBox, so it is never null once the info box
            // exists.
            mInfo = new FMultiUseInfoDialog("GameOverInfo");
        }
        mInfoBox.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center);
        mInfoBox.AddSimpleConstraintY(260, mScore, Sides.Bottom, Sides.Top, -10f);
        mDialogBackground.AddChild(mInfoBox);
        // mInfo is laid out into mInfoBox only after the dialog has resized its children.
        mDialog.ResizeChildren();
        mInfo.Layout(style, mInfoBox);

        if (mRetryButton == null)
        {
            mRetryButton = new FUIButton("ButtonRetry");
            mRetryButton.SetBackground("ButtonConfirm.png");
            mRetryButton.SetText(FLoc.GetString("RetryButton"), "DimboBodyStroke", 48);
            // The handler is hooked up only when the button is created, so repeated Layout calls
            // do not subscribe it twice.
            mRetryButton.HandleRelease += HandleRetryButton;
        }
        // Retry sits at the left edge inset by 20, and Continue at the right edge inset by 20,
        // both 24 up from the bottom of the 560 by 700 background.
        mRetryButton.AddSimpleConstraintX(240, null, Sides.Left, Sides.Left, 20f);
        mRetryButton.AddSimpleConstraintY(82, null, Sides.Bottom, Sides.Bottom, 24f);
        mDialogBackground.AddChild(mRetryButton);

        if (mContinueButton == null)
        {
            mContinueButton = new FUIButton("ButtonContinue");
            mContinueButton.SetBackground("ButtonConfirm.png");
            mContinueButton.SetText(FLoc.GetString("ContinueButton"), "DimboBodyStroke", 48);
            mContinueButton.HandleRelease += HandleContinueButton;
        }
        mContinueButton.AddSimpleConstraintX(240, null, Sides.Right, Sides.Right, -20f);
        mContinueButton.AddSimpleConstraintY(82, null, Sides.Bottom, Sides.Bottom, 24f);
        mDialogBackground.AddChild(mContinueButton);

        HandleResize();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Without a world the texts keep whatever they held before, which is empty on the first
        // show, but the dialog still transitions in.
        if (FApp.World != null)
        {
            bool won = FApp.World.Won;
            int score = FApp.World.ControlPlayer.Score;
            FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);

            mTitle.Text = FLoc.GetString(won ? "GameOverWin" : "GameOverLose");
            // Stars are counted only for a win on a known campaign level; a loss or an unknown
            // level shows 0.
            mScore.Text = FLoc.Format("GameOverScore", score, (won && level != null) ? level.ComputeStarCountForScore(score) : 0);
            mInfo.SetState(level, FApp.World.OverState);
        }

        TransitionIn(mDialog);
    }

    /// <summary>
    /// The back button does what Continue does; the null button and touch are not used by that
    /// handler.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        HandleContinueButton(null, null);
        return true;
    }

    #endregion

    #region Functions

    public void StopRain()
    {
        FApp.HUD.StopRain();
    }

    #endregion

    #region Handlers

    protected void HandleRetryButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Only a known level that requires a life spends one. When UseLife fails, the Get Lives
        // dialog is shown and this page stays up.
        FCampaignLevel level = (FApp.World == null) ? null : FApp.CampaignManager.GetLevel(FApp.World.Name);
        if (level != null && level.RequiresLife && !FApp.PlayerData.UseLife(true))
        {
            FApp.HUD.ShowGetLives(FPageGetLives.DialogType.OutofLives, true);
            return;
        }

        StopRain();
        FApp.HUD.RemovePage(this);
        // The level reloaded is FApp.LastLevelName, not the world's name.
        FApp.HUD.LoadLevel(FApp.LastLevelName);
        FApp.SoundManager.FadeOutMusic(0.2f);
    }

    protected void HandleContinueButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FCampaignLevel level = (FApp.World == null) ? null : FApp.CampaignManager.GetLevel(FApp.World.Name);

        StopRain();
        // The map page is pushed before this page is removed. It is then focused on the level just
        // played, when that level is known.
        FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
        FApp.HUD.RemovePage(this);
        if (level != null)
        {
            FApp.HUD.PageMetaMap.FocusOnLevel(level);
        }

        FApp.SoundManager.PlayMusic("AmbientTheme", 1f, 0.25f);
    }

    #endregion
} // End of FPageGameOver
