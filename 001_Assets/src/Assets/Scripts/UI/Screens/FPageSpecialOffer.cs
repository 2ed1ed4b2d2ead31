/*
 * Shows a special-offer dialog for one in-app purchase pack, with a title, info and detail text, a
 * countdown, two tilted splash badges, three offered items, two character previews and close and
 * buy buttons. SetupAndDisplay checks the pack, copies its first three item names and calls Layout
 * again so that text looked up by pack name replaces the generic text, then pushes the page.
 * Layout creates most nodes only on its first call and reapplies their text and constraints on
 * every call, but it rebuilds the two character previews each time. While the page is on stage,
 * store price updates refresh the buy button and each update tick rewrites the countdown. A
 * purchase puts a full-screen spinner collider over the page and darkens the dialog until the
 * confirm or cancel callback undoes both.
 */
using System;
using System.Text;
using UnityEngine;

public class FPageSpecialOffer : FUIPage
{
	/// <summary>
	/// Forms the middle of every localization key, as in "SpecialOffer.&lt;pack&gt;.Title", and
	/// names the pack that RefreshBuyButton prices and HandleBuyButton buys. With the default
	/// "Generic", the override lookups and the fallback lookups use the same keys.
	/// </summary>
	public string mPackName = "Generic";
	
	/// <summary>
	/// Item ids for the centre, left and right items. Layout falls back to "maxlives" when one of
	/// them is empty.
	/// </summary>
	public string mItem1 = "maxlives";
	public string mItem2 = "maxlives";
	public string mItem3 = "maxlives";
	
	/// <summary>
	/// Full-screen collider placed behind the dialog and sized to the screen on every layout.
	/// </summary>
	protected FUICollider mBackground;
	
	/// <summary>
	/// Parent of the dialog art and both buttons. It is the node that slides in and out, and it is
	/// tinted with cDarkenColor while a purchase is pending.
	/// </summary>
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FMapLevelGridTiledSprite mPattern;
	protected FSlicedSprite mInnerDialogBackground;
	
	protected FLabel mTitle;
	protected FLabel mInfo;
	protected FLabel mDetails;
	protected FLabel mTimer;
	
	protected FNode mSplash1Node;
	protected FSprite mSplash1;
	protected FLabel mSplash1Info;
	protected FNode mSplash2Node;
	protected FSprite mSplash2;
	protected FLabel mSplash2Info;
	
	/// <summary>
	/// Each item node keeps the name it got from its first item id, but SetupItem runs on every
	/// layout, so the item shown follows the current id.
	/// </summary>
	protected FSpecialOfferItem mCenterItem;
	protected FSpecialOfferItem mLeftItem;
	protected FSpecialOfferItem mRightItem;
	
	/// <summary>
	/// Character previews that Layout releases and recreates on every call, so they never survive
	/// from one layout to the next.
	/// </summary>
	protected FNode mCharacterL;
	protected FNode mCharacterR;
	
	protected FUIButton mCloseButton;
	protected FUIButton mBuyButton;
	
	/// <summary>
	/// Spinner and its full-screen collider are built in Layout but attached only while a purchase
	/// is in progress.
	/// </summary>
	protected FSprite mSpinner;
	protected FUICollider mSpinnerCollider;
	
	public static Vector2 cDialogSize = new Vector2(740, 540);
	public static Vector2 cInnerDialogSize = new Vector2(660, 300);
	public static Vector2 cTitleSize = new Vector2(400, 60);
	public static Vector2 cTimerSize = new Vector2(500, 60);
	public static Vector2 cSplashSize = new Vector2(200, 62);
	public static Vector2 cItemBGSize = new Vector2(140, 180);
	public static Vector2 cItemSize = new Vector2(100, 100);
	public static Vector2 cCharacterSize = new Vector2(150, 150);
	
	/// <summary>
	/// Half-brightness tint set on mDialog during a purchase. ConfirmIAPPurchase and
	/// CancelIAPPurchase set it back to white.
	/// </summary>
	protected static Color cDarkenColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	
	public FPageSpecialOffer() : base("PageSpecialOffer") { }
	
