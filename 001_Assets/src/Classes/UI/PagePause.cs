/*
 * Builds and runs the in-game pause dialog: Initialize creates the collider, the dialog
 * background, the title, the level label, two leaf accents and four buttons exactly once, laid out
 * relative to the background. Each time the page is shown, it fills the level label from the
 * current world and campaign level and switches to the pause music. Resume and the Android back
 * button slide the dialog out, resume the world and restore its music. Restart and main menu first
 * show a yes/no dialog whose text depends on whether leaving will cost a life; the options button
 * pushes the options page on top.
 */
using UnityEngine;

public class FPagePause : FUIPage
{
	protected FSprite mFade;
	protected FNode mDialog;
	protected FLabel mPauseText, mObjective;
	protected FLabel mLevelName;
	
	/// <summary>
	/// The page darkens the pages below it and slides in from the top.
	/// </summary>
	public FPagePause(string name)
		: base(name)
	{
		DarkenLowerPages = true;
		
		TransitionStyle = TransitionStyles.Top;
	}
	
	/// <summary>
	/// Nodes are created without null checks, so this builds a second set of children if it runs
	/// twice.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		FUICollider col = new FUICollider("Pause", false);
		col.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		col.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		col.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		AddChild(col);
		
		mDialog = new FNode("DialogPause");
		// A 768 by 1024 dialog frame is centred on screen; inside it the background is 668 by 368,
		// also centred.
		mDialog.AddSimpleConstraintX(768.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddSimpleConstraintY(1024.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		AddChild(mDialog);
		
		FSlicedSprite bg = new FSlicedSprite("DialogBG01.png", -1);
		bg.AddSimpleConstraintX(668.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		bg.AddSimpleConstraintY(368.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(bg);
		
		mPauseText = new FLabel("DimboBody", FLoc.GetString("Misc.PAUSED"));
		mPauseText.PointSize = 72.0f;
		// Title colour comes from the localisation table, falling back to the given hex colour.
		mPauseText.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
		mPauseText.ClipAndWrap(true);
		mPauseText.AddSimpleConstraintX(580.0f, bg, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mPauseText.AddSimpleConstraintY(72.0f, bg, FNode.Sides.Top, FNode.Sides.Top, -32.0f, FNode.ScaleControls.Zero);
		// The title text shrinks from its 72 pt size down to a minimum of 14 pt to fit its
		// 580-wide box.
		mPauseText.ShrinkToFitContainer(true, mPauseText.PointSize, 14.0f);
		mDialog.AddChild(mPauseText);
		
		mLevelName = new FLabel("DimboBody", string.Empty);
		mLevelName.PointSize = 42.0f;
		mLevelName.ClipAndWrap(true);
		mLevelName.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
		mLevelName.AddSimpleConstraintX(620.0f, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		mLevelName.AddSimpleConstraintY(48.0f, mPauseText, FNode.Sides.Bottom, FNode.Sides.Top, -24.0f, FNode.ScaleControls.Zero);
		mLevelName.ShrinkToFitContainer(true, mLevelName.PointSize, 14.0f);
		mDialog.AddChild(mLevelName);
		
		// Two leaf accents decorate the bottom edge of the background, 134 left and right of its
		// centre; the left one is mirrored with ScaleX -1 and turned -90 degrees, the right one
		// turned +90 degrees.
		FSprite corner = new FSprite("LeafAccent01.png");
		corner.ScaleX = -1.0f;
		corner.Rotation = -90.0f;
		corner.AddSimpleConstraintX(64.0f, bg, FNode.Sides.CenterX, FNode.Sides.CenterX, -134.0f, FNode.ScaleControls.Zero);
		corner.AddSimpleConstraintY(64.0f, bg, FNode.Sides.Bottom, FNode.Sides.CenterY, 8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(corner);
		
		corner = new FSprite("LeafAccent01.png");
		corner.Rotation = 90.0f;
		corner.AddSimpleConstraintX(64.0f, bg, FNode.Sides.CenterX, FNode.Sides.CenterX, 134.0f, FNode.ScaleControls.Zero);
		corner.AddSimpleConstraintY(64.0f, bg, FNode.Sides.Bottom, FNode.Sides.CenterY, 8.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(corner);
		
		float fontSize = 48.0f;
		
		FUIButton resume = new FUIButton("Resume");
		resume.SetBackground("ButtonConfirm.png");
		resume.SetText(FLoc.GetString("Misc.Resume"), "DimboBodyStroke", fontSize);
		resume.TextShrinkToFitContainer(true, fontSize);
		resume.HandleRelease += HandleResumeButton;
		resume.AddSimpleConstraintX(256.0f, bg, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		// Resume is centred on the background's bottom edge, and the three 96-square icon buttons
		// sit in a row 16 below it: restart on one side, menu in the middle, options on the other.
		resume.AddSimpleConstraintY(96.0f, bg, FNode.Sides.Bottom, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(resume);
		
		FUIButton restart = new FUIButton("Restart");
		restart.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
		restart.SetForeground("UIReplay.png", 64.0f, 64.0f, 1.0f);
		restart.HandleRelease += HandleRestartButton;
		restart.AddSimpleConstraintX(96.0f, bg, FNode.Sides.CenterX, FNode.Sides.Right, -96.0f, FNode.ScaleControls.Zero);
		restart.AddSimpleConstraintY(96.0f, resume, FNode.Sides.Top, FNode.Sides.Bottom, 16.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(restart);
		
		FUIButton menu = new FUIButton("MainMenu");
		menu.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
		menu.SetForeground("UIHome.png", 64.0f, 64.0f, 1.0f);
		menu.HandleRelease += HandleMainMenuButton;
		menu.AddSimpleConstraintX(96.0f, bg, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Zero);
		menu.AddSimpleConstraintY(96.0f, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(menu);
		
		FUIButton options = new FUIButton("Options");
		options.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
		options.SetForeground("UIGear.png", 64.0f, 64.0f, 1.0f);
		options.HandleRelease += HandleOptionButton;
		options.AddSimpleConstraintX(96.0f, bg, FNode.Sides.CenterX, FNode.Sides.Left, 96.0f, FNode.ScaleControls.Zero);
		options.AddSimpleConstraintY(96.0f, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Zero);
		mDialog.AddChild(options);
		
		ResizeChildren();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		FCampaignLevel level = null;
		if (FApp.World != null)
			level = FApp.CampaignManager.GetLevel(FApp.World.Name);
		
		// Campaign levels show a one-based number, e.g. ID 0 is shown as 1, together with the
		// world's visible name; other worlds show only the name.
		if (level != null)
			mLevelName.Text = FLoc.Format("Misc.LevelNumberName", (level.ID + 1).ToString(), FApp.World.VisibleName);
		else
			mLevelName.Text = FLoc.Format("Misc.LevelName", FApp.World.VisibleName);
		FApp.SoundManager.PlayMusic("PauseTheme");
		
		TransitionIn(mDialog, mFade);
	}
	
	protected void HandleResumeButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog, mFade);
		
		FApp.World.ResumeGame();
		
		// The world's own music track is played when it is valid; otherwise the ambient theme is
		// played.
		if (FApp.World != null && FUtil.Valid(FApp.World.Music))
			FApp.SoundManager.PlayMusic(FApp.World.Music);
		else
			FApp.SoundManager.PlayMusic("AmbientTheme");
	}
	
	/// <summary>
	/// Does the same as the resume button except for the click sound, and returns true.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog, mFade);
		
		FApp.World.ResumeGame();
		
		if (FApp.World != null && FUtil.Valid(FApp.World.Music))
			FApp.SoundManager.PlayMusic(FApp.World.Music);
		else
			FApp.SoundManager.PlayMusic("AmbientTheme");
		
		return true;
	}
	
	protected void HandleMainMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		bool isFirstRound = false;
		if (FApp.World != null)
			isFirstRound = FApp.World.OnFirstRound;
		
		// The life-loss warning is the default text; the plain text is used when the world is not
		// a campaign level, the level needs no life, or the player is still on the first round.
		string desc = FLoc.GetString("QuitGameDescriptionLifeLoss");
		
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(FApp.World.Name);
		if (campaignLevel == null || !campaignLevel.RequiresLife || isFirstRound)
			desc = FLoc.GetString("QuitGameDescription");
		
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("QuitGameTitle"),
			desc,
			FLoc.GetString("YesButton"),
			() => { ConfirmMainMenu(-1); 
			// After ConfirmMainMenu, the Yes callback also calls DidBecomeActive(null) on the
			// manager's singleton instance.
			Yodo1SnsManager.Instance.DidBecomeActive(null);},
			FLoc.GetString("NoButton"),
			null,
			FPageOkDialog.Styles.Normal,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}
	
	/// <summary>
	/// Records the game as quit, pushes the meta map focused on the current level, then slides the
	/// pause dialog out and switches to the ambient music.
	/// </summary>
	protected void ConfirmMainMenu(int foo)
	{
		if (FApp.World != null)
			FApp.World.RegisterGame(FWorld.OverStates.Quit);
		
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if (FApp.World != null) FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
		
		TransitionOut(mDialog, mFade);
		
		FApp.SoundManager.PlayMusic("AmbientTheme");
	}
	
	protected void HandleRestartButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		bool isFirstRound = false;
		if (FApp.World != null)
			isFirstRound = FApp.World.OnFirstRound;
		
		string desc = FLoc.GetString("RestartGameDescriptionLifeLoss");
		
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(FApp.World.Name);
		if (campaignLevel == null || !campaignLevel.RequiresLife || isFirstRound)
			desc = FLoc.GetString("RestartGameDescription");
		
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("RestartGameTitle"),
			desc,
			FLoc.GetString("YesButton"),
			() => { ConfirmRestart(-1); Yodo1SnsManager.Instance.DidBecomeActive(null);},
			FLoc.GetString("NoButton"),
			null,
			FPageOkDialog.Styles.Normal,
			TransitionStyles.Right,
			FPageOkDialog.AndroidBackButtonType.Button1
		);
	}
	
	/// <summary>
	/// For a campaign level that needs a life, a failed UseLife(true) opens the out-of-lives dialog
	/// and returns early, leaving the world and this dialog in place.
	/// </summary>
	protected void ConfirmRestart(int foo)
	{
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(FApp.World.Name);
		if (campaignLevel != null && campaignLevel.RequiresLife && !FApp.PlayerData.UseLife(true))
		{
			FApp.HUD.ShowGetLives(FPageGetLives.DialogType.OutofLives, true);
			return;
		}
		
		// The current world is recorded as quit and destroyed before the level named by
		// FApp.LastLevelName is loaded again.
		if (FApp.World != null)
		{
			FApp.World.RegisterGame(FWorld.OverStates.Quit);
			FApp.DestroyWorld();
		}
		
		FApp.HUD.LoadLevel(FApp.LastLevelName);
		
		TransitionOut(mDialog, mFade);
		
		// The music fades out over 0.2 seconds rather than switching tracks, because a new level
		// is being loaded.
		FApp.SoundManager.FadeOutMusic(0.2f);
	}
	
	protected void HandleOptionButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// The options page is pushed on top while the pause dialog stays open, and the manager's
		// DidBecomeActive(null) is then called.
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
		Yodo1SnsManager.Instance.DidBecomeActive(null);
	}
}
