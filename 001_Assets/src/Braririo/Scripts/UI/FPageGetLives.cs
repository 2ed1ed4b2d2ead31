/*
 * Builds and runs a modal dialog offering the player ways to get more lives: buy them, ask
 * friends, raise the cap, or toggle life notifications. The constructor stores the dialog type and
 * calls Initialize, which sizes the dialog from the player's lives and the dialog type. It then
 * stacks each element below the previous one through a shared anchor variable. Each frame,
 * HandleUpdate refreshes the lives count and the countdown to the next life. Every button handler
 * plays the UI sound first; the OK button, the Android back button and both purchase callbacks
 * close the dialog with TransitionOut on the same dialog node.
 */
using System.Linq;
using System.Text;
using UnityEngine;


public class FPageGetLives : FUIPage {
	
	
	public enum DialogType {
		BuyLives,
		OutofLives,
	}

	/// <summary>
	/// Read by Initialize to choose the title, the optional description and the extra height, so it
	/// must be set before Initialize runs.
	/// </summary>
	protected DialogType mDialogType;
	
	protected FSprite mFade;

	protected FNode mDialog;
	protected FMapLevelGridTiledSprite mTopPattern;

	protected FSprite mLivesIcon;
	protected FLabel mLivesIconPlus;
	protected FLabel mLivesIconNum;
	
	protected FGetLivesButton mAskButton;
	protected FGetLivesButton mBuyButton;
	protected FGetLivesButton mMaxLivesButton;
		
	protected FUIButton mOKButton;
	
	protected FLabel mTitleLabel;
	protected FSprite mSpinner;
	protected FLabel mNextLifeTimerLabel;
	protected FUIToggleButton mNotifyButton;
	
	protected string mBackgroundTexture = "DialogBG01.png";
	
		
	public FPageGetLives(DialogType dialogType) : base("GetLives")
	{
		// Assigned before Initialize because the layout depends on it.
		mDialogType = dialogType;
		Initialize();
	}
	
	public static bool HaveIAPAvailableToBuy()
	{
		// Reports whether a max-lives pack can be found, using the same lookup that decides
		// whether Initialize adds the max-lives button.
		FIAPPack maxLivesPack = GetNextMaxLivesPack();
		return maxLivesPack != null;
	}
	
	
	// Helpers for loading IAP packs
	
	protected static FIAPPack GetNextMaxLivesPack()
	{
		return null;
	}

