/*
 * Builds and runs an options dialog. It has toggles for manual hints, hitpoint bars, music and
 * effect volume, plus buttons that open the About, Credits and rate-app pages, restore purchases
 * and log out of a social account. Layout creates each widget only on its first call and
 * re-applies constraints on every call, stacking the toggles and text buttons in a chain below the
 * title. Toggle handlers flip values on FApp.PlayerData or FApp.SoundManager and push the change
 * into live game objects. SyncSettings reads those same values back into the toggles when the page
 * is shown and whenever the active profile changes, and player data is saved once the slide-out
 * finishes.
 */
using System;
using P31RestKit;
using UnityEngine;

public class FPageOptions : FUIPage
{
    /// <summary>
    /// Horizontal offset from screen center shared by every toggle, so the toggles sit 160 to the
    /// right of center while ToggleButtonTextOffset places their labels on their left side.
    /// </summary>
    public static float ToggleButtonOffset = 160.0f;
    public static float ToggleButtonTextOffset = -20.0f;
    /// <summary>
    /// Vertical gap between stacked buttons; it is passed negated (-8) because each button is
    /// anchored downward from the bottom of the one above.
    /// </summary>
    public static float ButtonSpacing = 8.0f;

    public static Vector2 ToggleButtonSize = new Vector2(72, 72);
    public static Vector2 TextButtonSize = new Vector2( 400, 72 );
    public static Vector2 RateAppButtonSize = new Vector2( 200, 72 );
    /// <summary>
    /// Offset of the rate-app button from the dialog's left and bottom edges; the leaf accents and
    /// star sprite are positioned from this value and RateAppButtonSize, so changing either moves
    /// the whole group.
    /// </summary>
    public static Vector2 RateAppButtonOffset = new Vector2( 50, 20 );

    public static float TextSize = 36.0f;
    
    /// <summary>
    /// Collider sized to the whole screen, with width and height floored to whole pixels before
    /// SetSize.
    /// </summary>
    protected FUICollider mBackground;
    protected FMapLevelGridTiledSprite mTopPattern;
    protected FNode mDialog;
    protected FSprite mFade;
    protected FLabel mTitle;
    protected FLabel mVersionLabel;
    protected FUIButton mResetButton;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    protected FUIToggleButton mHintButton;
    protected FUIToggleButton mHPBarButton;
    protected FUIToggleButton mMusicVolumeButton;
    protected FUIToggleButton mFXVolumeButton;
    protected FUIButton mAboutButton;
    protected FUIButton mCreditsButton;
    protected FUIButton mDebugButton;
    protected FUIButton mRestorePurchasesButton;
    protected FUIButton mRateAppButton;
    protected FSprite mRateAppStars;
    protected FSprite mRateAppButtonLALeft;
    protected FSprite mRateAppButtonLARight;
    protected FGetLivesButton mFacebookButton;


