/*
 * A modal page that darkens the pages beneath it and slides in a dialog about one level. The
 * dialog shows the level's title, a star bar comparing the saved high score with the live player's
 * score, situational subtitle and description text, a randomly picked character and an OK button.
 * Layout creates each child only once but re-applies its constraints and re-adds it on every call.
 * Layout then fills the text through SetSituationalText and the numbers through PopulateData.
 * Situation and Detail are read only inside Layout, so they must be set before it runs.
 */
using UnityEngine;

/// <summary>
/// A dialog summarising the stars of a level, shown during or after play.
/// It shows the level title, a star meter and a situational tip or detail text.
/// </summary>
public class FPageLevelStarSummary : FUIPage
{
    public static Vector2 cDialogSize = new Vector2(668, 578);
    public static float cPadding = 10.0f;
    public static float cTopTitleBuffer = 26.0f;
    /// <summary>
    /// The title is the dialog width less 30, so it is 638 by 58. Static fields are initialised in
    /// declaration order, so these derived sizes must stay below the values they read.
    /// </summary>
    public static Vector2 cTitleSize = new Vector2(cDialogSize.x - 30.0f, 58);
    public static Vector2 cSubtitleSize = new Vector2(425, 50);
    public static Vector2 cDescriptionSize = new Vector2(425, 175);
    public static float cSubtitlePointSize = 35;
    public static float cDescriptionPointSize = 30;
    public static float cCharacterSize = 200;
    public static float cTopIntroBuffer = 20;
    public static float cPatternHeight = 90;
    public static Vector2 cIntroSize = new Vector2(592, 128);
    public static Vector2 cButtonSize = new Vector2(164, 82);
    /// <summary>
    /// Height is 578 - 58 - 82 - 10 * 6 = 378, which is what is left after the title, the button
    /// and six paddings.
    /// </summary>
    public static Vector2 cStarBarSize = new Vector2(30, cDialogSize.y - cTitleSize.y - cButtonSize.y - (cPadding * 6));

    /// <summary>
    /// A collider that is resized to the whole screen in every Layout call.
    /// </summary>
    protected FUICollider mBackground = null;

    /// <summary>
    /// The container that the transitions move. The background, the character and, through the
    /// background, every other child hang off it.
    /// </summary>
    protected FNode mDialog = null;

    // The dialog's background node.
    protected FSlicedSprite mDialogBackground = null;

    // The dialog's pattern that is applied to the fading background.
    protected FMapLevelGridTiledSprite mPattern = null;

    // The dialog's title.
    protected FLabel mTitle = null;
    protected FLabel mSubtitle = null;
    protected FLabel mDescription = null;

    // The dialog's OK button.
    protected FUIButton mOkButton = null;

    // The dialog's star bar.
    protected FStarBar mStarBar = null;

    /// <summary>
    /// The visual built from a random item type. It stays null if the type lookup fails, and it is
    /// released when the page leaves the stage.
    /// </summary>
    protected FNode mCharacter = null;

    /// <summary>
    /// The key used for the campaign level, the saved score and the star count.
    /// </summary>
    protected string mLevelName = null;
    public string LevelName
    {
        set
        {
            // A null name is ignored, so the previous level and its displayed data stay as they
            // are.
            if (value != null)
            {
                mLevelName = value;
                PopulateData();
            }
        }
        get { return mLevelName; }
    }

    /// <summary>
    /// When mDetail is non-null, it replaces the stock text and the subtitle is hidden.
    /// </summary>
    protected SituationType mSituation = SituationType.MidGame;
    protected string mDetail = null;
    public enum SituationType
    {
        MidGame,
        PostGame,
    }
    public SituationType Situation
    {
        set
        {
            mSituation = value;
            // Setting a situation discards any custom detail, so Detail must be assigned after
            // Situation to take effect.
            mDetail = null;
        }
    }
    public string Detail
    {
        set { mDetail = value; }
    }

    public FPageLevelStarSummary()
        : base("PageLevelStarSummary") { }

