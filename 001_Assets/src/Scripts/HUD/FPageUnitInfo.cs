/*
 * Shows an info dialog for one FItemType: its visual playing an idle animation, its name, its
 * localized details and unlock text, an OK button, and an upgrades button when a matching upgrade
 * category exists. ItemType must be set before the page is laid out and shown; while it is null,
 * Layout does nothing and adding the page to the stage removes it again. Layout rebuilds the
 * character visual and resets all text from ItemType every time, while the other nodes are created
 * once and reused. Removing the page from the stage clears ItemType, so ItemType must be assigned
 * again before each showing.
 */
using UnityEngine;

public class FPageUnitInfo : FUIPage {
	
	public FPageUnitInfo(string name) : base(name) {
	}

	protected FUICollider mBackground;
	protected FNode mCharacter;
	protected FNode mDialog;
	protected FMapLevelGridTiledSprite mTopPattern;
	protected FSlicedSprite mDialogBackground;
	
	protected FLabel mTitle;
	protected FSlicedSprite mDetailBG;
	protected FLabel mDetails;
	protected FLabel mUnlockText;
	protected FUIButton mUpgradesButton;
	protected FUIButton mOkButton;
	
	protected FUpgradeCategory mUpgradeCategory;
	
	/// <summary>
	/// Fixed dialog sizes in units; unlike the store page, this dialog is not sized from the
	/// screen.
	/// </summary>
	protected static Vector2 cDialogSize = new Vector2(600, 480);
	protected static Vector2 cCharacterSize = new Vector2(200, 200);
	protected static Vector2 cDetailsSize = new Vector2(355, 220);
	protected static Vector2 cUpgradeButtonSize = new Vector2(320, 82);
	protected static Vector2 cOkButtonSize = new Vector2(170, 82);
	
	public FItemType ItemType { get; set; }
	
	public override void Initialize () {
		base.Initialize();
		
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.Top;
		TransitionDialogInEaseType = GoEaseType.BackIn;
		TransitionDialogInTime = 0.3f;
		
		Layout(LayoutStyles.LeftToRight);
	}
	