	public override void Initialize()
	{
		
		// Computed once here, so the layout does not change if lives refill while the dialog is
		// open. Only the timer text reacts to that, in UpdateNextLifeTimerText.
		bool atMaxLives = FApp.PlayerData.Lives >= FApp.PlayerData.MaximumLives;
		FIAPPack maxLivesPack = GetNextMaxLivesPack();
		bool showMaxLivesButton = maxLivesPack != null;
		
		
		//
		// Determine the size of the dialog
		//
		
		float dialogWidth = 620.0f;
		
		// base height that doesn't change based on contents
		float dialogHeight = 480.0f + 130.0f;
		
		// Worked heights: the base is 480 + 130 = 610. OutofLives adds 32 for 642. With a
		// max-lives pack and lives below the maximum, another 120 gives 762.
		if (!atMaxLives && showMaxLivesButton) dialogHeight += 120.0f;
		
		if (mDialogType == DialogType.OutofLives) dialogHeight += 32.0f;		// extra notification message
		
		
		//
		// Initialization
		//
		
		DarkenLowerPages = true;
		
		// DarkenLowerPages is set before base.Initialize so the base setup can see it.
		base.Initialize();
		
		// Collider prevents user from touching other elements using the screen
		FUICollider bgCollider = new FUICollider("GetLivesCollider", false);
		// Sized to the whole screen so touches outside the dialog land on the collider and not on
		// the pages beneath.
		bgCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		bgCollider.AddSimpleConstraintX(
			Futile.Screen.Width,
			null,
			FNode.Sides.Center,
			FNode.Sides.Center,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		bgCollider.AddSimpleConstraintY(
			Futile.Screen.Height,
			null,
			FNode.Sides.Middle,
			FNode.Sides.Middle,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		AddChild(bgCollider);
		

		
		//
		// Node for all the dialog contents, in case we want to do a transition style like scaling that affects
		//  a set of elements
		//
		mDialog = new FNode("GetLivesDialog");
		mDialog.AddSimpleConstraintX(
			dialogWidth,
			null,
			FNode.Sides.Center,
			FNode.Sides.Center,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		mDialog.AddSimpleConstraintY(
			dialogHeight,
			null,
			FNode.Sides.Middle,
			FNode.Sides.Middle,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		AddChild(mDialog);
		
		FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1);
		background.AddSimpleConstraintX(
			dialogWidth,
			null,
			FNode.Sides.Center,
			FNode.Sides.Center,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		background.AddSimpleConstraintY(
			dialogHeight,
			null,
			FNode.Sides.Middle,
			FNode.Sides.Middle,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		mDialog.AddChild(background);
		
			
		//
		// Add the top pattern of map flowers and stuff
		//
		if (mTopPattern == null) {
			
			// Created only when missing, so a later Initialize reuses the same sprite and just
			// replaces its background below.
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mTopPattern.Angle = 90.0f;
		}
		
		
		// shrink a bit so we don't touch the edges of the dialog
		// (had to hand-tweak the sizes to look good with borders like this)
		float tileSize = 216.0f;
		float totalWidth = dialogWidth - 20.0f;
		// Worked example: totalWidth = 620 - 20 = 600, so numTiles = (int)(600 / 216) = 2, and
		// tileSize is stretched to 600 / 2 = 300 so the tiles fill the width exactly. totalWidth
		// must stay at least 216 or numTiles becomes zero.
		int numTiles = (int)(totalWidth / tileSize);
		tileSize = totalWidth / numTiles;
		
		mTopPattern.ClearBackground();	// in case we had an existing pattern tecture
		mTopPattern.SetBackground("DialogPattern.png", 65.0f, tileSize, new Vector2(1.0f, numTiles));
		// With the numbers above, the X offset is 600 * -0.5 + 300 * 0.5 = -150.
		mTopPattern.AddSimpleConstraintX(
			totalWidth,
			null,
			FNode.Sides.Center,
			FNode.Sides.Center,
			totalWidth * -0.5f + tileSize * 0.5f,		// to center it out since we give the full width to the tiles not accounting for the excess from dividing
			FNode.ScaleControls.ScaleFromParent
		);
		mTopPattern.AddSimpleConstraintY(
			65.0f,
			null,
			FNode.Sides.Top,
			FNode.Sides.Top,
			-20.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		
		mDialog.AddChild(mTopPattern);
		
		
		// Title and subtitle text
		
		if (mDialogType == DialogType.BuyLives) {
			mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.BuyLivesTitle"));
		} else {
			mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.OutOfLivesTitle"));
		}
		
		mTitleLabel.PointSize = 52.0f;
		mTitleLabel.ClipAndWrap(true);
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
		mTitleLabel.AddConstraint(Sides.Left, mDialog, Sides.Left, 50.0f, FNode.ScaleControls.ScaleFromParent);
		mTitleLabel.AddConstraint(Sides.Right, mDialog, Sides.Right, -50.0f, FNode.ScaleControls.ScaleFromParent);
		mTitleLabel.AddSimpleConstraintY(65.0f, null, Sides.Top, Sides.Top, -15.0f, FNode.ScaleControls.ScaleFromParent);
		mDialog.AddChild(mTitleLabel);
		
		// Anchor for vertical stacking: each later element is constrained below whatever this
		// currently points to, and is then stored here itself. The order is title, description
		// (OutofLives only), lives icon, notify toggle, buy button, ask button, max-lives button.
		FNode titleLabel = mTitleLabel;
		
		if (mDialogType == DialogType.OutofLives) {
			FLabel descriptionLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.OutOfLivesDesc"));
			descriptionLabel.PointSize = 36.0f;
			descriptionLabel.ClipAndWrap(true);
			descriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			descriptionLabel.AddConstraint(Sides.Left, mDialog, Sides.Left, 25.0f, FNode.ScaleControls.ScaleFromParent);
			descriptionLabel.AddConstraint(Sides.Right, mDialog, Sides.Right, -25.0f, FNode.ScaleControls.ScaleFromParent);
			descriptionLabel.AddSimpleConstraintY(40.0f, mTitleLabel, Sides.Bottom, Sides.Top, 0.0f, FNode.ScaleControls.ScaleFromParent);
			mDialog.AddChild(descriptionLabel);
			titleLabel = descriptionLabel;
		}

		//
		// Lives Icon
		//
		
		mLivesIcon = new FSprite("IconCurrencyLife.png");
		// center it, or move to the side if we are also showing the next life timer
		if (!atMaxLives)
			mLivesIcon.AddSimpleConstraintX(
				130.0f,
				null,
				FNode.Sides.Center,
				FNode.Sides.Center,
				dialogWidth * -0.18f,
				FNode.ScaleControls.ScaleFromParent
			);
		else
			mLivesIcon.AddSimpleConstraintX(
				130.0f,
				null,
				FNode.Sides.Center,
				FNode.Sides.Center,
				0.0f,
				FNode.ScaleControls.ScaleFromParent
			);
		// Placed below the title, or below the description for OutofLives, because titleLabel was
		// reassigned above.
		mLivesIcon.AddSimpleConstraintY(
			130.0f,
			titleLabel,
			FNode.Sides.Bottom,
			FNode.Sides.Top,
			-5.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		mDialog.AddChild(mLivesIcon);
		
		// and attach a + and amount of lives that you will get
		mLivesIconPlus = new FLabel("DimboBodyStroke", FLoc.GetString("GetLives.PlusSign"));
		mLivesIconPlus.PointSize = 96.0f;
		mLivesIconPlus.AddSimpleConstraintX(50.0f, null, FNode.Sides.Left, FNode.Sides.Left, 5.0f, FNode.ScaleControls.ScaleFromParent);
		mLivesIconPlus.AddSimpleConstraintY(50.0f, null, FNode.Sides.Top, FNode.Sides.Top, -5.0f, FNode.ScaleControls.ScaleFromParent);
		mLivesIcon.AddChild(mLivesIconPlus);
		
		// Shows the player's current lives, not the number a purchase would add;
		// UpdateNextLifeTimerText rewrites it each frame while the timer label exists.
		mLivesIconNum = new FLabel("DimboBodyStroke", FLoc.Format("GetLives.NumLives", FApp.PlayerData.Lives));
		mLivesIconNum.PointSize = 56.0f;
		mLivesIconNum.AddSimpleConstraintX(50.0f, null, FNode.Sides.Right, FNode.Sides.Right, -10.0f, FNode.ScaleControls.ScaleFromParent);
		mLivesIconNum.AddSimpleConstraintY(50.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f, FNode.ScaleControls.ScaleFromParent);
		mLivesIcon.AddChild(mLivesIconNum);
		
		
		//
		// Next Life Timer
		//
		
		if (!atMaxLives) {
			
			float lifeTimerPointSize = 36.0f;
			mNextLifeTimerLabel = new FLabel(FHUD.DefaultBodyFont, string.Empty);
			mNextLifeTimerLabel.PointSize = lifeTimerPointSize;
			mNextLifeTimerLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			
			mNextLifeTimerLabel.JustificationX = Sides.Left;
			
			// The left edge follows the lives icon's right edge, which is why the icon is shifted
			// left by 620 * 0.18 = 111.6 when not at max lives.
			mNextLifeTimerLabel.AddConstraint(Sides.Left, mLivesIcon, Sides.Right, 25.0f, FNode.ScaleControls.ScaleFromParent);
			mNextLifeTimerLabel.AddConstraint(Sides.Right, mDialog, Sides.Right, -15.0f, FNode.ScaleControls.ScaleFromParent);
			mNextLifeTimerLabel.AddSimpleConstraintY(42.0f, mLivesIcon, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.ScaleFromParent);
		
			// Lets long localized countdown text shrink from 36 down to 14 points rather than
			// overflow the space between the icon and the dialog edge.
			mNextLifeTimerLabel.ShrinkToFitContainer(true, lifeTimerPointSize, 14.0f);
		
			mDialog.AddChild(mNextLifeTimerLabel);
			
			UpdateNextLifeTimerText();
		} else {
			// Null doubles as the flag telling UpdateNextLifeTimerText to do nothing.
			mNextLifeTimerLabel = null;
		}
		
		
		// bit shady but just pretend we really attached it to the lives icon in case we overlap
		titleLabel = mLivesIcon;
		
		
		//
		// Push notification toggle buttons
		//
		if (!atMaxLives)
		{
			mNotifyButton = new FUIToggleButton("NotifyButton");
			mNotifyButton.SetForeground("ButtonOn.png");
			mNotifyButton.SetForegroundUnchecked("ButtonOff.png");
			mNotifyButton.HandleRelease += HandleNotifyButton;
			// Starts from the stored preference; HandleNotifyButton keeps the two in step.
			mNotifyButton.Checked = FApp.PlayerData.NotifyLives;
											
				
			FLabel notifyLabel = new FLabel("NotifyText", "DimboBodyStroke", FLoc.GetString("GetLives.Notify"));
			notifyLabel.PointSize = 44.0f;
			notifyLabel.AddConstraint(FNode.Sides.Left, mNotifyButton, FNode.Sides.Right, 20.0f, FNode.ScaleControls.ScaleFromParent);
			notifyLabel.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35.0f, FNode.ScaleControls.ScaleFromParent);
			notifyLabel.AddConstraint(FNode.Sides.Top, mNotifyButton, FNode.Sides.Top, 0.0f, FNode.ScaleControls.ScaleFromParent);
			notifyLabel.AddConstraint(FNode.Sides.Bottom, mNotifyButton, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.ScaleFromParent);
			notifyLabel.Justify(FNode.Sides.Left, FNode.Sides.Middle);
			mDialog.AddChild(notifyLabel);
			
			// make sure it doesn't overlap and get clicks with timer
			mNotifyButton.AddSimpleConstraintX(
				72.0f,
				mNextLifeTimerLabel,
				FNode.Sides.Left,
				FNode.Sides.Left,
				-5.0f,
				FNode.ScaleControls.ScaleFromParent
			);
			// A positive offset of 30 pulls the toggle back up toward the icon instead of leaving
			// a gap below it.
			mNotifyButton.AddSimpleConstraintY(
				72.0f,
				titleLabel,
				FNode.Sides.Bottom,
				FNode.Sides.Top,
				30.0f,
				FNode.ScaleControls.ScaleFromParent
			);
			mDialog.AddChild(mNotifyButton);
			
			titleLabel = mNotifyButton;
			
			//
			// Buy more lives with IAP button
			//
			
			mBuyButton = new FGetLivesButton("Button0");
			mBuyButton.SetBackground("ButtonConfirm.png");
			mBuyButton.HandleRelease += HandleBuyButton;
			mBuyButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35.0f, FNode.ScaleControls.ScaleFromParent);
			mBuyButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35.0f, FNode.ScaleControls.ScaleFromParent);
			// Anchored below the notify toggle.
			mBuyButton.AddSimpleConstraintY(115.0f, titleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -20.0f, FNode.ScaleControls.ScaleFromParent);
			titleLabel = mBuyButton;
			mDialog.AddChild(mBuyButton);
			
			mBuyButton.AddIconAndLabel("IconCurrencyLife.png", FLoc.GetString("GetLives.IAP"));
			
			// add a gold symbol showing cost of it
			FSprite goldIcon = new FSprite("IconCurrencyGold.png");
			goldIcon.AddSimpleConstraintX(45.0f, null, Sides.Right, Sides.Right, 5.0f, FNode.ScaleControls.ScaleFromParent);
			goldIcon.AddSimpleConstraintY(45.0f, null, Sides.Bottom, Sides.Bottom, 0.0f, FNode.ScaleControls.ScaleFromParent);
			mBuyButton.Icon.AddChild(goldIcon);
		}
		
		// When Facebook is disabled, the ask button is skipped, and the max-lives button anchors
		// to the buy button, or to the lives icon at max lives.
		if (!FConfig.DisableFacebook) {
			//
			// Ask someone on facebook for more lives
			//
			
			mAskButton = new FGetLivesButton("Button0");
			mAskButton.SetBackground("ButtonConfirm.png");
			mAskButton.HandleRelease += HandleAskButton;
			mAskButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35.0f, FNode.ScaleControls.ScaleFromParent);
			mAskButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35.0f, FNode.ScaleControls.ScaleFromParent);
			// Stacks below the buy button when it exists, otherwise below the lives icon.
			mAskButton.AddSimpleConstraintY(115.0f, titleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -10.0f, FNode.ScaleControls.ScaleFromParent);
			titleLabel = mAskButton;
			mDialog.AddChild(mAskButton);
			
			// The icon choice matches the language test in HandleAskButton, which sends
			// Chinese-language players to the Sina login instead of Facebook.
			mAskButton.AddIconAndLabel(Yodo1Manager.IsLanguageChinese()?"Yodo1ButtonSina.png":"ButtonInternalFacebook.png", FLoc.GetString("GetLives.Facebook"));
		}
		
		//
		// Increase Max Lives with IAP button
		//
		if (showMaxLivesButton) {
			
			mMaxLivesButton = new FGetLivesButton("Button0");
			mMaxLivesButton.SetBackground("ButtonConfirm.png");
			mMaxLivesButton.HandleRelease += HandleMaxLivesButton;
			mMaxLivesButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35.0f, FNode.ScaleControls.ScaleFromParent);
			mMaxLivesButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35.0f, FNode.ScaleControls.ScaleFromParent);
			mMaxLivesButton.AddSimpleConstraintY(115.0f, titleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -10.0f, FNode.ScaleControls.ScaleFromParent);
			mDialog.AddChild(mMaxLivesButton);
			
			// maxLivesPack is non-null here because showMaxLivesButton was derived from it.
			mMaxLivesButton.AddIconAndLabel("IconCurrencyLife.png", FLoc.Format("GetLives.MaxLives", maxLivesPack.ItemCount));
			
			FLabel extraLives = new FLabel("DimboBodyStroke", FLoc.Format("GetLives.NumLives", maxLivesPack.ItemCount));
			extraLives.PointSize = 48.0f;
			extraLives.AddSimpleConstraintX(40.0f, null, Sides.Right, Sides.Right, 0.0f, FNode.ScaleControls.ScaleFromParent);
			extraLives.AddSimpleConstraintY(40.0f, null, Sides.Bottom, Sides.Bottom, 0.0f, FNode.ScaleControls.ScaleFromParent);
			mMaxLivesButton.Icon.AddChild(extraLives);
		}
		
		//
		// Ok button
		//
		
		mOKButton = new FUIButton("OKButton");
		mOKButton.SetBackground("ButtonConfirm.png");
		mOKButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 48.0f);
		mOKButton.HandleRelease += HandleCancelButton;
		mOKButton.AddSimpleConstraintX(
			164.0f,
			null,
			FNode.Sides.Center,
			FNode.Sides.Center,
			0.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		// Not tied to the titleLabel chain, so the OK button's position does not depend on which
		// optional buttons were added; the dialog height computed above leaves room for them.
		mOKButton.AddSimpleConstraintY(
			82.0f,
			null,
			FNode.Sides.Bottom,
			FNode.Sides.Middle,
			16.0f,
			FNode.ScaleControls.ScaleFromParent
		);
		mDialog.AddChild(mOKButton);

		//
		// Settings for this page
		//
		
		this.TransitionStyle = FUIPage.TransitionStyles.Scale;
		// Runs once all children and constraints have been added.
		HandleResize();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Plays the scale transition set in Initialize on the dialog node.
		TransitionIn(mDialog, mFade);
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		// Runs every frame so the countdown ticks while the page is shown.
		UpdateNextLifeTimerText();
	}
	
