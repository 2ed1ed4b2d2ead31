/*
 * Builds and runs a full-screen upgrades page. The page has a horizontal strip of upgrade
 * categories and a detail panel for the chosen category. It also has a tabbed, scrollable list of
 * that category's upgrades and an upgrade panel with buy, equip or owned controls. Layout creates
 * each widget once and re-applies its constraints for portrait or landscape; the Fill methods then
 * populate content from mCurrentUpgradeCategory and mCurrentUpgrade, with FillAll as the shared
 * reset path after category, gender or purchase changes. Purchases pass through confirmation
 * dialogs, IAP packs or a gold-shortfall store page, and a successful one rebuilds the page and
 * advances the forced flow. The forced flow (mForcedFlowState) points a popup first at a list
 * entry, then at the buy button, then shows a completion dialog and a final hint on the close
 * button, darkening other widgets and catching stray presses with an oversized collider.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All widgets are kept in fields so Layout can run again and reuse them; only their constraints
/// and parent links are re-applied on each pass.
/// </summary>
public class FPageUpgrades2 : FUIPage
{
	/// <summary>
	/// CategoryPanelSize constrains both mCategoryPanel and its background.
	/// CategoryVisualBackgroundSize.x also sets the width of the category title and of every stat
	/// label, so changing it resizes those texts as well.
	/// </summary>
	public Vector2 CategoryPanelSize = new Vector2(292,280);
	public Vector2 CategoryVisualSize = new Vector2(172,172);
	public Vector2 CategoryVisualBackgroundSize = new Vector2(176,220);
	
	/// <summary>
	/// UpgradePanelSize sizes mUpgradePanel and its darken node, and UpgradePanelBackgroundSize
	/// sizes the background. The title and details labels each get 90% of the background width (378
	/// of 420).
	/// </summary>
	public Vector2 UpgradePanelSize = new Vector2(420,280);
	public Vector2 UpgradePanelBackgroundSize = new Vector2(420,280);
	/// <summary>
	/// UpgradeVisualSize also drives the godray, which is drawn 10% larger (about 127.6 square).
	/// UpgradeVisualBackgroundSize divided by 5 gives each pip's size: 126 / 5 = 25.2 square.
	/// </summary>
	public Vector2 UpgradeVisualSize = new Vector2(116,116);
	public Vector2 UpgradeVisualBackgroundSize = new Vector2(126,126);

	/// <summary>
	/// The portrait list area is 380 tall and is laid out in two rows of 190-tall entries (2 x 190
	/// = 380). The landscape area is a single horizontal row whose 190 height equals one entry.
	/// </summary>
	public Vector2 ListPanelSizePortrait = new Vector2(736,400);
	public Vector2 ListPanelScrollSizePortrait = new Vector2(724,380);
	public Vector2 ListPanelSizeLandscape = new Vector2(992,200);
	public Vector2 ListPanelScrollSizeLandscape = new Vector2(980,190);
	public Vector2 ListUpgradeEntrySize = new Vector2(160,190);
	public Vector2 ListUpgradeEntryBackgroundSize = new Vector2(160,160);
	public Vector2 ListUpgradeEntryVisualSize = new Vector2(108,108);
	/// <summary>
	/// Category strip sizes: entries are 106 square inside scroll areas 114 tall in both
	/// orientations, and the strip is laid out horizontally either way.
	/// </summary>
	public Vector2 ListCategoryPanelSizePortrait = new Vector2(704,114);
	public Vector2 ListCategoryPanelScrollSizePortrait = new Vector2(692,114);
	public Vector2 ListCategoryPanelSizeLandscape = new Vector2(960,124);
	public Vector2 ListCategoryPanelScrollSizeLandscape = new Vector2(948,114);
	public Vector2 ListCategoryEntrySize = new Vector2(106,106);
	public Vector2 ListCategoryEntryBackgroundSize = new Vector2(100,100);
	public Vector2 ListCategoryEntryVisualSize = new Vector2(96,96);

	/// <summary>
	/// Sentinel for no saved scroll position. FillListPanel compares its argument with it and, on a
	/// match, scrolls to (MaxScrollX, MinScrollY) instead of restoring a position.
	/// </summary>
	public static Vector2 cInvalidScrollPosition = new Vector2(-100000,-100000);
	
	/// <summary>
	/// Offset passed to every forced-flow popup when it points at its target node;
	/// ForcedUpgradeLayout reuses it so the popup lands in the same place after a relayout.
	/// </summary>
	protected Vector2 mPopupOffset = new Vector2(0,10);
	
	/// <summary>
	/// Filled on the first DarkenChildren call and reused after that. UnDarkenChildren resets these
	/// nodes plus the list and upgrade-panel nodes to white.
	/// </summary>
	protected List<FNode> mForcedFlowNodesToDarken = new List<FNode>();
	
	//
	//Widgets
	//
	// Background
	protected FUICollider mScreenCollider;
	/// <summary>
	/// Screen-sized collider added to the page before mDialog; any press that reaches it clears
	/// popups through HandleBackgroundTapStart.
	/// </summary>
	protected FUICollider mBackgroundCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FSprite mSedimentPattern;
	protected FMapLevelGridTiledSprite mPattern1;
	protected FMapLevelGridTiledSprite mPattern2;
	protected FMapLevelGridTiledSprite mPattern3;
	
	protected FLabel mTitle;
	protected FUIButton mCancelButton;
	protected FUIPinballText mGoldAmountLabel;
	protected FSprite mGoldIcon;
		
	// Category Panel
	protected FNode mCategoryPanel;
	protected FSlicedSprite mCategoryBackground;
	protected FSlicedSprite mCategoryVisualBackground;
	protected FNode mCategoryVisual;
	protected FLabel mCategoryTitle;
	protected FUIButton mCategoryLeftButton;
	protected FUIButton mCategoryRightButton;
	protected FUIButton mCategoryMaleButton;
	protected FUIButton mCategoryFemaleButton;
	protected List<FLabel> mCategoryStats;
	
	// Upgrade Panel
	protected FNode mUpgradePanel;
	/// <summary>
	/// Holds most of the upgrade panel's content so DarkenChildren can tint it as one group. The
	/// buy button and the upgrade visual are attached to mUpgradePanel directly, outside this node.
	/// </summary>
	protected FNode mUpgradePanelDarkenNode;
	protected FSlicedSprite mUpgradeBackground;
	protected FSlicedSprite mUpgradeVisualBackground;
	protected FNode mUpgradeVisual;
	protected FLabel mUpgradeTitle;
	protected FLabel mUpgradeDetails;
	protected FSprite mUpgradeCostIcon;
	protected FLabel mUpgradeCost;
	/// <summary>
	/// Gold purchase button. The IAP button shares its release handler, HandleUpgradeBuyButton,
	/// which branches on mCurrentUpgrade.IsIAP.
	/// </summary>
	protected FUIButton mUpgradeBuyButton;
	protected FUIButton mIAPUpgradeBuyButton;
	protected FUIButton mUpgradeEquipButton;
	protected FLabel mUpgradeOwnedLabel;
	/// <summary>
	/// Six rank pips. Refresh shows MaximumRank + 1 of them (at most six) and uses the filled
	/// sprite for the ranks already reached.
	/// </summary>
	protected List<FSprite> mPips;
	protected FSprite mGodray;
	
	// Upgrade List
	protected FNode mListPanel;
	/// <summary>
	/// Carries the list background, tabs and empty-list label so they can be darkened together; the
	/// scroll list itself hangs from mListPanel.
	/// </summary>
	protected FNode mListPanelDarkenNode;
	protected FSlicedSprite mListBackground;
	protected FUIScrollList mList;
	protected List<FUIButton> mListTabs;
	/// <summary>
	/// Starts as Upgrades, the enum's first member. Only HandleListTab and SetListAndTabForItem
	/// change it, and FillListPanel reads it to choose its filter.
	/// </summary>
	protected ListTabs mCurrentListTab;
	protected FLabel mListNothingToSee;
	
	// Upgrade Category List
	protected FNode mCategoryListPanel;
	protected FSlicedSprite mCategoryListBackground;
	protected FUIScrollList mCategoryList;
	
	//
	//Data
	//
	protected FUpgradeCategory mCurrentUpgradeCategory;
	protected FUpgrade mCurrentUpgrade;
	
	//
	// Forced Upgrade Flow
	//
	protected FNode mCurrentForcedNode;
	
	/// <summary>
	/// Forced-flow steps in order. None comes before the flow, Popup1 while the entry is
	/// highlighted, Popup2 while the buy button is highlighted, ConfirmPurchase while the confirm
	/// dialog is open, and Done after the purchase. HandleAndroidBackButton swallows the back
	/// button in the middle three.
	/// </summary>
	public enum ForcedUpgrageFlowStates { FUFS_None, FUFS_Popup1, FUFS_Popup2, FUFS_ConfirmPurchase, FUFS_Done };
	protected ForcedUpgrageFlowStates mForcedFlowState;
	protected FUIPopup mForcedUpgradePopup;
	protected string mForcedUpgradePopupTitle;
	protected string mForcedUpgradePopupBody;
	
	/// <summary>
	/// Upgrade that the forced flow targets. TriggerForcedFlow reads it, so it must be set before
	/// that call.
	/// </summary>
	public FUpgrade ForcedFlowUpgradeItem{ get; set; }
	
	public FUpgradeCategory CurrentUpgradeCategory
	{
		get{ return mCurrentUpgradeCategory; }
	}
	
	/// <summary>
	/// Member order matches the tab buttons' Data values 0, 1 and 2 and their
	/// UpgradePageTab{i}Title localisation keys, so reordering members reorders the tabs.
	/// </summary>
	public enum ListTabs 
	{ 
		Upgrades, 			// General upgrades
		Parts,				// Equipped parts upgrades (limbs, weapons, etc.)
		Colors				// Equipped parts recolors
	}	
	
	/// <summary>
	/// Tint applied by DarkenChildren to everything outside the forced-flow focus; UnDarkenChildren
	/// restores white.
	/// </summary>
	private Color darkenColor = new Color(.6f,.6f,.6f);
	
	// Constructor
	// ===============================================
	public FPageUpgrades2 () : base ("PageUpgrades")
	{
	}
	
	// Initialization
	// ===============================================
	public override void Initialize ()
	{
		base.Initialize();
		
		// mDialog slides in to its resting place and out to half a screen plus 400 units below
		// centre. It uses a back ease at both ends, over 0.4 seconds each.
		TransitionDialogInTime = .4f;
		TransitionDialogOutTime = .4f;
		TransitionStyle = TransitionStyles.Position;
		TransitionInPosition = new Vector2(0, 0);
		TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400);
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		DarkenLowerPages = true;
		FullScreen = true;
		
		mForcedFlowState = ForcedUpgrageFlowStates.FUFS_None;
		
		// Layout is built to run more than once. Each widget is created only when its field is
		// null, while its constraints and parent are applied again on every call.
		Layout(LayoutStyles.Portrait);
	}
	
	// Layout
	// ===============================================
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		//
		// Screen Collider
		//
		if(mBackgroundCollider == null)
		{
			mBackgroundCollider = new FUICollider("Upgrades");
			mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
		}
		// Sized to the whole screen and added to the page ahead of mDialog, so only presses not
		// taken by the dialog's widgets reach it.
		mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
		mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		AddChild(mBackgroundCollider);
		
		if(mScreenCollider == null)
		{
			mScreenCollider = new FUICollider("ForcedFlowScreenCollider");
			mScreenCollider.SignalPress += HandleScreenPress;
		}
		// Twice the screen size in each axis, centred on whatever container holds it. It is not
		// attached here; the forced-flow methods parent it just below the highlighted node, so
		// presses elsewhere land on it and call Flash.
		mScreenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width*2), Mathf.FloorToInt(Futile.Screen.Height*2));
		mScreenCollider.AddSimpleConstraintX(Futile.Screen.Width*2, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mScreenCollider.AddSimpleConstraintY(Futile.Screen.Height*2, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		
		//
		// Container
		//
		if(mDialog == null)
		{
			mDialog = new FNode("Upgrades");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		AddChild(mDialog);
		
		//
		// Background
		//
		float backgroundBorderInset = 8;
	
		if(mBackground == null)
		{
			mBackground = new FSlicedSprite("UpgradesBackground", "DialogBG02.png");
		}
		// The background and frame are 8 units larger than the screen in each axis and centred, so
		// each edge sits 4 units past the screen border.
		mBackground.AddSimpleConstraintX(Futile.Screen.Width + backgroundBorderInset, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height + backgroundBorderInset, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mDialog.AddChild(mBackground);

		if(mSedimentPattern == null)
		{
			mSedimentPattern = new FSprite("SedimentBG", "SedimentPattern.png");
			mSedimentPattern.Color = FUtil.FromHex(Color, "FFFFFF4D");	
		}
		mSedimentPattern.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mSedimentPattern.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mDialog.AddChild(mSedimentPattern);
		
		if(mPattern1 == null)
		{
			mPattern1 = new FMapLevelGridTiledSprite();
			mPattern1.Color = FUtil.FromHex(Color, "257EBA4D");	
			mPattern1.Angle = 90;
			// Each pattern strip is rotated 90 degrees with a 1 x 7 tile grid. The three copies
			// differ only in where Layout places them: near the top, below the category strip, and
			// above the list.
			mPattern1.SetBackground("DialogPattern.png", 80, 216, new Vector2(1, 7));
		}
		mPattern1.AddSimpleConstraintX(216, null, Sides.Left, Sides.Left, 0, ScaleControls.All);
		mPattern1.AddSimpleConstraintY(80, null, Sides.Top, Sides.Top, -20, ScaleControls.All);
		mDialog.AddChild(mPattern1);

		if(mPattern2 == null)
		{
			mPattern2 = new FMapLevelGridTiledSprite();
			mPattern2.Color = FUtil.FromHex(Color, "257EBA4D");	
			mPattern2.Angle = 90;
			mPattern2.SetBackground("DialogPattern.png", 80, 216, new Vector2(1, 7));
		}
		mPattern2.AddSimpleConstraintX(216, null, Sides.Left, Sides.Left, 0, ScaleControls.All);
		// The offset is -110 minus the landscape category strip height (124), giving -234 from the
		// top in both orientations.
		mPattern2.AddSimpleConstraintY(80, null, Sides.Top, Sides.Top, -110 - ListCategoryPanelSizeLandscape.y, ScaleControls.All);
		mDialog.AddChild(mPattern2);

		// Raises the third strip from the bottom by the list height less 10, which is 190 in
		// landscape and 390 in portrait.
		float pattern3YOffset = ListPanelSizeLandscape.y - 10;
		if(style == LayoutStyles.Portrait)
		{
			pattern3YOffset = ListPanelSizePortrait.y - 10;
		}
		if(mPattern3 == null)
		{
			mPattern3 = new FMapLevelGridTiledSprite();
			mPattern3.Color = FUtil.FromHex(Color, "257EBA4D");	
			mPattern3.Angle = 90;
			mPattern3.SetBackground("DialogPattern.png", 80, 216, new Vector2(1, 7));
		}
		mPattern3.AddSimpleConstraintX(216, null, Sides.Left, Sides.Left, 0, ScaleControls.All);
		mPattern3.AddSimpleConstraintY(80, null, Sides.Bottom, Sides.Bottom, pattern3YOffset, ScaleControls.All);
		mDialog.AddChild(mPattern3);
		
		if(mBackgroundBorder == null)
		{
			mBackgroundBorder = new FSlicedSprite("UpgradesBackgroundBorder", "DialogFrame.png");
		}
		mBackgroundBorder.AddSimpleConstraintX(Futile.Screen.Width + backgroundBorderInset, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mBackgroundBorder.AddSimpleConstraintY(Futile.Screen.Height + backgroundBorderInset, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mDialog.AddChild(mBackgroundBorder);
		
	
		//
		// Title
		//
		if(mTitle == null)
		{
			mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("Upgrades"));
			mTitle.PointSize = 56;
		}
		if(style == LayoutStyles.Portrait)
		{
			mTitle.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		}
		else
		{
			mTitle.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		}
		
		mTitle.AddSimpleConstraintY(56, null, Sides.Top, Sides.Top, -32, ScaleControls.All);
		mDialog.AddChild(mTitle);
		
		//
		// Gold Amount
		//
		if(mGoldIcon == null)
		{
			mGoldIcon = new FSprite("IconCurrencyGold.png");
		}
		mGoldIcon.AddSimpleConstraintX(56, null, Sides.Left, Sides.Left, 84, ScaleControls.All);
		mGoldIcon.AddSimpleConstraintY(56, null, Sides.Top, Sides.Top, -32, ScaleControls.All);
		mDialog.AddChild(mGoldIcon);
		
		if(mGoldAmountLabel == null)
		{
			mGoldAmountLabel = new FUIPinballText(FHUD.DefaultTitleFont,"");
			// The n0 format prints group separators and no decimals; 12345 shows as 12,345 under a
			// culture that uses commas.
			mGoldAmountLabel.FormatString = "{0:n0}";
			mGoldAmountLabel.SetNumber(FApp.PlayerData.Gold, 0f, false, "");
			mGoldAmountLabel.PointSize = 32;
			mGoldAmountLabel.Justify(Sides.Left, Sides.Bottom);
		}
		mGoldAmountLabel.AddSimpleConstraintX(144, null, Sides.Center, Sides.Left, 0, ScaleControls.All);
		mGoldAmountLabel.AddSimpleConstraintY(56, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		// Parented to the gold icon rather than the dialog, so it follows the icon's position.
		mGoldIcon.AddChild(mGoldAmountLabel);
		
		//
		// Close Button
		//
		if(mCancelButton == null)
		{
			mCancelButton = new FUIButton("UpgradesCancelButton");
			// Collider scale 2 in each axis, so the touch area is larger than the 56-unit graphic.
			mCancelButton.SetColliderSizeScale(2,2);
			mCancelButton.SetBackground("Close03.png");
			mCancelButton.HandleRelease += HandleCloseButton;
		}
		mCancelButton.AddSimpleConstraintX(56, null, Sides.Right, Sides.Right, -14, ScaleControls.All);
		mCancelButton.AddSimpleConstraintY(56, null, Sides.Top, Sides.Top, -14, ScaleControls.All);
		mDialog.AddChild(mCancelButton);

		//
		// Category List Panel
		//
		if(mCategoryListPanel == null)
		{
			mCategoryListPanel = new FNode("UpgradesCategoryListPanel");
		}
		if(style == LayoutStyles.Portrait)
		{
			mCategoryListPanel.AddSimpleConstraintX(ListCategoryPanelSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			// In portrait the category strip is placed against the title with a -16 offset; in
			// landscape it is placed against mPattern1 with -5.
			mCategoryListPanel.AddSimpleConstraintY(ListCategoryPanelSizePortrait.y, mTitle, Sides.Bottom, Sides.Top, -16, ScaleControls.All);
		}
		else
		{
			mCategoryListPanel.AddSimpleConstraintX(ListCategoryPanelSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All); 
			mCategoryListPanel.AddSimpleConstraintY(ListCategoryPanelSizeLandscape.y, mPattern1, Sides.Bottom, Sides.Top, -5, ScaleControls.All);
			
		}
		mDialog.AddChild(mCategoryListPanel);
		
		if(mCategoryListBackground == null)
		{
			mCategoryListBackground = new FSlicedSprite("DialogBGStone.png");
		}
		if(style == LayoutStyles.Portrait)
		{
			mCategoryListBackground.AddSimpleConstraintX(ListCategoryPanelSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mCategoryListBackground.AddSimpleConstraintY(ListCategoryPanelSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
		}
		else
		{
			mCategoryListBackground.AddSimpleConstraintX(ListCategoryPanelSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mCategoryListBackground.AddSimpleConstraintY(ListCategoryPanelSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
			
		}
		mCategoryListPanel.AddChild(mCategoryListBackground);

		if(mCategoryList == null)
		{
			mCategoryList = new FUIScrollList("UpgradesCategoryList");
			// Initialized once with the portrait scroll size. The LayoutHorizontal calls below and
			// in FillCategoryListPanel re-apply whichever orientation is active.
			mCategoryList.Initialize(ListCategoryPanelScrollSizePortrait, ListCategoryEntrySize);
		}
		if(style == LayoutStyles.Portrait)
		{
			mCategoryList.AddSimpleConstraintX(ListCategoryPanelScrollSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mCategoryList.AddSimpleConstraintY(ListCategoryPanelScrollSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
		}
		else
		{
			mCategoryList.AddSimpleConstraintX(ListCategoryPanelScrollSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mCategoryList.AddSimpleConstraintY(ListCategoryPanelScrollSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
	
		}

		mCategoryListPanel.AddChild(mCategoryList);
		
		if(style == LayoutStyles.Portrait)
		{
			mCategoryList.LayoutHorizontal(ListCategoryPanelScrollSizePortrait, ListCategoryEntrySize);
		}
		else
		{
			mCategoryList.LayoutHorizontal(ListCategoryPanelScrollSizeLandscape, ListCategoryEntrySize);
		}


		mCategoryList.DeselectDistance = 256;
		mCategoryList.ClipToExtents = true;
		
		// Both detail panels sit 37 units below the category strip in portrait and 4 units below
		// it in landscape.
		float categoryPanelYOffset = -4;
		float upgradePanelYOffset = -4;
		if(style == LayoutStyles.Portrait)
		{
			categoryPanelYOffset = -37;
			upgradePanelYOffset = -37;
		}
		
		//
		// Category Panel
		//
		if(mCategoryPanel == null)
		{
			mCategoryPanel = new FNode("UpgradesCategoryPanel");
		}
		if(style == LayoutStyles.Portrait)
		{
			// In portrait the category panel is pinned 20 units in from the dialog's right edge,
			// mirroring the upgrade panel 20 units in from the left; landscape places both
			// relative to the screen centre instead.
			mCategoryPanel.AddSimpleConstraintX(CategoryPanelSize.x, mDialog, Sides.Right, Sides.Right, -20, ScaleControls.All);
			
		}
		else
		{
			mCategoryPanel.AddSimpleConstraintX(CategoryPanelSize.x, null, Sides.Center, Sides.Left, 95, ScaleControls.All);
		
		}
		mCategoryPanel.AddSimpleConstraintY(CategoryPanelSize.y, mCategoryListPanel, Sides.Bottom, Sides.Top, categoryPanelYOffset, ScaleControls.All);
		mDialog.AddChild(mCategoryPanel);
		
		if(mCategoryBackground == null)
		{
			mCategoryBackground = new FSlicedSprite("DialogBG03.png");
		}
		mCategoryBackground.AddSimpleConstraintX(CategoryPanelSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mCategoryBackground.AddSimpleConstraintY(CategoryPanelSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mCategoryPanel.AddChild(mCategoryBackground);
		
		if(mCategoryVisualBackground == null)
		{
			mCategoryVisualBackground = new FSlicedSprite("ButtonInternal.png");
		}
		mCategoryVisualBackground.AddSimpleConstraintX(CategoryVisualBackgroundSize.x, null, Sides.Left, Sides.Left, 24, ScaleControls.All);
		mCategoryVisualBackground.AddSimpleConstraintY(CategoryVisualBackgroundSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mCategoryBackground.AddChild(mCategoryVisualBackground);
		
		if(mCategoryTitle == null)
		{
			mCategoryTitle = new FLabel(FHUD.DefaultBodyFont,"");
			mCategoryTitle.PointSize = 36;
			mCategoryTitle.ShrinkToFitContainer(true, 36, 14);
			mCategoryTitle.Color = FLoc.GetFontColor("PageUpgrades.ItemTitle", FUtil.FromHex(Color, "4C260C"));
		}
		mCategoryTitle.AddSimpleConstraintX(CategoryVisualBackgroundSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mCategoryTitle.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, -4, ScaleControls.All);
		mCategoryVisualBackground.AddChild(mCategoryTitle);
		
		if(mCategoryMaleButton == null)
		{
			mCategoryMaleButton = new FUIButton("CategoryMaleButton");
			mCategoryMaleButton.SetBackground("ButtonConfirm.png", 64,64);
			mCategoryMaleButton.SetForeground("UIMale.png", 48);
			mCategoryMaleButton.HandleRelease += HandleCategoryGenderButton;
			// Data selects the gender: 0 here and 1 on the female button.
			// HandleCategoryGenderButton treats any non-zero value as Female.
			mCategoryMaleButton.Data = 0;
		}
		mCategoryMaleButton.AddSimpleConstraintX(64, mCategoryVisualBackground, Sides.Right, Sides.Left, 9, ScaleControls.All);
		mCategoryMaleButton.AddSimpleConstraintY(64, mCategoryVisualBackground, Sides.Top, Sides.Top, -30, ScaleControls.All);
		mCategoryBackground.AddChild(mCategoryMaleButton);
		
		if(mCategoryFemaleButton == null)
		{
			mCategoryFemaleButton = new FUIButton("CategoryFemaleButton");
			mCategoryFemaleButton.SetBackground("ButtonConfirm.png", 64, 64);
			mCategoryFemaleButton.SetForeground("UIFemale.png", 48);
			mCategoryFemaleButton.HandleRelease += HandleCategoryGenderButton;
			mCategoryFemaleButton.Data = 1;
		}
		mCategoryFemaleButton.AddSimpleConstraintX(64, mCategoryMaleButton, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mCategoryFemaleButton.AddSimpleConstraintY(64, mCategoryMaleButton, Sides.Bottom, Sides.Top, -16, ScaleControls.All);
		mCategoryBackground.AddChild(mCategoryFemaleButton);
		
		// The four stat labels get their constraints only when created, unlike most widgets here.
		// Their offsets step down 28 units each (-2, -30, -58, -86), one line per stat.
		if(mCategoryStats == null)			
		{
			mCategoryStats = new List<FLabel>();
			
			for(int i=0; i< 4; i++)
			{
				FLabel statLabel = new FLabel(FHUD.DefaultBodyFont,"");
				statLabel.PointSize = 24;
				statLabel.ShrinkToFitContainer(true, 24, 14);
				statLabel.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(Color, "BD742A"));
				statLabel.Justify(Sides.Left, Sides.Middle);
				statLabel.AddSimpleConstraintX(CategoryVisualBackgroundSize.x, mCategoryVisualBackground, Sides.Left, Sides.Left, 0, ScaleControls.All);
				statLabel.AddSimpleConstraintY(28, mCategoryVisualBackground, Sides.Bottom, Sides.Top, -2 -(i*28), ScaleControls.All);
				mCategoryBackground.AddChild(statLabel);
				mCategoryStats.Add(statLabel);
			}
		}
		
		// Released so FillCategoryPanel, which builds the visual only when the field is null,
		// creates a fresh one under the re-laid-out background.
		if(mCategoryVisual != null)
		{
			FVisualDefinition.ReleaseNode(mCategoryVisual);
			mCategoryVisual = null;
		}

		// On the first layout, picks the first non-null category the UpgradeCategories dictionary
		// enumerates; later layouts keep the current choice.
		if(mCurrentUpgradeCategory == null)
		{
			foreach(KeyValuePair<string, FUpgradeCategory> kvp in FUpgradeManager.UpgradeCategories)
			{
				FUpgradeCategory u = kvp.Value;
				if(u != null)
				{
					mCurrentUpgradeCategory = u;
					break;
				}
			}
		}
		
		mCategoryPanel.ResizeChildren();
		
	
		// Runs after ResizeChildren so the new visual is added to an already sized background.
		FillCategoryPanel();

		//
		// Upgrade Panel
		//
		if(mUpgradePanel == null)
		{
			mUpgradePanel = new FNode("UpgradesUpgradePanel");
		}
		if(style == LayoutStyles.Portrait)
		{
			mUpgradePanel.AddSimpleConstraintX(UpgradePanelSize.x, mDialog, Sides.Left, Sides.Left, 20, ScaleControls.All);
			
		}
		else
		{
			mUpgradePanel.AddSimpleConstraintX(UpgradePanelSize.x, null, Sides.Center, Sides.Right, 5, ScaleControls.All);

		}
		mUpgradePanel.AddSimpleConstraintY(UpgradePanelSize.y, mCategoryListPanel, Sides.Bottom, Sides.Top, upgradePanelYOffset, ScaleControls.All);
		mDialog.AddChild(mUpgradePanel);

		if(mUpgradePanelDarkenNode == null)
		{
			mUpgradePanelDarkenNode = new FNode("UpgradesUpgradePanel");
		}
		mUpgradePanelDarkenNode.AddSimpleConstraintX(UpgradePanelSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mUpgradePanelDarkenNode.AddSimpleConstraintY(UpgradePanelSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mUpgradePanel.AddChild(mUpgradePanelDarkenNode);

		if(mUpgradeBackground == null)
		{
			mUpgradeBackground = new FSlicedSprite("DialogBG03.png");
		}
		mUpgradeBackground.AddSimpleConstraintX(UpgradePanelBackgroundSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mUpgradeBackground.AddSimpleConstraintY(UpgradePanelBackgroundSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mUpgradePanelDarkenNode.AddChild(mUpgradeBackground);
		
		if(mUpgradeVisualBackground == null)
		{
			mUpgradeVisualBackground = new FSlicedSprite("ButtonInternalOutline.png");
			mUpgradeVisualBackground.Color = FUtil.FromHex(Color, "FFCE00");
		}
		mUpgradeVisualBackground.AddSimpleConstraintX(UpgradeVisualBackgroundSize.x, null, Sides.Left, Sides.Left, 24, ScaleControls.All);
		mUpgradeVisualBackground.AddSimpleConstraintY(UpgradeVisualBackgroundSize.y, null, Sides.Bottom, Sides.Bottom, 40, ScaleControls.All);
		mUpgradePanelDarkenNode.AddChild(mUpgradeVisualBackground);

		if(mGodray == null)
		{
			mGodray = new FSprite("Godray.png");
		}
		// The godray is 10% larger than the visual and parented to the visual background.
		// FillUpgradePanel spins it, and it stops when the panel is hidden.
		mGodray.AddSimpleConstraintX(UpgradeVisualSize.x * 1.1f, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mGodray.AddSimpleConstraintY(UpgradeVisualSize.y * 1.1f, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mUpgradeVisualBackground.AddChild(mGodray);
		
		
		if(mPips == null)
		{
			mPips = new List<FSprite>();
			for(int i = 0; i < 6; i++)
			{
				FSprite pip = new FSprite("PipBG.png");
				mPips.Add(pip);
			}		
		}
		for(int i = 0; i < mPips.Count; i++)
		{
			// Pips line up along the top of the visual background, each 25.2 wide at x = i x 25.2
			// + 4, so pip 0 starts at 4 and pip 5 at 130.
			mPips[i].AddSimpleConstraintX(UpgradeVisualBackgroundSize.x/5, mUpgradeVisualBackground, Sides.Left, Sides.Left, (i * (UpgradeVisualBackgroundSize.x/5)) + 4, ScaleControls.All);
			mPips[i].AddSimpleConstraintY(UpgradeVisualBackgroundSize.y/5, mUpgradeVisualBackground, Sides.Bottom, Sides.Top, 0, ScaleControls.All);
			mUpgradePanelDarkenNode.AddChild(mPips[i]);
		}

		if(mUpgradeTitle == null)
		{
			mUpgradeTitle = new FLabel(FHUD.DefaultBodyFont,"");
			mUpgradeTitle.PointSize = 42;
			mUpgradeTitle.ShrinkToFitContainer(true, 42, 14);
			mUpgradeTitle.Color = FLoc.GetFontColor("PageUpgrades.ItemTitle", FUtil.FromHex(Color, "4C260C"));
		}
		mUpgradeTitle.AddSimpleConstraintX(UpgradePanelBackgroundSize.x * .9f, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mUpgradeTitle.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, -8, ScaleControls.All);
		mUpgradePanelDarkenNode.AddChild(mUpgradeTitle);

		if(mUpgradeDetails == null)
		{
			mUpgradeDetails = new FLabel(FHUD.DefaultBodyFont,"");
			mUpgradeDetails.ClipAndWrap(true);
			mUpgradeDetails.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(Color, "BD742A"));
			mUpgradeDetails.Justify(Sides.Center, Sides.Top);
			mUpgradeDetails.ShrinkToFitContainer(true, 28, 14);
		}
		// Point size is reset to 28 on every layout, outside the creation block, so each pass
		// starts from the full size before shrink-to-fit applies.
		mUpgradeDetails.PointSize = 28;
		mUpgradeDetails.AddSimpleConstraintX(UpgradePanelBackgroundSize.x * .9f, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
		mUpgradeDetails.AddSimpleConstraintY(64, mUpgradeTitle, Sides.Bottom, Sides.Top, 0, ScaleControls.All);
		mUpgradePanelDarkenNode.AddChild(mUpgradeDetails);
		
		int smallButtonWidth = 200;
	
		if(mUpgradeEquipButton == null)
		{
			mUpgradeEquipButton = new FUIButton("UpgradeBuyButton");
			mUpgradeEquipButton.SetBackground("ButtonConfirm.png",smallButtonWidth, 72);
			mUpgradeEquipButton.SetText(FLoc.GetString("EquipButton"), "DimboBodyStroke", 48);
			mUpgradeEquipButton.HandleRelease += HandleUpgradeEquipButton;
		}
		// The equip button, owned label, buy button and IAP button all share this 200 x 72 slot 32
		// units in from the right. FillUpgradePanel attaches at most one of them.
		mUpgradeEquipButton.AddSimpleConstraintX(smallButtonWidth, null, Sides.Right, Sides.Right, -32, ScaleControls.All);
		mUpgradeEquipButton.AddSimpleConstraintY(72, null, Sides.Middle, Sides.Top, 0, ScaleControls.All);
		mUpgradePanelDarkenNode.AddChild(mUpgradeEquipButton);
		
		if(mUpgradeOwnedLabel == null)
		{
			mUpgradeOwnedLabel = new FLabel("UpgradeOwnedLabel", "DimboBodyStroke", FLoc.GetString("UpgradeOwned"));
			mUpgradeOwnedLabel.PointSize = 54;
			mUpgradeOwnedLabel.Rotation = -15;
		}
		mUpgradeOwnedLabel.AddSimpleConstraintX(smallButtonWidth, null, Sides.Right, Sides.Right, -32, ScaleControls.All);
		mUpgradeOwnedLabel.AddSimpleConstraintY(72, null, Sides.Middle, Sides.Top, 0, ScaleControls.All);
		// Upgrade is added in Fill()
		
		if(mUpgradeBuyButton == null)
		{
			mUpgradeBuyButton = new FUIButton("UpgradeBuyButton");
			mUpgradeBuyButton.SetBackground("ButtonConfirm.png", smallButtonWidth, 72);
			mUpgradeBuyButton.HandleRelease += HandleUpgradeBuyButton;
		}
		mUpgradeBuyButton.AddSimpleConstraintX(smallButtonWidth, null, Sides.Right, Sides.Right, -32, ScaleControls.All);
		mUpgradeBuyButton.AddSimpleConstraintY(72, null, Sides.Middle, Sides.Top, 0, ScaleControls.All);
		// The buy button sits on mUpgradePanel, not the darken node, so tinting that node in
		// forced-flow step two leaves the button it points at untinted.
		mUpgradePanel.AddChild(mUpgradeBuyButton);
		
		
		if(mUpgradeCostIcon == null)
		{
			mUpgradeCostIcon = new FSprite("IconCurrencyGold.png");
		}
		mUpgradeCostIcon.AddSimpleConstraintX(56, null, Sides.Left, Sides.Left, 8, ScaleControls.All);
		mUpgradeCostIcon.AddSimpleConstraintY(56, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mUpgradeBuyButton.AddChild(mUpgradeCostIcon);
		
		if(mUpgradeCost == null)
		{
			mUpgradeCost = new FLabel(FHUD.DefaultTitleFont,"");
			mUpgradeCost.Color = Color.white;
			mUpgradeCost.Justify(Sides.Left, Sides.Middle);
		}
		float upgradeCostPointSize = 40;
		mUpgradeCost.PointSize = upgradeCostPointSize;
		mUpgradeCost.ShrinkToFitContainer(true, upgradeCostPointSize, 14);
		// Width left for the cost text beside the 56-wide icon: 200 - 56 - 20 = 124.
		float buttonContentWidth = smallButtonWidth - 56 - 20;
		float rightPadding = 4;
		
		// The 4-unit gap between icon and cost is dropped when the language check reports Chinese.
		mUpgradeCost.AddSimpleConstraintX(buttonContentWidth, mUpgradeCostIcon, Sides.Right, Sides.Left, Yodo1Manager.IsLanguageChinese()?0:rightPadding, ScaleControls.All);
		mUpgradeCost.AddSimpleConstraintY(64, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		mUpgradeBuyButton.AddChild(mUpgradeCost);
		
		if(mIAPUpgradeBuyButton == null)
		{
			mIAPUpgradeBuyButton = new FUIButton("IAPUpgradeBuyButton");
			mIAPUpgradeBuyButton.SetBackground("ButtonConfirm.png", smallButtonWidth, 72);
			mIAPUpgradeBuyButton.SetText(FLoc.GetString("NoConnection"), "DimboBodyStroke", 48, 16);
			mIAPUpgradeBuyButton.HandleRelease += HandleUpgradeBuyButton;
		}
		mIAPUpgradeBuyButton.TextShrinkToFitContainer(true, 48);
		mIAPUpgradeBuyButton.AddSimpleConstraintX(smallButtonWidth, null, Sides.Right, Sides.Right, -32, ScaleControls.All);
		mIAPUpgradeBuyButton.AddSimpleConstraintY(72, null, Sides.Middle, Sides.Top, 0, ScaleControls.All);
		// Upgrade Box is added in Fill()
		
		if(mUpgradeVisual != null)
		{
			// Released for the same reason as the category visual: FillUpgradePanel rebuilds it
			// only when the field is null.
			FVisualDefinition.ReleaseNode(mUpgradeVisual);
			mUpgradeVisual = null;
		}
		
		FillUpgradePanel();
		
		//
		// Upgrade List
		//
		if(mListPanel == null)
		{
			mListPanel = new FNode("UpgradesCategoryPanel");
		}
		
		if(mListPanelDarkenNode == null)
		{
			mListPanelDarkenNode = new FNode("ListPanelDarkenNode");
		}
		if(style == LayoutStyles.Portrait)
		{
			mListPanel.AddSimpleConstraintX(ListPanelSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListPanel.AddSimpleConstraintY(ListPanelSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 8, ScaleControls.All);
			
			mListPanelDarkenNode.AddSimpleConstraintX(ListPanelSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListPanelDarkenNode.AddSimpleConstraintY(ListPanelSizePortrait.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
		}
		else
		{
			mListPanel.AddSimpleConstraintX(ListPanelSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListPanel.AddSimpleConstraintY(ListPanelSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 8, ScaleControls.All);
			
			mListPanelDarkenNode.AddSimpleConstraintX(ListPanelSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListPanelDarkenNode.AddSimpleConstraintY(ListPanelSizeLandscape.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
			
		}
		mDialog.AddChild(mListPanel);
		mListPanel.AddChild(mListPanelDarkenNode);
		
		if(mListBackground == null)
		{
			mListBackground = new FSlicedSprite("ButtonInternal.png");
			mListBackground.Color = FUtil.FromHex(Color, "D2F9F5");
		}
		float listTabButtonWidth = 0;
		if(style == LayoutStyles.Portrait)
		{
			mListBackground.AddSimpleConstraintX(ListPanelSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListBackground.AddSimpleConstraintY(ListPanelSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
			listTabButtonWidth = ListPanelSizePortrait.x;
		}
		else
		{
			mListBackground.AddSimpleConstraintX(ListPanelSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListBackground.AddSimpleConstraintY(ListPanelSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
			listTabButtonWidth = ListPanelSizeLandscape.x;
		}
		mListPanelDarkenNode.AddChild(mListBackground);

		if(mListNothingToSee == null)
		{
			mListNothingToSee = new FLabel(FHUD.DefaultBodyFont,
										   FLoc.GetString("UpgradePageNothingInList"));
			mListNothingToSee.PointSize = 48;
			mListNothingToSee.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(Color, "BD742A"));
			mListNothingToSee.ClipAndWrap(true);
		}
		if(style == LayoutStyles.Portrait)
		{
			mListNothingToSee.AddSimpleConstraintX(ListPanelSizePortrait.x - 32, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListNothingToSee.AddSimpleConstraintY(ListPanelSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
		}
		else
		{
			mListNothingToSee.AddSimpleConstraintX(ListPanelSizeLandscape.x - 32, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mListNothingToSee.AddSimpleConstraintY(ListPanelSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
		}
		mListPanelDarkenNode.AddChild(mListNothingToSee);
		
		// Splits the list width evenly across the tabs, using FEnum<ListTabs>.Length as the count;
		// with three tabs that is 736 / 3 ≈ 245.3 in portrait.
		listTabButtonWidth /= FEnum<ListTabs>.Length;
		if(mListTabs == null)
		{
			mListTabs = new List<FUIButton>();
		
			for(int i = 0; i < FEnum<ListTabs>.Length; ++i)
			{
				FUIButton listTab = new FUIButton("UpgradeListTab" + i);
				// The background width is fixed from the first layout's orientation. Later layouts
				// update only the constraint width and position.
				listTab.SetBackground("ButtonInternalTab.png", listTabButtonWidth, 72);
				listTab.HandleRelease += HandleListTab;
				listTab.SetText(FLoc.GetString("UpgradePageTab" + i + "Title"), "DimboBodyStroke", 32);
				listTab.Data = i;
				listTab.TextShrinkToFitContainer(true, 32);
				mListTabs.Add(listTab);
			}
		}
		for(int i = 0; i < FEnum<ListTabs>.Length; ++i)
		{
			mListTabs[i].AddSimpleConstraintX(listTabButtonWidth, null, Sides.Left, Sides.Left, i * listTabButtonWidth, ScaleControls.All);
			// Each tab sits at i x tab width from the left, aligned to the list background's top
			// edge with a -5 offset, so the tabs form one row above the list.
			mListTabs[i].AddSimpleConstraintY(48, mListBackground, Sides.Top, Sides.Bottom, -5, ScaleControls.All);
			mListPanelDarkenNode.AddChild(mListTabs[i]);
		}
		
		if(mList == null)
		{
			mList = new FUIScrollList("UpgradesList");
			mList.Initialize(ListPanelScrollSizePortrait, ListUpgradeEntrySize);
		}
		if(style == LayoutStyles.Portrait)
		{
			mList.AddSimpleConstraintX(ListPanelScrollSizePortrait.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mList.AddSimpleConstraintY(ListPanelScrollSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
		
		}
		else
		{
			mList.AddSimpleConstraintX(ListPanelScrollSizeLandscape.x, null, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mList.AddSimpleConstraintY(ListPanelScrollSizeLandscape.y, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.All);
	
		}

		mListPanel.AddChild(mList);
		
		if(style == LayoutStyles.Portrait)
		{
			// Two rows in portrait because the 380-tall scroll area fits exactly two 190-tall
			// entries.
			mList.LayoutRows(ListPanelScrollSizePortrait, ListUpgradeEntrySize, 2); 
		}
		else
		{
			mList.LayoutHorizontal(ListPanelScrollSizeLandscape, ListUpgradeEntrySize);
		}

		mList.DeselectDistance = 256;
		mList.ClipToExtents = true;
		
		//
		// Fix up for forced flow
		//
		if(mScreenCollider.Container != null && mCurrentForcedNode != null)
		{
			mScreenCollider.MoveToTop();
			mCurrentForcedNode.MoveToTop();
		}
		
		HandleResize();
		
		// The popup is re-pointed one frame later, after the new constraints have taken effect.
		// ClearPopups nulls this field, so this runs only while a forced popup is still showing.
		if(mForcedUpgradePopup != null)
		{
			FNodeActionSequence action = new FNodeActionSequence(
				new FNodeActionDelayFrame(1),
				new FNodeActionCallMethod(delegate() 
				{
					ForcedUpgradeLayout(style);
				}, true)
			);
			mForcedUpgradePopup.AddAction(action);
		}
	}

	// ===============================================
	protected void FillCategoryListPanel()
	{
		// Rebuilds the strip with one entry per category in UpgradeCategoriesList order. Each
		// entry's collider is parented to the list's collider, and the strip is hidden if no
		// entries result.
		mCategoryList.RemoveItems();
		
		for(int i = 0; i < FUpgradeManager.UpgradeCategoriesList.Count; i++)
		{
			FUpgradeCategory uc = FUpgradeManager.UpgradeCategoriesList[i];
			
			FCategoryEntry2 e2 = new FCategoryEntry2();
			e2.Initialize(this, uc);
			
			mCategoryList.AddItem(e2);
			e2.Collider.SetParentContainerCollider(mCategoryList.GetCollider());
		}
		
		if(mCategoryList.ListItems != null && mCategoryList.ListItems.Count > 0)
		{
			mCategoryList.Visible = true;
			
			if(LayoutStyle == LayoutStyles.Portrait)
			{
				mCategoryList.LayoutHorizontal(ListCategoryPanelScrollSizePortrait, ListCategoryEntrySize);
		
			}
			else
			{
				mCategoryList.LayoutHorizontal(ListCategoryPanelScrollSizeLandscape, ListCategoryEntrySize);

			}
			mCategoryList.HandleResize();
			// Starts the strip at (MaxScrollX, MinScrollY) after HandleResize has updated those
			// limits.
			mCategoryList.SetScrollPosition(new Vector2(mCategoryList.MaxScrollX, mCategoryList.MinScrollY));
		}
		else
		{
			mCategoryList.Visible = false;
		}
	}
	
	// ===============================================
	protected void FillCategoryPanel()
	{
		// With no category, the whole category panel is detached and nothing else is filled.
		// Re-adding it on the next call restores it.
		if(mCurrentUpgradeCategory == null)
		{
			mDialog.RemoveChild(mCategoryPanel);
			return;
		}
		mDialog.AddChild(mCategoryPanel);
		
		//
		// Visual
		//
		if(mCategoryVisual == null && mCategoryVisualBackground != null)
		{
			mCategoryVisual = mCurrentUpgradeCategory.CreateVisual();		
			mCategoryVisual.AddSimpleConstraintX(CategoryVisualSize.x, null, Sides.Center, Sides.Center, 8, ScaleControls.All);
			mCategoryVisual.AddSimpleConstraintY(CategoryVisualSize.y, null, Sides.Middle, Sides.Middle, -24, ScaleControls.All);
			mCategoryVisual.SetAnimSpeed(1.0f);
			mCategoryVisualBackground.AddChild(mCategoryVisual);
			mCategoryVisualBackground.ResizeChildren();
		}
		
		//
		// Title
		//
		if(mCategoryTitle != null)
		{
			mCategoryTitle.Text = mCurrentUpgradeCategory.VisibleName;	
		}
		
		//
		// Customize button
		//
		if(mCategoryMaleButton != null && mCategoryFemaleButton != null)
		{
			// The gender buttons are attached only for categories whose HasSex is set; otherwise
			// both are detached.
			if(mCurrentUpgradeCategory.HasSex)
			{
				mCategoryBackground.AddChild(mCategoryMaleButton);
				mCategoryBackground.AddChild(mCategoryFemaleButton);
			}
			else
			{
				mCategoryBackground.RemoveChild(mCategoryMaleButton);
				mCategoryBackground.RemoveChild(mCategoryFemaleButton);
			}
		}

		//
		// Stats
		//
		FItemType defaultItemType = FApp.ItemTypeManager.GetDefaultType(mCurrentUpgradeCategory.ItemType);
		if(mCategoryStats != null && defaultItemType != null)
		{
			int i = 0;
			// Fills labels while both counts allow and stops at the first null stat. For a default
			// type with three stats, labels 0 to 2 get text and label 3 is detached by the next
			// loop.
			for(; i < mCategoryStats.Count && i < defaultItemType.GetNumberStats(); i ++)
			{
				FItemStat s = defaultItemType.GetStat(i);
				if(s == null)
				{
					break;
				}
				// The stat name comes from the key ItemType.<type name>.Stat.<stat name>, and the
				// line is formatted with the stat's level and maximum level.
				mCategoryStats[i].Text = FLoc.Format("ItemStatDisplay", FLoc.GetString("ItemType." + defaultItemType.Name + ".Stat." + s.Name), s.Level.ToString(), s.MaximumLevel.ToString());
				mCategoryBackground.AddChild(mCategoryStats[i]);
			}
			
			for(; i < mCategoryStats.Count; i++)
			{
				mCategoryBackground.RemoveChild(mCategoryStats[i]);
			}
		}
	}
	
	// ===============================================
	protected void FillListPanel(Vector2 listScrollPosition)
	{
		mList.RemoveItems();
		
		// With no category, the list is left empty and the empty-list label is shown. Tab colours
		// and list visibility are left as they were.
		if(mCurrentUpgradeCategory == null)
		{
			if(mListNothingToSee != null)
			{
				mListNothingToSee.Visible = true;	
			}
			return;
		}
		
		// Read once for the Parts filter. Any value other than "Male", including null, selects the
		// female head items.
		string currentItemGender = FCustomizationManager.GetCustomizationChoice(mCurrentUpgradeCategory.ItemType, "Gender", true);
		
		switch(mCurrentListTab)
		{
		case ListTabs.Upgrades:
			// We only want to display ALL of the general upgrades that are in this category
			for(int i = 0; i < mCurrentUpgradeCategory.Upgrades.Count; i++)
			{
				FUpgrade u = mCurrentUpgradeCategory.Upgrades[i];
				if(u.IsCustomization)
				{
					continue;
				}
				
				// Determine if we want to show a locked or non-owned upgrade in the list here
				// Owned upgrades being upgraded are always displayed
				if(!u.AvailableForPurchase())
				{
					if(u.IsOwned() && u.Rank < u.MaximumRank)
					{
						continue;
					}
					if(!u.IsOwned() && u.Rank > 0)
					{
						// This is a special case where we want to continue to show locked upgrades
						// if the user has purchased some of them. 
						if(!u.IsPrereqOwned())
						{
							continue;
						}
					}
				}
				
				if(!u.PassesFConfigCheck())
				{
					continue;
				}
				
				FUpgradeEntry2 item = new FUpgradeEntry2();
				item.Initialize(this, mCurrentUpgradeCategory, u);
				mList.AddItem(item);
				item.Collider.SetParentContainerCollider(mList.GetCollider());
			}
			break;
		case ListTabs.Parts:
			
			// We only want the customization items for the parts that are equipped
			// for this CurrentUpgradeCategory - gender check as needed
			for(int i = 0; i < mCurrentUpgradeCategory.Upgrades.Count; i++)
			{
				FUpgrade u = mCurrentUpgradeCategory.Upgrades[i];
				if(!u.IsCustomization)
				{
					continue;
				}
				
				// Weapons always pass. Other customizations pass only when they match the current
				// gender's head category, so "HeadFemale" items are dropped when the gender is
				// "Male".
				if(u.CustomizationCategory != "Weapons")
				{
					if(currentItemGender == "Male" && u.CustomizationCategory != "HeadMale")
					{
						continue;
					}
					else if(currentItemGender != "Male" && u.CustomizationCategory != "HeadFemale")
					{
						continue;
					}
				}
				
				if(!u.PassesFConfigCheck())
				{
					continue;
				}
				
				FUpgradeEntry2 item = new FUpgradeEntry2();
				item.Initialize(this, mCurrentUpgradeCategory, u);
				mList.AddItem(item);
				item.Collider.SetParentContainerCollider(mList.GetCollider());
			}
			break;
		case ListTabs.Colors:
			
			// We only want the color equipment customizations that are equipped
			// for this CurrentUpgradeCategory 
			for(int i = 0; i < mCurrentUpgradeCategory.Upgrades.Count; i++)
			{
				FUpgrade u = mCurrentUpgradeCategory.Upgrades[i];
				if(!u.IsCustomization)
				{
					continue;
				}
				
				// The Colors tab keeps customizations whose CustomizationCategory is exactly
				// "Colors"; the config check still applies after that.
				if(u.CustomizationCategory != "Colors")
				{
					continue;
				}
				
				if(!u.PassesFConfigCheck())
				{
					continue;
				}
				
				FUpgradeEntry2 item = new FUpgradeEntry2();
				item.Initialize(this, mCurrentUpgradeCategory, u);
				mList.AddItem(item);
				item.Collider.SetParentContainerCollider(mList.GetCollider());
			}
			break;
		}		
		
		// The active tab is raised and given the same colour as mListBackground; the other tabs
		// are pushed below it and tinted another colour.
		for(int i = 0; i < FEnum<ListTabs>.Length; ++i)
		{
			if(i == (int)mCurrentListTab)
			{
				mListTabs[i].MoveToTop();
				mListTabs[i].SetBackgroundColor(FUtil.FromHex(Color, "D2F9F5"));
			}
			else
			{
				mListTabs[i].MoveToBottom();
				mListTabs[i].SetBackgroundColor(FUtil.FromHex(Color, "363544"));
			}
		}
		
		mListPanelDarkenNode.ResizeChildren();

		if(mList.ListItems != null && mList.ListItems.Count > 0)
		{
			mList.Visible = true;
			
			if(LayoutStyle == LayoutStyles.Portrait)
			{
				mList.LayoutRows(ListPanelScrollSizePortrait, ListUpgradeEntrySize, 2); 
		
			}
			else
			{
				mList.LayoutHorizontal(ListPanelScrollSizeLandscape, ListUpgradeEntrySize);

			}
			mList.HandleResize();
			
			// Restores a caller-supplied scroll position, such as the one GenericConfirmPurchase
			// saves before a purchase rebuild; the sentinel resets the list instead.
			if(listScrollPosition == cInvalidScrollPosition)
			{
				mList.SetScrollPosition(new Vector2(mList.MaxScrollX, mList.MinScrollY));
			}
			else
			{
				mList.SetScrollPosition(listScrollPosition);
			}
			
			if(mListNothingToSee != null)
			{
				mListNothingToSee.Visible = false;	
			}
		}
		else
		{
			mList.Visible = false;	
			if(mListNothingToSee != null)
			{
				mListNothingToSee.Visible = true;	
			}
		}
	}
	
	// ===============================================
	protected void FillUpgradePanel()
	{	
		// With no upgrade or no category, the panel hides and the godray's spin stops. FillAll and
		// HandleListTab clear mCurrentUpgrade, so they land here.
		if(mCurrentUpgrade == null || mCurrentUpgradeCategory == null)
		{
			mUpgradePanel.Visible = false;
			if(mGodray != null)
			{
				mGodray.StopAllActions(false);
			}
			return;
		}
		mUpgradePanel.Visible = true;
				
		//
		// Visual
		//
		if(mUpgradeVisual == null && mUpgradeBackground != null)
		{
			// Customization visuals are shown still (animation speed 0), while regular upgrades
			// animate at normal speed.
			mUpgradeVisual = mCurrentUpgrade.VisualDefinition.AllocateNode();
			mUpgradeVisual.AddSimpleConstraintX(UpgradeVisualSize.x, mUpgradeVisualBackground, Sides.Center, Sides.Center, 0, ScaleControls.All);
			mUpgradeVisual.AddSimpleConstraintY(UpgradeVisualSize.y, mUpgradeVisualBackground, Sides.Middle, Sides.Middle, 0, ScaleControls.All);
			
			if(mCurrentUpgrade.IsCustomization)
			{
				mUpgradeVisual.SetAnimSpeed(0.0f);
			}
			else
			{
				mUpgradeVisual.SetAnimSpeed(1.0f);
			}

			mUpgradePanel.AddChild(mUpgradeVisual);
			mUpgradePanel.ResizeChildren();
		}
		
		//
		// Title/Description
		//
		if(mUpgradeTitle != null)
		{
			mUpgradeTitle.Text = mCurrentUpgrade.VisibleName;	
		}
		if(mUpgradeDetails != null)
		{
			mUpgradeDetails.Text = mCurrentUpgrade.Details;	
		}
		
		//
		// Upgrade Box
		//
		mUpgradePanelDarkenNode.RemoveChild(mUpgradeOwnedLabel);
		if(mUpgradeBuyButton != null && mIAPUpgradeBuyButton != null && mUpgradeEquipButton != null)
		{
			mUpgradePanel.RemoveChild(mUpgradeBuyButton);
			mUpgradePanelDarkenNode.RemoveChild(mIAPUpgradeBuyButton);

			mUpgradePanelDarkenNode.RemoveChild(mUpgradeEquipButton);
			// Owned customizations show Equip until equipped and then nothing. Owned regular
			// upgrades show the rotated owned label.
			if(mCurrentUpgrade.IsOwned())
			{
				mUpgradePanel.RemoveChild(mUpgradeBuyButton);
				if(mCurrentUpgrade.IsCustomization)
				{
					if(!mCurrentUpgrade.IsCustomizationEquipped(mCurrentUpgradeCategory.ItemType))
					{
						mUpgradePanelDarkenNode.AddChild(mUpgradeEquipButton);
					}
					else
					{
						mUpgradePanelDarkenNode.RemoveChild(mUpgradeEquipButton);
						
					}
				}
				else
				{
					mUpgradePanelDarkenNode.AddChild(mUpgradeOwnedLabel);
					mUpgradePanelDarkenNode.RemoveChild(mUpgradeEquipButton);
				}
			}
			else
			{
				mUpgradePanelDarkenNode.RemoveChild(mUpgradeEquipButton);
				
				if(mCurrentUpgrade.IsIAP)
				{
					FIAPPack iap = FIAPManager.GetPack(mCurrentUpgrade.IAPName);
					// An unknown pack returns here, before the godray spin and the final
					// ResizeChildren.
					if(iap == null)
					{
						return;
					}
					// Until the store price has loaded, the IAP button is grey and shows the
					// no-connection text; after that it is white and shows the price string.
					if(iap.ExternalCostLoaded == true)
					{
						mIAPUpgradeBuyButton.Color = Color.white;
						mIAPUpgradeBuyButton.SetText(iap.ExternalCostString);
					}
					else
					{
						mIAPUpgradeBuyButton.Color = Color.grey;
						mIAPUpgradeBuyButton.SetText(FLoc.GetString("NoConnection"), "DimboBodyStroke", 48, 16);
					}
					mIAPUpgradeBuyButton.TextShrinkToFitContainer(true, 48);
					mIAPUpgradeBuyButton.Label.BlankMissingGlyphs = true;
					mUpgradePanelDarkenNode.AddChild(mIAPUpgradeBuyButton);
				}
				else if(mCurrentUpgrade.Cost > 0)
				{					
					mUpgradePanel.AddChild(mUpgradeBuyButton);
					if(mUpgradeCost != null)
					{
						// The cost uses the same n0 format as the gold total, and the button turns
						// grey while the upgrade is not available for purchase.
						mUpgradeCost.Text = string.Format("{0:n0}", mCurrentUpgrade.Cost);
					}
					if(mCurrentUpgrade.AvailableForPurchase())
					{
						mUpgradeBuyButton.Color = Color.white;
					}
					else
					{
						mUpgradeBuyButton.Color = Color.grey;
					}
				}
				else
				{
					// A non-IAP upgrade that is not owned and costs 0 or less gets no purchase
					// control.
					mUpgradePanel.RemoveChild(mUpgradeBuyButton);
				}
			}
		}
	
		
		//
		// Rotating Godray
		//
		if(mGodray != null && mGodray.Actions.Count == 0)
		{
			mGodray.AddAction(new FNodeActionRepeat(-1,
				new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear)));
		}
		mUpgradePanel.ResizeChildren();

	}

	// Filling
	// ===============================================
	public void FillAllWithName(string upgradeCategoryName)
	{
		// Does nothing for unknown names or the current category, so popups survive a repeat call;
		// otherwise the page resets with the list scrolled back to its start.
		FUpgradeCategory uc = FUpgradeManager.GetUpgradeCategory(upgradeCategoryName);
		if(uc == null || uc == mCurrentUpgradeCategory)
		{
			return;
		}

		ClearPopups();
		FillAll(uc, cInvalidScrollPosition);
	}
	
	public void FillAll(FUpgradeCategory newUC, Vector2 listScrollPosition)
	{
		// Both visuals are released so the Fill calls below rebuild them for the new category.
		if(mCategoryVisual != null)
		{
			FVisualDefinition.ReleaseNode(mCategoryVisual);
			mCategoryVisual = null;
		}
		if(mUpgradeVisual != null)
		{
			FVisualDefinition.ReleaseNode(mUpgradeVisual);
			mUpgradeVisual = null;
		}
		
		mCurrentUpgradeCategory = newUC;
		// Clearing the selection means FillUpgradePanel hides the upgrade panel until the player
		// picks an entry.
		mCurrentUpgrade = null;
		
		FillListPanel(listScrollPosition);
		FillCategoryPanel();
		FillUpgradePanel();
	}
	
	// ===============================================
	public override void HandleAddedToStage ()
	{
		// Each time the page appears, it clears leftover forced-flow tinting and the blocking
		// collider, rebuilds both lists and refreshes before transitioning in.
		base.HandleAddedToStage();
		UnDarkenChildren();
		
		if(mScreenCollider != null)
		{
			mScreenCollider.RemoveFromContainer();
		}
		
		FillCategoryListPanel();
		FillListPanel(cInvalidScrollPosition);
		
		Refresh();

		TransitionIn(mDialog, null);
	}

	// ===============================================
	protected override void  OnCompleteTransitionIn(AbstractGoTween tween)
	{
 		base.OnCompleteTransitionIn(tween);
	}
	
	// ===============================================
	public override int ClearPopups (FNode dismissingNode = null, bool force = false)
	{
		// Also forgets the forced popup, so Layout's delayed re-pointing only happens for a popup
		// created after the last clear.
		int ret = base.ClearPopups(dismissingNode, force);
		mForcedUpgradePopup = null;
		return ret;
	}

	// Click Handlers
	// ===============================================
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{	
		// Clears every HUD popup, not only this page's, before sliding the dialog out.
		FApp.HUD.ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIMenuDrop");
		TransitionOut(mDialog, null);
	}

	// ===============================================
	public override bool HandleAndroidBackButton()
	{
		// During a forced step the back press is reported as handled and nothing happens.
		// Otherwise the meta map is placed beneath this page, the page slides out and the map
		// focuses on the player's current level.
		if(mForcedFlowState != ForcedUpgrageFlowStates.FUFS_None && mForcedFlowState != ForcedUpgrageFlowStates.FUFS_Done)
		{
			return true;
		}
		
		FApp.HUD.ClearPopups();
		FApp.HUD.PushPageUnder(FApp.HUD.PageMetaMap, this);
		TransitionOut(mDialog, null);

		FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel));
		return true;
	}
	
	// ===============================================
	protected void HandleCategoryLeftButton(FUIButton button, FTouch touch)
	{
		// Moves to the previous category and resets the list scroll. It is a no-op when the
		// manager returns null or the same category, for example with a single category.
		FUpgradeCategory u = FUpgradeManager.GetPreviousUpgradeCategory(mCurrentUpgradeCategory);
		if(u == null || u == mCurrentUpgradeCategory)
		{
			return;
		}

		ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIButton");
		FillAll(u, cInvalidScrollPosition);
	}
	
	// ===============================================
	protected void HandleCategoryRightButton(FUIButton button, FTouch touch)
	{
		// Same as HandleCategoryLeftButton but moves to the next category.
		FUpgradeCategory u = FUpgradeManager.GetNextUpgradeCategory(mCurrentUpgradeCategory);
		if(u == null || u == mCurrentUpgradeCategory)
		{
			return;
		}

		ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIButton");
		FillAll(u, cInvalidScrollPosition);
	}

	// ===============================================
	protected void HandleCategoryGenderButton(FUIButton button, FTouch touch)
	{
		// Needs a current category with a valid item type, because the gender choice is stored per
		// item type.
		if(mCurrentUpgradeCategory == null)
		{
			return;
		}
		// Only on the head categories
		
		if(!FUtil.Valid(mCurrentUpgradeCategory.ItemType))
		{
			return;
		}
		
		ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIButton");

		string newGender = "Male";
		if(button.Data != 0)
		{
			newGender = "Female";
		}
		
		// Pressing the button for the gender already chosen returns early, after popups are
		// cleared and the sound has played.
		if(FCustomizationManager.GetCustomizationChoice(mCurrentUpgradeCategory.ItemType, "Gender", true) == newGender)
		{
			return;
		}
		FCustomizationManager.SetCustomizationChoice(mCurrentUpgradeCategory.ItemType, "Gender", newGender);
		// FillAll rebuilds the Parts list for the new gender; RefreshCategoryVisual then updates
		// the matching entry in the category strip.
		FillAll(mCurrentUpgradeCategory, cInvalidScrollPosition);
		RefreshCategoryVisual();
	}
	
	// ===============================================
	protected void HandleUpgradeEquipButton(FUIButton button, FTouch touch)
	{
		// Equipping applies only to owned customizations; every other case returns before any
		// popup is cleared or sound is played.
		if(mCurrentUpgrade == null || mCurrentUpgradeCategory == null)
		{
			return;
		}
		// This only handles customization equipping, not regular upgrades
		if(!mCurrentUpgrade.IsOwned())
		{
			return;
		}
		if(!mCurrentUpgrade.IsCustomization)
		{
			return;
		}
		
		ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(mCurrentUpgrade.IsCustomization)
		{
			mCurrentUpgrade.ApplyCustomization(mCurrentUpgradeCategory.ItemType);
		}
		else
		{
			mCurrentUpgrade.Apply();
		}
		// The category visual is released so FillCategoryPanel rebuilds it showing the newly
		// equipped part.
		if(mCategoryVisual != null)
        {
			FVisualDefinition.ReleaseNode(mCategoryVisual);
			mCategoryVisual = null;
		}
		RefreshCategoryVisual();
		FillCategoryPanel();
		FillUpgradePanel();
		
		// Go through list and make sure any other equipped items update.
		for(int i = 0; i < mList.ListItems.Count; i++)
		{
			// Other entries are refreshed too, because equipping one part can change which entry
			// shows as equipped.
			mList.ListItems[i].Refresh();
		}
	}
	
	/// <summary>
	/// Refreshes only the strip entry whose category is the current one.
	/// </summary>
	protected void RefreshCategoryVisual()
	{
		for(int i = 0; i < mCategoryList.ListItems.Count; i++)
		{
			FCategoryEntry2 e = mCategoryList.ListItems[i] as FCategoryEntry2;
			if(e != null && e.Category == mCurrentUpgradeCategory)
			{
				e.RefreshVisual();
			}
		}
	}
	
	// ===============================================
	protected void HandleUpgradeBuyButton(FUIButton button, FTouch touch)
	{
		// Checks run in a fixed order: owned, then locked, then prerequisites, then IAP, then
		// affordability. Each failure exits with its own popup or page, and only an affordable
		// gold upgrade reaches the confirm dialog.
		if(mCurrentUpgrade == null)
		{
			return;
		}
		// They shouldn't have been able to click this
		if(mCurrentUpgrade.IsOwned())
		{
			return;
		}
		
		ClearPopups();
		
		if(mCurrentUpgrade.IsLocked())
		{
			FApp.SoundManager.PlaySoundSet("UIFail");

			FUIPopup popup = StartPopup();
			// The failure popup is anchored to the gold buy button even when the press came from
			// the IAP button.
			popup.SetString(mUpgradeBuyButton, true, touch.Position, "", FLoc.GetString("PurchaseUpgradeFailLocked"), "", false, false);
			FinishPopup(popup);
			return;
		}
		
		if(!mCurrentUpgrade.AvailableForPurchase())
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			
			// Names the prerequisite when it exists and is not owned; otherwise a generic message
			// is shown.
			FUpgrade prereqUpgrade = FUpgradeManager.GetUpgrade(mCurrentUpgrade.Prereq);
			
			FUIPopup popup = StartPopup();
			if(prereqUpgrade != null && !prereqUpgrade.IsOwned())
			{
				popup.SetString(mUpgradeBuyButton, true, touch.Position, "", FLoc.Format("PurchaseUpgradeFailPrereqDescription", prereqUpgrade.VisibleName), "", false, false);
			}
			else
			{
				popup.SetString(mUpgradeBuyButton, true, touch.Position, "", FLoc.GetString("PurchaseUpgradeFailPrereqDescriptionGeneric"), "", false, false);
			}
			FinishPopup(popup);
			return;
		}

		if(mCurrentUpgrade.IsIAP)
		{
			FIAPPack iap = FIAPManager.GetPack(mCurrentUpgrade.IAPName);
			if(iap == null)
			{
				return;
			}
			
			// The store handles the IAP. ConfirmIAPPurchase rebuilds the page on success, and
			// CancelIAPPurchase does nothing.
			FIAPManager.BuyPack(iap.Name, ConfirmIAPPurchase, CancelIAPPurchase);
			
			return;
		}
		
		if(!mCurrentUpgrade.CanAfford())
		{
			FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
			
			// Auto present a popup to buy enough gold to make this transaction go through
			
			// Determine if the player can purchase something to make up the difference
			// Default type of gold
			bool foundPurchaseOption = CanAffordWithIAP("gold1");
			// Packs are tried cheapest first, and each of the first two is offered only if it
			// would cover the cost (see CanAffordWithIAP).
			if(!foundPurchaseOption)
			{
				// Second cheapest gold item
				foundPurchaseOption = CanAffordWithIAP("gold2");
			}

			if(!foundPurchaseOption)
			{
				// Fall back to the last gold pack
				FIAPPack iap = FIAPManager.GetPack("gold3");
				// The last pack is offered without the affordability test; if it does not exist
				// either, only the failure sound plays.
				if(iap != null)
				{
					FApp.HUD.PagePurchaseItem.SetStoreItemIAP(iap, null, null);
					foundPurchaseOption = true;
				}
			}
			
			if(foundPurchaseOption)
			{
				// The purchase page explains the shortfall with the current gold, the cost and the
				// upgrade's name before it is pushed.
				FApp.HUD.PagePurchaseItem.SetAlternateText(mCurrentUpgrade.VisibleName, 
					FLoc.Format("UpgradeShortOnGold", FApp.PlayerData.Gold, mCurrentUpgrade.Cost, mCurrentUpgrade.VisibleName));
				FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
			}
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(mCurrentUpgrade.IsCustomization)
		{
			FApp.HUD.OpenYesNoDialog(FLoc.GetString("ConfirmPurchaseCustomizationTitle"),
 				FLoc.Format("ConfirmPurchaseUpgradeDescription", mCurrentUpgrade.VisibleName, mCurrentUpgrade.Cost),
				FLoc.GetString("YesButton"), delegate() { ConfirmPurchase(-1); },
				FLoc.GetString("NoButton"), null,
				FPageOkDialog.Styles.Normal, TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
		}
		else
		{
			// In forced step two, the state moves to ConfirmPurchase and the forced-flow variant
			// of the dialog opens, which is given no back-button option.
			if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_Popup2)
			{
				mForcedFlowState = ForcedUpgrageFlowStates.FUFS_ConfirmPurchase;
				FApp.HUD.OpenYesNoDialogForcedFlow(FLoc.GetString("ConfirmPurchaseUpgradeTitle"),
	 				FLoc.Format("ConfirmPurchaseUpgradeDescription", mCurrentUpgrade.VisibleName, mCurrentUpgrade.Cost),
					FLoc.GetString("YesButton"), delegate() { ConfirmPurchase(-1); },
					FLoc.GetString("NoButton"), null,
					FPageOkDialog.Styles.Normal, TransitionStyles.Right);
			}
			else
			{
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("ConfirmPurchaseUpgradeTitle"),
	 				FLoc.Format("ConfirmPurchaseUpgradeDescription", mCurrentUpgrade.VisibleName, mCurrentUpgrade.Cost),
					FLoc.GetString("YesButton"), delegate() { ConfirmPurchase(-1); },
					FLoc.GetString("NoButton"), null,
					FPageOkDialog.Styles.Normal, TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
			}
		}
		
	}
	// ===============================================
	// Determine if the player can purchase something to make up the difference
	protected bool CanAffordWithIAP(string which)
	{
		// Needs current gold plus the pack's item count to exceed the cost. Example: 300 gold and
		// a cost of 1000 rejects a 700 pack (1000 is not greater than 1000) but accepts a 1500
		// pack (1800), and registers the accepted pack with the purchase page.
		FIAPPack iap = FIAPManager.GetPack(which);
		if(iap != null)
		{
			int amount = FApp.PlayerData.Gold + iap.ItemCount;
			if(amount > mCurrentUpgrade.Cost)
			{
				FApp.HUD.PagePurchaseItem.SetStoreItemIAP(iap, null, null);
				return true;
			}
		}
		return false;
	}
	
	// ===============================================
	protected void ConfirmPurchase(int foo)
	{
		// Customizations are bought against the category's item type. A failed purchase plays the
		// fail sound and leaves the page unchanged.
		if(mCurrentUpgrade == null || mCurrentUpgradeCategory == null)
		{
			return;
		}
	
		if(mCurrentUpgrade.IsCustomization)
		{
			if(!mCurrentUpgrade.PurchaseCustomization(mCurrentUpgradeCategory.ItemType))
			{
				FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
				return;
			}
		}
		else
		{
			if(!mCurrentUpgrade.Purchase())
			{
				FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
				return;
			}
		}
		GenericConfirmPurchase();
	}
	
	protected void ConfirmIAPPurchase()
	{
		GenericConfirmPurchase();
	}
	
	protected void GenericConfirmPurchase()
	{
		if(mList != null)
		{
			// Passes the current scroll position so the rebuilt list keeps its place. FillAll
			// clears the selection, so the upgrade panel hides after a purchase.
			FillAll(mCurrentUpgradeCategory, mList.ScrollPosition);
		}
		else
		{
			FillAll(mCurrentUpgradeCategory, cInvalidScrollPosition);
		}
		RefreshCategoryVisual();
		
		// A successful purchase advances the forced flow: from ConfirmPurchase to Done and the
		// completion dialog, or from Popup1 to the buy-button step.
		StopForcedFlow();
		
		FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
		FApp.HUD.RefreshPages();
	}
	
	/// <summary>
	/// Cancel callback for BuyPack; the page stays as it was.
	/// </summary>
	protected void CancelIAPPurchase()
	{
	}

	// ===============================================
	public void Select(FUpgrade u)
	{
		// Reselecting the current upgrade does nothing. Otherwise the old entry is unselected, the
		// visual is released for rebuilding, and the panel and pips are refilled through
		// FillUpgradePanel and Refresh.
		if(mCurrentUpgrade != null)
		{
			if(mCurrentUpgrade == u)
			{
				return;
			}
			// Unselect old one
			for(int i = 0; i < mList.ListItems.Count; i++)
			{
				FUpgradeEntry2 e = mList.ListItems[i] as FUpgradeEntry2;
				if(e != null && e.Upgrade == mCurrentUpgrade)
				{
					e.Unselect(false);
				}
			}
		}
		if(mUpgradeVisual != null)
		{
			FVisualDefinition.ReleaseNode(mUpgradeVisual);
			mUpgradeVisual = null;
		}

		
		mCurrentUpgrade = u;
		ClearPopups();
		if(mCurrentUpgrade != null)
		{
			// The sound plays only when something is selected; Select(null) clears the panel
			// silently.
			FApp.SoundManager.PlaySoundSet("UIMenuRise");
		}
	
		FillUpgradePanel();
		Refresh();
	}
	
	// ===============================================
	public void SelectCategory(FUpgradeCategory c)
	{
		// Reselecting the current category returns before popups are cleared. Otherwise the old
		// strip entry is unselected and FillAll resets the list scroll.
		if(mCurrentUpgradeCategory != null)
		{
			if(mCurrentUpgradeCategory == c)
			{
				return;
			}
			// Unselect old one
			for(int i = 0; i < mCategoryList.ListItems.Count; i++)
			{
				FCategoryEntry2 e = mCategoryList.ListItems[i] as FCategoryEntry2;
				if(e != null && e.Category == mCurrentUpgradeCategory)
				{
					e.Unselect(false);
				}
			}
		}

		ClearPopups();
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Select new one
		FillAll(c, cInvalidScrollPosition);
	}
	
	// ===============================================
	protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
	{
		ClearPopups();
	}
	
	// ===============================================
	protected void HandleListTab(FUIButton button, FTouch touch)
	{
		// Popups are cleared even when the active tab is pressed again, before that case returns.
		ClearPopups();
		
		if((int)mCurrentListTab == button.Data)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		switch(button.Data)
		{
		case 0:
			mCurrentListTab = ListTabs.Upgrades;
			break;
		case 1:
			mCurrentListTab = ListTabs.Parts;
			break;
		case 2:
			mCurrentListTab = ListTabs.Colors;
			break;
		}
		
		// Switching tabs drops the selection, so the upgrade panel hides until an entry in the new
		// tab is picked.
		mCurrentUpgrade = null;
		
		FillListPanel(cInvalidScrollPosition);
		FillUpgradePanel();
	}
	
	// ===============================================
	public override void Refresh ()
	{
		base.Refresh();
	
		// Refresh passes 0.2 to SetNumber where the first layout passed 0.
		mGoldAmountLabel.SetNumber(FApp.PlayerData.Gold, 0.2f, false, "");
		
		FillUpgradePanel();
		FillCategoryPanel();
		
		int i = 0;
		
		for(i = 0; i < mList.ListItems.Count; i++)
		{
			mList.ListItems[i].Refresh();
		}
		
		//
		// Upgrade Box Pips
		//
		if(mCurrentUpgrade != null)
		{
			i = 0;
			if(!mCurrentUpgrade.IsCustomization)
			{
				// Pips below this index get the filled sprite. Owning the upgrade adds one, so an
				// owned rank-2 upgrade fills pips 0 to 2.
				int locationToCheckForFutureRank = mCurrentUpgrade.Rank;
				
				if(mCurrentUpgrade.IsOwned())
				{
					locationToCheckForFutureRank++;
				}
				// Shows MaximumRank + 1 pips, capped at six. For MaximumRank 3: pips 0 to 3 are
				// shown and pips 4 and 5 are hidden by the next loop. Customizations skip this
				// loop, so all pips are hidden.
				for(; i <= mCurrentUpgrade.MaximumRank && i < mPips.Count; i++)
				{
					if(i < locationToCheckForFutureRank)
					{
						mPips[i].SetSprite("PipFront.png");
					}
					else
					{
						mPips[i].SetSprite("PipBG.png");
					}
					mPips[i].Visible = true;
				}
			}

			for(; i < mPips.Count; i++)
			{
				mPips[i].Visible = false;
			}
		}
		
		i = 0;
		
		// Marks only the current category's strip entry as selected, then refreshes every entry.
		for(i = 0; i < mCategoryList.ListItems.Count; i++)
		{
			FCategoryEntry2 e = mCategoryList.ListItems[i] as FCategoryEntry2;
			if(e != null)
			{
				if(e.Category == mCurrentUpgradeCategory)
				{
					e.Selected = true;
				}
				else
				{
					e.Selected = false;
				}
				e.Refresh();
			}
		}
	}
	
	// ===============================================
	// Forced Upgrade Flow
	// ===============================================
	protected void HandleScreenPress(FUICollider collider, FTouch touch)
	{
		// Flashes only while the blocking collider is attached, which happens only during
		// forced-flow steps.
		if(mScreenCollider.Container != null)
		{
			Flash();
		}
	}
	
	protected void Flash()
	{
		// Skips when there is no highlighted node or it is not on stage.
		if(mCurrentForcedNode == null || mCurrentForcedNode.OnStage != true)
		{
			return;
		}
		
		mCurrentForcedNode.AdditiveTintColor = new Color(0,0,0,0);
		Go.killAllTweensWithTarget(mCurrentForcedNode);
		// Resets the tint, kills running tweens on the node, then ping-pongs to the hint tint for
		// 6 iterations of 0.15 s. That gives three out-and-back pulses over about 0.9 s.
		GoTween tween = new GoTween(mCurrentForcedNode, 0.15f,
			new GoTweenConfig()
				.colorProp("AdditiveTintColor", FUIPopup.HintTint)
				.setIterations(6, GoLoopType.PingPong)
			);
		Go.addTween(tween);
	}

	// ===============================================
	public void SetListAndTabForItem(FUpgrade item, bool selectItem = false)
	{
		// An upgrade with no category falls back to the category registered as ChieftainUpgrades.
		// Its customization category picks the tab, and unknown customization categories use the
		// Upgrades tab.
		FUpgradeCategory uc = item.Category;
		if(uc == null)
		{
			uc = FUpgradeManager.GetUpgradeCategory("ChieftainUpgrades");
		}
		if(!item.IsCustomization)
		{
			mCurrentListTab = FPageUpgrades2.ListTabs.Upgrades;
		}
		else if(item.CustomizationCategory == "Weapons" ||
			item.CustomizationCategory == "HeadMale" ||
			item.CustomizationCategory == "HeadFemale")
		{
			mCurrentListTab = FPageUpgrades2.ListTabs.Parts;
		}
		else if(item.CustomizationCategory == "Colors")
		{
			mCurrentListTab = FPageUpgrades2.ListTabs.Colors;
		}
		else
		{
			mCurrentListTab = FPageUpgrades2.ListTabs.Upgrades;
		}
		
		// FillAll always rebuilds here, even for the current category, so the tab change takes
		// effect.
		FillAll(uc, cInvalidScrollPosition);
		
		if(selectItem)
		{	
			Select(item);
			
			// After selecting, the list scrolls to the first entry showing the item.
			for(int i = 0; i < mList.ListItems.Count; i++)
			{
				FUpgradeEntry2 e = mList.ListItems[i] as FUpgradeEntry2;
				if(e != null && e.Upgrade == item)
				{
					mList.ScrollToItem(e);
					break;
				}
			}
		}
	}
	
	// ===============================================
	public void TriggerForcedFlow()
	{
		// Shows the target's category and tab, finds its entry, and only if the player can afford
		// it attaches the blocking collider and schedules StartForcedFlow 0.6 s later. Otherwise
		// no forced state is set.
		FUpgradeEntry2 targetEntry = null;
		SetListAndTabForItem(ForcedFlowUpgradeItem);
		
		foreach(FUpgradeEntry2 entry in mList.ListItems)
		{
			if(entry.Upgrade == ForcedFlowUpgradeItem)
			{
				targetEntry = entry;
				break;
			}
		}
		
		if(targetEntry != null && targetEntry.Upgrade.CanAfford())
		{
			FNodeActionSequence action = new FNodeActionSequence(
				new FNodeActionDelay(0.6f),
				new FNodeActionCallMethod( delegate() { StartForcedFlow(); }, true)
			);
			mDialog.AddAction(action);
			mCurrentForcedNode = targetEntry;
			mCurrentForcedNode.Container.AddChild(mScreenCollider);
		}
	}
	
	// ===============================================
	public void StartForcedFlow() // The forced flow doesn't go past buying the item
	{
		// Moves to step one and points the popup at the list entry that TriggerForcedFlow stored
		// in mCurrentForcedNode.
		mForcedFlowState = ForcedUpgrageFlowStates.FUFS_Popup1;
		TriggerForcedUpgradeFlowItemSelect(mCurrentForcedNode,
			FLoc.GetString("ForcedUpgradeItemTitle"),
			FLoc.GetString("ForcedUpgradeItemBody"));
	}
	
	// ===============================================
	public void TriggerForcedUpgradeFlowItemSelect(FNode node, string title, string body, bool firstTimeFlow = true)
	{
		//For each step, show the popup
		ClearPopups();
		// Shared by both highlight steps. It stores the node, title and body so
		// ForcedUpgradeLayout can re-point the popup after a relayout.
		FApp.SoundManager.PlaySoundSet("UIMenuRise");
	
		mCurrentForcedNode = node;
		mForcedUpgradePopupTitle = title;
		mForcedUpgradePopupBody = body;
		
		mForcedUpgradePopup = StartPopup();
		// If no popup can be started, the node and texts are still stored but nothing is shown or
		// darkened.
		if(mForcedUpgradePopup == null)
		{
			return;
		}
		if(firstTimeFlow)
		{
			// In a first-time flow the popup does not time out and is modal. The collider and then
			// the node are re-added to the node's container, so the node sits above the collider
			// that catches other presses.
			mForcedUpgradePopup.DoTimeout = false;
			mForcedUpgradePopup.ForcedFlowModal = true;
			
			mCurrentForcedNode.Container.AddChild(mScreenCollider);
			mCurrentForcedNode.Container.AddChild(mCurrentForcedNode);
			
			//Do Hint
			mForcedUpgradePopup.FlashNode = true;
		}
		
		mForcedUpgradePopup.SetString(mCurrentForcedNode, true, mPopupOffset, title, body, "", true, false);
		FinishPopup(mForcedUpgradePopup);
		
		if(firstTimeFlow)
		{
			// Darkening runs after the popup is finished, using mForcedFlowState to decide which
			// nodes stay bright.
			DarkenChildren();
		}
	}
	
	protected void ForcedUpgradeLayout(LayoutStyles style)
	{
		// Re-points the saved popup, brings the upgrade panel forward in step two, re-stacks the
		// collider below the highlighted node, and re-adds the popup to this page.
		mForcedUpgradePopup.SetString(mCurrentForcedNode, true, mPopupOffset, mForcedUpgradePopupTitle, mForcedUpgradePopupBody, "", true, false);
		if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_Popup2)
		{
			mUpgradePanel.Container.AddChild(mUpgradePanel);
		}

		mCurrentForcedNode.Container.AddChild(mScreenCollider);
		mCurrentForcedNode.Container.AddChild(mCurrentForcedNode);
		
		AddChild(mForcedUpgradePopup);
	}
		
	// ===============================================
	public void StopForcedFlow() // The forced flow doesn't go past buying the item
	{
		// After a purchase has been made, this is called. We should proceed on to the next step of the FUFS
		ClearPopups();
		// Each call first clears popups, detaches the blocking collider and removes all tinting;
		// the state then decides the next step.
		mScreenCollider.RemoveFromContainer();
		UnDarkenChildren();
		
		// After step one, the upgrade panel is raised, the state moves to Popup2, and 0.3 s later
		// ContinueForcedFlow points at the buy button.
		if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_Popup1)
		{
			mUpgradePanel.Container.AddChild(mUpgradePanel);

			
			mForcedFlowState = ForcedUpgrageFlowStates.FUFS_Popup2;
			FNodeActionSequence action = new FNodeActionSequence(
				new FNodeActionDelay(0.3f),
				new FNodeActionCallMethod( delegate() { ContinueForcedFlow(); }, true)
			);
			mUpgradePanel.AddAction(action);
		}
		else if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_Popup2)
		{
			// We stopped before the purchase button was pressed and the confirm dialog box came up
			mForcedFlowState = ForcedUpgrageFlowStates.FUFS_ConfirmPurchase;
			FApp.HUD.PageMetaMap.TriggerForcedFlow = FPageMetaMap.ForcedFlowStates.None; // Reset the flow state
			
			//Nothing to do here, leave things the way they are
		}
		else if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_ConfirmPurchase)
		{
			// After the confirmed purchase, the state becomes Done, the meta map's flow flag is
			// reset, and the completion dialog opens 0.3 s later.
			mForcedFlowState = ForcedUpgrageFlowStates.FUFS_Done;
			FApp.HUD.PageMetaMap.TriggerForcedFlow = FPageMetaMap.ForcedFlowStates.None; // Reset the flow state
			
			FNodeActionSequence action = new FNodeActionSequence(
				new FNodeActionDelay(0.3f),
				new FNodeActionCallMethod(delegate() { ShowForcedFlowYAY(); }, true)
			);
			base.AddAction(action);
		}
	}
	
	// ===============================================
	protected void ShowForcedFlowYAY()
	{
		// Completion dialog showing the current category's visual. Closing it runs
		// ShowForcedFlowClosePopup.
		FApp.HUD.OpenVisualOKDialog(mCurrentUpgradeCategory.VisualDefinition,"Victory", FLoc.GetString("ForcedUpgradeFirstCompleteTitle"), FLoc.GetString("ForcedUpgradeFirstCompleteBody"),
			ShowForcedFlowClosePopup, TransitionStyles.Left, FPageOkDialog.AndroidBackButtonType.Button0, false);
	}
	
	// ===============================================
	protected void ShowForcedFlowClosePopup()
	{
		// Final hint: a modal, non-expiring popup on the close button, with the blocking collider
		// beneath the button so only the button responds.
		FUIPopup popup = StartPopup();
		if(popup == null)
		{
			return;
		}
		
		popup.DoTimeout = false;
		popup.ForcedFlowModal = true;
		popup.DoForcedFlowButtonLayout = true;
		popup.FlashNode = true;
		
		mCancelButton.Container.AddChild(mScreenCollider);
		mCurrentForcedNode = mCancelButton;
		
		popup.SetString(mCancelButton, true, Vector2.zero, FLoc.GetString("ForcedUpgradeDone"), "", "", true, true);
		FinishPopup(popup);
		
		// Passing true leaves the close button untinted while everything else on the darken list
		// is tinted.
		DarkenChildren(true);
		
		// Otherwise self is not the top container!
		mCancelButton.MoveToTop();
	}
	
	// ===============================================
	protected void ContinueForcedFlow()
	{
		//
		// This happens after the purchase of the item is declined, or left off of
		// so we need to do the forced flow's step 2, find the Buy button and make it go.
		//	
		if(FApp.HUD.PageMetaMap.TriggerForcedFlow == FPageMetaMap.ForcedFlowStates.FirstForcedFlow)
		{
			// The full modal highlight with darkening is used only when the meta map reports the
			// first forced flow; otherwise the popup just points at the buy button. Either way the
			// meta map flag is then reset.
			TriggerForcedUpgradeFlowItemSelect(mUpgradeBuyButton, FLoc.GetString("ForcedUpgradePurchaseTitle"), FLoc.GetString("ForcedUpgradePurchaseBody"));
		}
		else
		{
			TriggerForcedUpgradeFlowItemSelect(mUpgradeBuyButton, FLoc.GetString("ForcedUpgradePurchaseTitle"), FLoc.GetString("ForcedUpgradePurchaseBody"), false);
		}
		FApp.HUD.PageMetaMap.TriggerForcedFlow = FPageMetaMap.ForcedFlowStates.None;
	}
	
	// ============================================
	protected void DarkenChildren(bool doDoneStep = false)
	{
		// The six always-darkened nodes are collected once. Later calls reuse the list, so nodes
		// created after the first call are not added.
		if(mForcedFlowNodesToDarken.Count == 0)
		{
			mForcedFlowNodesToDarken.Add(mBackground);
			mForcedFlowNodesToDarken.Add(mGoldIcon);
			mForcedFlowNodesToDarken.Add(mCancelButton);
			mForcedFlowNodesToDarken.Add(mCategoryListPanel);
			mForcedFlowNodesToDarken.Add(mCategoryPanel);
			mForcedFlowNodesToDarken.Add(mTitle);
		}
		
		foreach(FNode n in mForcedFlowNodesToDarken)
		{
			if(doDoneStep && n == mCancelButton)
			{
				
			}
			else
			{
				n.Color = darkenColor;
			}
		}
		
		// In step one the upgrade panel is hidden and every list entry except the highlighted one
		// is tinted. In later steps the whole list panel and the upgrade darken node are tinted,
		// leaving the buy button on mUpgradePanel bright.
		if(mForcedFlowState == ForcedUpgrageFlowStates.FUFS_Popup1)
		{
			mUpgradePanel.Visible = false;
			mListPanelDarkenNode.Color = darkenColor;
			// We do not darken the item that the flow is focusing on in the list panel
			foreach(FUIScrollListItem i in mList.ListItems)
			{
				if(i == mCurrentForcedNode)
				{
					
				}
				else
				{
					i.Color = darkenColor;
				}
			}
		}
		else
		{
			mListPanel.Color = darkenColor;
			mUpgradePanelDarkenNode.Color = darkenColor;
		}
		
	}
	
	// ===============================================
	protected void UnDarkenChildren()
	{
		// Restores white on every node DarkenChildren can tint, including each current list entry,
		// whatever step did the darkening.
		foreach(FNode n in mForcedFlowNodesToDarken)
		{
			n.Color = Color.white;
		}
		mListPanel.Color = Color.white; 
		mUpgradePanelDarkenNode.Color = Color.white;
		mListPanelDarkenNode.Color = Color.white;
		
		foreach(FUIScrollListItem i in mList.ListItems)
		{
			i.Color = Color.white;
		}
	}
}