	public override void Layout (LayoutStyles style) {
		// Because this returns before base.Layout, an Initialize that runs before ItemType is set
		// builds nothing.
		if (ItemType == null) {
			return;
		}
		
		base.Layout(style);
		
		if (mBackground == null) {
			mBackground = new FUICollider("BackgroundGame", false);
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		AddChild(mBackground);

		// The previous visual is stopped and released on every Layout and a new one is made for
		// the current ItemType, so the visual matches the current ItemType.
		if (mCharacter != null) {
			mCharacter.StopAllActions(false);
			FVisualDefinition.ReleaseNode(mCharacter);
			mCharacter = null;
		}
		if (mCharacter == null) {
			mCharacter = ItemType.CreateVisual(null, FWorld.cDefaultTileSize);
		}

		if (mDialog == null) {
			mDialog = new FNode("DialogUnitInfo");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		AddChild(mDialog);
		
		if (mDialogBackground == null) {
			mDialogBackground = new FSlicedSprite("DialogBG02.png");
		}
		mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		mDialog.AddChild(mDialogBackground);
		
		if (mTopPattern == null) {
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "266DA84D");
			mTopPattern.Angle = 90;
			// Set once when the pattern is created: 2 tiles of length 288 and thickness 90,
			// rotated 90 degrees.
			mTopPattern.SetBackground("DialogPattern.png", 90, 288, new Vector2(1, 2));
		}
		mTopPattern.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center, -142, ScaleControls.ScaleBoth);
		mTopPattern.AddSimpleConstraintY(90, null, Sides.Top, Sides.Top, -20, ScaleControls.ScaleBoth);
		mDialogBackground.AddChild(mTopPattern);

		float titleOffset = 56;
		
		if (mTitle == null) {
			mTitle = new FLabel("DimboBodyStroke", ItemType.VisibleName);
			mTitle.Color = FLoc.GetFontColor("DialogBG02.PatternTitle", Color.white);
		}
		// The text is reset on every Layout because the label is reused across item types.
		// PointSize is set to 56, and 56 and 14 are passed to ShrinkToFitContainer.
		mTitle.Text = ItemType.VisibleName;
		mTitle.PointSize = titleOffset;
		mTitle.ShrinkToFitContainer(true, titleOffset, 14);
		mTitle.AddSimpleConstraintX(450, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mTitle.AddSimpleConstraintY(64, null, Sides.Top, Sides.Top, -28, ScaleControls.ScaleBoth);
		mDialogBackground.AddChild(mTitle);
		
		if (mDetailBG == null) {
			mDetailBG = new FSlicedSprite("ButtonInternal.png");
			mDetailBG.Color = FUtil.FromHex(Color, "E7F6F5");
		}
		mDetailBG.AddSimpleConstraintX(cDetailsSize.x, null, Sides.Right, Sides.Right, -20, ScaleControls.ScaleBoth);
		mDetailBG.AddSimpleConstraintY(cDetailsSize.y, mTopPattern, Sides.Bottom, Sides.Top, 0, ScaleControls.ScaleBoth);
		mDialogBackground.AddChild(mDetailBG);
		
		// Looks up the key UnitInfo.<Name>.Details (for example, UnitInfo.Archer.Details for the
		// name Archer). If the value is missing or empty, it falls back to the visible name; the
		// unlock text below works the same way with .Unlock.
		string details = FLoc.GetStringOrNull("UnitInfo." + ItemType.Name + ".Details");
		if (string.IsNullOrEmpty(details)) {
			details = ItemType.VisibleName;
		}
		float detailOffset = 42;
		if (mDetails == null) {
			mDetails = new FLabel("DimboBody", details);
			mDetails.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			mDetails.ClipAndWrap(true);
		}
		mDetails.Text = details;
		mDetails.PointSize = detailOffset;
		mDetails.ShrinkToFitContainer(true, detailOffset, 14);
		mDetails.AddSimpleConstraintX(cDetailsSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDetails.AddSimpleConstraintY(cDetailsSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		mDetailBG.AddChild(mDetails);
		
		string unlock = FLoc.GetStringOrNull("UnitInfo." + ItemType.Name + ".Unlock");
		if (string.IsNullOrEmpty(unlock)) {
			unlock = ItemType.VisibleName;
		}
		if (mUnlockText == null) {
			mUnlockText = new FLabel("DimboBody", unlock);
			mUnlockText.Color = FLoc.GetFontColor("DialogBG02.DefaultBody", Color.white);
		}
		mUnlockText.Text = unlock;
		mUnlockText.PointSize = detailOffset;
		mUnlockText.ShrinkToFitContainer(true, detailOffset, 14);
		mUnlockText.AddSimpleConstraintX(cDialogSize.x - 40, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mUnlockText.AddSimpleConstraintY(64, null, Sides.Bottom, Sides.Bottom, 50, ScaleControls.ScaleBoth);
		mDialogBackground.AddChild(mUnlockText);
		
		mUpgradeCategory = null;
		// Takes the first category whose ItemType string equals ItemType.Name. The result is null
		// when none matches, and that hides the upgrades button.
		for (int i = 0 ; i < FUpgradeManager.UpgradeCategoriesList.Count; i++) {
			if (FUpgradeManager.UpgradeCategoriesList[i].ItemType == ItemType.Name) {
				mUpgradeCategory = FUpgradeManager.UpgradeCategoriesList[i];
				break;
			}
		}
		
		// Half of both button widths plus a 20-unit gap: (320 + 170 + 20) * 0.5 = 255. The two
		// buttons use this value with opposite signs.
		float buttonOffsetX = (cUpgradeButtonSize.x + cOkButtonSize.x + 20) * 0.5f;
		
		if (mUpgradesButton == null) {
			mUpgradesButton = new FUIButton("UnitInfoUpgrades");
			mUpgradesButton.SetBackground("ButtonConfirm.png");
			mUpgradesButton.SetText(FLoc.GetString("UpgradesButton"), "DimboBodyStroke", 48, float.MinValue);
			mUpgradesButton.HandleRelease += HandleUpgradesButton;
		}
		
		if (mUpgradeCategory == null) {
			// The button is removed here, so one attached for an earlier item type does not
			// remain.
			mDialogBackground.RemoveChild(mUpgradesButton);
		} else {
			mUpgradesButton.AddSimpleConstraintX(cUpgradeButtonSize.x, null, Sides.Center, Sides.Left, -buttonOffsetX, ScaleControls.ScaleBoth);
			mUpgradesButton.AddSimpleConstraintY(cUpgradeButtonSize.y, null, Sides.Bottom, Sides.Middle, -6, ScaleControls.ScaleBoth);
			mDialogBackground.AddChild(mUpgradesButton);
		}
			
		if (mOkButton == null) {
			mOkButton = new FUIButton("UnitInfoOk");
			mOkButton.SetBackground("ButtonConfirm.png");
			mOkButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 48, float.MinValue);
			mOkButton.HandleRelease += HandleOkButton;
		}
		
		// When there is no upgrades button, the OK button moves to the center.
		if (mUpgradeCategory == null) {
			mOkButton.AddSimpleConstraintX(cOkButtonSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
			mOkButton.AddSimpleConstraintY(cOkButtonSize.y, null, Sides.Bottom, Sides.Middle, -6, ScaleControls.ScaleBoth);
		} else {
			mOkButton.AddSimpleConstraintX(cOkButtonSize.x, null, Sides.Center, Sides.Right, buttonOffsetX, ScaleControls.ScaleBoth);
			mOkButton.AddSimpleConstraintY(cOkButtonSize.y, null, Sides.Bottom, Sides.Middle, -6, ScaleControls.ScaleBoth);
		}
		mDialogBackground.AddChild(mOkButton);
		
		if (mCharacter != null) {
			AddCharacterToDialog();
		}
		
		HandleResize();
	}
	
	public override void HandleAddedToStage () {
		// If the page is shown without an ItemType, it removes itself instead of opening.
		if (ItemType == null) {
			FApp.HUD.RemovePage(this);
			return;
		}
		
		base.HandleAddedToStage();
		
		// Detaches the visual so AddCharacterToDialog can re-parent it under the dialog
		// background.
		if (mCharacter != null) {
			mCharacter.RemoveFromContainer();
		}
		AddCharacterToDialog();
		
		TransitionIn(mDialog);
	}
	
	public override void HandleRemovedFromStage () {
		base.HandleRemovedFromStage();
		
		// Callers must assign ItemType again before the next showing.
		ItemType = null;
	}
	
	/// <summary>
	/// Anchors the visual at the dialog's left edge and adds it to the background. When the visual
	/// is an FGameObjectNode whose AnimDef has Idle, it plays that animation inside an
	/// FNodeActionRepeat with count -1; other visual types are shown without animation.
	/// </summary>
	protected void AddCharacterToDialog() {
		if (mCharacter == null) {
			return;
		}
		mCharacter.AddSimpleConstraintX(cCharacterSize.x, null, Sides.Left, Sides.Left, 10, ScaleControls.ScaleBoth);
		mCharacter.AddSimpleConstraintY(cCharacterSize.y, null, Sides.Middle, Sides.Middle, 10, ScaleControls.ScaleBoth);
		mDialogBackground.AddChild(mCharacter);
		
		int idleAnim = FAnimDefManager.GetAnimTypeID("Idle");
		FGameObjectNode charNode = mCharacter as FGameObjectNode;
		if (charNode != null && charNode.AnimDef.HasAnim(idleAnim)) {
			FNodeActionRepeat action = new FNodeActionRepeat(-1,
				new FNodeActionPlayAnimType(idleAnim, true)
				);
			mCharacter.AddAction(action);
		}

		// Applies the constraints of the newly added child.
		mDialog.ResizeChildren();
	}

	/// <summary>
	/// Removes the page directly without a transition, unlike the OK button, which slides the
	/// dialog out.
	/// </summary>
	public override bool HandleAndroidBackButton ()
	{
		FApp.HUD.RemovePage(this);
		return true;
	}
	
	/// <summary>
	/// Reachable only when mUpgradeCategory is set, because the button is attached only then. It
	/// fills the upgrades page with that category before pushing it, then slides this dialog out.
	/// </summary>
	protected void HandleUpgradesButton(FUIButton button, FTouch touch) {
		FApp.HUD.PageUpgrades.FillAll(mUpgradeCategory, FPageUpgrades2.cInvalidScrollPosition);
		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
		TransitionOut(mDialog);
	}
	
	protected void HandleOkButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
}
