using System;
using UnityEngine;

/// <summary>
/// A page that asks the user to rate the app.
/// </summary>
public class FPageRateApp : FUIPage
{
    // The main dialog.
    protected FNode mDialog;
    
    // The Title label.
    protected FLabel mTitleLabel;
    
    // The Rate button.
    protected FUIButton mYesButton;
    
    // The RateNever button.
    protected FUIButton mNeverButton;
    
    // The RateLater button.
    protected FUIButton mLaterButton;

    // The background sprite.
    protected string mBackgroundTexture = "DialogBG01.png";
    
    /// <summary>
    /// The Constructor.
    /// </summary>
    public FPageRateApp() : base("RateApp") {}
    
    /// <summary>
    /// Called when the page is closed and completely transitioned/removed.
    /// </summary>
    public event Action HandlePageClosed;
    
    /// <summary>
    /// When we initialize a page we'll do all of our on page creation 
    /// and show/hide building calls in here.  Called when the "Page" is added to the FTreeMgr.
    /// </summary>
    public override void Initialize()
    {
        // Darkening of lower pages is a default behavior, turn it on or off based on desired result.
        DarkenLowerPages = true;
		
		base.Initialize();
    
        FUICollider collider = new FUICollider("RateAppCollider", false);
        collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        collider.AddSimpleConstraintX(Futile.Screen.Width,  null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        collider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        AddChild(collider);
    
        // Create our dialog container.  The dialog is the actual object
        // that gets transitioned in/out.
        mDialog = new FNode("RateAppDialog");
        mDialog.AddSimpleConstraintX(490, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mDialog.AddSimpleConstraintY(620, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
		AddChild(mDialog);
    
        // The main background.
        FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1.0f);
        background.AddSimpleConstraintX(490, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        background.AddSimpleConstraintY(620, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        mDialog.AddChild(background);
    
        // Create the titleLabel.
        // The clip and wrap settings here will allow us to force large text to break across multiple lines
        mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("RateApp.Title"));
        mTitleLabel.PointSize = 36f;
        mTitleLabel.ClipAndWrap(true);
        mTitleLabel.ShrinkToFitContainer(true, 36f, 14f);
        mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
        mTitleLabel.AddSimpleConstraintX(430, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mTitleLabel.AddSimpleConstraintY(278, null, FNode.Sides.TOP, FNode.Sides.TOP, -27, FNode.ScaleControls.NONE);
        mDialog.AddChild(mTitleLabel);
    
        // Create the RateLater button.
        mLaterButton = new FUIButton("LaterButton");
        mLaterButton.SetBackground("ButtonConfirm.png");
        mLaterButton.SetText(FLoc.GetString("RateApp.RateLater"), "DimboBodyStroke", 48, float.MinValue);
        mLaterButton.HandleRelease += HandleLaterButton;
        mLaterButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35f, FNode.ScaleControls.NONE);
        mLaterButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35f, FNode.ScaleControls.NONE);
        mLaterButton.AddSimpleConstraintY(82, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 30, FNode.ScaleControls.NONE);
        mDialog.AddChild(mLaterButton);
    
        // Create the RateNever button.
        mNeverButton = new FUIButton("NeverButton");
        mNeverButton.SetBackground("ButtonConfirm.png");
        mNeverButton.SetText(FLoc.GetString("RateApp.RateNever"), "DimboBodyStroke", 48, float.MinValue);
        mNeverButton.HandleRelease += HandleNeverButton;
        mNeverButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35f, FNode.ScaleControls.NONE);
        mNeverButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35f, FNode.ScaleControls.NONE);
        mNeverButton.AddSimpleConstraintY(82, mLaterButton, FNode.Sides.TOP, FNode.Sides.BOTTOM, 15, FNode.ScaleControls.NONE);
        mDialog.AddChild(mNeverButton);
    
        // Create the Rate button.
        mYesButton = new FUIButton("YesButton");
        mYesButton.SetBackground("ButtonConfirm.png");
        mYesButton.SetText(FLoc.GetString("RateApp.RateYes"), "DimboBodyStroke", 48, float.MinValue);
        mYesButton.HandleRelease += HandleYesButton;
        mYesButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35f, FNode.ScaleControls.NONE);
        mYesButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35f, FNode.ScaleControls.NONE);
        mYesButton.AddSimpleConstraintY(82, mNeverButton, FNode.Sides.TOP, FNode.Sides.BOTTOM, 15, FNode.ScaleControls.NONE);
        mDialog.AddChild(mYesButton);
    
        TransitionStyle = FUIPage.TransitionStyles.Scale;
        
        HandleResize();		// Needed to setup scale
    }
    
    
    /// <summary>
    /// This function will call whenever the page is added back to the HUD.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        TransitionIn(mDialog);
    }

    
    /// <summary>
    /// Handle a tap on the RateYes button.
    /// </summary>
    /// <param name="button">
    /// The button that was tapped.
    /// <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// The touch that caused the press.
    /// <see cref="FTouch"/>
    /// </param>
    protected void HandleYesButton(FUIButton button, FTouch touch)
    {
        // Play the sound chosen for unit picker buttons.
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        // Transitionout and then close.
        TransitionOut(mDialog);

        // Forward to DLL
        FAdManager.UserRateYes();

        // Close event handler.
        CallHandlePageClosed();
    }
    

    /// <summary>
    /// Handle a tap on the RateNever button.
    /// </summary>
    /// <param name="button">
    /// The button that was tapped.
    /// <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// The touch that caused the press.
    /// <see cref="FTouch"/>
    /// </param>
    protected void HandleNeverButton(FUIButton button, FTouch touch)
    {
        // Play the sound chosen for unit picker buttons.
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        // Transitionout and then close.
        TransitionOut(mDialog);

        // Forward to DLL
        FAdManager.UserRateNever();

        // Close event handler.
        CallHandlePageClosed();
    }
    

    /// <summary>
    /// Handle a tap on the RateLater button.
    /// </summary>
    /// <param name="button">
    /// The button that was tapped.
    /// <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// The touch that caused the press.
    /// <see cref="FTouch"/>
    /// </param>
    protected void HandleLaterButton(FUIButton button, FTouch touch)
    {
        // Play the sound chosen for unit picker buttons.
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        // Transitionout and then close.
        TransitionOut(mDialog);

        // Forward to DLL
        FAdManager.UserRateDeclined();

        // Close event handler.
        CallHandlePageClosed();
    }


    /// <summary>
    /// When the player presses the android back button, do stuff here. Return false to cancel the back button situation.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        // Transitionout and then close.
        TransitionOut(mDialog);
        
        // Forward to DLL
        FAdManager.UserRateDeclined();

        // Close event handler.
        CallHandlePageClosed();

        return true;
    }
    

    /// <summary>
    /// A shortcut for the HandlePageClosed event handler.
    /// </summary>
    protected void CallHandlePageClosed()
    {
        if (HandlePageClosed != null)
        {
            HandlePageClosed();
            HandlePageClosed = null;
        }
    }
}
