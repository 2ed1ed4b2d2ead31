/*
 * Shows an out-of-turns dialog that lets the player buy more turns or end the game. Initialize
 * sets the page's darkening and top-slide transition, then calls Layout. Layout creates each
 * element once and reapplies constraints on every call: a full-screen collider, and a dialog node
 * holding a sliced panel with a pattern, a title, a details text and two buttons. The character
 * visual is rebuilt on each Layout but only goes into the panel, with a looping defeat animation,
 * when the page is added to the stage, which then transitions the dialog in. A successful purchase
 * transitions the dialog out, while the no button and the Android back button record a turn loss
 * and switch pages and music.
 */
using System.Text;
using UnityEngine;

public class FPageGameOutOfTurns : FUIPage
{
    #region Members

    protected FUICollider mBackground;
    protected FNode mCharacter;
    protected FNode mTurnDialog;

    protected FMapLevelGridTiledSprite mTopPattern;

    protected FSlicedSprite mTurnDialogBackground;

    protected FLabel mTurnTitle;
    protected FLabel mTurnDetails;

    protected FUIButton mTurnYesButton;
    protected FUIButton mTurnNoButton;

    #endregion

    #region Constructors

    public FPageGameOutOfTurns(string name)
        : base(name)
    {
    }

    #endregion

    #region Overloads

    /// <summary>
    /// Width and height used in both character placements, in Layout and in
    /// AddCharacterToTurnDialog.
    /// </summary>
    protected static Vector2 cCharacterSize = new Vector2(150, 150);

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;

        TransitionStyle = TransitionStyles.Top;

        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogInTime = 0.3f;

