/*
 * Builds and runs the main menu page. Layout creates each sprite, label and button only when its
 * field is still null, then re-applies portrait or landscape constraints and re-parents
 * everything, so it can be called again after an orientation change or a Google Play login.
 * UpdateFacebookButton then stacks the wide buttons (continue, Google login, Facebook and seasonal
 * items), whose presence depends on login state and config flags. HandleAddedToStage and
 * HandleRemovedFromStage pair the level-unlock subscription and manage the randomly chosen
 * character, while the button handlers push other HUD pages or call platform services.
 */
using UnityEngine;

/// <summary>
/// First page the user sees on game start! :-D
/// </summary>
public class FPageMainMenu : FUIPage
{
	/// <summary>
	/// Largest point size for the wide icon-and-label buttons; it is passed to AddIconAndLabel and
	/// used as the cap in TextShrinkToFitContainer.
	/// </summary>
	protected float cButtonPtSize = 48.0f;
	/// <summary>
	/// Background collider to absorb events for everything behind me!
	/// </summary>
	protected FUICollider mBackgroundCollider;
	
	/// <summary>
	/// Dialog node for my content.
	/// </summary>
	protected FNode mDialog;
	
	/// <summary>
	/// My texture sliced spritey background! :)
	/// </summary>
	protected FSlicedSprite mBackground;

	/// <summary>
	/// Logo image thingus.
	/// </summary>
	protected FSprite mLogo;
	
	/// <summary>
	/// BXP logo.
	/// </summary>
	protected FSprite mBonusLogo;

	/// <summary>
	/// The left pattern.
	/// </summary>
	protected FMapLevelGridTiledSprite mLeftPattern;
	
	/// <summary>
	/// The right pattern.
	/// </summary>
	protected FMapLevelGridTiledSprite mRightPattern;

	/// <summary>
	/// The Continue leaf accent left.
	/// </summary>
	protected FSprite mContinueLALeft;

	/// <summary>
	/// The Continue leaf accent right.
	/// </summary>
	protected FSprite mContinueLARight;
	
	/// <summary>
	/// The campaign button.
	/// </summary>
	protected FUIButton mContinueButton;

	/// <summary>
	/// The hack level button.
	/// </summary>
	protected FUIButton mHackLevelButton;
	
	/// <summary>
	/// The select level button.
	/// </summary>
	protected FUIButton mLevelButton;

	/// <summary>
	/// The second select level button.
	/// </summary>
	protected FUIButton mLevelButton2;
	
	/// <summary>
	/// The Facebook leaf accent left.
	/// </summary>
	protected FSprite mFacebookLALeft;

	/// <summary>
	/// The Facebook leaf accent right.
	/// </summary>
	protected FSprite mFacebookLARight;

	/// <summary>
	/// The login to facebook button.
	/// </summary>
	protected FGetLivesButton mFacebookButton;

	/// <summary>
	/// The login to Google button.
	/// </summary>
	protected FGetLivesButton mGooglePlayButton;

	/// <summary>
	/// The new items button.
	/// </summary>
	protected FGetLivesButton mNewItemsButton;
	
	/// <summary>
	/// The options button.
	/// </summary>
	protected FUIButton mOptionsButton;
	
	/// <summary>
	/// The social button.
	/// </summary>
	protected FUIButton mSocialButton;

	/// <summary>
	/// The social button, for google play.
	/// </summary>
	protected FUIButton mSocialButton2;
	
	/// <summary>
	/// The news button.
	/// </summary>
	protected FUIButton mNewsButton;

	/// <summary>
	/// The news button badge background.
	/// </summary>
	protected FSlicedSprite mNewsButtonBadgeBackground;

	/// <summary>
	/// The news button badge label.
	/// </summary>
	protected FLabel mNewsButtonBadgeLabel;
	
	/// <summary>
	/// Controller icon drawn above the achievements button, added only when Google Play is
	/// authenticated at layout time.
	/// </summary>
	protected FSprite mGooglePlayIcon;

	/// <summary>
	/// This is a text string that will indicate the current profile our player is using,
	/// because it will be a constant source of confusion for the development team :11:
	/// </summary>
	protected FLabel mProfileIndicator;
	
	/// <summary>
	/// The main menu character we are using.
	/// </summary>
	protected FNode mCharacter;
	
	/// <summary>
	/// The more games button.
	/// </summary>
	protected FUIButton mMoreGamesButton;

	/// <summary>
	/// The level we will play.
	/// </summary>
	protected int mLevelIndex = 0;
	
	/// <summary>
	/// Only used by main menu.
	/// </summary>
	protected static float cSquareButtonSize = 72.0f;
	
	/// <summary>
	/// Creates the main menu page.
	/// </summary>
	/// <param name="name">Name.</param>
	public FPageMainMenu(string name) : base(name)
	{
		
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	public override void Initialize ()
	{
		// Base setup runs first, before the transition times and layout below are applied on top
		// of it.
		base.Initialize ();
		
		// The dialog takes half as long to slide in as to slide out.
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.5f;
		
		// Layout runs once here, in portrait, so every widget exists before the page is first
		// shown. The ActiveChanged subscription below comes after this call.
		FullScreen = true;
		Layout(LayoutStyles.Portrait);

		// Listens to the active profile changing!
		FProfileManager.ActiveChanged += this.ActiveProfileChanged;
	}
	
	/// <summary>
	/// Create page contents.
	/// </summary>
	public override void Layout (LayoutStyles style)
	{
		// Every widget below is created only while its field is null, so repeated calls reuse the
		// same nodes and only redo constraints and parenting.
		base.Layout (style);
		
		/// Create background collider.
		if (mBackgroundCollider == null) {
			// The collider goes straight on the page rather than in mDialog, so it is not part of
			// the node that TransitionIn and TransitionOut animate.
			mBackgroundCollider = new FUICollider("MainMenu", false);
		}
		// Sizes are floored to whole units, so a screen width of 1136.5 gives a collider 1136
		// wide.
		mBackgroundCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center);
		mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle);
		AddChild(mBackgroundCollider);
		