	/// <summary>
	/// Sets up a bottom slide of half a second each way and dims lower pages, then does the first
	/// layout in Desktop style. Later layouts from SetupAndDisplay use the current LayoutStyle.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		TransitionStyle = TransitionStyles.Bottom;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.5f;
		DarkenLowerPages = true;
		
		Layout(LayoutStyles.Desktop);
	}
	
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		
		// The same create-if-null pattern repeats for each node below, so repeated layouts reuse
		// nodes while their size constraints are added again.
		if(mBackground == null)
		{
			mBackground = new FUICollider("BackgroundAgeUp");
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Both);
		AddChild(mBackground);
		
		// DIALOG
		if(mDialog == null)
		{
			mDialog = new FNode("DialogSpecialOffer");
		}
		mDialog.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mDialog.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Both);
		AddChild(mDialog);
		
		if(mDialogBackground == null)
		{
			mDialogBackground = new FSlicedSprite("DialogBG02.png", -1.0f);
		}
		mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Both);
		mDialog.AddChild(mDialogBackground);
		
		if(mPattern == null)
		{
			mPattern = new FMapLevelGridTiledSprite();
			mPattern.Color = FUtil.FromHex(Color, "266DA866");
		}
		// Fits a whole number of pattern tiles into the holder. Here the holder is 540 - 20 = 520,
		// so 520 / 216 truncates to 2 tiles, and each tile is then stretched to 260 so the two
		// fill exactly 520.
		float patternHeight = 216;
		float patternHolderHeight = cDialogSize.y - 20;
		
		int numPatterns = (int)(patternHolderHeight / patternHeight);
		patternHeight = patternHolderHeight / numPatterns;
		
		mPattern.ClearBackground();
		mPattern.SetBackground("DialogPattern.png", 75, patternHeight, new Vector2(1, numPatterns));
		mPattern.AddSimpleConstraintX(75, null, FNode.Sides.Left, FNode.Sides.Left, 40, FNode.ScaleControls.Both);
		// The vertical offset depends on the stretched tile height, here -260 * 0.5 - 10 = -140.
		mPattern.AddSimpleConstraintY(patternHolderHeight, null, FNode.Sides.Top, FNode.Sides.Top, -patternHeight * 0.5f - 10.0f, FNode.ScaleControls.Both);
		mDialogBackground.AddChild(mPattern);
		
		if(mInnerDialogBackground == null)
		{
			mInnerDialogBackground = new FSlicedSprite("DialogBG03.png", -1.0f);
		}
		mInnerDialogBackground.AddSimpleConstraintX(cInnerDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mInnerDialogBackground.AddSimpleConstraintY(cInnerDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, -15, FNode.ScaleControls.Both);
		mDialogBackground.AddChild(mInnerDialogBackground);
		
		// TITLE
		if(mTitle == null)
		{
			mTitle = new FLabel("SpecialOfferTitle", "DimboBodyStroke", FLoc.GetString("SpecialOffer.Generic.Title"));
		}
		// The pack-specific key is tried first. A null or empty result falls back to the generic
		// key, and the same two-step lookup repeats for the info, details, timer and splash text
		// below.
		string cTitleLocOverride = FLoc.GetString("SpecialOffer." + mPackName + ".Title", true);
		if(string.IsNullOrEmpty(cTitleLocOverride))
		{
			cTitleLocOverride = FLoc.GetString("SpecialOffer.Generic.Title");
		}
		mTitle.Text = cTitleLocOverride;
		mTitle.PointSize = 52;
		// The label starts at 52 points and is allowed to shrink to as little as 14 to fit its 400
		// by 60 box.
		mTitle.ShrinkToFitContainer(true, 52, 14);
		mTitle.Color = FLoc.GetFontColor("SpecialOffer.Generic.Title", Color.white);
		mTitle.AddSimpleConstraintX(cTitleSize.x, mDialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mTitle.AddSimpleConstraintY(cTitleSize.y, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -15, FNode.ScaleControls.Both);
		mDialogBackground.AddChild(mTitle);
		
		// INFO
		if(mInfo == null)
		{
			mInfo = new FLabel("SpecialOfferTitle", "DimboBody", FLoc.GetString("SpecialOffer.Generic.Info"));
		}
		string cInfoLocOverride = FLoc.GetString("SpecialOffer." + mPackName + ".Info", true);
		if(string.IsNullOrEmpty(cInfoLocOverride))
		{
			cInfoLocOverride = FLoc.GetString("SpecialOffer.Generic.Info");
		}
		mInfo.Text = cInfoLocOverride;
		mInfo.PointSize = 36;
		mInfo.ClipAndWrap(true);
		mInfo.ShrinkToFitContainer(true, 36, 14);
		mInfo.Color = FLoc.GetFontColor("SpecialOffer.Generic.Info", FUtil.FromHex(Color, "4C260C"));
		mInfo.AddSimpleConstraintX(cTitleSize.x, mDialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		// The info box sits against the title box rather than against the dialog, so moving the
		// title also moves this text.
		mInfo.AddSimpleConstraintY(cTitleSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.Both);
		mDialogBackground.AddChild(mInfo);
		
		
		// DETAILS
		if(mDetails == null)
		{
			mDetails = new FLabel("SpecialOfferTitle", "DimboBody", FLoc.GetString("SpecialOffer.Generic.Details"));
		}
		string cDetailsLocOverride = FLoc.GetString("SpecialOffer." + mPackName + ".Details", true);
		if(string.IsNullOrEmpty(cDetailsLocOverride))
		{
			cDetailsLocOverride = FLoc.GetString("SpecialOffer.Generic.Details");
		}
		mDetails.Text = cDetailsLocOverride;
		mDetails.PointSize = 36;
		mDetails.ClipAndWrap(true);
		mDetails.ShrinkToFitContainer(true, 36, 14);
		mDetails.Color = FLoc.GetFontColor("SpecialOffer.Generic.Details", FUtil.FromHex(Color, "BD742A"));
		mDetails.AddSimpleConstraintX(cInnerDialogSize.x - 20, mInnerDialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mDetails.AddSimpleConstraintY(90, mInnerDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -7, FNode.ScaleControls.Both);
		mInnerDialogBackground.AddChild(mDetails);
		
		
		// TIMER
		int cTimerHours = 48;
		int cTimerMins = 33;
		int cTimerSecs = 12;
		if(mTimer == null)
		{
			mTimer = new FLabel("SpecialOfferTitle", "DimboBody", FLoc.Format("SpecialOffer.Generic.Timer", cTimerHours, cTimerMins, cTimerSecs));
		}
		string gTimerLocOverride = FLoc.FormatOrNull("SpecialOffer." + mPackName + ".Timer", cTimerHours, cTimerMins, cTimerSecs);
		if(string.IsNullOrEmpty(gTimerLocOverride))
		{
			gTimerLocOverride = FLoc.Format("SpecialOffer.Generic.Timer", cTimerHours, cTimerMins, cTimerSecs);
		}
		mTimer.Text = gTimerLocOverride;
		// For Chinese the timer uses 30 points and does not wrap. For every other language it uses
		// 36 points and wraps.
		mTimer.PointSize = Yodo1Manager.IsLanguageChinese2() ? 30 : 36;
		mTimer.ClipAndWrap(!Yodo1Manager.IsLanguageChinese2());
		mTimer.ShrinkToFitContainer(true, 36, 14);
		mTimer.Color = FLoc.GetFontColor("SpecialOffer.Generic.Timer", FUtil.FromHex(Color, "4C260C"));
		mTimer.AddSimpleConstraintX(cTimerSize.x, mDialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mTimer.AddSimpleConstraintY(cTimerSize.y, mInnerDialogBackground, FNode.Sides.Bottom, FNode.Sides.Top, -3, FNode.ScaleControls.Both);
		mDialogBackground.AddChild(mTimer);
		
		
		// SPLASH 1
		if(mSplash1Node == null)
		{
			mSplash1Node = new FNode("SpecialOfferSplash1Node");
		}
		// The two splash badges hang over the dialog's top corners, 20 units outside its left and
		// right edges, tilted -20 and +20 degrees.
		mSplash1Node.AddSimpleConstraintX(cSplashSize.x, mDialogBackground, FNode.Sides.Left, FNode.Sides.Left, -20, FNode.ScaleControls.Both);
		mSplash1Node.AddSimpleConstraintY(cSplashSize.y, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Both);
		mSplash1Node.Rotation = -20;
		mDialogBackground.AddChild(mSplash1Node);
		
		if(mSplash1 == null)
		{
			mSplash1 = new FSprite("SpecialOfferSplash1", "StarterKitIcon.png");
		}
		mSplash1.AddSimpleConstraintX(cSplashSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mSplash1.AddSimpleConstraintY(cSplashSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mSplash1Node.AddChild(mSplash1);
		
		if(mSplash1Info == null)
		{
			mSplash1Info = new FLabel("SpecialOfferSplash1Info", "DimboBodyStroke", FLoc.GetString("SpecialOffer.Generic.Splash1Info"));
		}
		string cSplash1InfoLocOverride = FLoc.GetString("SpecialOffer." + mPackName + ".Splash1Info", true);
		if(string.IsNullOrEmpty(cSplash1InfoLocOverride))
		{
			cSplash1InfoLocOverride = FLoc.GetString("SpecialOffer.Generic.Splash1Info");
		}
		mSplash1Info.Text = cSplash1InfoLocOverride;
		mSplash1Info.PointSize = 42;
		mSplash1Info.ClipAndWrap(true);
		mSplash1Info.ShrinkToFitContainer(true, 42, 14);
		mSplash1Info.Color = FLoc.GetFontColor("SpecialOffer.Generic.Splash", Color.white);
		mSplash1Info.AddSimpleConstraintX(cSplashSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		// The info box is twice the badge height (124), so wrapped text can spill above and below
		// the badge art.
		mSplash1Info.AddSimpleConstraintY(cSplashSize.y * 2, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mSplash1.AddChild(mSplash1Info);
		
		
		// SPLASH 2
		if(mSplash2Node == null)
		{
			mSplash2Node = new FNode("SpecialOfferSplash2Node");
		}
		mSplash2Node.AddSimpleConstraintX(cSplashSize.x, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, 20, FNode.ScaleControls.Both);
		mSplash2Node.AddSimpleConstraintY(cSplashSize.y, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Both);
		mSplash2Node.Rotation = 20;
		mDialogBackground.AddChild(mSplash2Node);
		
		if(mSplash2 == null)
		{
			mSplash2 = new FSprite("SpecialOfferSplash2", "StarterKitIcon.png");
		}
		mSplash2.AddSimpleConstraintX(cSplashSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mSplash2.AddSimpleConstraintY(cSplashSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mSplash2Node.AddChild(mSplash2);
		
		if(mSplash2Info == null)
		{
			mSplash2Info = new FLabel("SpecialOfferSplash1Info", "DimboBodyStroke", FLoc.GetString("SpecialOffer.Generic.Splash2Info"));
		}
		string cSplash2InfoLocOverride = FLoc.GetString("SpecialOffer." + mPackName + ".Splash2Info", true);
		if(string.IsNullOrEmpty(cSplash2InfoLocOverride))
		{
			cSplash2InfoLocOverride = FLoc.GetString("SpecialOffer.Generic.Splash2Info");
		}
		mSplash2Info.Text = cSplash2InfoLocOverride;
		mSplash2Info.PointSize = 42;
		mSplash2Info.ClipAndWrap(true);
		mSplash2Info.ShrinkToFitContainer(true, 42, 14);
		mSplash2Info.Color = FLoc.GetFontColor("SpecialOffer.Generic.Splash", Color.white);
		mSplash2Info.AddSimpleConstraintX(cSplashSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Both);
		mSplash2Info.AddSimpleConstraintY(cSplashSize.y * 2, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mSplash2.AddChild(mSplash2Info);
		
		
		// ITEMS
		float cDistance = 10;
		float cAngle = 20;
		
		// An empty id falls back to "maxlives", which matches the field defaults.
		string item = string.IsNullOrEmpty(mItem1) ? "maxlives" : mItem1;
		if(mCenterItem == null)
		{
			mCenterItem = new FSpecialOfferItem("SpecialOfferItem" + item);
		}
		mCenterItem.AddSimpleConstraintX(cItemBGSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mCenterItem.AddSimpleConstraintY(cItemBGSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 25.0f, FNode.ScaleControls.Both);
		mCenterItem.SetupItem(item);
		mInnerDialogBackground.AddChild(mCenterItem);
		
		item = string.IsNullOrEmpty(mItem2) ? "maxlives" : mItem2;
		if(mLeftItem == null)
		{
			mLeftItem = new FSpecialOfferItem("SpecialOfferItem" + item);
		}
		mLeftItem.AddSimpleConstraintX(cItemBGSize.x, mCenterItem, FNode.Sides.Left, FNode.Sides.Right, -cDistance, FNode.ScaleControls.Both);
		mLeftItem.AddSimpleConstraintY(cItemBGSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f, FNode.ScaleControls.Both);
		mLeftItem.Rotation = -cAngle;
		mLeftItem.SetupItem(item);
		mInnerDialogBackground.AddChild(mLeftItem);
		
		item = string.IsNullOrEmpty(mItem3) ? "maxlives" : mItem3;
		if(mRightItem == null)
		{
			mRightItem = new FSpecialOfferItem("SpecialOfferItem" + item);
		}
		mRightItem.AddSimpleConstraintX(cItemBGSize.x, mCenterItem, FNode.Sides.Right, FNode.Sides.Left, cDistance, FNode.ScaleControls.Both);
		mRightItem.AddSimpleConstraintY(cItemBGSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f, FNode.ScaleControls.Both);
		mRightItem.Rotation = cAngle;
		mRightItem.SetupItem(item);
		mInnerDialogBackground.AddChild(mRightItem);
		
		// The player's saved Chieftain choices are read first. The code then forces a male head
		// before building the left preview and a female head before building the right one, and
		// restores the saved choices at the end. This order must be kept, or a preview shows the
		// wrong look or the player's own choice is lost.
		string itemEntityName = "Chieftain";
		FItemType itemType = FApp.ItemTypeManager.GetDefaultType(itemEntityName);
		string prevHeadMale = FCustomizationManager.GetCustomizationChoice(itemType, "HeadMale", true);
		string prevHeadFemale = FCustomizationManager.GetCustomizationChoice(itemType, "HeadFemale", true);
		string prevGender = FCustomizationManager.GetCustomizationChoice(itemType, "Gender", true);
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "Gender", "Male");
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "HeadMale", "HeadMale05");
		
		float offsetDistance = 30.0f;
		
		// The old preview is stopped and released before a new one is made, so repeated layouts
		// neither stack visuals nor keep running old actions.
		if(mCharacterL != null)
		{
			mCharacterL.StopAllActions();
			FVisualDefinition.ReleaseNode(mCharacterL);
			mCharacterL = null;
		}
		
		if(mCharacterL == null && itemType != null)
		{
			mCharacterL = itemType.CreateVisual(null, FWorld.cDefaultTileSize);
		}
		if(mCharacterL != null)
		{
			mCharacterL.AddSimpleConstraintX(cCharacterSize.x, null, FNode.Sides.Left, FNode.Sides.Left, -offsetDistance, FNode.ScaleControls.Both);
			mCharacterL.AddSimpleConstraintY(cCharacterSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30, FNode.ScaleControls.Both);
			mInnerDialogBackground.AddChild(mCharacterL);
		}
		
		// The idle loop is added only when the preview is an FGameObjectNode whose animation set
		// has "Idle". It uses a repeat count of -1, as the spinner's rotation does.
		int idleAnimType = FAnimDefManager.GetAnimTypeID("Idle");
		FGameObjectNode go = mCharacterL as FGameObjectNode;
		if(go != null && go.AnimDef.HasAnim(idleAnimType))
		{
			FNodeActionRepeat repeatIdle = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(idleAnimType));
			mCharacterL.AddAction(repeatIdle);
		}
		
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "Gender", "Female");
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "HeadFemale", "HeadFemale05");
		if(mCharacterR != null)
		{
			mCharacterR.StopAllActions();
			FVisualDefinition.ReleaseNode(mCharacterR);
			mCharacterR = null;
		}
		
		if(mCharacterR == null && itemType != null)
		{
			mCharacterR = itemType.CreateVisual(null, FWorld.cDefaultTileSize);
		}
		if(mCharacterR != null)
		{
			mCharacterR.AddSimpleConstraintX(cCharacterSize.x, null, FNode.Sides.Right, FNode.Sides.Right, offsetDistance, FNode.ScaleControls.Both);
			mCharacterR.AddSimpleConstraintY(cCharacterSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30, FNode.ScaleControls.Both);
			mInnerDialogBackground.AddChild(mCharacterR);
		}
		
		idleAnimType = FAnimDefManager.GetAnimTypeID("Idle");
		go = mCharacterR as FGameObjectNode;
		if(go != null && go.AnimDef.HasAnim(idleAnimType))
		{
			FNodeActionRepeat repeatIdle = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(idleAnimType));
			mCharacterR.AddAction(repeatIdle);
		}
		
		// Restores the choices saved above, undoing the temporary male and female settings.
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "Gender", prevGender);
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "HeadMale", prevHeadMale);
		FCustomizationManager.SetCustomizationChoice(itemEntityName, "HeadFemale", prevHeadFemale);


		// CLOSE BUTTON
		if(mCloseButton == null)
		{
			// The release handler is attached only when the button is created, so later layouts do
			// not subscribe it a second time.
			mCloseButton = new FUIButton(Name + "CloseButton");
			mCloseButton.SetBackground("ButtonConfirm.png");
			mCloseButton.HandleRelease += HandleCloseButton;
			mCloseButton.SetText(FLoc.GetString("SpecialOffer.Generic.Close"), "DimboBodyStroke", 42, 8);
		}
		mCloseButton.TextShrinkToFitContainer(true, 42);
		mCloseButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Left, -30, FNode.ScaleControls.Both);
		mCloseButton.AddSimpleConstraintY(82, null, FNode.Sides.Bottom, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mDialog.AddChild(mCloseButton);


		// BUY BUTTON
		if(mBuyButton == null)
		{
			mBuyButton = new FUIButton(Name + "CloseButton");
			mBuyButton.SetBackground("ButtonConfirm.png");
			mBuyButton.HandleRelease += HandleBuyButton;
		}
		// Sets the buy label from the pack's price state. It must run after the button exists,
		// because RefreshBuyButton uses mBuyButton without a null check.
		RefreshBuyButton();
		// The price text comes from pack.ExternalCostString, so any of its characters the font
		// lacks are shown as blanks.
		mBuyButton.Label.BlankMissingGlyphs = true;
		mBuyButton.TextShrinkToFitContainer(true, 42);
		mBuyButton.AddSimpleConstraintX(250, null, FNode.Sides.Center, FNode.Sides.Right, -47, FNode.ScaleControls.Both);
		mBuyButton.AddSimpleConstraintY(82, null, FNode.Sides.Bottom, FNode.Sides.Middle, 0, FNode.ScaleControls.Both);
		mDialog.AddChild(mBuyButton);
		
		// The collider is sized and constrained here but not added. HandleBuyButton attaches it to
		// cover the screen during a purchase.
		if(mSpinnerCollider == null)
		{
			mSpinnerCollider = new FUICollider("SpecialOfferSpinnerCollider");
		}
		mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Both);
		
		if(mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
			// The endless rotation, a full 360 degrees every 1.5 seconds, is added only once when
			// the sprite is created, so layouts do not stack extra spins.
			mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360)));
		}
		mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Both);
		mSpinnerCollider.AddChild(mSpinner);
		
		// Applies all the constraints set above to the child nodes.
		ResizeChildren();
	}
	
	#region Utility
	
	/// <summary>
	/// Returns false and changes nothing if the pack is unknown, was already bought as a
	/// non-consumable, or fails ValidateSpecialOffer. If the pack lists fewer than three offer
	/// items, the item ids from earlier stay in place.
	/// </summary>
	public bool SetupAndDisplay(string packName)
	{
		bool showPage = false;
		FIAPPack pack = FIAPManager.GetPack(packName);
		if (pack != null && 
			!FApp.PlayerData.HasPurchasedNonConsumableIAP(packName) && 
			pack.ValidateSpecialOffer()) 
		{
			mPackName = packName;
			if (pack.SpecialOfferItems.Count >= 3)
			{
				SetItemNames(pack.SpecialOfferItems[0], pack.SpecialOfferItems[1], pack.SpecialOfferItems[2]);
			}

			// Layout the page
			Layout(LayoutStyle);

			FApp.HUD.PushPage(FApp.HUD.PageSpecialOffer);
			showPage = true;
		}
		return showPage;
	}

	/// <summary>
	/// An empty argument keeps that slot's current id instead of clearing it.
	/// </summary>
	protected void SetItemNames(string item1, string item2, string item3)
	{
		if(!string.IsNullOrEmpty(item1)) mItem1 = item1;
		if(!string.IsNullOrEmpty(item2)) mItem2 = item2;
		if(!string.IsNullOrEmpty(item3)) mItem3 = item3;
	}
	
	/// <summary>
	/// Subscribed to FStorekit.PricesUpdatedEvent while the page is on stage, so a price arriving
	/// later turns the buy button from its no-connection state into the priced state.
	/// </summary>
	public override void Refresh()
	{
		RefreshBuyButton();
	}

	/// <summary>
	/// If the pack is missing or its store price has not loaded, the button shows "NoConnection"
	/// and is disabled. Once the price is known, it shows the formatted buy text with that price
	/// and is enabled.
	/// </summary>
	public void RefreshBuyButton()
	{
		FIAPPack pack = FIAPManager.GetPack(mPackName);
		if(pack == null || pack.ExternalCostLoaded == false)
		{
			mBuyButton.SetText(FLoc.GetString("NoConnection"), "DimboBodyStroke", 42, 8);
			mBuyButton.Enable(false);
			return;
		}
		
		mBuyButton.SetText(FLoc.Format("SpecialOffer.Generic.Buy", pack.ExternalCostString), "DimboBodyStroke", 42, 8);
		mBuyButton.Enable(true);
	}


	#endregion
	
	#region Events

	/// <summary>
	/// Subscribing here and unsubscribing in HandleRemovedFromStage keeps price refreshes to the
	/// time the page is shown.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		ResizeChildren();
		
		FStorekit.PricesUpdatedEvent += Refresh;

		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FStorekit.PricesUpdatedEvent -= Refresh;
	}
	
	protected void HandleDeselect()
	{
		FApp.HUD.ClearPopups();
	}

	/// <summary>
	/// Plays the drop sound and slides the dialog out without buying anything.
	/// </summary>
	protected void HandleCloseButton (FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIMenuDrop");
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Does nothing when no pack name is set. Otherwise the spinner collider covers the page and
	/// the dialog is darkened until one of the two purchase callbacks runs.
	/// </summary>
	protected void HandleBuyButton(FUIButton button, FTouch touch)
	{
		if(!string.IsNullOrEmpty(mPackName))
		{
			AddChild(mSpinnerCollider);
			mDialog.Color = cDarkenColor;
			FIAPManager.BuyPack(mPackName, ConfirmIAPPurchase, CancelIAPPurchase);
		}
	}
	
	/// <summary>
	/// Removes the spinner, restores the dialog tint and plays the fanfare. The dialog then closes
	/// after a one-second delay, which runs as an action on mDialog so the effects can be seen
	/// first.
	/// </summary>
	protected void ConfirmIAPPurchase()
	{
		RemoveChild(mSpinnerCollider);
		mDialog.Color = Color.white;
		
		PlayFanfare();
		
		FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
		FNodeActionSequence sequence = new FNodeActionSequence(new FNodeActionDelay(1),
			new FNodeActionCallMethod(() => 
			{
				TransitionOut(mDialog);
			}
		));
		mDialog.AddAction(sequence);
	}
	
	/// <summary>
	/// Undoes only the pending state, leaving the dialog open so the player can try again or close
	/// it.
	/// </summary>
	protected void CancelIAPPurchase()
	{
		RemoveChild(mSpinnerCollider);
		mDialog.Color = Color.white;
	}
	
	/// <summary>
	/// Places two gift-box effects at half the buy button's width to the left and right of its
	/// centre, tilted -30 and +30 degrees. They are drawn at sortZ 1000 and given a lifespan of 1.5
	/// seconds. With an unscaled width of 250, the offset is 125.
	/// </summary>
	protected void PlayFanfare()
	{
		float offset = mBuyButton.Width * 0.5f;
		// Play FX 
		FNode fx1 = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
		fx1.sortZ = 1000;
		fx1.BeginLifespan(1.5f);
		fx1.Position = new Vector2(-offset, 0);
		fx1.Rotation = -30;
		FNode fx2 = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
		fx2.sortZ = 1000;
		fx2.BeginLifespan(1.5f);
		fx2.Position = new Vector2(offset, 0);
		fx2.Rotation = 30;
		mBuyButton.AddChild(fx1);
		mBuyButton.AddChild(fx2);
	}
	
	#endregion
	
	#region Android
	
	/// <summary>
	/// Treats the Android back button like Close and returns true to mark the press as handled.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
	
	#endregion
	
	#region Callbacks
	
	/// <summary>
	/// The countdown is recomputed on every update tick while the page is updated.
	/// </summary>
	protected override void HandleUpdate ()
	{
		base.HandleUpdate ();
		
		UpdateTimerText();
	}
	
	/// <summary>
	/// Whole remaining seconds are the stored end time minus UtcNow, truncated. At 48 hours or more
	/// it tries the pack's "DaysTimer" text with the days rounded, so 200000 s gives round(2.31) =
	/// 2. If that text is missing, or less than 48 hours remain, it shows hours, minutes and
	/// seconds, padded to at least two digits. For example, 9000 s gives "02", "30", "00".
	/// </summary>
	protected void UpdateTimerText()
	{
		if(mTimer != null)
		{
			// The value is used as the offer's end time, measured against the current UTC time.
			DateTime offerEndTime = FApp.PlayerData.SpecialOfferTimeRemaining;
			TimeSpan offerTime = offerEndTime.Subtract(DateTime.UtcNow);
			
			int timerSeconds = (int)offerTime.TotalSeconds;
			string timerStr = null;
			if(timerSeconds >= 3600 * 48)
			{
				int days = (int) Mathf.Round(timerSeconds / (3600 * 24f));
				timerStr = FLoc.FormatOrNull("SpecialOffer." + mPackName + ".DaysTimer", days);
			}
			if(timerStr == null)
			{
				string timeHours = (timerSeconds / 3600).ToString("D2");
				int timeRemaining = timerSeconds - (timerSeconds / 3600) * 3600;
				string timerMins = (timeRemaining / 60).ToString("D2");
				string timerSecs = (timeRemaining % 60).ToString("D2");
				
				timerStr = FLoc.FormatOrNull("SpecialOffer." + mPackName + ".Timer", timeHours, timerMins, timerSecs);
				if(string.IsNullOrEmpty(timerStr))
				{
					timerStr = FLoc.Format("SpecialOffer.Generic.Timer", timeHours, timerMins, timerSecs);
				}
			}
			
			mTimer.Text = timerStr;
		}
	}
	
	/// <summary>
	/// Refreshes the meta map as soon as this page starts to leave, whether through Close, the back
	/// button or a completed purchase.
	/// </summary>
	protected override void OnBeginTransitionOut()
	{
		base.OnBeginTransitionOut();
		
		// Refresh the Meta Map
		FApp.HUD.PageMetaMap.Refresh();
	}
	
	#endregion
}
