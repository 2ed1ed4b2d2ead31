/*
 * Builds and runs a modal dialog that shows the current level's name, intro text and one row per
 * objective with its icon, progress and completion check, and then sends the player onward.
 * Initialize runs Layout, which creates each child once, guarded by null checks, and re-attaches
 * it with size and anchor constraints on every call. It then calls PostLayout, which fills the
 * text and icons from FApp.World and recomputes the dialog height. HandleAddedToStage repeats
 * PostLayout before transitioning in. IsIntro picks Back/Next or a lone OK button, and completing
 * the transition out resets it to false.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// A page displaying the objectives of the current level, along with its
/// title and intro text.
/// </summary>
public class FPageObjectives : FUIPage {
	public static float cTopTitleBuffer = 26f; // Buffer at the top of the window
	public static float cTopIntroBuffer = 20f; // Buffer at the top of the intro area
	public static float cTopObjectiveBuffer = 10f; // Buffer at the top of the first objective
	public static float cMidObjectiveBuffer = 4f; // Buffer in between objectives
	public static float cBottomObjectiveBuffer = 40f; // Buffer at the bottom of the objective list
	public static float cObjectiveBackgroundBuffer = 12f; // Buffer around each objective
	/// <summary>
	/// Objective rows start at this size and use it as the shrink-to-fit ceiling, with 14 passed as
	/// the floor.
	/// </summary>
	public static float cObjectiveTextPtSize = 36f;
	
	/// <summary>
	/// Only the width stays fixed; the height seeds the dialog constraints and is replaced by the
	/// summed content height at the end of Layout and PostLayout.
	/// </summary>
	public static Vector2 cDialogSize = new Vector2 (668f, 578f);
	/// <summary>
	/// The y/x ratio (74/116 ≈ 0.64) is passed as the icon's relative visual width, so the visual
	/// ends up about 74 × 74, a square inside the wider box.
	/// </summary>
	public static Vector2 cObjectiveIconSize = new Vector2 (116f, 74f);
	/// <summary>
	/// The clear sprite and the check sprite both use this size, with the check shifted right by
	/// its 30 px width so the two sit side by side.
	/// </summary>
	public static Vector2 cObjectiveIconForegroundSize = new Vector2 (30f, 30f);
	/// <summary>
	/// Also the starting value of PostLayout's running height, which replaces the title height that
	/// Layout counts.
	/// </summary>
	public static float cPatternHeight = 90f;
	/// <summary>
	/// The x is the shared content width for the title, the intro and the objective rows.
	/// </summary>
	public static Vector2 cIntroSize = new Vector2 (592f, 128f);
	public static Vector2 cButtonSize = new Vector2 (164f, 82f);
	/// <summary>
	/// Each side button is centered 0.5 × 164 + 15 = 97 px from the middle. Centers 194 apart minus
	/// a width of 164 leaves a 30 px gap, twice this spacing.
	/// </summary>
	public static float cButtonSpacing = 15f;

	/// <summary>
	/// GUI: Easy way to access the child UI items of the page.
	/// </summary>
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FMapLevelGridTiledSprite mPattern;
	protected FSlicedSprite mTitleBackground;
	protected FLabel mTitle;
	protected FLabel mIntro;
	/// <summary>
	/// These three lists are parallel and indexed by objective slot, with three entries each,
	/// created once and reused across levels.
	/// </summary>
	protected List<FSlicedSprite> mObjectiveBackgrounds;
	protected List<FUIVisualText> mObjectiveIcons;
	protected List<FLabel> mObjectiveTexts;
	protected FUIButton mOkButton;
	protected FUIButton mBackButton;
	protected FUIButton mNextButton;

	/// <summary>
	/// Whether or not this page display is showing an intro.
	/// </summary>
	public bool IsIntro { get; set; }

	public FPageObjectives () : base ("PageObjectives") {}

	public override void Initialize() {
		// Set up intial data members
		base.Initialize ();
		// This is the default direction, which OnCompleteTransitionOut restores after each close.
		TransitionStyle = TransitionStyles.Right;
		DarkenLowerPages = true;
	
		// Perform the layout
		Layout(LayoutStyles.AllChildren);
	}

	/// <summary>
	/// Children are built lazily, so repeated layouts reuse the same nodes. prevBottom sums the
	/// content heights, and that total becomes the dialog's height near the end.
	/// </summary>
	public override void Layout (LayoutStyles style) {
		// Layout the children of the page
		base.Layout (style);

		// Create a background collider that covers the whole world
		if (mBackground == null) {
			mBackground = new FUICollider ("BackgroundGame", false);
		}
		// The collider is sized to the screen in whole pixels and centered on it.
		mBackground.SetSize (Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX (Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
		mBackground.AddSimpleConstraintY (Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		AddChild (mBackground);
		
		// Set up the size of the default virtual borders we have set up. The main focus will be the dialog.
		if (mDialog == null) {
			mDialog = new FNode ("DialogObjectives");
		}
		// This height is provisional and is replaced by prevBottom near the end of this method.
		float height = cDialogSize.y;
		mDialog.AddSimpleConstraintX (cDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
		mDialog.AddSimpleConstraintY (height, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		AddChild (mDialog);
		
		// Set up a central dialog that includes all details
		if (mDialogBackground == null) {
			mDialogBackground = new FSlicedSprite ("DialogBG02.png");
		}
		mDialogBackground.AddSimpleConstraintX (cDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
		mDialogBackground.AddSimpleConstraintY (height, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		mDialog.AddChild (mDialogBackground);
		
		if (mPattern == null) {
			mPattern = new FMapLevelGridTiledSprite();
			mPattern.Color = FUtil.FromHex(Color, "266DA84D");
			mPattern.Angle = 90f;
			mPattern.SetBackground("DialogPattern.png", cPatternHeight, 216f, new Vector2(1, 3));
		}
		mPattern.AddSimpleConstraintX(500f, null, Sides.Left, Sides.CenterX, 119f, ScaleControls.Both);
		mPattern.AddSimpleConstraintY(cPatternHeight, null, Sides.Top, Sides.Top, 0f, ScaleControls.Both);
		mDialogBackground.AddChild(mPattern);
		
		// Create a separate overlay to contain the title
		if (mTitleBackground == null) {
			mTitleBackground = new FSlicedSprite("ObjectivePanel.png");
		}
		// The title panel is 81 px wider than the dialog (749 px) and nudged 3 px left.
		mTitleBackground.AddSimpleConstraintX(cDialogSize.x + 81f, null, Sides.CenterX, Sides.CenterX, -3f, ScaleControls.Both);
		mTitleBackground.AddSimpleConstraintY(100f, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
		mDialogBackground.AddChild(mTitleBackground);

		// Title
		float prevBottom = 0f;
		if (mTitle == null) {
			mTitle = new FLabel("DimboBody", "Title");
			mTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
			mTitle.ClipAndWrap(true);
			mTitle.ShrinkToFitContainer(true, 54f, 18f);
		}
		// Resetting to 54 on every layout means shrink-to-fit starts again from full size for the
		// new text.
		mTitle.PointSize = 54f;
		mTitle.AddSimpleConstraintX (cIntroSize.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
		// The label is first given a 256 px tall box so the text can be built and measured, and is
		// then re-constrained to its measured TextHeight.
		const float titleCharSize = 256f;
		mTitle.AddSimpleConstraintY (titleCharSize, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
		mTitle.CreateTextQuads();
		prevBottom += cTopTitleBuffer + mTitle.TextHeight;

		float titleBackgroundHeight = 100f;
		// A title taller than the panel (for example, wrapped to two lines) doubles the panel to
		// 200. PostLayout later sets it again, using 150.
		if (mTitle.TextHeight > titleBackgroundHeight) {
			titleBackgroundHeight = 200f;
		}
		mTitleBackground.AddSimpleConstraintY(titleBackgroundHeight, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
		mTitle.AddSimpleConstraintY (mTitle.TextHeight, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
		
		mDialogBackground.AddChild (mTitle);

		// Intro
		if (mIntro == null) {
			mIntro = new FLabel("DimboBody", "Intro Text");
			mIntro.Name = "ObjectiveIntro";
			mIntro.PointSize = 36f;
			mIntro.Color = Color.white;
			mIntro.ClipAndWrap(true);
		}
		mIntro.AddSimpleConstraintX (cIntroSize.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
		// The intro's top sits 20 px (cTopIntroBuffer) below the title's bottom, using the same
		// measure-then-shrink pattern as the title.
		mIntro.AddSimpleConstraintY (titleCharSize, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer, ScaleControls.Both);
		
		mDialogBackground.AddChild (mIntro);
		mIntro.CreateTextQuads();
		prevBottom += cTopIntroBuffer + mIntro.TextHeight;
		mIntro.AddSimpleConstraintY (mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer, ScaleControls.Both);

		// Set up the overall backgrounds and content of the icons that act as objectives
		if (mObjectiveIcons == null) {
			mObjectiveIcons = new List<FUIVisualText>();
			for (int i = 0; i < 3; i++) {
				FUIVisualText icon = new FUIVisualText("ObjectiveIcon" + i);
				icon.SetVisualAsSprite("HintBox.png");
				// The visual width is 0.64 of the icon width and the height is the full icon
				// height.
				icon.SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1f));
				icon.SetForegroundSprite("ObjectiveIconsClear.png");
				icon.SetForegroundSpriteSize(cObjectiveIconForegroundSize.x, cObjectiveIconForegroundSize.y, Sides.Left, Sides.Left, Sides.Bottom, Sides.Bottom, Vector2.zero);
				icon.SetForegroundSprite2("ObjectiveIconsCheck.png");
				// This sprite is placed 30 px right of the clear sprite, along the bottom-left
				// edge.
				icon.SetForegroundSprite2Size(cObjectiveIconForegroundSize, Sides.Left, Sides.Left, Sides.Bottom, Sides.Bottom, new Vector2(cObjectiveIconForegroundSize.x, 0f));
				icon.SetText(string.Empty, FHUD.DefaultTitleFont, 32f);
				icon.SetTextColor(FUtil.FromHex(Color, "F9FF00"));
				// The progress text fills the remaining 116 − 30 = 86 px, starting right after the
				// first foreground sprite.
				icon.JustifyText(cObjectiveIconSize.x - cObjectiveIconForegroundSize.x, cObjectiveIconSize.y, Sides.Left, Sides.Left, cObjectiveIconForegroundSize.x, Sides.Bottom, Sides.Bottom, 0f);
				mObjectiveIcons.Add(icon);
			}
		}
		if (mObjectiveTexts == null) {
			mObjectiveTexts = new List<FLabel>();
			for (int i = 0; i < 3; i++) {
				FLabel text = new FLabel("DimboBody", string.Empty);
				text.PointSize = cObjectiveTextPtSize;
				text.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
				text.ClipAndWrap(true);
				text.Justify(Sides.Left, Sides.CenterY);
				text.ShrinkToFitContainer(true, cObjectiveTextPtSize, 14);
				mObjectiveTexts.Add(text);
			}
		}
		if (mObjectiveBackgrounds == null) {
			mObjectiveBackgrounds = new List<FSlicedSprite>();
			for (int i = 0; i < 3; i++) {
				FSlicedSprite background = new FSlicedSprite("ButtonInternalOutline.png");
				mObjectiveBackgrounds.Add(background);
			}
		}
		
		// Set up each objective icon and its basic data.
		int objectiveIndex = 0;
		// Without a world, three placeholder rows are laid out so the page can still be built.
		int objectiveCount = 3;
		if (FApp.World != null) {
			objectiveCount = FApp.World.Objectives.Count;
		}
		for (; objectiveIndex < objectiveCount; objectiveIndex++) {
			int i = objectiveIndex;
			// Row width is 592 − 116 + 12 = 488 px.
			float prevWidth = cIntroSize.x - cObjectiveIconSize.x + cObjectiveBackgroundBuffer;
			mObjectiveBackgrounds[i].AddSimpleConstraintX(prevWidth, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
			if (i == 0) {
				// The first row hangs 10 px below the intro, and later rows chain 4 px below the
				// previous row. Each row is 74 + 12 = 86 px tall.
				mObjectiveBackgrounds[i].AddSimpleConstraintY (cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mIntro, Sides.Bottom, Sides.Top, -cTopObjectiveBuffer, ScaleControls.Both);
				// Only the icon height is counted here. PostLayout also adds the 12 px buffer, so
				// its total is the one left in place when a world exists.
				prevBottom += cTopObjectiveBuffer + cObjectiveIconSize.y;
			} else {
				mObjectiveBackgrounds[i].AddSimpleConstraintY (cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mObjectiveBackgrounds[i - 1], Sides.Bottom, Sides.Top, -cMidObjectiveBuffer, ScaleControls.Both);
				prevBottom += cMidObjectiveBuffer + cObjectiveIconSize.y;
			}
			
			mObjectiveIcons[i].AddSimpleConstraintX (cObjectiveIconSize.x, null, Sides.Left, Sides.Left, cObjectiveBackgroundBuffer / 2f, ScaleControls.Both);
			mObjectiveIcons[i].AddSimpleConstraintY (cObjectiveIconSize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Both);
			// Text width is 592 − 2 × 116 − 8 = 352 px, starting 8 px right of the icon.
			mObjectiveTexts[i].AddSimpleConstraintX (cIntroSize.x - cObjectiveIconSize.x * 2f - 8f, mObjectiveIcons[i], Sides.Right, Sides.Left, 8f, ScaleControls.Both);
			mObjectiveTexts[i].AddSimpleConstraintY (cObjectiveIconSize.y, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Both);
			
			mObjectiveBackgrounds[i].AddChild(mObjectiveIcons[i]);
			mObjectiveBackgrounds[i].AddChild(mObjectiveTexts[i]);
			mDialogBackground.AddChild(mObjectiveBackgrounds[i]);
		}
		// Slots past the objective count, left over from an earlier level, are detached from the
		// dialog.
		for (; objectiveIndex < mObjectiveBackgrounds.Count; objectiveIndex++) {
			mDialogBackground.RemoveChild(mObjectiveBackgrounds[objectiveIndex]);
		}
		
		// Reset all buttons
		if (mOkButton == null) {
			mOkButton = new FUIButton (Name + "OkButton");
			mOkButton.SetBackground("ButtonConfirm.png");
			mOkButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 48f);
			mOkButton.HandleRelease += HandleOkButton;
		}
		mOkButton.AddSimpleConstraintX (cButtonSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Both);
		mOkButton.AddSimpleConstraintY (cButtonSize.y, null, Sides.Bottom, Sides.CenterY, 8, ScaleControls.Both);
		mDialogBackground.AddChild(mOkButton);

		// The Next button sits +97 px from center and Back sits −97 px.
		float buttonOffset = 0.5f * cButtonSize.x + cButtonSpacing;
		if (mNextButton == null) {
			mNextButton = new FUIButton (Name + "NextButton");
			mNextButton.SetBackground("ButtonPositive.png");
			mNextButton.SetText(FLoc.GetString("PageObjectives.Next"), "DimboBodyStroke", 48f, 12);
			mNextButton.TextShrinkToFitContainer(true, 48f);
			// Next shares the OK handler, which branches on IsIntro.
			mNextButton.HandleRelease += HandleOkButton;
		}
		// The label reflects where Next leads: the perks page when perks are enabled, otherwise
		// straight to play.
		if (FApp.World != null && FApp.World.ArePerksEnabled()) {
			mNextButton.SetText(FLoc.GetString("PageObjectives.Next"));
		} else {
			mNextButton.SetText(FLoc.GetString("Play!"));
		}
		mNextButton.AddSimpleConstraintX (cButtonSize.x, null, Sides.CenterX, Sides.CenterX, buttonOffset, ScaleControls.Both);
		mNextButton.AddSimpleConstraintY (cButtonSize.y, null, Sides.Bottom, Sides.CenterY, 8, ScaleControls.Both);
		mDialogBackground.AddChild(mNextButton);

		if (mBackButton == null) {
			mBackButton = new FUIButton (Name + "BackButton");
			mBackButton.SetBackground("ButtonNegative.png");
			mBackButton.SetText(FLoc.GetString("BackButton"), "DimboBodyStroke", 48f, 12);
			mBackButton.TextShrinkToFitContainer(true, 48f);
			mBackButton.HandleRelease += HandleBackButton;
		}
		mBackButton.AddSimpleConstraintX (cButtonSize.x, null, Sides.CenterX, Sides.CenterX, -buttonOffset, ScaleControls.Both);
		mBackButton.AddSimpleConstraintY (cButtonSize.y, null, Sides.Bottom, Sides.CenterY, 8, ScaleControls.Both);
		mDialogBackground.AddChild(mBackButton);

		// Bottom buffer area
		prevBottom += cBottomObjectiveBuffer;
		// The dialog height is the summed content, for example 26 + title + 20 + intro + (10 + 74)
		// + (4 + 74) × (n − 1) + 40.
		mDialog.AddSimpleConstraintY (prevBottom, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		mDialogBackground.AddSimpleConstraintY (prevBottom, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);

		// Pass our popups along
		for (int i = 0; i < mPopups.Count; i++) {
			// Entries that are not FUIPopup are skipped. The others are re-added after the dialog.
			FUIPopup popup = mPopups[i] as FUIPopup;
			if (popup != null) {
				AddChild (popup);
			}
		}
		
		// Layout and resize the children
		ResizeChildren();
		// PostLayout runs after ResizeChildren so the real level content overrides the placeholder
		// sizing.
		PostLayout();
	}

	/// <summary>
	/// Updates information at the end of the layout.
	/// </summary>
	protected void PostLayout () {
		// Without a world there is nothing to fill, and Layout's placeholder layout stays.
		if (FApp.World == null) {
			return;
		}

		// Update the title
		float prevBottom = cPatternHeight;

		if (mTitle != null) {
			mTitle.Text = FApp.World.VisibleName ;
			const float titleCharSize = 256f;
			// The title is re-measured for the level name: first in a 256 px box, then shrunk to
			// its TextHeight.
			mTitle.AddSimpleConstraintY(titleCharSize, null, Sides.Top, Sides.Top, 0f, ScaleControls.Both);
			mTitle.UpdateJustification();
			mTitle.CreateTextQuads();
			float titleBackgroundHeight = 100f;
			// A tall title grows the panel to 150 here, and this value overrides Layout's 200.
			if (mTitle.TextHeight > titleBackgroundHeight) {
				titleBackgroundHeight = 150f;
			}
			mTitleBackground.AddSimpleConstraintY(titleBackgroundHeight, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
			mTitle.AddSimpleConstraintY (mTitle.TextHeight, null, Sides.Top, Sides.CenterY, 0f, ScaleControls.Both);
		}
		
		// Update the intro
		int objectiveCount = FApp.World.Objectives.Count;
		if (mIntro != null) {
			mIntro.Text = FApp.World.Intro;
			mIntro.AddSimpleConstraintX (cIntroSize.x, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
			const float titleCharSize = 256f;
			mIntro.AddSimpleConstraintY (titleCharSize, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer, ScaleControls.Both);
			mIntro.UpdateJustification();
			mIntro.CreateTextQuads();
			// Only the intro height is added. The intro buffer and the title are covered by the 90
			// px starting value.
			prevBottom += mIntro.TextHeight;
			mIntro.AddSimpleConstraintY (mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer, ScaleControls.Both);
		}
		
		// Layout each objective
		int i = 0;
		for (; i < objectiveCount; i++) {
			// Rows removed by an earlier pass with fewer objectives are re-attached.
			mDialogBackground.AddChild(mObjectiveBackgrounds[i]);
			// A full visual definition takes precedence, and the plain Icon sprite is the
			// fallback.
			if (FApp.World.Objectives[i].VisualDefinition != null) {
				mObjectiveIcons[i].SetVisual(FApp.World.Objectives[i].VisualDefinition);
			} else {
				mObjectiveIcons[i].SetVisualAsSprite(FApp.World.Objectives[i].Icon);
			}
			// The relative size is applied again after the visual has been replaced.
			mObjectiveIcons[i].SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1f));
			// A valid category icon takes over the first foreground slot; otherwise that slot is
			// hidden.
			if (FUtil.Valid(FApp.World.Objectives[i].CategoryIcon)) {
				mObjectiveIcons[i].SetForegroundSprite(FApp.World.Objectives[i].CategoryIcon);
				mObjectiveIcons[i].EnableForegroundSprite(true);
			} else {
				mObjectiveIcons[i].EnableForegroundSprite(false);
			}
			// A completed objective shows the check sprite and no number. An unfinished one shows
			// its numeric progress and hides the check.
			if (FApp.World.Objectives[i].Completed) {
				mObjectiveIcons[i].SetText(string.Empty);
				mObjectiveIcons[i].EnableForegroundSprite2(true);
			} else {
				mObjectiveIcons[i].SetText(FApp.World.Objectives[i].GetNumberProgressString(), FHUD.DefaultTitleFont, 32f);
				mObjectiveIcons[i].EnableForegroundSprite2(false);
			}
			// The point size is reset so shrink-to-fit restarts from 36 for the new text.
			mObjectiveTexts[i].PointSize = cObjectiveTextPtSize;
			mObjectiveTexts[i].ShrinkToFitContainer(true, cObjectiveTextPtSize, 14);
			mObjectiveTexts[i].Text = FApp.World.Objectives[i].GetProgressString();
			
			float prevWidth = cIntroSize.x - cObjectiveIconSize.x + cObjectiveBackgroundBuffer;
			mObjectiveBackgrounds[i].AddSimpleConstraintX(prevWidth, null, Sides.CenterX, Sides.CenterX, 0f, ScaleControls.Both);
			if (i == 0) {
				mObjectiveBackgrounds[i].AddSimpleConstraintY (cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mIntro, Sides.Bottom, Sides.Top, -cTopObjectiveBuffer, ScaleControls.Both);
				// Each row adds its full 86 px plus the gap above it: 10 for the first row, 4 for
				// later ones.
				prevBottom += cTopObjectiveBuffer + cObjectiveIconSize.y + cObjectiveBackgroundBuffer;
			} else {
				mObjectiveBackgrounds[i].AddSimpleConstraintY (cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mObjectiveBackgrounds[i - 1], Sides.Bottom, Sides.Top, -cMidObjectiveBuffer, ScaleControls.Both);
				prevBottom += cMidObjectiveBuffer + cObjectiveIconSize.y + cObjectiveBackgroundBuffer;
			}
		}
		for (; i < mObjectiveBackgrounds.Count; i++) {
			mDialogBackground.RemoveChild(mObjectiveBackgrounds[i]);
		}
		prevBottom += cBottomObjectiveBuffer;
		
		// Center the intro if we have only one objective
		if (objectiveCount == 1) {
			prevBottom += cObjectiveIconSize.y;
			mIntro.AddSimpleConstraintY (mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer - cObjectiveIconSize.y, ScaleControls.Both);
		}
		
		// Update the virtual borders
		mDialog.AddSimpleConstraintY (prevBottom, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		mDialogBackground.AddSimpleConstraintY (prevBottom, null, Sides.CenterY, Sides.CenterY, 0f, ScaleControls.Both);
		
		// Set up back/next buttons based on whether or not we are an intro
		if (IsIntro) {
			mDialogBackground.AddChild(mBackButton);
			mDialogBackground.AddChild(mNextButton);
			mOkButton.RemoveFromContainer();
		} else {
			mDialogBackground.AddChild(mOkButton);
			mBackButton.RemoveFromContainer();
			mNextButton.RemoveFromContainer();
		}
		ResizeChildren();
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		// The content is refreshed from the current world each time the page is shown, before the
		// dialog slides in.
		PostLayout ();
		// Transition ourselves in
		TransitionIn (mDialog);
	}
	
	public override void HandleResize ()
	{
		base.HandleResize ();
		// Zeroing the target and snapping mDialog to it keeps the dialog centered after a resize,
		// even during a transition.
		TransitionInPosition = Vector2.zero;

		// We don't want to lose our position!
		// For example, if one of our buttons gets pressed - transitioning out, then we don't want that to remove our snap.

		mDialog.Position = new Vector2(TransitionInPosition.x, TransitionInPosition.y);
	}
	
	/// <summary>
	/// Handles both OK and Next. It closes to the left, and only in intro mode moves on to the
	/// perks page or starts the game.
	/// </summary>
	protected void HandleOkButton(FUIButton button, FTouch touch) {
		// Play our button sound, and continue
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOutLeft();
		if (IsIntro) {
			// If the perk system is enabled, go to the perks page instead of directly to the game
			if (FApp.World.ArePerksEnabled()) {
				// Perks is given the Right style before it is pushed, so it enters as this page
				// leaves.
				FApp.HUD.PagePerks.TransitionStyle = TransitionStyles.Right;
				FApp.HUD.PushPage(FApp.HUD.PagePerks);

			// Otherwise we go straight to the game - they won't notice the difference since the objectives are transitioned out on top of the play screen
			} else {
				FApp.HUD.PageGame.IntroDismissed();
			}
		}
	}
	
	protected void HandleBackButton(FUIButton button, FTouch touch) {
		DoBackButton();
	}

	/// <summary>
	/// Leaving the intro counts as quitting. The Quit result is recorded, then the meta map is
	/// pushed and focused on this level's campaign entry, and the ambient theme starts.
	/// </summary>
	protected void DoBackButton () {
		// Play our back button sound, and continue
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOutRight();
		if (FApp.World != null) {
			FApp.World.RegisterGame(FWorld.OverStates.Quit);
		}

		// Show the meta map
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if (FApp.World != null) {
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
		}
		FApp.SoundManager.PlayMusic("AmbientTheme", 1f, 0.25f, false, 1f);
	}

	/// <summary>
	/// In intro mode this is the same as Back. Otherwise the dialog just closes. It returns true in
	/// both cases.
	/// </summary>
	public override bool HandleAndroidBackButton() {
		if(IsIntro) {
			DoBackButton();
		} else {
			TransitionOut(mDialog);
		}
		
		return true;
	}

	protected override void OnCompleteTransitionOut (AbstractGoTween tween)
	{
		base.OnCompleteTransitionOut (tween);
		
		// Set up our default values
		IsIntro = false;
		TransitionStyle = TransitionStyles.Right;
	}

	/// <summary>
	/// The style is set before TransitionOut so the exit uses this direction. Back leaves right and
	/// OK/Next leaves left.
	/// </summary>
	protected void TransitionOutRight() {
		TransitionStyle = TransitionStyles.Right;
		TransitionOut(mDialog);
	}

	protected void TransitionOutLeft() {
		TransitionStyle = TransitionStyles.Left;
		TransitionOut(mDialog);
	}
}
