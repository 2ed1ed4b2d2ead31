/*
 * Builds and runs a debug options dialog: a full-screen collider and a dialog node hold a centred
 * background, a title, a close button and a column of debug buttons. Layout creates each node only
 * the first time and re-applies its constraints on every call. Each button's top is tied to the
 * bottom of the one above it. HandleAddedToStage then enables or hides buttons depending on
 * whether FApp.World exists. The release handlers play a UI sound and then reset progress, open
 * the user config editor, push the profiles page or force a level win.
 */
using UnityEngine;

public class FPageOptionsDebug : FUIPage
{
	protected bool SHOW_CRASH_BUTTON = false;
	
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSprite mFade;
	protected FLabel mTitle;
	
	protected FUIButton mResetButton, mBackButton, mFPSButton, mConfigButton, mCrashButton, mFastForwardButton, mSwitchProfileButton, mWinLevelButton;
	protected FSlicedSprite mDialogBackground;
	
	/// <summary>
	/// Dialog slides in over 0.5 s with ExpoOut easing and out over 0.35 s with SineIn, while the
	/// fade runs 0.25 s in and 0.2 s out.
	/// </summary>
	public FPageOptionsDebug(string name)
		: base(name)
	{
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
		
		DarkenLowerPages = true;
	}
	
