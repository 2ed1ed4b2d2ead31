/*
 * Builds and runs a modal dialog page in stages. SetupStyle picks the background texture.
 * SetupText creates mDialog with its background, pattern, title and body labels. SetupModel can
 * then add a character, and a button setup method adds buttons wired to the release handlers.
 * SetupFinalize runs HandleResize to lay everything out. The button setup methods and SetupModel
 * depend on mDialog and mBodyLabel from SetupText, and the button methods return early without it.
 * Button releases and the Android back key run stored callbacks and then transition mDialog out,
 * while HandleUpdate passes the body label to UpdateTextAction on each update.
 */
using System;
using UnityEngine;

public class FPageOkDialog : FUIPage
{
	public enum Styles
	{
		Normal,
		Fancy
	}

	public enum AndroidBackButtonType
	{
		None,
		Button0,
		Button1
	}

	/// <summary>
	/// Checked by both release handlers before playing the button sound set; the constructor sets
	/// it to true.
	/// </summary>
	public bool PlaySounds { get; set; }

	/// <summary>
	/// Chooses which button's callback the Android back key runs; with None the key is still
	/// consumed and nothing happens.
	/// </summary>
	public FPageOkDialog.AndroidBackButtonType AndroidBackButton { get; set; }

	/// <summary>
	/// Set by SetupFinalize; only SetupStyle checks it, so the other setup methods still run after
	/// finalizing.
	/// </summary>
	protected bool mFinalized;

	protected FNode mDialog;

	protected FPageOkDialog.Styles mStyle;

	protected FSlicedSprite mBackground;

	protected FMapLevelGridTiledSprite mPattern;

	protected FSprite mLeafAccent1;

	protected FSprite mLeafAccent2;

	protected FUIButton mButton0;

	protected FUIButton mButton1;

	protected FLabel mTitleLabel;

	protected FLabel mBodyLabel;

	protected FSprite mSpinner;

	protected FItemType mItemType;

	protected FSlicedSprite mCharacterBG;

	protected FNode mCharacterModel;

	/// <summary>
	/// Body label width and height without a character; the 608 width matches the title label's
	/// width.
	/// </summary>
	protected static Vector2 mBodyDimensions = new Vector2(608f, 300f);

	/// <summary>
	/// Narrower 410 width used once SetupModel puts a character on the dialog's left side.
	/// </summary>
	protected static Vector2 mBodyWithCharacterDimensions = new Vector2(410f, 300f);

	/// <summary>
	/// Read only when SetupText creates the background sprite, so SetupStyle must run before
	/// SetupText to have any effect.
	/// </summary>
	protected string mBackgroundTexture = "DialogBG01.png";

	public event Action<FLabel> UpdateTextAction;

	/// <summary>
	/// Callbacks are combined with +=, so repeated button setup calls stack handlers rather than
	/// replace them.
	/// </summary>
	protected event Action mButton0Press;

	protected event Action mButton1Press;

	public FPageOkDialog(string name) : base(name)
	{
		DarkenLowerPages = true;
		PlaySounds = true;
		AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
	}

	public void SetupStyle(FPageOkDialog.Styles style, string backgroundTexture = "")
	{
		// Once SetupFinalize has run, style and texture changes are ignored.
		if (mFinalized)
		{
			return;
		}
		this.mStyle = style;
		if (!string.IsNullOrEmpty(backgroundTexture))
		{
			this.mBackgroundTexture = backgroundTexture;
		}
		else
		{
			// Both styles resolve to the same texture, so without an explicit texture the style
			// does not change the background here.
			switch (this.mStyle)
			{
			case FPageOkDialog.Styles.Normal:
				this.mBackgroundTexture = "DialogBG01.png";
				break;
			case FPageOkDialog.Styles.Fancy:
				this.mBackgroundTexture = "DialogBG01.png";
				break;
			}
		}
	}