        // Every element is created only while its field is null, so this and any later Layout call
        // reuse the same nodes and only reapply their constraints and parenting.
        Layout(LayoutStyle);
    } // End of Initialize()

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        #region Background

        if (mBackground == null)
        {
            mBackground = new FUICollider("BackgroundGame");
        }

        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0f);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0f);

        AddChild(mBackground);

        #endregion

        #region Character

        // The old character's actions are stopped before it is released, which ends any defeat
        // loop added in AddCharacterToTurnDialog. The field is then cleared so a new visual is
        // always built below.
        if (mCharacter != null)
        {
            mCharacter.StopAllActions();
            FVisualDefinition.ReleaseNode(mCharacter);

            mCharacter = null;
        }

        if (mCharacter == null)
        {
            // If no default "Chieftain" type exists, mCharacter stays null, and every later use
            // checks for that.
            FItemType type = FApp.ItemTypeManager.GetDefaultType("Chieftain");

            if (type != null)
            {
                mCharacter = type.CreateVisual(null, FWorld.cDefaultTileSize);
            }
        }

        // Layout sets constraints but does not parent the character. AddCharacterToTurnDialog sets
        // them again with offsets 30 and 50 when it adds the character to the panel.
        if (mCharacter != null)
        {
            mCharacter.AddSimpleConstraintX(cCharacterSize.x, null, Sides.Left, Sides.Left, 15f);
            mCharacter.AddSimpleConstraintY(cCharacterSize.y, null, Sides.Bottom, Sides.Bottom, 30f);
        }

        #endregion

        #region Game Over Dialog

        if (mTurnDialog == null)
        {
            mTurnDialog = new FNode("DialogGameOverTurn");
        }

        mTurnDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0f);
        mTurnDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0f);

        AddChild(mTurnDialog);

        #region Dialog Panel

        if (mTurnDialogBackground == null)
        {
            mTurnDialogBackground = new FSlicedSprite("DialogBG01.png");
        }

        mTurnDialogBackground.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, 0f);
        mTurnDialogBackground.AddSimpleConstraintY(480, null, Sides.Middle, Sides.Middle, 0f);

        mTurnDialog.AddChild(mTurnDialogBackground);

        #endregion

        #region Pattern

        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();

            mTopPattern.Color = FUtil.FromHex(Color, "FFD16C9A");
            mTopPattern.Angle = 90f;
            mTopPattern.SetBackground("DialogPattern.png", 90, 238, new Vector2(1, 2));
        }

        // The pattern is rotated 90 degrees and shifted -117 horizontally inside the panel.
        mTopPattern.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, -117);
        mTopPattern.AddSimpleConstraintY(90, null, Sides.Top, Sides.Top, -20f);

        mTurnDialogBackground.AddChild(mTopPattern);

        #endregion

        #region Title

        if (mTurnTitle == null)
        {
            mTurnTitle = new FLabel("DimboBody", FLoc.GetString("GameOverTurns"));
            mTurnTitle.PointSize = 56;
            mTurnTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
        }

        mTurnTitle.AddSimpleConstraintX(450, null, Sides.Center, Sides.Center);
        mTurnTitle.AddSimpleConstraintY(64, null, Sides.Top, Sides.Top, -28f);

        mTurnDialogBackground.AddChild(mTurnTitle);

        #endregion

        #region Details

        if (mTurnDetails == null)
        {
            // The refill amount is formatted into the text only when the label is first created.
            // Later Layout calls keep the old text.
            mTurnDetails = new FLabel("DimboBody", FLoc.Format("GameOverTurnsDetails", FPlayerData.TempRefillTurnsAmount));
            mTurnDetails.PointSize = 42;
            mTurnDetails.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
            mTurnDetails.ClipAndWrap(true);
        }

        mTurnDetails.AddSimpleConstraintX(450, null, Sides.Center, Sides.Center);
        // The details, yes button and no button each hang from the bottom of the element above.
        // Starting 28 from the panel top, the stack is 28+64+187+82+10+82 = 453 of the panel's 480
        // height.
        mTurnDetails.AddSimpleConstraintY(187, mTurnTitle, Sides.Bottom, Sides.Top);

        mTurnDialogBackground.AddChild(mTurnDetails);

        #endregion

        #region Yes/Confirm Button

        if (mTurnYesButton == null)
        {
            mTurnYesButton = new FUIButton("Button0");

            mTurnYesButton.SetBackground("ButtonConfirm.png");
            mTurnYesButton.SetText(FLoc.GetString("ContinueButton"), "DimboBodyStroke", 48);

            // Handlers are attached only on creation, so repeated Layout calls do not subscribe
            // twice.
            mTurnYesButton.HandleRelease += HandleTurnYesButton;
        }

        mTurnYesButton.AddSimpleConstraintX(300, null, Sides.Right, Sides.Right, -20f);
        mTurnYesButton.AddSimpleConstraintY(82, mTurnDetails, Sides.Bottom, Sides.Top);

        mTurnDialogBackground.AddChild(mTurnYesButton);

        #endregion

        #region No/Cancel Button

        if (mTurnNoButton == null)
        {
            mTurnNoButton = new FUIButton("Button0");

            mTurnNoButton.SetBackground("ButtonConfirm.png");
            mTurnNoButton.SetText(FLoc.GetString("FinishGameButton"), "DimboBodyStroke", 48);

            mTurnNoButton.HandleRelease += HandleTurnNoButton;
        }

        mTurnNoButton.AddSimpleConstraintX(300, null, Sides.Right, Sides.Right, -20f);
        mTurnNoButton.AddSimpleConstraintY(82, mTurnYesButton, Sides.Bottom, Sides.Top, -10f);

        mTurnDialogBackground.AddChild(mTurnNoButton);

        #endregion

        #endregion

        // Runs after all constraints are set, so the new layout takes effect.
        HandleResize();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // The character is detached first because an earlier stage entry may already have put it
        // in the panel, and it must not be added twice.
        if (mCharacter != null)
            mCharacter.RemoveFromContainer();
        AddCharacterToTurnDialog();

        TransitionIn(mTurnDialog);
    }

    protected void AddCharacterToTurnDialog()
    {
        if (mCharacter == null)
            return;

        mCharacter.AddSimpleConstraintX(cCharacterSize.x, null, Sides.Left, Sides.Left, 30f);
        mCharacter.AddSimpleConstraintY(cCharacterSize.y, null, Sides.Bottom, Sides.Bottom, 50f);

        mTurnDialogBackground.AddChild(mCharacter);

        // Defeat Idle Animation
        int defeatAnimId = FAnimDefManager.GetAnimTypeID("Defeat");
        FGameObjectNode charNode = mCharacter as FGameObjectNode;
        // Only an FGameObjectNode whose animation definition has "Defeat" gets the animation,
        // repeated with -1 as the repeat count. Other visuals stay static.
        if (charNode != null && charNode.AnimDef.HasAnim(defeatAnimId))
        {
            FNodeActionRepeat repeat = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(defeatAnimId));
            mCharacter.AddAction(repeat);
        }

        // Re-resolves the dialog's children after the character and its constraints were added.
        mTurnDialog.ResizeChildren();
    }

    public override bool HandleAndroidBackButton()
    {
        // Records the loss as LoseTurns, then goes to the meta map rather than the game-over page,
        // and reports the back press as handled.
        if (FApp.World != null)
        {
            FApp.World.RegisterGame(FWorld.OverStates.LoseTurns);
        }

        FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
        FApp.HUD.RemovePage(this);

        if (FApp.World != null)
        {
            // The world's name looks up the campaign level the map should focus on. The check is
            // needed because World may be null.
            FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
        }

        // Change music
        FApp.SoundManager.PlayMusic("AmbientTheme", 1f, 0.25f);

        return true;
    }

    #endregion

    #region Functions

    /// <summary>
    /// Purchase success only transitions the dialog out. The page itself is not removed here.
    /// </summary>
    protected void MovesPurchaseComplete()
    {
        TransitionOut(mTurnDialog);
    }

    /// <summary>
    /// Purchase failure does nothing, so the dialog stays up and both choices remain available.
    /// </summary>
    protected void MovesPurchaseFailed()
    {

    }

    #endregion

    #region Handlers

    protected void HandleTurnYesButton(FUIButton button, FTouch touch)
    {
        // The purchase result arrives only through the two callbacks passed to BuyPack.
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Buy Turns
        FIAPManager.BuyPack("turns", MovesPurchaseComplete, MovesPurchaseFailed);
    }

    protected void HandleTurnNoButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Unlike the back button, this path shows the game-over page and plays the lose theme. It
        // records LoseTurns last, and only when a world exists.
        FApp.HUD.PushPage(FApp.HUD.PageGameOver);
        FApp.HUD.RemovePage(this);

        // Change music
        FApp.SoundManager.PlayMusic("LoseTheme", 1f, 0.25f);

        if (FApp.World != null)
        {
            FApp.World.RegisterGame(FWorld.OverStates.LoseTurns);
        }
    }

    #endregion
} // End of FPageGameOutOfTurns