	/// <summary>
	/// Sets the page to darken the pages below it and to transition from the right, then builds the
	/// nodes by running Layout with the current LayoutStyle.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.Right;
		Layout(LayoutStyle);
	}
	
	/// <summary>
	/// Every node is created lazily and its release handler is subscribed only in that creation
	/// branch, so Layout can run again without adding a second handler; the size and anchor
	/// constraints are re-applied on each call.
	/// </summary>
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		
		if (mBackground == null)
			mBackground = new FUICollider("Debug", false);
		
		// The collider covers the whole screen in whole pixels, e.g. a width of 1024.7 is floored
		// to 1024.
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		AddChild(mBackground);
		
		if (mDialog == null)
			mDialog = new FNode("DialogOptions");
		
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		AddChild(mDialog);
		
		if (mDialogBackground == null)
			mDialogBackground = new FSlicedSprite("DialogBG02.png", -1);
		mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mDialogBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mDialogBackground);
		
		if (mTitle == null)
		{
			mTitle = new FLabel("DimboBody", FLoc.GetString("Debug"));
			mTitle.PointSize = 72.0f;
			mTitle.Color = Color.white;
		}
		mTitle.AddSimpleConstraintX(368.0f, mDialogBackground, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mTitle.AddSimpleConstraintY(72.0f, mDialogBackground, FNode.Sides.Top, FNode.Sides.CenterY, -50.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mTitle);
		
		if (mBackButton == null)
		{
			mBackButton = new FUIButton("BackButton");
			// The back button's collider is scaled by 2 on both axes, while its visible size stays
			// 56 by 56, inset 24 from the background's top-right corner.
			mBackButton.SetColliderSizeScale(2.0f, 2.0f);
			mBackButton.SetBackground("Close03.png");
			mBackButton.HandleRelease += HandleBackButton;
		}
		mBackButton.AddSimpleConstraintX(56.0f, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -24.0f, FNode.ScaleControls.Zero);
		mBackButton.AddSimpleConstraintY(56.0f, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -24.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mBackButton);
		
		if (mFPSButton == null)
		{
			mFPSButton = new FUIButton("ToggleFPS");
			mFPSButton.SetBackground("ButtonConfirm.png");
			mFPSButton.SetText("Toggle FPS", "DimboBodyStroke", 42.0f);
			mFPSButton.HandleRelease += HandleToggleFPSButton;
		}
		mFPSButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		// Each debug button is 300 wide and 96 tall, centred horizontally, with its top placed 8
		// below the bottom of the node above it, so the buttons stack into one column under the
		// title.
		mFPSButton.AddSimpleConstraintY(96.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mFPSButton);
		
		if (mConfigButton == null)
		{
			mConfigButton = new FUIButton("EditUserConfig");
			mConfigButton.SetBackground("ButtonConfirm.png");
			mConfigButton.SetText("Edit UserConfig", "DimboBodyStroke", 42.0f);
			mConfigButton.HandleRelease += HandleEditConfigButton;
		}
		mConfigButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mConfigButton.AddSimpleConstraintY(96.0f, mFPSButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mConfigButton);
		
		if (mResetButton == null)
		{
			mResetButton = new FUIButton("Reset");
			mResetButton.SetBackground("ButtonConfirm.png");
			mResetButton.SetText(FLoc.GetString("ResetProgressButton"), "DimboBodyStroke", 42.0f);
			mResetButton.HandleRelease += HandleResetButton;
		}
		mResetButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mResetButton.AddSimpleConstraintY(96.0f, mConfigButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mResetButton);
		
		if (mCrashButton == null)
		{
			mCrashButton = new FUIButton("Reset");
			mCrashButton.SetBackground("ButtonConfirm.png");
			mCrashButton.SetText("Crash", "DimboBodyStroke", 42.0f);
			mCrashButton.HandleRelease += HandleCrashButton;
		}
		mCrashButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mCrashButton.AddSimpleConstraintY(96.0f, mResetButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		
		if (SHOW_CRASH_BUTTON)
		{
			mDialog.AddChild(mCrashButton);
		}
		
		// Fast Forward hangs off whichever button ends the column, e.g. with SHOW_CRASH_BUTTON
		// false it sits directly under Reset.
		FUIButton previousButton = SHOW_CRASH_BUTTON ? mCrashButton : mResetButton;
		
		if (mFastForwardButton == null)
		{
			mFastForwardButton = new FUIButton("FastForward");
			mFastForwardButton.SetBackground("ButtonConfirm.png");
			mFastForwardButton.SetText("Fast Forward", "DimboBodyStroke", 42.0f);
			mFastForwardButton.HandleRelease += HandleFastForwardButton;
		}
		mFastForwardButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mFastForwardButton.AddSimpleConstraintY(96.0f, previousButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mFastForwardButton);
		
		if (mSwitchProfileButton == null)
		{
			mSwitchProfileButton = new FUIButton("SwitchProfile");
			mSwitchProfileButton.SetBackground("ButtonConfirm.png");
			mSwitchProfileButton.SetText("Profiles", "DimboBodyStroke", 42.0f);
			mSwitchProfileButton.HandleRelease += HandleSwitchProfileButton;
		}
		mSwitchProfileButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mSwitchProfileButton.AddSimpleConstraintY(96.0f, mFastForwardButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(mSwitchProfileButton);
		
		if (mWinLevelButton == null)
		{
			mWinLevelButton = new FUIButton("WinLevel");
			mWinLevelButton.SetBackground("ButtonConfirm.png");
			mWinLevelButton.SetText("Win Level", "DimboBodyStroke", 42.0f);
			mWinLevelButton.HandleRelease += HandleWinLevelButton;
		}
		mWinLevelButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mWinLevelButton.AddSimpleConstraintY(96.0f, mSwitchProfileButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Zero);
		mDialog.RemoveChild(mWinLevelButton);
		
		ResizeChildren();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Reset is shown only when no world is loaded, matching the guard in HandleResetButton.
		if (FApp.World == null)
			mResetButton.Visible = true;
		else
			mResetButton.Visible = false;
		
		// Profile switching is enabled only outside a level; winning the level is enabled only
		// inside one.
		mSwitchProfileButton.Enable(FApp.World == null);
		mWinLevelButton.Enable(FApp.World != null);
		
		TransitionIn(mDialog, mFade);
	}
	
	protected void HandleToggleFPSButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}
	
	
	
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog, mFade);
	}
	
	/// <summary>
	/// Starts the same slide-out as the close button but plays no sound, and returns true.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog, mFade);
		return true;
	}
	
	/// <summary>
	/// Inside a level the reset is refused with a fail sound; otherwise a yes/no dialog asks for
	/// confirmation, and only Yes reaches ConfirmReset.
	/// </summary>
	protected void HandleResetButton(FUIButton button, FTouch touch)
	{
		if (FApp.World != null)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("ResetProgressTitle"),
			FLoc.GetString("ResetProgressDescription"),
			FLoc.GetString("YesButton"),
			() => { ConfirmReset(-1); },
			FLoc.GetString("NoButton"),
			null,
			FPageOkDialog.Styles.Normal,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}
	
	/// <summary>
	/// The int argument is not read; the dialog callback passes -1.
	/// </summary>
	protected void ConfirmReset(int foo)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Perform the reset
		FApp.PlayerData.ClearAllExceptPurchases();
		FApp.PlayerData.Save();
		
		// The main menu and options pages are refreshed only if they exist, so any already built
		// show the cleared progress and settings.
		if (FApp.HUD.PageMainMenu != null) FApp.HUD.PageMainMenu.UpdateButtonText();
		if (FApp.HUD.PageOptions != null) FApp.HUD.PageOptions.SyncSettings();
	}
	
	protected void HandleEditConfigButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Opens the file editor on the user config file, passing "FAppConfigSaved" as its second
		// argument.
		FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
	}
	
	protected void HandleCrashButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Nope, just asking for trouble ...
		FNode foo = null;
		foo.Name = "crash";
	}
	
	protected void HandleFastForwardButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}
	
	protected void HandleSwitchProfileButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.PushPage(FApp.HUD.PageProfiles);
	}
	
	/// <summary>
	/// The page removes itself before the world is marked as cheated and its finish sequence is
	/// started in the Win state; with no world the handler only plays the sound.
	/// </summary>
	protected void HandleWinLevelButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (FApp.World != null)
		{
			FApp.HUD.RemovePage(this);
			
			FApp.World.CheatedCompletion = true;
			FApp.World.StartFinishSequence(FWorld.OverStates.Win);
		}
	}
}