	public void SetupText(string titleText, string bodyText, bool hackForcedFlow = false)
	{
		base.Initialize();
		// The forced-flow path skips this collider; SetupDoubleButtonForcedFlow adds its own,
		// which flashes button 0 when pressed. Using the larger screen side makes a centered
		// square that covers either orientation: a 1024x768 screen gives a 1024x1024 collider.
		if (!hackForcedFlow)
		{
			FUICollider screenCollider = new FUICollider("OkDialog", false);
			float screenSize = Mathf.Max(Futile.Screen.Width, Futile.Screen.Height);
			screenCollider.SetSize(Mathf.FloorToInt(screenSize), Mathf.FloorToInt(screenSize));
			screenCollider.AddSimpleConstraintX(screenSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
			screenCollider.AddSimpleConstraintY(screenSize, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
			this.AddChild(screenCollider);
		}
		// Every dialog element is a child of this 668x468 centered node, so TransitionIn and
		// TransitionOut move them as one.
		this.mDialog = new FNode("DialogOk");
		this.mDialog.AddSimpleConstraintX(668f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		this.mDialog.AddSimpleConstraintY(468f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.AddChild(this.mDialog);
		this.mBackground = new FSlicedSprite(this.mBackgroundTexture, -1f);
		this.mBackground.AddSimpleConstraintX(668f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		this.mBackground.AddSimpleConstraintY(468f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mBackground);
		// An existing pattern is reused, but its constraints and AddChild are applied either way.
		if (this.mPattern == null)
		{
			this.mPattern = new FMapLevelGridTiledSprite();
			this.mPattern.Color = FUtil.FromHex(this.Color, "FFD16C9A");
			this.mPattern.Angle = 90f;
			this.mPattern.SetBackground("DialogPattern.png", 90f, 216f, new Vector2(1f, 3f));
		}
		this.mPattern.AddSimpleConstraintX(500f, null, FNode.Sides.Left, FNode.Sides.CenterX, 119f, FNode.ScaleControls.Both);
		this.mPattern.AddSimpleConstraintY(90f, null, FNode.Sides.Top, FNode.Sides.Top, -20f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mPattern);
		this.mTitleLabel = new FLabel(FHUD.DefaultBodyFont, titleText);
		this.mTitleLabel.PointSize = 64f;
		// The title starts at 64 points and shrinks as far as 12 to fit its 608x78 box.
		this.mTitleLabel.ShrinkToFitContainer(true, 64f, 12f);
		// Uses the localized font color when one is defined, otherwise the hex fallback.
		this.mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(this.Color, "4C260C"));
		this.mTitleLabel.AddSimpleConstraintX(608f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		this.mTitleLabel.AddSimpleConstraintY(78f, null, FNode.Sides.Top, FNode.Sides.Top, -24f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mTitleLabel);
		this.mBodyLabel = new FLabel("OKDialogBody", FHUD.DefaultBodyFont, bodyText);
		this.mBodyLabel.PointSize = 36f;
		// The body wraps inside its box and shrinks from 36 toward 12 points if the text still
		// overflows.
		this.mBodyLabel.ClipAndWrap(true);
		this.mBodyLabel.ShrinkToFitContainer(true, 36f, 12f);
		this.mBodyLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(this.Color, "BD742A"));
		this.mBodyLabel.AddSimpleConstraintX(FPageOkDialog.mBodyDimensions.x, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		// Anchored vertically to the title label with a 16-unit offset, so the body's position
		// follows the title.
		this.mBodyLabel.AddSimpleConstraintY(FPageOkDialog.mBodyDimensions.y, this.mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -16f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mBodyLabel);
	}

	public void SetupModel(FVisualDefinition vd, string animation = "Idle", bool includeBackground = false)
	{
		// A null definition, or a null node from AllocateNode, leaves the dialog unchanged.
		if (vd == null)
		{
			return;
		}
		// Removes any previous model so that a repeat call replaces it.
		if (this.mCharacterModel != null)
		{
			this.mCharacterModel.RemoveFromContainer();
		}
		this.mCharacterModel = vd.AllocateNode();
		if (this.mCharacterModel == null)
		{
			return;
		}
		// Models that are not FGameObjectNode always get the 160 background and sit centered on it
		// at 120x120. FGameObjectNode models are 205 square near the left edge and get the 190
		// background only when includeBackground is set.
		FGameObjectNode fGameObjectNode = this.mCharacterModel as FGameObjectNode;
		if (fGameObjectNode == null)
		{
			this.InitBG(false);
			this.mCharacterModel.AddSimpleConstraintX(120f, this.mCharacterBG, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
			this.mCharacterModel.AddSimpleConstraintY(120f, this.mCharacterBG, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
			this.mDialog.AddChild(this.mCharacterModel);
		}
		else
		{
			if (includeBackground)
			{
				this.InitBG(true);
			}
			else if (this.mCharacterBG != null)
			{
				// Removes a background left from an earlier call when none is wanted now.
				this.mDialog.RemoveChild(this.mCharacterBG);
			}
			this.mCharacterModel.AddSimpleConstraintX(205f, null, FNode.Sides.Left, FNode.Sides.Left, 10f, FNode.ScaleControls.Both);
			this.mCharacterModel.AddSimpleConstraintY(205f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, -30f, FNode.ScaleControls.Both);
			this.mDialog.AddChild(this.mCharacterModel);
		}
		// Narrows the body to 410 and keeps it 30 units inside the right edge, freeing the left
		// side for the model. ResizeChildren then applies the new constraints.
		this.mBodyLabel.AddSimpleConstraintX(FPageOkDialog.mBodyWithCharacterDimensions.x, FNode.Sides.Right, FNode.Sides.Right, -30f, FNode.ScaleControls.Both);
		this.mBodyLabel.AddSimpleConstraintY(FPageOkDialog.mBodyWithCharacterDimensions.y, this.mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -16f, FNode.ScaleControls.Both);
		this.mDialog.ResizeChildren();
	}

	/// <summary>
	/// The sprite is created once and reused, but AddChild and the constraints run on every call.
	/// Size is 190 when large, otherwise 160, at 20 from the left and 30 below center.
	/// </summary>
	protected void InitBG(bool large = false)
	{
		if (this.mCharacterBG == null)
		{
			this.mCharacterBG = new FSlicedSprite("ButtonInternalOutline.png", -1f);
			this.mCharacterBG.Color = FUtil.FromHex(this.Color, "FFD16C");
		}
		float size = (!large) ? 160f : 190f;
		this.mCharacterBG.AddSimpleConstraintX(size, null, FNode.Sides.Left, FNode.Sides.Left, 20f, FNode.ScaleControls.Both);
		this.mCharacterBG.AddSimpleConstraintY(size, null, FNode.Sides.CenterY, FNode.Sides.CenterY, -30f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mCharacterBG);
	}

	/// <summary>
	/// One centered 164x82 confirm button, framed by two leaves 92 units either side of center. The
	/// second leaf is mirrored through ScaleX -1 and the opposite rotation.
	/// </summary>
	public void SetupSingleButton(string buttonText, Action press)
	{
		if (this.mDialog == null)
		{
			return;
		}
		this.mLeafAccent1 = new FSprite("LeafAccent01.png");
		this.mLeafAccent2 = new FSprite("LeafAccent01.png");
		float leafSize = 64f;
		float leafOffset = 92f;
		this.mLeafAccent1.AddSimpleConstraintX(leafSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -leafOffset, FNode.ScaleControls.Both);
		this.mLeafAccent1.AddSimpleConstraintY(leafSize, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.mLeafAccent1.Rotation = -100f;
		this.mDialog.AddChild(this.mLeafAccent1);
		this.mLeafAccent2.AddSimpleConstraintX(leafSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, leafOffset, FNode.ScaleControls.Both);
		this.mLeafAccent2.AddSimpleConstraintY(leafSize, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.mLeafAccent2.ScaleX = -1f;
		this.mLeafAccent2.Rotation = 100f;
		this.mDialog.AddChild(this.mLeafAccent2);
		this.mButton0 = new FUIButton("Button0");
		this.mButton0.SetBackground("ButtonConfirm.png");
		this.mButton0.SetText(buttonText, "DimboBodyStroke", 48f, float.MinValue);
		this.mButton0.HandleRelease += new Action<FUIButton, FTouch>(this.HandleButton0Release);
		this.mButton0.AddSimpleConstraintX(164f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		this.mButton0.AddSimpleConstraintY(82f, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mButton0);
		// With a null callback the button only plays its sound and closes the dialog.
		if (press != null)
		{
			this.mButton0Press += press;
		}
	}

	public void SetupDoubleButton(string buttonText0, Action press0, string buttonText1, Action press1)
	{
		if (this.mDialog == null)
		{
			return;
		}
		this.mButton0 = new FUIButton("Button0");
		this.mButton0.SetBackground("ButtonPositive.png");
		this.mButton0.SetText(buttonText0, "DimboBodyStroke", 48f, float.MinValue);
		this.mButton0.HandleRelease += new Action<FUIButton, FTouch>(this.HandleButton0Release);
		// Button 0 and button 1 use mirrored horizontal anchors with offsets of 8 and -8, and
		// share the same vertical anchor 16 units off the center line.
		this.mButton0.AddSimpleConstraintX(200f, null, FNode.Sides.CenterX, FNode.Sides.Left, 8f, FNode.ScaleControls.Both);
		this.mButton0.AddSimpleConstraintY(82f, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 16f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mButton0);
		if (press0 != null)
		{
			this.mButton0Press += press0;
		}
		this.mButton1 = new FUIButton("Button0");
		this.mButton1.SetBackground("ButtonNegative.png");
		this.mButton1.SetText(buttonText1, "DimboBodyStroke", 48f, float.MinValue);
		this.mButton1.HandleRelease += new Action<FUIButton, FTouch>(this.HandleButton1Release);
		this.mButton1.AddSimpleConstraintX(200f, null, FNode.Sides.CenterX, FNode.Sides.Right, -8f, FNode.ScaleControls.Both);
		this.mButton1.AddSimpleConstraintY(82f, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 16f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mButton1);
		if (press1 != null)
		{
			this.mButton1Press += press1;
		}
	}

	public void SetupDoubleGenericButton(GenericButtonInfo but0, GenericButtonInfo but1, int accentButtonID = -1)
	{
		if (this.mDialog == null)
		{
			return;
		}
		// Half of both widths plus a 40-unit gap. For example, widths 200 and 160 give (200 + 160
		// + 40) * 0.5 = 200.
		float buttonOffset = (but0.size.x + but1.size.x + 40f) * 0.5f;
		this.mButton0 = new FUIButton("Button0");
		this.mButton0.SetBackground("ButtonConfirm.png");
		this.mButton0.SetText(but0.buttonText, "DimboBodyStroke", but0.pointSize, float.MinValue);
		this.mButton0.HandleRelease += new Action<FUIButton, FTouch>(this.HandleButton0Release);
		this.mButton0.AddSimpleConstraintX(but0.size.x, null, FNode.Sides.CenterX, FNode.Sides.Right, buttonOffset, FNode.ScaleControls.Both);
		this.mButton0.AddSimpleConstraintY(but0.size.y, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 16f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mButton0);
		if (but0.press != null)
		{
			this.mButton0Press += but0.press;
		}
		this.mButton1 = new FUIButton("Button0");
		this.mButton1.SetBackground("ButtonConfirm.png");
		this.mButton1.SetText(but1.buttonText, "DimboBodyStroke", but1.pointSize, float.MinValue);
		this.mButton1.HandleRelease += new Action<FUIButton, FTouch>(this.HandleButton1Release);
		this.mButton1.AddSimpleConstraintX(but1.size.x, null, FNode.Sides.CenterX, FNode.Sides.Left, -buttonOffset, FNode.ScaleControls.Both);
		this.mButton1.AddSimpleConstraintY(but1.size.y, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 16f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(this.mButton1);
		if (but1.press != null)
		{
			this.mButton1Press += but1.press;
		}
		// An accentButtonID of 0 or 1 picks which button gets the leaves; any other value adds
		// none.
		FNode accentButton = null;
		float leafOffset = 82f;
		if (accentButtonID == 0)
		{
			accentButton = this.mButton0;
			leafOffset = but0.size.x * 0.5f;
		}
		else if (accentButtonID == 1)
		{
			accentButton = this.mButton1;
			leafOffset = but1.size.x * 0.5f;
		}
		// Half the chosen button's width plus 10 puts the leaves just past its edges: a width of
		// 200 gives 110.
		leafOffset += 10f;
		if (accentButton != null)
		{
			this.mLeafAccent1 = new FSprite("LeafAccent01.png");
			this.mLeafAccent2 = new FSprite("LeafAccent01.png");
			float leafSize = 64f;
			this.mLeafAccent1.AddSimpleConstraintX(leafSize, accentButton, FNode.Sides.CenterX, FNode.Sides.CenterX, -leafOffset, FNode.ScaleControls.Both);
			this.mLeafAccent1.AddSimpleConstraintY(leafSize, accentButton, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
			this.mLeafAccent1.Rotation = -100f;
			this.mDialog.AddChild(this.mLeafAccent1);
			this.mLeafAccent2.AddSimpleConstraintX(leafSize, accentButton, FNode.Sides.CenterX, FNode.Sides.CenterX, leafOffset, FNode.ScaleControls.Both);
			this.mLeafAccent2.AddSimpleConstraintY(leafSize, accentButton, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
			this.mLeafAccent2.ScaleX = -1f;
			this.mLeafAccent2.Rotation = 100f;
			this.mDialog.AddChild(this.mLeafAccent2);
			// Adding the button again after the leaves moves it to the end of the child list, so
			// it draws over them.
			this.mDialog.AddChild(accentButton);
		}
	}

	/// <summary>
	/// Only button 0 stays usable here. Button 1 is disabled, and a collider twice the screen size
	/// catches every other touch and flashes button 0. A 1024x768 screen gives a 2048x1536
	/// collider.
	/// </summary>
	public void SetupDoubleButtonForcedFlow(string buttonText0, Action press0, string buttonText1, Action press1)
	{
		if (this.mDialog == null)
		{
			return;
		}
		this.SetupDoubleButton(buttonText0, press0, buttonText1, press1);
		FUICollider screenCollider = new FUICollider("DoubleButtonForcedFlow", false);
		screenCollider.SignalPress += new Action<FUICollider, FTouch>(this.HandleScreenPress);
		screenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width * 2f), Mathf.FloorToInt(Futile.Screen.Height * 2f));
		screenCollider.AddSimpleConstraintX(Futile.Screen.Width * 2f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		screenCollider.AddSimpleConstraintY(Futile.Screen.Height * 2f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		this.mDialog.AddChild(screenCollider);
		// Re-added after the collider so button 0 sits above it and still gets touches.
		this.mDialog.AddChild(this.mButton0);
		this.mButton1.Enable(false, false);
	}

	protected void HandleScreenPress(FUICollider collider, FTouch touch)
	{
		this.Flash();
	}

	/// <summary>
	/// Does nothing until a button 0 exists and is on stage.
	/// </summary>
	protected void Flash()
	{
		if (this.mButton0 == null || !this.mButton0.OnStage)
		{
			return;
		}
		this.mButton0.Flash();
	}

	/// <summary>
	/// Lays out all children, then blocks further SetupStyle calls.
	/// </summary>
	public void SetupFinalize()
	{
		this.HandleResize();
		this.mFinalized = true;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The dialog animates in once the page reaches the stage.
		this.TransitionIn(this.mDialog, null);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (this.UpdateTextAction != null)
		{
			this.UpdateTextAction(this.mBodyLabel);
		}
	}

	public void Close()
	{
		this.TransitionOut(this.mDialog, null);
	}

	/// <summary>
	/// Plays the sound, runs the callback, then closes, so the callback runs before the close
	/// transition starts.
	/// </summary>
	protected void HandleButton0Release(FUIButton button, FTouch touch)
	{
		if (this.PlaySounds)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		if (this.mButton0Press != null)
		{
			this.mButton0Press();
		}
		this.TransitionOut(this.mDialog, null);
	}

	protected void HandleButton1Release(FUIButton button, FTouch touch)
	{
		if (this.PlaySounds)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		if (this.mButton1Press != null)
		{
			this.mButton1Press();
		}
		this.TransitionOut(this.mDialog, null);
	}

	/// <summary>
	/// Always returns true, so the back key never falls through to other pages. Unlike a button
	/// release, it plays no sound.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		if (this.AndroidBackButton == FPageOkDialog.AndroidBackButtonType.Button0)
		{
			if (this.mButton0Press != null)
			{
				this.mButton0Press();
			}
			this.TransitionOut(this.mDialog, null);
		}
		else if (this.AndroidBackButton == FPageOkDialog.AndroidBackButtonType.Button1)
		{
			if (this.mButton1Press != null)
			{
				this.mButton1Press();
			}
			this.TransitionOut(this.mDialog, null);
		}
		return true;
	}

	/// <summary>
	/// Needs a prior button setup call, because mButton0 is only created there.
	/// </summary>
	public void SetButton0Text(string text)
	{
		this.mButton0.SetText(text);
	}

	public void SetBodyText(string text)
	{
		this.mBodyLabel.Text = text;
	}

	public void SetTitleText(string text)
	{
		this.mTitleLabel.Text = text;
	}

	/// <summary>
	/// Repeated calls keep a single spinner. It turns 360 degrees every 1.5 seconds at a steady
	/// rate, 100 units below the dialog's center, and the repeat count of -1 is passed to
	/// FNodeActionRepeat.
	/// </summary>
	public void TurnOnSpinner()
	{
		if (this.mSpinner != null)
		{
			return;
		}
		this.mSpinner = new FSprite("UIGear.png");
		this.mSpinner.AddSimpleConstraintX(64f, this.mDialog, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		this.mSpinner.AddSimpleConstraintY(64f, this.mDialog, FNode.Sides.CenterY, FNode.Sides.CenterY, -100f, FNode.ScaleControls.Both);
		this.mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f, GoEaseType.Linear)));
		this.mDialog.AddChild(this.mSpinner);
	}

	public void TurnOffSpinner()
	{
		if (this.mSpinner == null)
		{
			return;
		}
		// The field is cleared so TurnOnSpinner can create a new spinner later.
		this.mSpinner.RemoveFromContainer();
		this.mSpinner = null;
	}

	/// <summary>
	/// Hides and disables button 0 and shows or hides its leaves with it, so the decoration follows
	/// the button.
	/// </summary>
	public void SetButton0Visible(bool visible)
	{
		if (this.mButton0 == null)
		{
			return;
		}
		this.mButton0.Visible = visible;
		this.mButton0.Enable(visible, false);
		if (this.mLeafAccent1 != null)
		{
			this.mLeafAccent1.Visible = visible;
		}
		if (this.mLeafAccent2 != null)
		{
			this.mLeafAccent2.Visible = visible;
		}
	}
}