		/// Create dialog node.
		if (mDialog == null) {
			mDialog = new FNode("MainMenu");
		}
		// The dialog is centred and given full-screen size; all visible content hangs from it, so
		// transitions move the whole menu at once.
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle);
		AddChild(mDialog);
		
		/// Create background.
		if (mBackground == null) {
			
			mBackground = new FSlicedSprite("MainMenuBackground", "DialogBG01.png");
		}
		// Both axes are padded by 10% of the screen width. On a 640 x 1136 screen this gives 704 x
		// 1200, so the edges stay hidden beyond the screen.
		mBackground.AddSimpleConstraintX(Futile.Screen.Width + 0.1f * Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height + 0.1f * Futile.Screen.Width, null, FNode.Sides.Middle, FNode.Sides.Middle);
		mDialog.AddChild(mBackground);
		
		/// Create left and right background patterns to form a border.
		if (mLeftPattern == null) {
			
			// The left border strip is an 80-wide tiled column, tinted and drawn at 0.6 alpha, set
			// 8 in from the left edge.
			mLeftPattern = new FMapLevelGridTiledSprite();
			mLeftPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mLeftPattern.Angle = 0.0f;
			mLeftPattern.SetBackground("DialogPattern.png", 80.0f, 216.0f, new Vector2(1.0f, 7.0f));
			mLeftPattern.Alpha = 0.6f;
		}
		mLeftPattern.AddSimpleConstraintX(80.0f, null, FNode.Sides.Left, FNode.Sides.Left, 8.0f);
		// The left strip is shifted down by half the screen height and the right strip up by the
		// same amount. The right strip is also rotated 180 degrees.
		mLeftPattern.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, -Futile.Screen.Height / 2.0f);
		mDialog.AddChild(mLeftPattern);
		
		if (mRightPattern == null) {
			
			// The right strip mirrors the left one, with the same texture, tint and alpha, set 8
			// in from the right edge.
			mRightPattern = new FMapLevelGridTiledSprite();
			mRightPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mRightPattern.Angle = 180.0f;
			mRightPattern.SetBackground("DialogPattern.png", 80.0f, 216.0f, new Vector2(1.0f, 7.0f));
			mRightPattern.Alpha = 0.6f;
		}
		mRightPattern.AddSimpleConstraintX(80.0f, null, FNode.Sides.Right, FNode.Sides.Right, -8.0f);
		mRightPattern.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, Futile.Screen.Height / 2.0f);
		mDialog.AddChild(mRightPattern);

		
		/// Create logo.
		if (mLogo == null) {
			mLogo = new FSprite("Logo.png");

		}
		// In portrait the logo hangs 48 below the top edge; in landscape it sits 180 above the
		// vertical middle. It is 640 wide in both.
		if(style == LayoutStyles.Portrait)
		{
			// Screen width limited!
			mLogo.AddSimpleConstraintX(640, null, FNode.Sides.Center, FNode.Sides.Center);
			mLogo.AddSimpleConstraintY(290.0f, null, FNode.Sides.Top, FNode.Sides.Top, -48.0f);
		} else {
			// Screen width limited!
			mLogo.AddSimpleConstraintX(640, null, FNode.Sides.Center, FNode.Sides.Center);
			mLogo.AddSimpleConstraintY(290.0f, null, FNode.Sides.Middle, FNode.Sides.Middle,180.0f);
		}
		mDialog.AddChild(mLogo);
		
		/// Create profile indicator.
		if (mProfileIndicator == null) {
			
			// The label starts empty; ActiveProfileChanged fills it in or hides it.
			mProfileIndicator = new FLabel("DimboBody", string.Empty);
			mProfileIndicator.PointSize = 36.0f;
			mProfileIndicator.Color = Color.black;
		}
		// This is called on every Layout because ActiveProfileChanged does nothing while the label
		// is null. That makes this the first point where the text can match the active profile.
		ActiveProfileChanged();
		// The label is tied to the logo rather than the screen, so it follows the logo's
		// orientation-specific position.
		mProfileIndicator.AddSimpleConstraintX(256.0f, mLogo, FNode.Sides.Center, FNode.Sides.Center);
		mProfileIndicator.AddSimpleConstraintY(64.0f, mLogo, FNode.Sides.Top, FNode.Sides.Bottom);
		mDialog.AddChild(mProfileIndicator);
		
		/// Create bonus logo.
		if (mBonusLogo == null) {
				mBonusLogo = new FSprite("BXP_LOGO", "BXP_Logo.png");
		}
		// The bonus logo is pinned to the bottom-left corner, 35 in and 8 up.
		mBonusLogo.AddSimpleConstraintX(128.0f, null, FNode.Sides.Left, FNode.Sides.Left, 35.0f);
		mBonusLogo.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 8.0f);
		mDialog.AddChild(mBonusLogo);

		
		// isAndr is set true unconditionally just below. So the more-games button is always
		// created here and always placed after the news button near the end of Layout.
		bool isAndr = false;
		float socialButtonPosX = 0.0f;

		isAndr = true;
		
		if (isAndr == true) {
			// socialButtonPosX collects a horizontal shift for the options button, which anchors
			// the bottom icon row. Each added icon moves the row left by 36 + 4 = 40 with
			// cSquareButtonSize 72. With more-games and Google the shift is -80; with more-games
			// only it is -40 + 36 = -4.
			socialButtonPosX -= (cSquareButtonSize / 2.0f) + 4.0f;
			
			if (mMoreGamesButton == null) {
				
				mMoreGamesButton = new FUIButton("Yodo1GMG");
				mMoreGamesButton.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
				mMoreGamesButton.SetForeground("Yodo1ButtonGMG.png", 70.0f, 70.0f);
				mMoreGamesButton.HandleRelease += HandleMoreGamesButton;
			}
		}
		
		if (mOptionsButton == null) {
			
			mOptionsButton = new FUIButton("Options");
			mOptionsButton.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
			mOptionsButton.SetForeground("UIGear.png", 64.0f, 64.0f);
			mOptionsButton.HandleRelease += HandleOptionButton;
		}
		
		bool showGoogle = false;
		
		// This reflects authentication at the moment of layout only. OnGooglePlayAuthenticated
		// re-runs Layout so the achievements and leaderboard icons appear after a later login.
		if (FGooglePlayGames.IsAuthenticated) {
			showGoogle = true;
		}
		
		if (showGoogle == true) {
			
			socialButtonPosX -= (cSquareButtonSize / 2.0f) + 4.0f;
		} else {
			// Tweak spacing of bottom buttons.
			socialButtonPosX += (cSquareButtonSize / 2.0f);
		}

		if (style == LayoutStyles.Portrait) {

			// The extra height makes room for the controller icon drawn above the achievements
			// button. Portrait goes from 32 to 56 and landscape from 48 to 56.
			int startPos = 32;
			if (showGoogle == true) {
				startPos += 24;
			}

			// With Google and more-games in portrait, the horizontal offset is -44 + (-80) = -124.
			mOptionsButton.AddSimpleConstraintX(cSquareButtonSize, null, FNode.Sides.Center, FNode.Sides.Right, -44.0f + socialButtonPosX);
			mOptionsButton.AddSimpleConstraintY(cSquareButtonSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startPos);

		} else {

			int startPos = 48;
			if(showGoogle == true)
			{
				// Extra up space since Google Play option added.
				startPos += 8;
			}

			mOptionsButton.AddSimpleConstraintX(cSquareButtonSize, null, FNode.Sides.Right, FNode.Sides.Right, -340.0f + socialButtonPosX);
			mOptionsButton.AddSimpleConstraintY(cSquareButtonSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startPos);
		}

		if (mSocialButton == null) {
			
			mSocialButton = new FUIButton("Achievements");
			mSocialButton.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
			mSocialButton.SetForeground("UITrophy.png", 64.0f, 64.0f);
			mSocialButton.SetText(string.Empty);
			mSocialButton.HandleRelease += HandleSocialButton;
			
		}
		// Icons are chained left to right, each 8 units from the previous one and bottom-aligned
		// with it. lastButton tracks the current end of the chain so the news button attaches
		// after it.
		mSocialButton.AddSimpleConstraintX(cSquareButtonSize, mOptionsButton, FNode.Sides.Right, FNode.Sides.Left, 8.0f);
		mSocialButton.AddSimpleConstraintY(cSquareButtonSize, mOptionsButton, FNode.Sides.Bottom, FNode.Sides.Bottom);
		FUIButton lastButton = mSocialButton;
		// The achievements button is added to the page itself and removed again at once when
		// Google is not authenticated. In that case the chain falls back to starting at the
		// options button.
		AddChild(mSocialButton);
		
		if(showGoogle == false)
		{
			lastButton = mOptionsButton;
			RemoveChild(mSocialButton);
		} 

		// The leaderboard button and controller icon are created in every case but only placed and
		// added when authenticated.
		if (mSocialButton2 == null) {
			mSocialButton2 = new FUIButton("Leaderboards");
			mSocialButton2.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
			mSocialButton2.SetForeground("UILeaderBoards.png", 64.0f, 64.0f);
			mSocialButton2.SetText(string.Empty);
			mSocialButton2.HandleRelease += HandleSocialButton2;
		}
		
		if (mGooglePlayIcon == null) {
			mGooglePlayIcon = new FSprite("gplus_game_comtroller.png");
		}
		
		if(FGooglePlayGames.IsAuthenticated == true)
		{
			mSocialButton2.AddSimpleConstraintX(cSquareButtonSize, mSocialButton, FNode.Sides.Right, FNode.Sides.Left, 8.0f);
			mSocialButton2.AddSimpleConstraintY(cSquareButtonSize, mSocialButton, FNode.Sides.Bottom, FNode.Sides.Bottom);
			mDialog.AddChild(mSocialButton2);
			lastButton = mSocialButton2;
			
			// The icon is shifted by -(int)(72 / 2) + 2 = -34 and raised 8 above the achievements
			// button.
			mGooglePlayIcon.AddSimpleConstraintX(cSquareButtonSize, mSocialButton, FNode.Sides.Right, FNode.Sides.Left, -(int)(cSquareButtonSize / 2.0f) + 2);
			mGooglePlayIcon.AddSimpleConstraintY(cSquareButtonSize, mSocialButton, FNode.Sides.Bottom, FNode.Sides.Top, 8.0f);
			mDialog.AddChild(mGooglePlayIcon);
		}

		if (mNewsButton == null) {
			
			mNewsButton = new FUIButton("News");
			mNewsButton.SetBackground("ButtonConfirm.png", 96.0f, 96.0f);
			mNewsButton.SetForeground("UINews.png", 64.0f, 64.0f);
			mNewsButton.HandleRelease += HandleNewsButton;
		}
		// The news button follows the options button without Google, or the leaderboard button
		// with it.
		mNewsButton.AddSimpleConstraintX(cSquareButtonSize, lastButton, FNode.Sides.Right, FNode.Sides.Left, 8.0f);
		mNewsButton.AddSimpleConstraintY(cSquareButtonSize, lastButton, FNode.Sides.Bottom, FNode.Sides.Bottom);
		
		if (mNewsButtonBadgeBackground == null) {
			
			mNewsButtonBadgeBackground = new FSlicedSprite("BadgeBackground", "ButtonInternal.png");
			mNewsButtonBadgeBackground.Color = FUtil.FromHex(Color, "C61C32");
		}
		// The badge is a 36-unit square parented to the news button, so it moves with it. It is
		// pulled 7 units in from the button's upper-right quarter.
		mNewsButtonBadgeBackground.AddSimpleConstraintX(36.0f, mNewsButton, FNode.Sides.Right, FNode.Sides.Center, -7.0f);
		mNewsButtonBadgeBackground.AddSimpleConstraintY(36.0f, mNewsButton, FNode.Sides.Top, FNode.Sides.Middle, -7.0f);
		mNewsButton.AddChild(mNewsButtonBadgeBackground);
		
		if (mNewsButtonBadgeLabel == null) {
			
			// This initial text is replaced with the real unseen count in HandleAddedToStage,
			// which also sets the badge's visibility.
			mNewsButtonBadgeLabel = new FLabel("DimboBodyStroke", "9");
			mNewsButtonBadgeLabel.Color = Color.white;
			mNewsButtonBadgeLabel.PointSize = 32.0f;
			mNewsButtonBadgeLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
		}
		mNewsButtonBadgeLabel.AddSimpleConstraintX(36.0f, mNewsButtonBadgeBackground, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mNewsButtonBadgeLabel.AddSimpleConstraintY(36.0f, mNewsButtonBadgeBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		mNewsButton.AddChild(mNewsButtonBadgeLabel);
		
		// The Facebook button's icon and its spacing are chosen once, at creation, from the
		// language check. Chinese uses a different icon with offsets 80 and 60; all other
		// languages use 20 and 20. The label key is the same for both.
		if (mFacebookButton == null) {
			
			mFacebookButton = new FGetLivesButton("Facebook");
			mFacebookButton.SetBackground("ButtonConfirm.png");
				
				float positionIconOffset = 20.0f;
				float positionTextOffset = 20.0f;
			if(Yodo1Manager.IsLanguageChinese()){
				positionIconOffset = 80;
				positionTextOffset = 60;
			}
							
				mFacebookButton.AddIconAndLabel(Yodo1Manager.IsLanguageChinese()?"Yodo1ButtonSina.png":"ButtonInternalFacebook.png", FLoc.GetString("FacebookLogin"), 70.0f, cButtonPtSize,positionIconOffset,positionTextOffset);
				mFacebookButton.JustifyText(FNode.Sides.Left, FNode.Sides.Middle);
				mFacebookButton.HandleRelease += HandleFacebookButton;
		}
		
		if (mFacebookLALeft == null) {
			mFacebookLALeft = new FSprite("LeafAccent01.png");
			mFacebookLALeft.Rotation = -90.0f;
			// Get rid of strange pixel plumbness that sneaks in when we use the
			// Filters on native android application.
			mFacebookLALeft.ScaleX = -1.0f;
		}
		if (mFacebookLARight == null) {
			mFacebookLARight = new FSprite("LeafAccent01.png");
			mFacebookLARight.Rotation = 90.0f;
		}
		// The leaves and button are always added here. UpdateFacebookButton, called further down,
		// removes them again when login is already done or Facebook is disabled.
		mDialog.AddChild(mFacebookLALeft);
		mDialog.AddChild(mFacebookLARight);
		mDialog.AddChild(mFacebookButton);
		
		if (mGooglePlayButton == null) {
			
			// The Google login button is created but not parented here; UpdateFacebookButton adds
			// it only while Google is not authenticated.
			mGooglePlayButton = new FGetLivesButton("GoogleLogin");
			mGooglePlayButton.SetBackground("ButtonConfirm.png");
			mGooglePlayButton.AddIconAndLabel("gplus_btn_red.png",FLoc.GetString("FacebookLogin"), 70.0f, cButtonPtSize, 20.0f, 20.0f);
			mGooglePlayButton.JustifyText(FNode.Sides.Left, FNode.Sides.Middle);
			mGooglePlayButton.HandleRelease += HandleGooglePlayButton;
		}
				
		if (mNewItemsButton == null) {
			
			mNewItemsButton = new FGetLivesButton("NewItems");
			mNewItemsButton.SetBackground("ButtonConfirm.png");

			// Christmas
			if (FConfig.ShowXmasItems) {
				
				mNewItemsButton.AddIconAndLabel("IceIcon.png", FLoc.GetString("UpgradePageTab1Title"), 128.0f, cButtonPtSize, -60, 20);
			}
			// Halloween
			else if (FConfig.ShowHalloweenItems) {
				
				mNewItemsButton.AddIconAndLabel("PumpkinIcon.png", FLoc.GetString("HalloweenItems"), 128.0f, cButtonPtSize, -60, 20);
			}
			// Sports Mode
			else {
				
				mNewItemsButton.AddIconAndLabel("SportsIcon.png", FLoc.GetString("UpgradePageTab1Title"), 128.0f, cButtonPtSize, -60, 20);
			}
			mNewItemsButton.JustifyText(FNode.Sides.Left, FNode.Sides.Middle);
			mNewItemsButton.HandleRelease += HandleNewItemsButton;
		}
		// Always added here. UpdateFacebookButton removes it when none of the three seasonal flags
		// is set.
		mDialog.AddChild(mNewItemsButton);
		
		if (mContinueButton == null) {
			mContinueButton = new FUIButton("Campaign");
			mContinueButton.SetBackground("ButtonConfirm.png");
			// This sets the initial Play or Continue label. Later level changes reach
			// UpdateCampaignButton through the LevelsUnlockedChangedEvent subscription made in
			// HandleAddedToStage.
			UpdateCampaignButton();

			mContinueButton.HandleRelease += HandleCampaignButton;
		}
		
		if (mContinueLALeft == null) {
			mContinueLALeft = new FSprite("LeafAccent01.png");
			mContinueLALeft.Rotation = -90.0f;
			// Get rid of strange pixel plumbness that sneaks in when we use the
			// Filters on native android application.
			mContinueLALeft.ScaleX = -1.0f;
		}
		if (mContinueLARight == null) {
			mContinueLARight = new FSprite("LeafAccent01.png");
			mContinueLARight.Rotation = 90.0f;
		}
		mDialog.AddChild(mContinueLALeft);
		mDialog.AddChild(mContinueLARight);
		mDialog.AddChild(mContinueButton);
		// Options and news join the dialog only after their chain constraints are set; the
		// achievements button is parented separately above.
		mDialog.AddChild(mOptionsButton);
		mDialog.AddChild(mNewsButton);

		// Passing false skips HandleResize, since Layout ends with ResizeChildren anyway.
		UpdateFacebookButton(false);
		
		if (isAndr == true) {
			// More-games extends the icon chain after news, centred vertically on the options
			// button.
			mMoreGamesButton.AddSimpleConstraintX(cSquareButtonSize, mNewsButton, FNode.Sides.Right, FNode.Sides.Left, 8.0f);
			mMoreGamesButton.AddSimpleConstraintY(cSquareButtonSize, mOptionsButton, FNode.Sides.Middle, FNode.Sides.Middle);
			mDialog.AddChild(mMoreGamesButton);
		}
		
		if (mCharacter == null) {
			
			// Randomly choose an item type to be our character.
			string cType = string.Empty;
			
			// The switch covers 0 through 12. Any value outside that range leaves cType empty and
			// depends on what GetDefaultType returns for an empty name.
			int r = FRandom.Generic.RangeIntExclusive(0,13);
			switch (r)
			{
			
				case 0:
					cType = "Chieftain";
				break;
		
				case 1:
					cType = "Warrior";
				break;
				
				case 2:
					cType = "Villager";
				break;
				
				case 3:
					cType = "Priest";
				break;
				
				case 4:
					cType = "Archer";
				break;
				
				case 5:
					cType = "Hunter";
				break;
				
				case 6:
					cType = "TRex";
				break;
				
				case 7:
					cType = "Dilo";
				break;
				
				case 8:
					cType = "Ptero";
				break;
				
				case 9:
					cType = "Sabertooth";
				break;
				
				case 10:
					cType = "Mammoth";
				break;
				
				case 11:
					cType = "Slinger";
				break;

                case 12:
                    cType = "Yeti";
                break;
			}
			
			// If no item type is found, mCharacter stays null and the menu shows no character. The
			// next Layout call tries again.
			FItemType itemType = FApp.ItemTypeManager.GetDefaultType(cType);
			if (itemType != null) {
				// The visual is built at the world's default tile size and then resized by the
				// constraints below.
				mCharacter = (FNode)itemType.CreateVisual(null,FWorld.cDefaultTileSize);
			}
		}
		if (mCharacter != null) {

			// Portrait shows a 260-unit character centred 35 above the middle. Landscape shows a
			// 300-unit one offset 96 and 72 from the bottom-left corner.
			if(style == LayoutStyles.Portrait)
			{
				mCharacter.AddSimpleConstraintX(260.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
				mCharacter.AddSimpleConstraintY(260.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 35.0f);
			}
			else {
				// Larger character, offset from the bottom left corner.
				mCharacter.AddSimpleConstraintX(300.0f, null, FNode.Sides.Left, FNode.Sides.Left, 96.0f);
				mCharacter.AddSimpleConstraintY(300.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 72.0f);
			}
			mDialog.AddChild(mCharacter);
		}
		
		// Applies all the constraints set above; nothing moves to its new place until this runs.
		ResizeChildren();
	}
	
	/// <summary>
	/// Check transitions, etc.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		// Base handling runs before the dialog transition and the subscriptions below.
		base.HandleAddedToStage ();
		
		// Refreshes the Play or Continue label from the current level in case it changed while the
		// page was hidden.
		UpdateButtonText();
		
		// The dialog slides in here. OnCompleteTransitionIn, overridden below, removes the pages
		// underneath and the game world once the slide-in finishes. The event subscription that
		// follows is undone in HandleRemovedFromStage, so repeated showings do not stack handlers.
		TransitionIn(mDialog);
		
		// Listen to campaign changing so we can update our button labels.
		FApp.PlayerData.LevelsUnlockedChangedEvent += UpdateCampaignButton;
		
		// Possible ad interstitial in the other direction...	
		FAdManager.PossiblyShowAd();	
		FApp.IddictionPromoHack();
		
		// Play menu theme.
		FApp.SoundManager.PlayMusic("MenuTheme", 1.0f, 0.25f, false, 1.0f);
		
		// Show badge if necessary.
		int unseenItemCount = 0;
		// The news manager reports how many items are newer than LastNewsItemSeen and whether the
		// news page must be forced open.
		bool shouldForce = false;
		FNewsManager.GetUnseenNewsItemData(FApp.PlayerData.LastNewsItemSeen, out unseenItemCount, out shouldForce);
		
		// Forcing pushes the news page and zeroes the count, so the badge is hidden. For example,
		// 3 unseen items with force set gives no badge.
		if (shouldForce) {
			FApp.HUD.PushPage(FApp.HUD.PageNews);
			unseenItemCount = 0;
		}
		
		// The badge label is assumed to exist whenever its background does, since Layout creates
		// both together.
		if (mNewsButtonBadgeBackground != null) {
			mNewsButtonBadgeBackground.Visible = unseenItemCount > 0;
			mNewsButtonBadgeLabel.Visible = unseenItemCount > 0;
		}
		
		if (unseenItemCount > 0 && mNewsButtonBadgeLabel != null) {
			// With 3 unseen items the badge reads "3"; with zero it keeps its old text but is
			// hidden above.
			mNewsButtonBadgeLabel.Text = unseenItemCount.ToString();
		}
		
		// Refresh restarts the character's idle animation for this showing.
		Refresh();
	}
	
	/// <summary>
	/// Check stuff.
	/// </summary>
	public override void HandleRemovedFromStage ()
	{
		// The unsubscription must mirror the += in HandleAddedToStage; otherwise the hidden page
		// would keep updating its button.
		base.HandleRemovedFromStage ();
		
		// Remove observers.
		FApp.PlayerData.LevelsUnlockedChangedEvent -= UpdateCampaignButton;
		
		// Special case character cleanup (heh)
		if (mCharacter != null) {
			
			// The character's actions are stopped, the node is returned to FVisualDefinition, and
			// the field is cleared. The next Layout call then picks and builds a fresh random
			// character, and Refresh skips it until then.
			mCharacter.StopAllActions(false);
			FVisualDefinition.ReleaseNode(mCharacter);
			mCharacter = null;
		}
	}
	
	/// <summary>
	/// Destroy world.
	/// </summary>
	override protected void OnCompleteTransitionIn(AbstractGoTween tween) 
	{
		// Once the menu fully covers the screen, the pages below it are dropped and any running
		// game world is destroyed. Starting a level pushes the game page underneath again.
		FApp.HUD.RemovePagesUnder(this);
		
		if (FApp.World != null) {
			
			FApp.DestroyWorld();
		}
	}

	/// <summary>
	/// Refresh the instance.
	/// </summary>
	public override void Refresh ()
	{
		base.Refresh();
		
		if (mCharacter != null) {
			// Only runs while a character exists. Each Refresh queues a new idle animation action
			// on it.
			mCharacter.AddAction(new FNodeActionPlayAnimType(AnimTypes.Idle, true, null, true, false));
		}
	}
	
	/// <summary>
	/// Call when we're authenticated on Google!
	/// </summary>
	public void OnGooglePlayAuthenticated()
	{
		// Clearing the field makes Layout build a new achievements button. Layout also reads
		// IsAuthenticated again, so it adds the leaderboard button and controller icon and
		// UpdateFacebookButton drops the Google login button.
		mSocialButton = null;
		Layout(this.LayoutStyle);
		
		// Layout already ends with ResizeChildren; this call applies the constraints once more
		// after the rebuild.
		ResizeChildren();
	}
	
	#region Button Handles
	/// <summary>
	/// Handles the play button.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="touch">Touch.</param>
	protected void HandlePlayButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Starts whichever level the level buttons have cycled mLevelIndex to.
		StartLevel(mLevelIndex);
	}
	
	protected void HandleFacebookButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Chinese-language players use the alternate social network. Its login callback calls
		// UpdateFacebookButton again, so the button can be hidden once login finishes. Everyone
		// else goes through the Facebook login.
		if (Yodo1Manager.IsLanguageChinese()) {
			if (!Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.Sina)) {
				Yodo1SnsManager.Instance.Login(Yodo1SDK.KRSNS.KRSNSType.Sina, () => UpdateFacebookButton(), null);
			}
		}else if (!FFacebook.IsLoggedIn()) {
			FFacebook.Login(false);
		}

		// Runs straight after the login request, so it reflects the login state at the moment of
		// the tap.
		UpdateFacebookButton();
	}
	
	protected void HandleGooglePlayButton(FUIButton button, FTouch touch)
	{
		FGooglePlayGames.Login();
	}
	
	protected void HandleNewItemsButton(FUIButton button, FTouch touch)
	{
		// u stays null when the chieftain category is missing. Halloween is checked before
		// Christmas here, and gender picks the male or female head item.
		FUpgrade u = null;
		// Halloween items.
		if (FConfig.ShowHalloweenItems) {
		
			FUpgradeCategory uc = FUpgradeManager.GetUpgradeCategory("ChieftainUpgrades");
			
			if (uc != null) {
				string gender = FCustomizationManager.GetCustomizationChoice(uc.ItemType, "Gender", true);
				
				if (gender == "Female") {
					u = FUpgradeManager.GetUpgrade("HeadFemalePumpkinHead");
				} else {
					u = FUpgradeManager.GetUpgrade("HeadMalePumpkinHead");
				}
			}
		}
		// Christmas items.
		else if (FConfig.ShowXmasItems) {
			
			FUpgradeCategory uc = FUpgradeManager.GetUpgradeCategory("ChieftainUpgrades");
			
			if (uc != null) {
				string gender = FCustomizationManager.GetCustomizationChoice(uc.ItemType, "Gender", true);
				
				if (gender == "Female") {
					u = FUpgradeManager.GetUpgrade("HeadFemaleXmasHat");
				} else {
					u = FUpgradeManager.GetUpgrade("HeadMaleXmasHat");
				}
			}
		}
		// New Sports Vanity Item (Foam Finger)
		else if (FConfig.ShowNewVanityItems) {
			
			u = FUpgradeManager.GetUpgrade("SportItemFoamFinger01");
		}
		// (There are no Vanity items)
		else {
			
			// With no seasonal flag the handler returns before playing a sound or opening any
			// page.
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The upgrades page is pushed before it is told which item to select. Popups are cleared
		// in between.
		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
		
		// Switch upgrade page over to items list and this item.
		ClearPopups(null, false);
		FApp.HUD.PageUpgrades.SetListAndTabForItem(u, true);
	}

	protected void HandleLevelButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Cycles forward with wrap-around. With 10 levels, index 9 goes to 10 and is reset to 0.
		mLevelIndex++;
		if (mLevelIndex >= FApp.CampaignManager.NumberLevels) {
			mLevelIndex = 0;
		}
		
		UpdateButtonText();
	}
	
	protected void HandleLevelButton2(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Cycles backward with wrap-around. With 10 levels, index 0 goes to -1 and becomes 9.
		mLevelIndex--;
		if (mLevelIndex < 0) {
			mLevelIndex = FApp.CampaignManager.NumberLevels - 1;
		}
		
		UpdateButtonText();
	}
	
	protected void HandleCampaignButton(FUIButton button, FTouch touch)
	{
		Yodo1SnsManager.Instance.DidBecomeActive(null);
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Opens the campaign map and asks it to check for episode requests and the starter pack.
		// It then centres the map on the player's current level. If FocusOnLevel returns false,
		// the map centres on the origin instead.
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

		FApp.HUD.PageMetaMap.CheckForEpisodeRequests = true;
		FApp.HUD.PageMetaMap.CheckForStarterPack = true;
		if (!FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel)))
		{
			FApp.HUD.PageMetaMap.FocusOnPosition(Vector2.zero);
		}
	}
	
	public void CheatIncrementCampaignLevel()
	{
		// The upper bound is inclusive. With 10 levels, current level 9 becomes 10, but 10 cannot
		// become 11. Progress is saved before the label is refreshed.
		int nextLevel = FApp.PlayerData.CurrentLevel + 1;
		if (nextLevel <= FApp.CampaignManager.NumberLevels) {
			
			FApp.PlayerData.CurrentLevel = nextLevel;
			FApp.PlayerData.Save();
			UpdateButtonText();
		}
	}
	
	protected void StartLevel(int levelID)
	{
		// FApp.StartLevel reports whether the level became active. Only then is the game page
		// pushed underneath this one and the menu slid out; a false result leaves the menu as it
		// is.
		bool isActive = FApp.StartLevel(levelID);

		if ((isActive == true)) {
			
			FApp.HUD.PushPageUnder(FApp.HUD.PageGame, this);
			TransitionOut(mDialog);
		}
	}
	
	protected void HandleOptionButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// The options page is pushed on top of this one; the menu stays in place beneath it.
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
	}
	
	protected void HandleSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FAchievementManager.ShowAchievementsUI();
	}
	
	protected void HandleSocialButton2(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FLeaderboardManager.ShowLeaderboardUI();
	}

	protected void HandleNewsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The badge is hidden as soon as the news page opens. HandleAddedToStage works out the
		// count again the next time the menu is shown.
		FApp.HUD.PushPage(FApp.HUD.PageNews);
		
		if (mNewsButtonBadgeBackground != null) {
			mNewsButtonBadgeBackground.Visible = false;
			mNewsButtonBadgeLabel.Visible = false;
		}
	}
	
	protected void HandleMoreGamesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FAdManager.ShowMoreGames();
	}
	#endregion
	
	/// <summary>
	/// Special exit game page only for main menu.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		// Yes quits the application and No has no callback. The last argument maps the Android
		// back key on the dialog to its first button.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ExitAppTitle"), FLoc.GetString("ExitAppDescription"), FLoc.GetString("YesButton"), () => Application.Quit(), FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
		
		// Returning true marks the back press as handled by this page.
		return true;
	}
	
	public void UpdateButtonText()
	{
		// Returns without effect until Layout has created the continue button.
		if (mContinueButton == null) {
			return;
		}
		FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelIndex);
		
		// The hack-level label is only set when both the level at mLevelIndex and the button
		// exist.
		if (level != null && mHackLevelButton != null) {
			mHackLevelButton.SetText(FLoc.Format("HackLevelButton", level.Name));
		}
		
		// Level 1 or lower reads Play; any higher level reads Continue.
		if (FApp.PlayerData.CurrentLevel > 1) {
			mContinueButton.SetText(FLoc.GetString("ContinueGameButton"));
		} else {
			mContinueButton.SetText(FLoc.GetString("PlayGameButton"));
		}
	}

	public void UpdateFacebookButton(bool doHandleResize = true)
	{
		// offset lifts the Google login and continue buttons above whatever sits on the bottom
		// row. It starts at 0 and becomes 16 when Google is authenticated. It becomes 106
		// (leafOffset) whenever the Facebook button or the seasonal button is shown, replacing the
		// 16.
		float offset = 0.0f;
		
		float leafOffset = 106.0f;
		
		bool doFacebook = false;
		bool doGoogle = false;
		
		if (FGooglePlayGames.IsAuthenticated) {
			offset += 16.0f;
		} else {
			doGoogle = true;
		}
		
		// Adding or removing here keeps the Google login button in step with authentication on
		// every call.
		if (doGoogle) {
			mDialog.AddChild(mGooglePlayButton);
		} else if (mGooglePlayButton != null) {
			mDialog.RemoveChild(mGooglePlayButton);
		}
		
		// The Facebook button and its leaves are hidden in two cases: Chinese language with the
		// alternate network logged in, or any other language with Facebook logged in or disabled
		// in config.
		if ((Yodo1Manager.IsLanguageChinese() && Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.Sina)) || (!Yodo1Manager.IsLanguageChinese() && (FFacebook.IsLoggedIn() || FConfig.DisableFacebook))) {
			mDialog.RemoveChild(mFacebookLALeft);
			mDialog.RemoveChild(mFacebookLARight);
			mDialog.RemoveChild(mFacebookButton);
		} else {
			doFacebook = true;
			mDialog.AddChild(mFacebookLALeft);
			mDialog.AddChild(mFacebookLARight);
			mDialog.AddChild(mFacebookButton);

			offset = leafOffset;
		}
		
		// startY is the bottom row of wide buttons and leafY = 138 + 16 = 154. When the Google
		// login is shown the continue button starts one row higher, at 138 + 96 + 8 = 242.
		// Example: not authenticated and Facebook shown gives offset 106, so Google sits at 244
		// and continue at 348.
		float startY = 138.0f;
		float leafY = startY +  8.0f + 8.0f;
		float currentButtonsWidth = 96.0f;
		float facebookWidth = 400.0f;
		float spaceBetweenButtons = 8.0f;
		float continueButtonWidth = 400.0f;
		float continueStartY = (doGoogle) ? startY + currentButtonsWidth + spaceBetweenButtons : startY;
		
		bool doSpecialEventItemsButton = (FConfig.ShowHalloweenItems || FConfig.ShowXmasItems || FConfig.ShowNewVanityItems);
		// With a seasonal item, the Facebook button narrows to 270 and loses its leaves so it can
		// share the bottom row with the items button. continueButtonWidth2 makes the items button
		// the same width: 270 beside Facebook, or 400 alone.
		if (doSpecialEventItemsButton) {
			
			if (doFacebook) {
				facebookWidth = 270.0f;
				mDialog.RemoveChild(mFacebookLALeft);
				mDialog.RemoveChild(mFacebookLARight);
			}
			
			offset = leafOffset;
			
			mDialog.AddChild(mNewItemsButton);
		} else {
			
			mDialog.RemoveChild(mNewItemsButton);
		}
		
		float continueButtonWidth2 = facebookWidth;
		float fButtonSpacing = 4.0f;
		
		// Landscape mirrors the portrait arrangement but measures from the right side of the
		// screen, shifted left by xOffset 300.
		if (LayoutStyle == LayoutStyles.Landscape) {

			float xOffset = 300.0f;
			
			if (doSpecialEventItemsButton) {
				// FACEBOOK BUTTON
				mFacebookButton.AddSimpleConstraintX(facebookWidth, null, FNode.Sides.Right, FNode.Sides.Center, facebookWidth * 0.5f + fButtonSpacing - xOffset);
				mFacebookButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				
				// NEW ITEMS BUTTON
				if (doFacebook) {
					// Facebook and items sit either side of the shared centre line: 270 / 2 + 4 =
					// 139 to the right and to the left, before the landscape shift.
					mNewItemsButton.AddSimpleConstraintX(continueButtonWidth2, null, FNode.Sides.Right, FNode.Sides.Center, -(facebookWidth * 0.5f) - fButtonSpacing - xOffset);
					mNewItemsButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);			
				} else {
					mNewItemsButton.AddSimpleConstraintX(continueButtonWidth2, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
					mNewItemsButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				}
				
				// FACEBOOK BUTTON - LEAF ACCENTS
				mFacebookLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, -(facebookWidth * 0.5f) - xOffset);
				mFacebookLALeft.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				mFacebookLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, (facebookWidth * 0.5f) - xOffset);
				mFacebookLARight.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				// GOOGLE PLAY LOGIN BUTTON
				if (doGoogle) {
					mGooglePlayButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
					mGooglePlayButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY + offset);
				}
				
				// CONTINUE
				mContinueButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
				mContinueButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, continueStartY + offset);
				
				// CONTINUE - LEAF ACCENTS
				mContinueLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, -200.0f - xOffset);
				mContinueLALeft.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
				
				mContinueLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, 200.0f - xOffset);
				mContinueLARight.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			} else {
				// FACEBOOK BUTTON
				mFacebookButton.AddSimpleConstraintX(facebookWidth, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
				mFacebookButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				
				// FACEBOOK BUTTON - LEAF ACCENTS
				mFacebookLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, -(facebookWidth * 0.5f) - xOffset);
				mFacebookLALeft.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				mFacebookLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, (facebookWidth * 0.5f) - xOffset);
				mFacebookLARight.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				// GOOGLE PLAY LOGIN BUTTON
				if (doGoogle) {
					mGooglePlayButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
					mGooglePlayButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY + offset);
				}
				
				// CONTINUE
				mContinueButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Right, FNode.Sides.Center, -xOffset);
				mContinueButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, continueStartY + offset);
				
				// CONTINUE - LEAF ACCENTS
				mContinueLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, -200.0f - xOffset);
				mContinueLALeft.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);

				mContinueLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Right, FNode.Sides.Center, 200.0f - xOffset);
				mContinueLARight.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			}
		} else {
			
			if (doSpecialEventItemsButton) {
				// FACEBOOK BUTTON
				mFacebookButton.AddSimpleConstraintX(facebookWidth, null, FNode.Sides.Center, FNode.Sides.Center, facebookWidth * 0.5f + fButtonSpacing);
				mFacebookButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				
				// NEW ITEMS BUTTON
				if (doFacebook) {
					mNewItemsButton.AddSimpleConstraintX(continueButtonWidth2, null, FNode.Sides.Center, FNode.Sides.Center, -(facebookWidth * 0.5f) - fButtonSpacing);
					mNewItemsButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);			
				} else {
					mNewItemsButton.AddSimpleConstraintX(continueButtonWidth2, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
					mNewItemsButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				}
				
				// FACEBOOK BUTTON - LEAF ACCENTS
				mFacebookLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, -(facebookWidth * 0.5f));
				mFacebookLALeft.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				mFacebookLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, facebookWidth * 0.5f);
				mFacebookLARight.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				// GOOGLE PLAY LOGIN BUTTON
				if (doGoogle) {
					mGooglePlayButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
					mGooglePlayButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY + offset);
				}
				
				// CONTINUE
				mContinueButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
				mContinueButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, continueStartY + offset);
				
				// CONTINUE - LEAF ACCENTS
				mContinueLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, -200.0f);
				mContinueLALeft.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
				
				mContinueLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, 200.0f);
				mContinueLARight.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			} else {
				// FACEBOOK BUTTON
				mFacebookButton.AddSimpleConstraintX(facebookWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
				mFacebookButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY);
				
				// FACEBOOK BUTTON - LEAF ACCENTS
				mFacebookLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, -(facebookWidth * 0.5f));
				mFacebookLALeft.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				mFacebookLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, facebookWidth * 0.5f);
				mFacebookLARight.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, leafY);
				
				// GOOGLE PLAY LOGIN BUTTON
				if (doGoogle) {
					mGooglePlayButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
					mGooglePlayButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, startY + offset);
				}
				
				// CONTINUE
				mContinueButton.AddSimpleConstraintX(continueButtonWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
				mContinueButton.AddSimpleConstraintY(96.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, continueStartY + offset);
				
				// CONTINUE - LEAF ACCENTS
				mContinueLALeft.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, -200.0f);
				mContinueLALeft.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
				
				mContinueLARight.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, 200.0f);
				mContinueLARight.AddSimpleConstraintY(64.0f, mContinueButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			}
		}
		
		// Ideally we would do this every time we hide or show a button... but I'm lazy.
		if (doHandleResize && !mHandlingResize) {
			HandleResize();
			
			mFacebookButton.TextShrinkToFitContainer(true, this.cButtonPtSize);			
			mNewItemsButton.TextShrinkToFitContainer(true, this.cButtonPtSize);
			mFacebookButton.RefreshButtonLabel();
			mNewItemsButton.RefreshButtonLabel();
		}
	}
	
	/// <summary>
	/// When we aren't logged in - make "continue" button say "Play".
	/// </summary>
	public void UpdateCampaignButton()
	{
		if (FApp.PlayerData.CurrentLevel > 1) {
			// The label uses the same level rule as UpdateButtonText, and also sets the font and
			// size explicitly.
			mContinueButton.SetText(FLoc.GetString("ContinueGameButton"), "DimboBodyStroke", 48.0f, float.MinValue);
		} else {
			mContinueButton.SetText(FLoc.GetString("PlayGameButton"), "DimboBodyStroke", 48.0f, float.MinValue);
		}
	}

	/// <summary>
	/// Shows the active profile name, unless the default profile is in use.
	/// </summary>
	public void ActiveProfileChanged()
	{
		// Does nothing until Layout has created the label; Layout calls this method again once it
		// has.
		if (mProfileIndicator != null) {
			
			FProfileManager.Profile profile = FProfileManager.ActiveProfile;
			// The default profile hides the indicator. Any other profile shows its name after a
			// fixed prefix.
			if (profile.IsDefault) {
				mProfileIndicator.Visible = false;
			} else {
				mProfileIndicator.Text = "Active profile: " + profile.Name;
				mProfileIndicator.Visible = true;
			}
		}
	}
}