    /// <summary>
    /// Only transition timing is set here; widgets are built later by Layout. The dialog eases in
    /// over 0.5s and out over 0.35s, and the fade runs slightly faster in both directions.
    /// </summary>
    public FPageOptions( string name )
        : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;
    }
    
    /// <summary>
    /// Initialize runs the first Layout, which creates every widget; HandleAddedToStage
    /// dereferences mVersionLabel, so Layout must have run before the page is shown.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        TransitionStyle = TransitionStyles.Right;
        Layout( LayoutStyles.FullscreenBottom );
    }
    
    
    /// <summary>
    /// Can be called repeatedly with different styles: the null checks mean each widget is built,
    /// and each HandleRelease handler subscribed, only once. Constraints and AddChild run again on
    /// every call.
    /// </summary>
    public override void Layout( LayoutStyles style )
    {
        base.Layout( style );
        
        if( mBackground == null )
        {
            mBackground = new FUICollider( "Options" );
        }
        
        mBackground.SetSize( Mathf.FloorToInt( Futile.Screen.Width ), Mathf.FloorToInt( Futile.Screen.Height ) );
        mBackground.AddSimpleConstraintX( Futile.Screen.Width );
        mBackground.AddSimpleConstraintY( Futile.Screen.Height );
        AddChild( mBackground );


        if( mDialog == null )
        {
            mDialog = new FNode( "DialogOptions" );
        }
        mDialog.AddSimpleConstraintX( Futile.Screen.Width );
        mDialog.AddSimpleConstraintY( Futile.Screen.Height );
        AddChild( mDialog );


        if( mDialogBackground == null )
        {
            mDialogBackground = new FSlicedSprite( "DialogBG02.png" );
        }

        mDialogBackground.AddSimpleConstraintX( Futile.Screen.Width );
        mDialogBackground.AddSimpleConstraintY( Futile.Screen.Height );
        mDialog.AddChild( mDialogBackground );


        // Top Pattern        
        if( mTopPattern == null )
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex( Color, "FFFFFF4C"  );
            mTopPattern.Angle = 90.0f;
        }

        // Fits a whole number of tiles across the screen minus 20: for a width of 1024, the
        // measured width is 1004, wholeTiles is 4 (1004/216 = 4.65) and each tile stretches to
        // 251.
        float tileSize = 216.0f;
        float measuredWidth = Futile.Screen.Width - 20;
        int wholeTiles = (int) (measuredWidth / tileSize);
        tileSize = measuredWidth / wholeTiles;
        mTopPattern.ClearBackground();
        mTopPattern.SetBackground( "DialogPattern.png", 90.0f, tileSize, new Vector2( 1, wholeTiles ) );
        // The CenterX offset shifts the strip left by half its width and back by half a tile, so
        // with the numbers above it is -502 + 125.5 = -376.5.
        mTopPattern.AddSimpleConstraintX( measuredWidth, null, Sides.CenterX, Sides.CenterX, measuredWidth * -0.5f + tileSize * 0.5f );
        mTopPattern.AddSimpleConstraintY( 90.0f, null, Sides.Top, Sides.Top, -30 );
        mDialog.AddChild( mTopPattern );


        // Title
        if( mTitle == null )
        {
            mTitle = new FLabel( "DimboBodyStroke", FLoc.GetString( "Options" ) );
            mTitle.PointSize = 85.0f;
            mTitle.Color = Color.white; 
        }

        mTitle.AddSimpleConstraintX( 368.0f );
        mTitle.AddSimpleConstraintY( 72.0f, null, Sides.Top, Sides.Top, -30 );
        mDialog.AddChild( mTitle );



        // Exit Button
        if( mBackButton == null )
        {
            mBackButton = new FUIButton( "BackButton" );
            // Scales the back button's collider by 2 in both axes, beyond its 56-unit visual size.
            mBackButton.SetColliderSizeScale( 2.0f, 2.0f );
            mBackButton.SetBackground( "Close03.png" );
            mBackButton.HandleRelease += HandleBackButton;
        }
        
        // The back button is a 56-unit square anchored 24 in from the top-right corner of the
        // dialog background, so it follows the background rather than the screen.
        mBackButton.AddSimpleConstraintX( 56.0f, mDialogBackground, Sides.Right, Sides.Right, -24 );
        mBackButton.AddSimpleConstraintY( 56.0f, mDialogBackground, Sides.Top, Sides.Top, -24 ); 

        mDialog.AddChild( mBackButton );


        // yAdjust is the gap between the title's bottom and the first toggle; ShortLandscape
        // shrinks it from 80 to 20 so the stack fits the shorter layout. xAdjust is applied to
        // every button but stays zero.
        float xAdjust = 0.0f;
        float yAdjust = -80.0f;
        if (style == LayoutStyles.ShortLandscape)
        { 
            yAdjust = -20.0f;
        }
        
        // HINT BUTTON
        if( mHintButton == null )
        {
            mHintButton = new FUIToggleButton( "ToggleHPBars" );
            mHintButton.SetForeground( "ButtonOn.png" );
            mHintButton.SetForegroundUnchecked( "ButtonOff.png" );
            mHintButton.SetText( FLoc.GetString( "ManualHintOption" ), "DimboBodyStroke", TextSize, Sides.Left, ToggleButtonTextOffset );
            mHintButton.HandleRelease += HandleHintButton;
            // The check state is inverted: checked means automatic hints (ManualHints false).
            // SyncSettings uses the same inversion, so the two must change together.
            mHintButton.Checked = !FApp.PlayerData.ManualHints;
        }
  
        mHintButton.AddSimpleConstraintX( ToggleButtonSize.x, null, Sides.CenterX, Sides.CenterX, ToggleButtonOffset + xAdjust );
        // The first toggle hangs below the title and each later button hangs below the previous
        // one, so the order of these blocks is the visual order. Removing a button means
        // re-pointing the next button's Y reference.
        mHintButton.AddSimpleConstraintY( ToggleButtonSize.y, mTitle, Sides.Bottom, Sides.Top, yAdjust );
        mDialog.AddChild( mHintButton );

      
        // HP BAR BUTTON
        if( mHPBarButton == null )
        {
            mHPBarButton = new FUIToggleButton( "ToggleHPBars" );
            mHPBarButton.SetForeground( "ButtonOn.png" );
            mHPBarButton.SetForegroundUnchecked( "ButtonOff.png" );
            mHPBarButton.SetText( FLoc.GetString( "HitpointOption" ), "DimboBodyStroke", TextSize, Sides.Left, ToggleButtonTextOffset );
            mHPBarButton.HandleRelease += HandleToggleHPBarsButton;
            mHPBarButton.Checked = FApp.PlayerData.HitpointBarsAlwaysOn;
        }
  
        mHPBarButton.AddSimpleConstraintX( ToggleButtonSize.x, null, Sides.CenterX, Sides.CenterX, ToggleButtonOffset + xAdjust );
        mHPBarButton.AddSimpleConstraintY( ToggleButtonSize.y, mHintButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );
        mDialog.AddChild( mHPBarButton );


        
        // MUSIC VOLUME BUTTON
        if( mMusicVolumeButton == null )
        {
            mMusicVolumeButton = new FUIToggleButton( "MusicVolume" );
            mMusicVolumeButton.SetForeground( "ButtonOn.png" );
            mMusicVolumeButton.SetForegroundUnchecked( "ButtonOff.png" );
            mMusicVolumeButton.SetText( FLoc.GetString( "MusicVolume" ), "DimboBodyStroke", TextSize, Sides.Left, ToggleButtonTextOffset );
            mMusicVolumeButton.HandleRelease += HandleMusicVolumeButton;
            // Music is shown as on for any positive volume, matching the test
            // HandleMusicVolumeButton and SyncSettings use.
            mMusicVolumeButton.Checked = FApp.SoundManager.MusicVolume > 0;
        }
  
        mMusicVolumeButton.AddSimpleConstraintX( ToggleButtonSize.x, null, Sides.CenterX, Sides.CenterX, ToggleButtonOffset + xAdjust );
        mMusicVolumeButton.AddSimpleConstraintY( ToggleButtonSize.y, mHPBarButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );
        mDialog.AddChild( mMusicVolumeButton );



        // FX VOLUME BUTTON
        if( mFXVolumeButton == null )
        {
            mFXVolumeButton = new FUIToggleButton( "FXVolume" );
            mFXVolumeButton.SetForeground( "ButtonOn.png" );
            mFXVolumeButton.SetForegroundUnchecked( "ButtonOff.png" );
            mFXVolumeButton.SetText( FLoc.GetString( "FXVolume" ), "DimboBodyStroke", TextSize, Sides.Left, ToggleButtonTextOffset );
            mFXVolumeButton.HandleRelease += HandleFXVolumeButton;
            mFXVolumeButton.Checked = FApp.SoundManager.EffectVolume > 0;
        }
  
        mFXVolumeButton.AddSimpleConstraintX( ToggleButtonSize.x, null, Sides.CenterX, Sides.CenterX, ToggleButtonOffset + xAdjust );
        mFXVolumeButton.AddSimpleConstraintY( ToggleButtonSize.y, mMusicVolumeButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );
        mDialog.AddChild( mFXVolumeButton );
        
        
        // ABOUT BUTTON
        if( mAboutButton == null )
        {
            mAboutButton = new FUIButton( "About" );
            mAboutButton.SetBackground( "ButtonConfirm.png" );
            mAboutButton.SetText( FLoc.GetString( "About" ), "DimboBodyStroke", TextSize, float.MinValue );
            mAboutButton.HandleRelease += HandleAboutButton;
        }
        
        // Text buttons are 400 wide, centered horizontally, and continue the same vertical chain
        // below the FX toggle.
        mAboutButton.AddSimpleConstraintX( TextButtonSize.x, null, Sides.CenterX, Sides.CenterX, xAdjust );
        mAboutButton.AddSimpleConstraintY( TextButtonSize.y, mFXVolumeButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );  
        mDialog.AddChild( mAboutButton );

        
        
        // CREDITS BUTTON
        if( mCreditsButton == null )
        {
            mCreditsButton = new FUIButton( "Credits" );
            mCreditsButton.SetBackground( "ButtonConfirm.png" );
            mCreditsButton.SetText( FLoc.GetString( "Credits" ), "DimboBodyStroke", TextSize, float.MinValue );
            mCreditsButton.HandleRelease += HandleCreditsButton;
        }
        
        mCreditsButton.AddSimpleConstraintX( TextButtonSize.x, null, Sides.CenterX, Sides.CenterX, xAdjust );
        mCreditsButton.AddSimpleConstraintY( TextButtonSize.y, mAboutButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );  
        mDialog.AddChild( mCreditsButton );

        
        // Restore Purchases BUTTON
        if( mRestorePurchasesButton == null )
        {
            mRestorePurchasesButton = new FUIButton( "Restore Purchases" );
            mRestorePurchasesButton.SetBackground( "ButtonConfirm.png" );
            mRestorePurchasesButton.SetText( FLoc.GetString( "RestorePurchases" ), "DimboBodyStroke", TextSize, float.MinValue );
            mRestorePurchasesButton.HandleRelease += HandleRestorePurchasesButton;
        }
        
        mRestorePurchasesButton.AddSimpleConstraintX( TextButtonSize.x, null, Sides.CenterX, Sides.CenterX, xAdjust );
        mRestorePurchasesButton.AddSimpleConstraintY( TextButtonSize.y, mCreditsButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );  
        mDialog.AddChild( mRestorePurchasesButton );
        
        
        // FACEBOOK LOGOUT BUTTON
        if( mFacebookButton == null )
        {
            mFacebookButton = new FGetLivesButton( "Facebook" );
            mFacebookButton.SetBackground( "ButtonConfirm.png" );
            // The icon depends on the language check, the same test that HandleFacebookButton and
            // UpdateFacebookButton branch on.
            mFacebookButton.AddIconAndLabel(Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png": "ButtonInternalFacebook.png", FLoc.GetString("FacebookLogout"), TextButtonSize.y - 20.0f, TextSize, 30.0f, TextButtonSize.y);
            mFacebookButton.HandleRelease += HandleFacebookButton;
        }
        
        // The Facebook button is constrained but not added here; UpdateFacebookButton adds or
        // removes it depending on login state, so it can be absent from mDialog.
        mFacebookButton.AddSimpleConstraintX( TextButtonSize.x, null, Sides.CenterX, Sides.CenterX, xAdjust );
        mFacebookButton.AddSimpleConstraintY( TextButtonSize.y, mRestorePurchasesButton, Sides.Bottom, Sides.Top, -1 * ButtonSpacing );  
        
        UpdateFacebookButton();
        


        // VERSION
        if( mVersionLabel == null )
        {
            // The version text is set again in HandleAddedToStage, so this first value is replaced
            // each time the page is shown.
            mVersionLabel = new FLabel( "DimboBody", FLoc.Format( "Version", FVersionInfo.GetVersionString() ) );
            mVersionLabel.PointSize = 24.0f;
            // The version color comes from the localization table's font colors, falling back to
            // the given hex color.
            mVersionLabel.Color = FLoc.GetFontColor( "PageOptions.Version", FUtil.FromHex( Color, "BD742A" ) );
            mVersionLabel.Justify( Sides.Right, Sides.CenterY );
        }
        
        mVersionLabel.AddSimpleConstraintX( 300, null, Sides.Right, Sides.Right, -16 );
        mVersionLabel.AddSimpleConstraintY( 48, null, Sides.Bottom, Sides.Bottom, 12 );
        mDialog.AddChild( mVersionLabel );

        // Rate the App pattern accent
        if( mRateAppButtonLALeft == null )
        {
            mRateAppButtonLALeft = new FSprite( "LeafAccent01.png" );
            mRateAppButtonLALeft.Rotation = -90.0f;
            // The left leaf is rotated -90 and mirrored on X, while the right leaf is rotated +90
            // unmirrored, making the pair symmetric around the button.
            mRateAppButtonLALeft.ScaleX = -1.0f;
        }
        
        // With the defaults, the leaves sit at x 45 and 255, just outside the 200-wide button
        // spanning 50 to 250. Their y of 20 + (72 - 64) * 0.5 = 24 centers the 64-unit sprites on
        // the 72-unit button.
        mRateAppButtonLALeft.AddSimpleConstraintX( 64.0f, null, Sides.Left, Sides.CenterX, RateAppButtonOffset.x - 5.0f );
        mRateAppButtonLALeft.AddSimpleConstraintY( 64.0f, null, Sides.Bottom, Sides.Bottom, RateAppButtonOffset.y + ((RateAppButtonSize.y - 64.0f) * 0.5f) );
        mDialog.AddChild( mRateAppButtonLALeft );
        
        if( mRateAppButtonLARight == null )
        {
            mRateAppButtonLARight = new FSprite( "LeafAccent01.png" );
            mRateAppButtonLARight.Rotation = 90.0f;
        }
        
        mRateAppButtonLARight.AddSimpleConstraintX( 64.0f, null, Sides.Left, Sides.CenterX, RateAppButtonOffset.x + RateAppButtonSize.x + 5.0f );
        mRateAppButtonLARight.AddSimpleConstraintY( 64.0f, null, Sides.Bottom, Sides.Bottom, RateAppButtonOffset.y + ((RateAppButtonSize.y - 64.0f) * 0.5f) );
        mDialog.AddChild( mRateAppButtonLARight );
        


        // RATE APP BUTTON
        if( mRateAppButton == null )
        {
            mRateAppButton = new FUIButton( "RateApp" );
            mRateAppButton.SetBackground( "ButtonConfirm.png" );
            mRateAppButton.SetText( FLoc.GetString( "RateApp.ShowDialogButtonText" ), "DimboBodyStroke", TextSize, float.MinValue );
            mRateAppButton.HandleRelease += HandleRateAppButton;
        }
        
        // Unlike the stacked buttons, the rate-app button is pinned to the dialog's bottom-left
        // rather than chained to another widget.
        mRateAppButton.AddSimpleConstraintX( RateAppButtonSize.x, null, Sides.Left, Sides.Left, RateAppButtonOffset.x );
        mRateAppButton.AddSimpleConstraintY( RateAppButtonSize.y, null, Sides.Bottom, Sides.Bottom, RateAppButtonOffset.y ); 
        mDialog.AddChild( mRateAppButton );
        

        // Rate the App Stars
        if( mRateAppStars == null )
        {
            mRateAppStars = new FSprite( "RateUs.png" );
        }
        
        // The star sprite is centered on the rate-app button horizontally and placed relative to
        // its vertical center, so it moves with that button.
        mRateAppStars.AddSimpleConstraintX( 128.0f, mRateAppButton, Sides.CenterX, Sides.CenterX, 0 );
        mRateAppStars.AddSimpleConstraintY( 64.0f, mRateAppButton, Sides.Top, Sides.CenterY, 10 );
        mDialog.AddChild( mRateAppStars );


        // Runs after every child is added and constrained, so all the constraints set above take
        // effect in one pass.
        ResizeChildren();
    }
    protected void ShowRateAppButton(bool show)
    {
    
    }
    /// <summary>
    /// Refreshes the version text and toggle states, starts the slide-in, then subscribes
    /// SyncSettings to profile changes so switching profiles while the page is open updates the
    /// toggles.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        mVersionLabel.Text = FLoc.Format( "Version", FVersionInfo.GetVersionString() );
        
        SyncSettings();
        TransitionIn( mDialog, mFade );

        FProfileManager.ActiveChanged += SyncSettings;
    }
    
    
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        
       // Balances the subscription made in HandleAddedToStage; without it, each showing of the
       // page would add another SyncSettings handler.
       FProfileManager.ActiveChanged -= SyncSettings;
    }
    
    
    protected void HandleHintButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        // Flips the stored preference. If a game page exists, its hint button is shown or hidden
        // at once rather than waiting for the next level.
        FApp.PlayerData.ManualHints = !FApp.PlayerData.ManualHints;
        if (FApp.HUD.PageGame != null)
        {
            FApp.HUD.PageGame.TurnOnHintButton(FApp.PlayerData.ManualHints);            
        }
    }
    
    protected void HandleToggleHPBarsButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        
        // The new value is applied to the live world straight away when one exists; otherwise it
        // only takes effect from stored player data.
        FApp.PlayerData.HitpointBarsAlwaysOn = !FApp.PlayerData.HitpointBarsAlwaysOn;

        if( FApp.World != null )
        {
            if( FApp.PlayerData.HitpointBarsAlwaysOn )
                FApp.World.TurnOnHitpointBars();
            else
                FApp.World.TurnOffHitpointBars();
        }
    }
    
    
    protected void HandleBackButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        // Only starts the slide-out; the save happens in OnCompleteTransitionOut when the tween
        // finishes.
        TransitionOut( mDialog, mFade );
    }
    
    
    /// <summary>
    /// Same close path as the back button but with no click sound; returns true.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog, mFade);
        return true;
    }    
    
    protected void HandleMusicVolumeButton( FUIButton button, FTouch touch )
    { 
        // Any positive volume goes to 0 and 0 goes to the default, so a custom level is not
        // restored. For example, music at 0.3 toggles to 0, then to DefaultMusicVolume.
        float targetVolume = FSoundManager.DefaultMusicVolume;
        if( FApp.SoundManager.MusicVolume > 0.0f )
            targetVolume = 0.0f;
        
        FApp.SoundManager.MusicVolume = targetVolume; 
        // Writes both the live sound manager and PlayerData so the saved value matches what is
        // playing; SyncSettings reads the sound manager's value back.
        FApp.PlayerData.MusicVolume = targetVolume;
        
        FApp.SoundManager.PlaySoundSet( "UIButton" );
    }

    protected void HandleFXVolumeButton( FUIButton button, FTouch touch )
    {
        // Same on/off rule as music: any positive effect volume goes to 0, and 0 goes to
        // DefaultEffectVolume.
        float targetVolume = FSoundManager.DefaultEffectVolume;
        if( FApp.SoundManager.EffectVolume > 0.0f )
            targetVolume = 0.0f;
        
        FApp.SoundManager.EffectVolume = targetVolume;
        FApp.PlayerData.EffectVolume = targetVolume;
        
        FApp.SoundManager.PlaySoundSet( "UIButton" );
    }

    
    protected void HandleAboutButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        FApp.HUD.PushPage( FApp.HUD.PageAbout );
    }
    
    protected void HandleCreditsButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        FApp.HUD.PushPage( FApp.HUD.PageCredits );
    }
    
    /// <summary>
    /// Plays the click and opens the leaderboard UI through FLeaderboardManager.
    /// </summary>
    protected void HandleLeaderboardsButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        FLeaderboardManager.ShowLeaderboardUI();
    }
    
    /// <summary>
    /// Plays the click and opens the achievements UI through FAchievementManager.
    /// </summary>
    protected void HandleAchievementsButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        FAchievementManager.ShowAchievementsUI();
    }
    
    protected void HandleDebugButton( FUIButton button, FTouch touch )
    {
    }


    protected void HandleRateAppButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        // Registers the close callback on the shared rate-app page before pushing it onto the HUD.
        FApp.HUD.PageRateApp.HandlePageClosed += HandleRateAppPageClosed;
        FApp.HUD.PushPage( FApp.HUD.PageRateApp );        
    }

    protected void HandleRateAppPageClosed()
    {
    }

    
    protected void HandleRestorePurchasesButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        // Starts a purchase restore with null for both arguments, so nothing on this page reacts
        // to the outcome.
        FIAPManager.RestorePurchases( null, null );
    }
    
    protected void HandleFacebookButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        // In the Chinese-language branch only the SinaWeibo session is checked, and logout runs
        // only if logged in, passing UpdateMainMenuButton to Logout. Otherwise a Facebook logout
        // is made only when a session exists.
        if(Yodo1Manager.IsLanguageChinese())
        {

            if(Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.SinaWeibo))
            {
                Yodo1SnsManager.Instance.Logout(Yodo1SDK.KRSNS.KRSNSType.SinaWeibo, UpdateMainMenuButton);
            }
        }
        else if ( FFacebook.IsLoggedIn() )
        {
            FFacebook.Logout();
        }
        // Re-evaluates visibility right after the logout call, so the button is removed once the
        // login check reports logged out.
        UpdateFacebookButton();
    }
    
    protected void UpdateMainMenuButton()
    {
        // Guards against a missing HUD or main menu page before asking the main menu to refresh
        // its own Facebook button.
        if (FApp.HUD != null && FApp.HUD.PageMainMenu != null)
        {
            FApp.HUD.PageMainMenu.UpdateFacebookButton(true);
        }
    }
    
    protected void UpdateFacebookButton()
    {
        // Shown only when the active network's session exists: SinaWeibo for Chinese, or Facebook
        // otherwise. FConfig.DisableFacebook is checked only in the non-Chinese branch.
        if ((Yodo1Manager.IsLanguageChinese() && Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.SinaWeibo)) ||
            (!Yodo1Manager.IsLanguageChinese() && FFacebook.IsLoggedIn() && !FConfig.DisableFacebook) )
        {
            mDialog.AddChild( mFacebookButton );
        }
        else
        {
            mDialog.RemoveChild( mFacebookButton );
        }
    }
    
    protected override void OnCompleteTransitionOut( AbstractGoTween tween )
    {
        // Saves before the base completion runs, so toggle changes made while the page was open
        // are persisted when it closes.
        FApp.PlayerData.Save();

        base.OnCompleteTransitionOut( tween );
    }


    /// <summary>
    /// Mirrors the initial Checked expressions in Layout and must stay in step with them. Each
    /// button is null-checked so calling this before Layout has built the toggles does nothing for
    /// the missing ones.
    /// </summary>
    public void SyncSettings()
    {
        if( mHintButton != null )
            mHintButton.Checked = !FApp.PlayerData.ManualHints;
        
        if( mHPBarButton != null )
            mHPBarButton.Checked = FApp.PlayerData.HitpointBarsAlwaysOn;
        
        if( mMusicVolumeButton != null )
            mMusicVolumeButton.Checked = FApp.SoundManager.MusicVolume > 0.0f;
        
        if( mFXVolumeButton != null )
            mFXVolumeButton.Checked = FApp.SoundManager.EffectVolume > 0.0f;
    }
}
