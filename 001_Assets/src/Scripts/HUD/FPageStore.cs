/*
 * Builds a full-screen store page that shows the player's gold and two horizontally scrolling
 * lists of purchase packs taken from FIAPManager.Packs. Initialize calls Layout, which creates
 * each visual node once, re-applies its size and anchor constraints against the current screen,
 * and then calls Refresh. Refresh rebuilds both lists from the pack table, keeps each list's
 * current scroll position, and updates the gold counter. Layout must run before Refresh, because
 * Refresh and the fill methods use the list objects that Layout creates. Adding the page to the
 * stage fills the lists, refreshes them and slides the dialog in; the back button and the Android
 * back key slide it out.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageStore : FUIPage {
	
	/// <summary>
	/// Sets the transition timing and an out position below the bottom edge (HalfHeight below
	/// center, plus 400). The TransitionStyle set here is replaced by Bottom when Initialize runs.
	/// </summary>
	public FPageStore(string name) : base(name) {
		TransitionDialogInTime = 0.4f;
		TransitionDialogOutTime = 0.4f;
		TransitionStyle = TransitionStyles.Position;
		TransitionInPosition = new Vector2(0, 0);
		TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400);
		
		DarkenLowerPages = true;
	}
	
	protected FUICollider mBackground;
	protected FNode mDialog;
	
	protected FLabel mTitle;
	
	protected FSlicedSprite mDialogBackground;
	protected FMapLevelGridTiledSprite mDialogBackgroundOverlay;
	protected FSlicedSprite mDialogFrame;
	protected FMapLevelGridTiledSprite mTopPattern;
	
	protected FUIButton mBackButton;
	
	protected FUIPinballText mGoldAmountLabel;
	protected FSprite mGoldIcon;
	
	protected FLabel mSpecialItemTitle;
	protected FSlicedSprite mSpecialItemBorder;
	protected FUIScrollList mSpecialItemList;
	/// <summary>
	/// The height comes from the static mScrollListHeight, which is already 270 when instance
	/// initializers run. Layout replaces the width of 700 with the screen width less
	/// mScrollListBorderX.
	/// </summary>
	protected Vector2 mSpecialItemScrollListSize = new Vector2(700,  mScrollListHeight);
	
	protected FLabel mSecondaryItemTitle;
	protected FSlicedSprite mSecondaryItemBorder;
	protected FUIScrollList mSecondaryItemList;
	protected Vector2 mSecondaryItemScrollListSize = new Vector2(700,  mScrollListHeight);
	
	protected static float mScrollListHeight = 270f;
	/// <summary>
	/// Subtracted from the screen width to give both list widths; for example, a 1024-wide screen
	/// gives 924-wide lists.
	/// </summary>
	protected static float mScrollListBorderX = 100f;
	/// <summary>
	/// Size of each store cell, passed to both list layouts and to every FStoreItem.
	/// </summary>
	protected Vector2 mScrollListItemSize = new Vector2(200,  250);
	
	public override void Initialize () {
		base.Initialize();
		
		FullScreen = true;
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.Bottom;
		
		Layout(LayoutStyles.LeftToRight);
	}
	
	/// <summary>
	/// Can be called again to re-fit the page. Each element is created only on its first pass, but
	/// constraints and parenting are re-applied every time, so screen size changes are picked up.
	/// The style argument only changes the vertical gaps between the title and the lists.
	/// </summary>
	public override void Layout (LayoutStyles style) {
		base.Layout(style);
		
		if (mBackground == null) {
			mBackground = new FUICollider("Store", false);
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		// The full-screen collider is parented to the page itself and not to mDialog, so
		// TransitionIn and TransitionOut, which are given mDialog, do not move it.
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		AddChild(mBackground);
			
		if (mDialog == null) {
			mDialog = new FNode("DialogStore");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		AddChild(mDialog);
		
		if (mDialogBackground == null) {
			mDialogBackground = new FSlicedSprite("DialogBG02.png");
		}
		mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDialogBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		mDialog.AddChild(mDialogBackground);
		
		if (mDialogBackgroundOverlay == null) {
			mDialogBackgroundOverlay = new FMapLevelGridTiledSprite();
			mDialogBackgroundOverlay.Color = FUtil.FromHex(Color, "FFFFFF4C");
		}
		
		// Fits whole tiles to the screen: the tile count is the screen size divided by 150 and
		// truncated, then the tile size is stretched so that count fills the screen exactly. For a
		// 1024x768 screen this gives 6 tiles about 170.7 wide and 5 tiles 153.6 high.
		Vector2 preferredSize = new Vector2(150, 150);
		Vector2 dialogSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
		int tilesWideWish = (int) (dialogSize.x / preferredSize.x);
		int tilesHighWish = (int) (dialogSize.y / preferredSize.y);
		preferredSize.x = dialogSize.x / tilesWideWish;
		preferredSize.y = dialogSize.y / tilesHighWish;
		
		mDialogBackgroundOverlay.ClearBackground();
		mDialogBackgroundOverlay.SetBackground("SedimentPattern.png", preferredSize.x, preferredSize.y, new Vector2(tilesWideWish, tilesHighWish));
		// The offset is minus half the dialog plus half a tile; in the 1024 example, -512 + 85.3 =
		// -426.7 horizontally.
		mDialogBackgroundOverlay.AddSimpleConstraintX(dialogSize.x, null, Sides.Center, Sides.Center, dialogSize.x * -0.5f + 0.5f * preferredSize.x, ScaleControls.ScaleBoth);
		mDialogBackgroundOverlay.AddSimpleConstraintY(dialogSize.y, null, Sides.Middle, Sides.Middle, dialogSize.y * -0.5f + 0.5f * preferredSize.y, ScaleControls.ScaleBoth);
		mDialog.AddChild(mDialogBackgroundOverlay);
		
		if (mDialogFrame == null) {
			mDialogFrame = new FSlicedSprite("DialogFrame.png", 10);
			mDialogFrame.ShowInterior = false;
		}
		mDialogFrame.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mDialogFrame.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		mDialog.AddChild(mDialogFrame);
		
		// TopToBottom gives -15 and any other style gives -50. This gap is used for the top
		// stripe, for the title, and between each list and the next title.
		float titleOffset = style == LayoutStyles.TopToBottom ? -15f : -50f;
		float anchorOffsetY = titleOffset;
		
		if (mTopPattern == null) {
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "266DA84D");
			mTopPattern.Angle = 90;
		}
		// The same whole-tile fit is applied along the width: on a 1024 screen, tpWidth is 1004
		// and holds 4 tiles, so each tile length becomes 251. The sprite is turned 90 degrees,
		// which is why the tile length is fitted against the width while its thickness stays 65.
		float tpHeight = 216;
		float tpWidth = Futile.Screen.Width-20;
		int tpTilesWish = (int) (tpWidth / tpHeight);
		tpHeight = tpWidth / tpTilesWish;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 65, tpHeight, new Vector2(1, tpTilesWish));
		mTopPattern.AddSimpleConstraintX(tpWidth, null, Sides.Center, Sides.Center, tpWidth * -0.5f + 0.5f * tpHeight, ScaleControls.ScaleBoth);
		mTopPattern.AddSimpleConstraintY(65, null, Sides.Top, Sides.Top, anchorOffsetY + 2.0f, ScaleControls.ScaleBoth);
		mDialog.AddChild(mTopPattern);
		
		if (mTitle == null) {
			mTitle = new FLabel("DimboBodyStroke", FLoc.GetString("StoreTitle"));
			mTitle.PointSize = 60;
			mTitle.Color = Color.white;
		}
		mTitle.AddSimpleConstraintX(368, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mTitle.AddSimpleConstraintY(60, null, Sides.Top, Sides.Top, anchorOffsetY, ScaleControls.ScaleBoth);
		mDialog.AddChild(mTitle);
		
		if (mBackButton == null) {
			mBackButton = new FUIButton("BackButton");
			mBackButton.SetColliderSizeScale(2.0f, 2.0f);
			mBackButton.SetBackground("Close03.png");
			mBackButton.HandleRelease += HandleBackButton;
		}
		// Anchored to the dialog background's top-right corner with a 24-unit inset; the collider
		// size scale is set to 2 on both axes.
		mBackButton.AddSimpleConstraintX(56, mDialogBackground, Sides.Right, Sides.Right, -24, ScaleControls.ScaleBoth);
		mBackButton.AddSimpleConstraintY(56, mDialogBackground, Sides.Top, Sides.Top, -24, ScaleControls.ScaleBoth);
		mDialog.AddChild(mBackButton);
			
		if (mGoldIcon == null) {
			mGoldIcon = new FSprite("IconCurrencyGold.png");
		}
		mGoldIcon.AddSimpleConstraintX(60, null, Sides.Left, Sides.Left, 20, ScaleControls.ScaleBoth);
		mGoldIcon.AddSimpleConstraintY(60, null, Sides.Top, Sides.Top, -16, ScaleControls.ScaleBoth);
		mDialog.AddChild(mGoldIcon);
		
		if (mGoldAmountLabel == null) {
			// The label is a child of the gold icon, so it moves with the icon. FormatString
			// {0:n0} prints the number with group separators and no decimals, for example 12500 as
			// 12,500 under an English culture.
			mGoldAmountLabel = new FUIPinballText(FHUD.DefaultTitleFont, "0");
			mGoldAmountLabel.PointSize = 54;
			mGoldAmountLabel.FormatString = "{0:n0}";
			mGoldAmountLabel.Justify(Sides.Left, Sides.Bottom);
		}
		mGoldAmountLabel.AddSimpleConstraintX(144, null, Sides.Right, Sides.Left, 0, ScaleControls.ScaleBoth);
		mGoldAmountLabel.AddSimpleConstraintY(54, null, Sides.Middle, Sides.Middle, 0, ScaleControls.ScaleBoth);
		mGoldIcon.AddChild(mGoldAmountLabel);

		// The list widths follow the current screen, so they are recomputed on every Layout before
		// the lists and borders are constrained.
		mSpecialItemScrollListSize.x = Futile.Screen.Width - mScrollListBorderX;
		mSecondaryItemScrollListSize.x = Futile.Screen.Width - mScrollListBorderX;
		
		if (mSpecialItemTitle == null) {
			mSpecialItemTitle = new FLabel("DimboBodyStroke", FLoc.GetString("StoreSpecialItems"));
			mSpecialItemTitle.PointSize = 40;
			mSpecialItemTitle.Color = Color.white;
		}
		mSpecialItemTitle.AddSimpleConstraintX(368, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		// Each section hangs below the element above it: this title under mTitle, its list under
		// this title, and the next title under this list. Moving one element shifts everything
		// below it.
		mSpecialItemTitle.AddSimpleConstraintY(40, mTitle, Sides.Bottom, Sides.Top, anchorOffsetY, ScaleControls.ScaleBoth);
		mDialog.AddChild(mSpecialItemTitle);
		
		if (mSpecialItemBorder == null) {
			mSpecialItemBorder = new FSlicedSprite("DialogBG03.png");
		}
		if (mSpecialItemList == null) {
			mSpecialItemList = new FUIScrollList("StoreSpecialItemList");
			mSpecialItemList.Initialize(mSpecialItemScrollListSize, mScrollListItemSize);
		}
		
		// The border is 26 wider and 10 taller than the list it frames. Its vertical offset adds
		// half the extra height, 5, so the list stays centered inside it.
		float sbSizeX = 26;
		float sbSizeY = 10;
		float anchorOffset = style == LayoutStyles.TopToBottom ? -10 : -15;
		
		mSpecialItemBorder.AddSimpleConstraintX(mSpecialItemScrollListSize.x + sbSizeX, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mSpecialItemBorder.AddSimpleConstraintY(mSpecialItemScrollListSize.y + sbSizeY, mSpecialItemTitle, Sides.Bottom, Sides.Top, anchorOffset + sbSizeY*0.5f, ScaleControls.ScaleBoth);
		mSpecialItemList.AddSimpleConstraintX(mSpecialItemScrollListSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mSpecialItemList.AddSimpleConstraintY(mSpecialItemScrollListSize.y, mSpecialItemTitle, Sides.Bottom, Sides.Top, anchorOffset, ScaleControls.ScaleBoth);
		
		mDialog.AddChild(mSpecialItemBorder);
		mDialog.AddChild(mSpecialItemList);

		// The list is laid out here with whatever items it holds; the Refresh call at the end of
		// Layout refills it and lays it out again.
		mSpecialItemList.LayoutHorizontal(mSpecialItemScrollListSize, mScrollListItemSize);
		mSpecialItemList.DeselectDistance = 256;
		mSpecialItemList.ClipToExtents = true;
		
		if (mSecondaryItemTitle == null) {
			mSecondaryItemTitle = new FLabel("DimboBodyStroke", FLoc.GetString("StoreSecondaryItems"));
			mSecondaryItemTitle.PointSize = 40;
			mSecondaryItemTitle.Color = Color.white;
		}
		mSecondaryItemTitle.AddSimpleConstraintX(368, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mSecondaryItemTitle.AddSimpleConstraintY(40, mSpecialItemList, Sides.Bottom, Sides.Top, anchorOffsetY, ScaleControls.ScaleBoth);
		mDialog.AddChild(mSecondaryItemTitle);
		
		if (mSecondaryItemBorder == null) {
			mSecondaryItemBorder = new FSlicedSprite("DialogBG03.png");
		}
		
		if (mSecondaryItemList == null) {
			mSecondaryItemList = new FUIScrollList("StoreSecondaryItemsList");
			mSecondaryItemList.Initialize(mSecondaryItemScrollListSize, mScrollListItemSize);
		}
		
		mSecondaryItemBorder.AddSimpleConstraintX(mSecondaryItemScrollListSize.x + sbSizeX, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mSecondaryItemBorder.AddSimpleConstraintY(mSecondaryItemScrollListSize.y + sbSizeY, mSecondaryItemTitle, Sides.Bottom, Sides.Top, anchorOffset + sbSizeY*0.5f, ScaleControls.ScaleBoth);
		mSecondaryItemList.AddSimpleConstraintX(mSecondaryItemScrollListSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.ScaleBoth);
		mSecondaryItemList.AddSimpleConstraintY(mSecondaryItemScrollListSize.y, mSecondaryItemTitle, Sides.Bottom, Sides.Top, anchorOffset, ScaleControls.ScaleBoth);
		
		mDialog.AddChild(mSecondaryItemBorder);
		mDialog.AddChild(mSecondaryItemList);
		
		mSecondaryItemList.LayoutHorizontal(mSecondaryItemScrollListSize, mScrollListItemSize);
		mSecondaryItemList.DeselectDistance = 256;
		mSecondaryItemList.ClipToExtents = true;
		
		// Refresh fills the lists and sets the gold number; ResizeChildren then applies the
		// constraints set above.
		Refresh();
		ResizeChildren();
	}
	
	/// <summary>
	/// Passing InvalidScrollPosition makes each fill jump to the list's bound position. The Refresh
	/// that follows refills the lists using the positions just set, so the lists open at that
	/// bound.
	/// </summary>
	public override void HandleAddedToStage () {
		base.HandleAddedToStage();
		FillSpecialItemsList(FUtil.InvalidScrollPosition);
		FillSecondaryItemList(FUtil.InvalidScrollPosition);
		Refresh();
		TransitionIn(mDialog);
	}
	
	/// <summary>
	/// Called from Layout and after the page is added to the stage. It relies on both lists
	/// existing, so Layout must have run first. Refilling with each list's current ScrollPosition
	/// keeps the player's place when the list contents change.
	/// </summary>
	public override void Refresh () {
		base.Refresh();
		FillSpecialItemsList(mSpecialItemList.ScrollPosition);
		FillSecondaryItemList(mSecondaryItemList.ScrollPosition);
		mGoldAmountLabel.SetNumber(FApp.PlayerData.Gold, 0.2f);
	}
	
	/// <summary>
	/// Plays the button sound before sliding the dialog out; the Android back key takes the same
	/// exit without the sound.
	/// </summary>
	protected void HandleBackButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
	
	public override bool HandleAndroidBackButton () {
		TransitionOut(mDialog);
		return true;
	}
	
	/// <summary>
	/// The special list holds packs that are shown in the store, are single-purchase, are not Gold,
	/// and whose Prereq is either empty or already bought. Items are added in the order that
	/// FIAPManager.Packs enumerates them.
	/// </summary>
	protected void FillSpecialItemsList(Vector2 listPosition) {
		mSpecialItemList.RemoveItems();
		foreach (KeyValuePair<string, FIAPPack> kv in FIAPManager.Packs) {
			if (kv.Value.Item == FIAPPack.Items.Gold) {
				continue;
			}
			if (kv.Value.ShowInStore == false) {
				continue;
			}
			if (kv.Value.SinglePurchase == false) {
				continue;
			}
			// A pack with a Prereq appears only after that non-consumable has been purchased; an
			// empty or null Prereq never hides a pack.
			if (!string.IsNullOrEmpty(kv.Value.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(kv.Value.Prereq)) {
				continue;
			}
			FStoreItem st = new FStoreItem();
			st.InitializeIAP(kv.Value, mScrollListItemSize);
			mSpecialItemList.AddItem(st);
		}
		// An empty result hides the list, while its title and border nodes are left as they are.
		if (mSpecialItemList.ListItems != null && mSpecialItemList.ListItems.Count > 0) {
			mSpecialItemList.Visible = true;
			mSpecialItemList.LayoutHorizontal(mSpecialItemScrollListSize, mScrollListItemSize);
			mSpecialItemList.HandleResize();
			// The sentinel decides between restoring the passed position and scrolling to
			// MaxScrollX and MinScrollY.
			if (listPosition != FUtil.InvalidScrollPosition) {
				mSpecialItemList.SetScrollPosition(listPosition);
			} else {
				Vector2 boundsPos = new Vector2(mSpecialItemList.MaxScrollX, mSpecialItemList.MinScrollY);
				mSpecialItemList.SetScrollPosition(boundsPos);
			}
		} else {
			mSpecialItemList.Visible = false;
		}
	}
	
	/// <summary>
	/// The secondary list holds packs that are shown in the store, are not single-purchase, and
	/// whose Prereq is met. Unlike the special list, it does not skip Gold packs, so repeatable
	/// Gold packs land here; a single-purchase Gold pack appears in neither list.
	/// </summary>
	protected void FillSecondaryItemList(Vector2 listPosition) {
		mSecondaryItemList.RemoveItems();
		foreach (KeyValuePair<string, FIAPPack> kv in FIAPManager.Packs) {
			if (kv.Value.ShowInStore == false) {
				continue;
			}
			if (kv.Value.SinglePurchase) {
				continue;
			}
			if (!string.IsNullOrEmpty(kv.Value.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(kv.Value.Prereq)) {
				continue;
			}
			FStoreItem st = new FStoreItem();
			st.InitializeIAP(kv.Value, mScrollListItemSize);
			mSecondaryItemList.AddItem(st);
		}
		// Uses the same show and hide rule and the same scroll-restore rule as
		// FillSpecialItemsList.
		if (mSecondaryItemList.ListItems != null && mSecondaryItemList.ListItems.Count > 0) {
			mSecondaryItemList.Visible = true;
			mSecondaryItemList.LayoutHorizontal(mSecondaryItemScrollListSize, mScrollListItemSize);
			mSecondaryItemList.HandleResize();
			if (listPosition != FUtil.InvalidScrollPosition) {
				mSecondaryItemList.SetScrollPosition(listPosition);
			} else {
				Vector2 boundsPos = new Vector2(mSecondaryItemList.MaxScrollX, mSecondaryItemList.MinScrollY);
				mSecondaryItemList.SetScrollPosition(boundsPos);
			}
		} else {
			mSecondaryItemList.Visible = false;
		}
	}
}