    public override void Initialize()
    {
        base.Initialize();

        // Pages leave to the right by default. Initialize runs one Layout pass to build the
        // children.
        TransitionStyle = TransitionStyles.Right;
        DarkenLowerPages = true; // Why not?

        Layout(LayoutStyles.IgnoreResizeHorizontal);
    }

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("BackgroundGame", false);
        }

        // The screen size is floored to whole pixels before it is handed to SetSize.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogLevelStarSummary");
        }
        mDialog.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
        mDialog.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
        AddChild(mDialog);

        // Dialog background.
        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png", -1.0f);
        }
        mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
        mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
        mDialog.AddChild(mDialogBackground);

        // Pattern.
        if (mPattern == null)
        {
            mPattern = new FMapLevelGridTiledSprite();
            mPattern.Color = FUtil.FromHex(Color, "266DA84D");
            mPattern.Angle = 90;
            mPattern.SetBackground("DialogPattern.png", cPatternHeight, 216, new Vector2(1, 3));
        }
        mPattern.AddSimpleConstraintX(500, null, FNode.Sides.Left, FNode.Sides.Center, 119, FNode.ScaleControls.None);
        mPattern.AddSimpleConstraintY(cPatternHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.None);
        mDialogBackground.AddChild(mPattern);

        // Dialog title.
        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFont, "Title");
            mTitle.PointSize = 48;
            // The title starts at 48 points and may shrink as far as 14 to fit its 638-wide box.
            mTitle.ShrinkToFitContainer(true, mTitle.PointSize, 14);
        }

        mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
        // The title's top sits one padding (10) below the dialog's top.
        mTitle.AddSimpleConstraintY(cTitleSize.y, mDialog, FNode.Sides.Top, FNode.Sides.Top, -cPadding, FNode.ScaleControls.None);
        mDialogBackground.AddChild(mTitle);

        // Subtitle.
        if (mSubtitle == null)
        {
            mSubtitle = new FLabel(FHUD.DefaultBodyFont, "Subtitle");
            mSubtitle.PointSize = cSubtitlePointSize;
            mSubtitle.ShrinkToFitContainer(true, cSubtitlePointSize, 14);
        }

        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultBodyFont, "Description");
            mDescription.PointSize = cDescriptionPointSize;
            mDescription.Wrap = true;
            mDescription.ShrinkToFitContainer(true, cDescriptionPointSize, 14);
            mDescription.Justify(FNode.Sides.Center, FNode.Sides.Top);
        }

        bool showSubtitle = false;
        FNode lastTitle = null;
        // SetSituationalText reports whether a subtitle is wanted, which is the case only when no
        // Detail was given.
        SetSituationalText(out showSubtitle);
        float descriptionZone;
        if (showSubtitle)
        {
            mSubtitle.AddSimpleConstraintX(cSubtitleSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -cPadding * 2.0f, FNode.ScaleControls.None);
            mSubtitle.AddSimpleConstraintY(cSubtitleSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -cPadding, FNode.ScaleControls.None);
            mDialogBackground.AddChild(mSubtitle);

            lastTitle = mSubtitle;
            // With a subtitle present, the description keeps its own 175 height.
            descriptionZone = cDescriptionSize.y;
        }
        else
        {
            // This clears a subtitle that an earlier Layout may have added when the situation had
            // no detail.
            mDialogBackground.RemoveChild(mSubtitle);

            lastTitle = mTitle;
            // Without a subtitle, the description takes that space as well: 175 + 50 = 225.
            descriptionZone = cDescriptionSize.y + cSubtitleSize.y;
        }

        mDescription.AddSimpleConstraintX(cDescriptionSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -cPadding * 2.0f, FNode.ScaleControls.None);
        // The description hangs 10 below whichever label ends the heading block.
        mDescription.AddSimpleConstraintY(descriptionZone, lastTitle, FNode.Sides.Bottom, FNode.Sides.Top, -cPadding, FNode.ScaleControls.None);
        mDialogBackground.AddChild(mDescription);

        // Star bar.
        if (mStarBar == null)
        {
            mStarBar = new FStarBar();
            mStarBar.ShowStars = true;
            mStarBar.ShowThresholds = true;
            mStarBar.ShowGold = true;

            // The bar is sized once to 30 by 378, using the calibrated bisected scale.
            mStarBar.Initialize(cStarBarSize, FStarBar.ScaleType.CalibratedBisected);
        }
        mStarBar.AddSimpleConstraintX(cStarBarSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cPadding * 3.0f, FNode.ScaleControls.None);
        // The bar's top sits 30 below the title's bottom, and its left edge is 30 in from the
        // dialog's left edge.
        mStarBar.AddSimpleConstraintY(cStarBarSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -30, FNode.ScaleControls.None);
        mDialogBackground.AddChild(mStarBar);

        // Character.
        if (mCharacter == null)
        {
            // A character is picked only on the first Layout, or after HandleRemovedFromStage has
            // released the previous one.
            PickCharacter();
        }

        if (mCharacter != null)
        {
            // The character is centred horizontally on the description block, with its bottom 80
            // above the dialog's bottom.
            mCharacter.AddSimpleConstraintX(cCharacterSize, mDescription, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
            mCharacter.AddSimpleConstraintY(cCharacterSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cPadding * 8.0f, FNode.ScaleControls.None);
            mDialog.AddChild(mCharacter);
        }

        // Button.
        if (mOkButton == null)
        {
            mOkButton = new FUIButton(Name + "OkButton");
            mOkButton.SetBackground("ButtonConfirm.png");
            mOkButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 48, float.MinValue);
            // The handler is attached only when the button is created, so repeated Layout calls
            // never stack duplicate handlers.
            mOkButton.HandleRelease += HandleOkButton;
        }
        mOkButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
        mOkButton.AddSimpleConstraintY(cButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Middle, 8, FNode.ScaleControls.None);
        mDialogBackground.AddChild(mOkButton);

        // Data is filled after every child exists, so the title and the star bar are non-null
        // here.
        PopulateData();
        ResizeChildren();
    }

    public void PopulateData()
    {
        // If the name matches no campaign level, nothing is updated.
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        if (level != null)
        {
            if (mTitle != null)
            {
                // Level IDs count from zero, so ID 0 is shown to the player as level 1.
                mTitle.Text = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
            }

            // Star meter.
            int high = FApp.PlayerData.GetLevelScore(LevelName);
            // The score stays -1 when there is no world or controlling player, for example when
            // the page is opened outside play.
            int score = -1;
            if(FApp.World != null && FApp.World.ControlPlayer != null)
            {
                score = FApp.World.ControlPlayer.Score;
            }
            mStarBar.Update(level, high, score);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Only the dialog node is animated in. The darkening and the background are handled by the
        // base page.
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        if (mCharacter != null)
        {
            mCharacter.StopAllActions(false);
            // The node goes back to FVisualDefinition, and the field is cleared so the next Layout
            // picks a fresh random character.
            FVisualDefinition.ReleaseNode(mCharacter);
            mCharacter = null;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (mCharacter != null)
        {
            // Make this observe its type's animation rules.
            mCharacter.AddAction(new FNodeActionPlayAnimType(AnimTypes.Idle, true, null));
        }
    }

    public override void HandleResize()
    {
        base.HandleResize();

        // Recenter the dialog.
        TransitionInPosition = Vector2.zero;
        // The dialog is placed back at the transition's resting point after the screen changes
        // size.
        mDialog.Position = new Vector2(TransitionInPosition.x, TransitionInPosition.y);
    }

    protected void HandleOkButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // OK exits to the left. OnCompleteTransitionOut then restores the rightward default.
        TransitionOutLeft();
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        DoBackButton();
    }

    /// <summary>
    /// This plays the button sound and leaves to the right.
    /// </summary>
    protected void DoBackButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOutRight();
    }

    public override bool HandleAndroidBackButton()
    {
        // This leaves in whatever style is current, without the button sound. Returning true marks
        // the back press as handled.
        TransitionOut(mDialog);
        return true;
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);

        // Any exit, including the leftward OK exit, resets the style so the next transition
        // defaults to the right.
        TransitionStyle = TransitionStyles.Right;
    }

    protected void TransitionOutRight()
    {
        TransitionStyle = TransitionStyles.Right;
        TransitionOut(mDialog);
    }

    protected void TransitionOutLeft()
    {
        TransitionStyle = TransitionStyles.Left;
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Sets the children's situational text (subtitle and description) based on
    /// the situation or detail this page was given. All pages' text keys are kept
    /// in one place for easy proofing.
    /// </summary>
    protected void SetSituationalText(out bool showSubtitle)
    {
        string lot = null;
        // A custom detail suppresses the subtitle and the stock text keys entirely.
        showSubtitle = mDetail == null;
        if (showSubtitle)
        {
            // Use default/internal scripts.
            switch (mSituation)
            {
                case SituationType.MidGame:
                    {
                        lot = "StarDialog.InGame";
                    }
                    break;
                case SituationType.PostGame:
                    {
                        // PostGame.

                        if (FApp.PlayerData.GetLevelStars(LevelName) < 3)
                        {
                            lot = "StarDialog.PostGame";
                        }
                        else
                        {
                            lot = "StarDialog.PostGameAllStars";
                        }
                    }
                    break;
                // This covers any value outside the two named situations, such as a cast integer,
                // and falls back to the post-game text.
                default:
                    {
                        // PostGame.
                        lot = "StarDialog.PostGame";
                    }
                    break;
            }

            mSubtitle.Text = FLoc.GetString(lot + ".Subtitle");
            mDescription.Text = FLoc.GetString(lot + ".Description");
        }
        else
        {
            // Only the description changes here. The subtitle keeps its old text, but Layout
            // removes it from the dialog.
            mDescription.Text = mDetail;
        }
    }

    // Picks a character to show on the menu.
    protected void PickCharacter()
    {
        string cType = string.Empty;
        // Each of the values 0 through 12 maps to one type name.
        switch (FRandom.Generic.RangeIntExclusive(0, 13))
        {
            case 0: cType = "Chieftain";
                break;
            case 1: cType = "Warrior";
                break;
            case 2: cType = "Villager";
                break;
            case 3: cType = "Priest";
                break;
            case 4: cType = "Archer";
                break;
            case 5: cType = "Hunter";
                break;
            case 6: cType = "TRex";
                break;
            case 7: cType = "Dilo";
                break;
            case 8: cType = "Ptero";
                break;
            case 9: cType = "Sabertooth";
                break;
            case 10: cType = "Mammoth";
                break;
            case 11: cType = "Slinger";
                break;
            case 12: cType = "Yeti";
                break;
        }
        // If no default type exists for the name, mCharacter stays null and Layout skips placing a
        // character.
        FItemType iType = FApp.ItemTypeManager.GetDefaultType(cType);
        if (iType != null)
        {
            mCharacter = iType.CreateVisual(null, FWorld.cDefaultTileSize);
        }
    }
}