	protected void UpdateNextLifeTimerText()
	{
	
		// Does nothing when the dialog opened at max lives, because the label was never created.
		if( mNextLifeTimerLabel != null) {
			mLivesIconNum.Text = FLoc.Format("GetLives.NumLives", FApp.PlayerData.Lives);
			
			// Covers lives refilling to the maximum while the dialog is open.
			if( FApp.PlayerData.Lives >= FApp.PlayerData.MaximumLives) {
				mNextLifeTimerLabel.Text = FLoc.GetString("GetLives.AtMaxLives");
			} else {
				int seconds = FApp.PlayerData.SecondsToNextLife();
				int minutes = seconds / 60;
				// Worked example: 125 seconds gives minutes = 2 and seconds = 5.
				seconds %= 60;
				
				mNextLifeTimerLabel.Text = FLoc.Format("NextLifeInMinSec", minutes, seconds);
			}
		}
	}

	protected void HandleCancelButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog, mFade);
	}
	
	public override bool HandleAndroidBackButton()
	{
		// Same close path as the OK button, but without the button sound.
		TransitionOut(mDialog, mFade);
		return true;
	}
	
	protected void HandleAskButton(FUIButton button, FTouch touch)
	{		
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (Yodo1Manager.IsLanguageChinese()) {
			
			// Closes this dialog before showing the request page, either right away or after
			// login.
			TransitionOut(mDialog, mFade);
			if (Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.Sina)) {
				FApp.HUD.ShowRequests(FPageRequests.RequestType.RequestLife);
			}
			else
			{
				Yodo1SnsManager.Instance.Login(Yodo1SDK.KRSNS.KRSNSType.Sina, 
					delegate{
						// After a successful login, the meta map refreshes its requests before the
						// request page opens.
						FApp.HUD.PageMetaMap.UpdateRequests();
						FApp.HUD.PageMetaMap.Refresh();
						FApp.HUD.ShowRequests(FPageRequests.RequestType.RequestLife);
						return;
					}, null);
			}
			
		} else {

		// The data string tags the request as a life request. Both callbacks are empty, and this
		// branch leaves the dialog open.
		FFacebook.ShowRequestDialog(
			FLoc.GetString("Requests.Facebook.RequestLifeMessage"),
			FLoc.GetString("Requests.Facebook.RequestLifeTitle"),
			"{\"type\":\"RequestLife\"}",
			null,
			(string url) => {},
			() => {}
		);				
		}
	}
	
	/// <summary>
	/// Passed as the completion callback to the purchase page in HandleBuyButton.
	/// </summary>
	protected void PurchaseComplete()
	{
		// HandleIAPItemFinished doesn't pop our page, avoid having a lingering + bounce animation from the "get coins" dialog
		TransitionOut(mDialog, mFade);
	}
	
	protected void HandleBuyButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// If no "lives" pack is found, the press only plays the sound.
		FIAPPack iapPack = FIAPManager.GetPack("lives");
		if (iapPack != null) {
			FApp.HUD.PagePurchaseItem.SetStoreItemIAP(iapPack, PurchaseComplete, null);
            // Set after SetStoreItemIAP, so the purchase page closes itself while PurchaseComplete
            // closes this dialog.
            FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;
			FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
		}
	}
	
	protected void HandleMaxLivesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// Looked up again at click time instead of reusing the pack from Initialize.
		FIAPPack maxLivesPack = GetNextMaxLivesPack();
		
		if (maxLivesPack != null) {
			FApp.HUD.PagePurchaseItem.SetStoreItemIAP(maxLivesPack, UpdateAfterMaxLivesPurchase, null);
			FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
		}
	}

    /// <summary>
    /// Completion callback for the max-lives purchase; it closes this dialog the same way as
    /// PurchaseComplete.
    /// </summary>
    protected void UpdateAfterMaxLivesPurchase()
    {
        TransitionOut(mDialog, mFade);
    }
	
	protected void HandleNotifyButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// The stored preference is flipped, then the toggle is set from that stored value, so the
		// button always shows the saved state.
		FApp.PlayerData.NotifyLives = !FApp.PlayerData.NotifyLives;
		
		mNotifyButton.Checked = FApp.PlayerData.NotifyLives;
	}
}
