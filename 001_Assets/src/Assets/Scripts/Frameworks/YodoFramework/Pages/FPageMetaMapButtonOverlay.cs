/*
 * Builds and runs a modal dialog over the level map for the level named by LevelName. It shows a
 * title, the player's standing, friends' scores and buttons to play, replay, send lives or connect
 * a social account. Layout creates each child lazily on its first call, and on every call it
 * reapplies constraints and adds or removes children, so it can be rerun after a login, a resize
 * or a gift send. HandleResize and login refresh UpdateDialogData, which sets colours and text,
 * calls CheckVisibility to pick the buttons and star widgets, and starts a score request whose
 * result comes back through ScoresReturned or ScoresFailed into FillOutScores. Login is read from
 * one social service when the language is Chinese, and from the Facebook session plus the game
 * server otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageMetaMapButtonOverlay : FUIPage
{
	// Data
	public string LevelName { get; set; }
	/// <summary>
	/// Layout attaches the no-scores label only while this is true; the score callbacks and
	/// TurnOffSpinner set it whenever they add or remove the label, so a later Layout keeps the
	/// same state.
	/// </summary>
	protected bool ShowNoScoresText { get; set; }
	public bool ShowFriendsOnThisLevel { get; set; }
	public bool LevelStartDialog { get; set; }
	public FFacebookFriend FocusOnFriendsScore { get; set; }
	/// <summary>
	/// Base dialog size. Layout swaps in the taller locked size for a locked level-start dialog and
	/// widens either size by 80 when the star bar is shown, so 610 becomes 690.
	/// </summary>
	protected Vector2 cDialogSize = new Vector2(610, 480);
	protected Vector2 cDialogSizeLocked = new Vector2(610, 565);
	/// <summary>
	/// Scroll viewport size. Layout overwrites this starting value on every run with the score list
	/// width minus 10 and the item height plus 20.
	/// </summary>
	protected Vector2 mScoreScrollListSize = new Vector2(10, 10);
	/// <summary>
	/// Size of one score panel. Its height of 300 also sets the no-scores label height and, plus
	/// 20, the 320 list height.
	/// </summary>
	protected Vector2 mScoreScrollListItemSize = new Vector2(180, 300);

	// Background
	protected FUICollider mBackground;
	
	// Dialog
	protected FNode mDialog;
	/// <summary>
	/// UpdateDialogData switches the background between these two sprites according to
	/// LevelStartDialog; Layout always creates the background with the level-start sprite.
	/// </summary>
	protected string cLevelStartBackground = "DialogBG01.png";
	protected string cNonLevelStartBackground = "DialogBG02.png";
	protected FSprite mFade;
	protected FMapLevelGridTiledSprite mTopPattern;
	protected FLabel mTitle;
	protected FLabel mNoScoresText;
	protected FSlicedSprite mDialogBackground;
	protected FUIButton mBackButton;
	protected FNode mActionButtonNode;
	protected FSprite mActionButtonLALeft;
	protected FSprite mActionButtonLARight;
	protected FUIButton mActionButton;
	protected FUIButton mCloseButton;
	protected FNode mScoreListContainer;
	protected FSlicedSprite mScoreListBackground;
	protected FUIScrollList mScoreScrollList;
	protected FLabel mLockedLevelText;
	protected FSprite mStars;
	protected FSprite mLock;
	protected FSprite mSpinner;
	protected FGetLivesButton mSendToAllButton;
	/// <summary>
	/// Recomputed on every Layout. UpdateDialogData and LayoutNotConnected read this cached value,
	/// so a login change takes effect only after Layout runs again.
	/// </summary>
	protected bool mLoggedIn;
	/// <summary>
	/// True only for an unlocked level-start dialog with a logged-in player and at least one
	/// giftable friend. It decides where LayoutActionButton puts the action button.
	/// </summary>
	protected bool mShowSendToAll;
	protected FStarBar mStarBar;
	protected FUICollider mStarBarCollider;

	/// <summary>
	/// Fixed in the constructor; UpdateDialogData applies one set or the other to the pattern,
	/// score list background and title.
	/// </summary>
	protected Color cLevelStartScoreBackgroundColor;
	protected Color cLevelStartTopPatternColor;
	protected Color cLevelStartTitleColor;
	protected Color cNonLevelStartScoreBackgroundColor;
	protected Color cNonLevelStartTopPatternColor;
	protected Color cNonLevelStartTitleColor;

	/// <summary>
	/// Children of the panel shown instead of friends' scores when the player is logged out on a
	/// level-start dialog; LayoutNotConnected builds them.
	/// </summary>
	protected FNode mNotConnectedContainer;
	protected FLabel mNotConnectedScoreHeader;
	protected FLabel mNotConnectedLockedLevelText;
	protected FLabel mNotConnectedScore;
	protected FSprite mNotConnectedLock;
	protected FUIButton mConnectButton;
	protected FLabel mConnectedDescText;
	protected FUICollider mConnectedDescCollider;

	/// <summary>
	/// Only sets transition timing, defaults and colours; no node exists until Layout runs.
	/// </summary>
	public FPageMetaMapButtonOverlay(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.BackEaseOut;
		TransitionDialogOutEaseType = GoEaseType.BackEaseIn;
		TransitionDialogInTime = 0.35f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.35f;
		TransitionFadeOutTime = 0.15f;
		
		DarkenLowerPages = true;
		
		ShowNoScoresText = false;
		ShowFriendsOnThisLevel = false;
		
		LevelStartDialog = true;
		
		// Null makes FillOutScores scroll to the end position instead of centring on one friend's
		// panel.
		FocusOnFriendsScore = null;

		cLevelStartScoreBackgroundColor = FUtil.FromHex(Color, "78ADD5");
		cLevelStartTopPatternColor = FUtil.FromHex(Color, "FFD16C7F");
		cLevelStartTitleColor = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));

		cNonLevelStartScoreBackgroundColor = FUtil.FromHex(Color, "F2F1AB");
		cNonLevelStartTopPatternColor = FUtil.FromHex(Color, "266DA826");
		cNonLevelStartTitleColor = FUtil.FromHex(Color, "FFFFFF");
	}
	
	/// <summary>
	/// Sets the transition positions to (0,0) in and (400,0) out, then runs the first Layout. This
	/// creates every child that HandleResize and UpdateDialogData later use without null checks.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.ScalePosition;
		TransitionInPosition = new Vector2(0, 0);
		TransitionOutPosition = new Vector2(400, 0);
		
		Layout(LayoutStyles.None);
	}

	/// <summary>
	/// Must run before UpdateDialogData, CheckVisibility or ShowActionButton, because they use
	/// mDialogBackground, mTitle, mScoreScrollList and the buttons without checking for null.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		// Background
		if (mBackground == null)
		{
			// Full-screen collider behind the dialog; pressing anywhere on it closes the page
			// through HandlePress.
			mBackground = new FUICollider("MetaMapButtonOverlayCollider");
			mBackground.SignalPress += HandlePress;
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY);
		AddChild(mBackground);

		// Unknown level names count as unlocked; see IsLevelLocked.
		bool showLock = IsLevelLocked();

		// Check to show/hide send to all button must be called before the decisions about size
		mShowSendToAll = false; 
		// The Chinese-language path counts as logged in with its single social login; the other
		// path needs both the Facebook session and the game server login.
		mLoggedIn = Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.WEIBO) : FFacebook.IsLoggedIn() && FComboServer.IsLoggedIn();
		bool hasFriend = false;
		// The loop stops at the first friend, other than the player, who can be sent a gift now.
		// An empty friend list leaves hasFriend false.
		foreach (FFacebookFriend friend in Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.ServerFriends : FFacebook.FriendScores)
		{
			if (friend.ID != FFacebook.UserID)
			{
				if (FApp.PlayerData.CanSendGift(friend.ID))
				{
					hasFriend = true;
					break;
				}
			}
		}
		mShowSendToAll = mLoggedIn && hasFriend && !showLock && LevelStartDialog;
		
		Vector2 dialogSize = cDialogSize;
		// Only a locked level-start dialog gets the 565 height, which leaves room for the lock row
		// at the bottom.
		if (showLock && LevelStartDialog)
		{
			dialogSize = cDialogSizeLocked;
		}
		
		// Rearrange dialog size to accomodate the extra star widget
		float starWidth = 0;
		// Room is made only once the level has a score above zero. The 40 is added on each side,
		// so the width grows by 80.
		if (FConfig.EnableStarBar && FApp.PlayerData.GetLevelScore(LevelName) > 0)
		{
			starWidth = 40;
			dialogSize.x += starWidth * 2;
		}
		
		// Outer dialog container
		if (mDialog == null)
		{
			// mDialog is the node both transitions animate, so everything that has to move and
			// scale with the dialog hangs under it.
			mDialog = new FNode("MetaMapButtonOverlay");
		}
		mDialog.AddSimpleConstraintX(dialogSize.x, null, Sides.CenterX, Sides.CenterX);
		mDialog.AddSimpleConstraintY(dialogSize.y, null, Sides.CenterY, Sides.CenterY);
		AddChild(mDialog);

		// Inner dialog, this is the one with the background
		if (mDialogBackground == null)
		{
			mDialogBackground = new FSlicedSprite(cLevelStartBackground);
		}
		mDialogBackground.AddSimpleConstraintX(dialogSize.x, null, Sides.CenterX, Sides.CenterX);
		mDialogBackground.AddSimpleConstraintY(dialogSize.y, null, Sides.CenterY, Sides.CenterY);
		mDialog.AddChild(mDialogBackground);
		
		// Top Pattern
		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = cLevelStartTopPatternColor;
			mTopPattern.Angle = 90;
		}
		
		// Width of dialog (610) minus the margings (20) Then get max multiple of the background element width (216)
		float tileWidth = 216;
		float patternSourceWidth = dialogSize.x - 20;
		// For a 610 wide dialog, 590 / 216 = 2.73 truncates to 2 tiles, each stretched to 295.
		// With the star bar, 670 / 216 gives 3 tiles of about 223.3.
		int tileXCount = (int)(patternSourceWidth / tileWidth);
		tileWidth = patternSourceWidth / tileXCount;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 65, tileWidth, new Vector2(1, tileXCount));	
		// At the default size the X offset is -295 + 147.5 = -147.5.
		mTopPattern.AddSimpleConstraintX(patternSourceWidth, null, Sides.CenterX, Sides.CenterX, (patternSourceWidth * -0.5f) + (tileWidth * 0.5f));
		mTopPattern.AddSimpleConstraintY(65, null, Sides.Top, Sides.Top, -20);
		mDialogBackground.AddChild(mTopPattern);
		
		// Dialog title
		if (mTitle == null)
		{
			mTitle = new FLabel("MMBOTitle", "DimboBody", string.Empty);
			mTitle.Color = cLevelStartTitleColor;
			mTitle.PointSize = 48;
			mTitle.ShrinkToFitContainer(true, 48, 14);
		}
		mTitle.AddSimpleConstraintX(460, mDialogBackground, Sides.CenterX, Sides.CenterX, 0);
		mTitle.AddSimpleConstraintY(65, mDialogBackground, Sides.Top, Sides.Top, -20);
		mDialog.AddChild(mTitle);

		// No scores
		if (mNoScoresText == null)
		{
			mNoScoresText = new FLabel("MMBONoScores", "DimboBody", string.Empty);
			mNoScoresText.Color = Color.white;
			mNoScoresText.PointSize = 36;
			mNoScoresText.ShrinkToFitContainer(true, 36, 14);
			mNoScoresText.ClipAndWrap(true);
		}
		// Uses this class's IsInternetReachable, which also returns false when the login states
		// disagree, so a half-logged-in player sees the no-internet wording.
		if (IsInternetReachable())
		{
			mNoScoresText.Text = FLoc.GetString("NoScoresAvailable");
		}
		else
		{
			mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
		}
		// Offset by starWidth, 0 or 40, the same amount the dialog grew on each side.
		mNoScoresText.AddSimpleConstraintX(440, mDialogBackground, Sides.CenterX, Sides.CenterX, starWidth);
		mNoScoresText.AddSimpleConstraintY(mScoreScrollListItemSize.y, mDialogBackground, Sides.CenterY, Sides.CenterY, 0);
		// Remove is called on every other run, so a label attached earlier is taken off when the
		// flag is now false.
		if (ShowNoScoresText)
		{
			mDialog.AddChild(mNoScoresText);
		}
		else
		{
			mDialog.RemoveChild(mNoScoresText);
		}

		// Back button
		if (mBackButton == null)
		{
			mBackButton = new FUIButton("BackButton");
			// Enlarges the touch area to twice the 56 unit icon.
			mBackButton.SetColliderSizeScale(2.0f, 2.0f);
			mBackButton.SetBackground("Close03.png");
			mBackButton.HandleRelease += HandleBackButton;
		}
		mBackButton.AddSimpleConstraintX(56, mDialogBackground, Sides.Right, Sides.Right, -22);
		mBackButton.AddSimpleConstraintY(56, mDialogBackground, Sides.Top, Sides.Top, -22);
		mDialog.AddChild(mBackButton);
		
		// Stars
		if (FConfig.EnableStarBar == false)
		{
			if (mStars == null)
			{
				mStars = new FSprite("ScoreStar1.png");
			}
			mStars.AddSimpleConstraintX(135, null, Sides.Left, Sides.CenterX, 15);
			mStars.AddSimpleConstraintY(135, null, Sides.Top, Sides.CenterY, -15);
			mDialogBackground.AddChild(mStars);
		}

		// Locked level stuff
		if (mLock == null)
		{
			mLock = new FSprite("MetaMapLock.png");
			mLock.Rotation = -15;
		}
		// The lock and its text are placed on every run but attached only for a locked level-start
		// dialog with a logged-in player. Logged-out players get the separate lock copy from
		// LayoutNotConnected.
		mLock.AddSimpleConstraintX(110, null, Sides.Left, Sides.Left, dialogSize.x * 0.06f);
		mLock.AddSimpleConstraintY(110, mDialogBackground, Sides.Bottom, Sides.Bottom, 38);
		if (mLockedLevelText == null)
		{
			mLockedLevelText = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.LockedLevelDetails"));
			mLockedLevelText.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			mLockedLevelText.ClipAndWrap(true);
		}
		float fontSize = 36;
		mLockedLevelText.PointSize = fontSize;
		mLockedLevelText.ShrinkToFitContainer(true, fontSize, 14);
		// At a width of 610 the text is 438 wide and inset 36.6 from the right edge, mirroring the
		// lock's 36.6 inset on the left.
		mLockedLevelText.AddSimpleConstraintX(dialogSize.x * 0.8f - 50, mDialogBackground, Sides.Right, Sides.Right, dialogSize.x * -0.06f);
		mLockedLevelText.AddSimpleConstraintY(110, mDialogBackground, Sides.Bottom, Sides.Bottom, 38);
		if (showLock && LevelStartDialog && mLoggedIn)
		{
			mDialogBackground.AddChild(mLock);
			mDialogBackground.AddChild(mLockedLevelText);
		} 
		else
		{
			mDialogBackground.RemoveChild(mLock);
			mDialogBackground.RemoveChild(mLockedLevelText);
		}

		// Action button and decor
		if (mActionButtonNode == null)
		{
			mActionButtonNode = new FNode("ActionButtonAndDecorations");
		}
		// On the first Layout the leaf sprites don't exist yet, so this call only places the node.
		// The call after the leaves are attached removes them again when send-to-all is shown.
		LayoutActionButton(mShowSendToAll);
		mDialog.AddChild(mActionButtonNode);

		// Leaf accents
		if (mActionButtonLALeft == null)
		{
			mActionButtonLALeft = new FSprite("LeafAccent01.png");
			mActionButtonLALeft.Rotation = -90;
			mActionButtonLALeft.ScaleX = -1;
		}
		// The leaves sit 105 to either side of the button centre. The left one is mirrored by
		// ScaleX -1 and rotated the opposite way to the right one.
		mActionButtonLALeft.AddSimpleConstraintX(64, null, Sides.CenterX, Sides.CenterX, -105);
		mActionButtonLALeft.AddSimpleConstraintY(64, null, Sides.CenterY, Sides.CenterY, 6);
		mActionButtonNode.AddChild(mActionButtonLALeft);
		if (mActionButtonLARight == null)
		{
			mActionButtonLARight = new FSprite("LeafAccent01.png");
			mActionButtonLARight.Rotation = 90;
		}
		mActionButtonLARight.AddSimpleConstraintX(64, null, Sides.CenterX, Sides.CenterX, 105);
		mActionButtonLARight.AddSimpleConstraintY(64, null, Sides.CenterY, Sides.CenterY, 6);
		mActionButtonNode.AddChild(mActionButtonLARight);

		// Re-layout after leaf accents have been added
		LayoutActionButton(mShowSendToAll);

		// Action button
		float actionButtonFontSize = 42;
		if (mActionButton == null)
		{
			mActionButton = new FUIButton("Action");
			mActionButton.SetBackground("ButtonConfirm.png");
			// The text starts empty; UpdateDialogData sets it to play or replay once the level
			// state is known.
			mActionButton.SetText(string.Empty, "DimboBodyStroke", actionButtonFontSize);
			mActionButton.HandleRelease += HandleActionButton;
		}
		mActionButton.AddSimpleConstraintX(200, null, Sides.CenterX, Sides.CenterX);
		mActionButton.AddSimpleConstraintY(72, null, Sides.CenterY, Sides.CenterY);
		mActionButtonNode.AddChild(mActionButton);

		// Send to all button
		if (mSendToAllButton == null)
		{
			mSendToAllButton = new FGetLivesButton("SendToAll");
			mSendToAllButton.SetBackground("ButtonConfirm.png");
			mSendToAllButton.AddIconAndLabel("IconCurrencyLife.png", FLoc.GetString ("MetaMapOverlay.SendToAll"), 
			                                 80, actionButtonFontSize, 
			                                 -10, 10);
			mSendToAllButton.HandleRelease += HandleSendToAllButton;
		}
		// The X offset is 44, plus 60 (40 * 1.5) when the star bar widened the dialog.
		mSendToAllButton.AddSimpleConstraintX(300, mDialogBackground, Sides.Left, Sides.Left, 44 + starWidth*1.5f);
		mSendToAllButton.AddSimpleConstraintY(72, mDialogBackground, Sides.Bottom, Sides.CenterY, 6);
		if (mShowSendToAll)
		{
			mDialogBackground.AddChild(mSendToAllButton);
		}
		else
		{
			mDialogBackground.RemoveChild(mSendToAllButton);
		}
		// Resizing first gives the button its final size before the label is shrunk to fit it.
		mDialogBackground.ResizeChildren();
		mSendToAllButton.TextShrinkToFitContainer(true, actionButtonFontSize);
		mSendToAllButton.RefreshButtonLabel();

		// Close button
		if (mCloseButton == null)
		{
			mCloseButton = new FUIButton("Close");
			mCloseButton.SetBackground("ButtonConfirm.png");
			mCloseButton.SetText(FLoc.GetString("CloseButton"), "DimboBodyStroke", actionButtonFontSize);
			// Shares the back button's handler. ShowActionButton shows this centred Close button
			// in place of the corner back button when no action is offered.
			mCloseButton.HandleRelease += HandleBackButton;
		}
		mCloseButton.AddSimpleConstraintX(200, mDialogBackground, Sides.CenterX, Sides.CenterX, 0);
		mCloseButton.AddSimpleConstraintY(72, mDialogBackground, Sides.Bottom, Sides.CenterY, 6);
		mDialog.AddChild(mCloseButton);
		
		// Score list container
		ResizeChildren();

		// With a 610 wide background and no star bar, the list is 549 by 320 and the scroll
		// viewport 539 by 320.
		Vector2 scoreListSize = new Vector2(
			(mDialogBackground.Extents.width - starWidth) * 0.9f,
			mScoreScrollListItemSize.y + 20
		);
		mScoreScrollListSize.Set(scoreListSize.x - 10, scoreListSize.y);

		if (mScoreListContainer == null)
		{
			mScoreListContainer = new FNode();
		}
		mScoreListContainer.AddSimpleConstraintX(scoreListSize.x, null, Sides.Right, Sides.Right, -20);
		mScoreListContainer.AddSimpleConstraintY(scoreListSize.y, null, Sides.Top, Sides.Top, -100);
		mDialog.AddChild(mScoreListContainer);

		if (mScoreListBackground == null)
		{
			mScoreListBackground = new FSlicedSprite("ButtonInternal.png");
			mScoreListBackground.Color = cLevelStartScoreBackgroundColor;
		}
		// Stretches the background to all four edges of the list container.
		mScoreListBackground.AddConstraint(Sides.Left, null, Sides.Left, 0);
		mScoreListBackground.AddConstraint(Sides.Right, null, Sides.Right, 0);
		mScoreListBackground.AddConstraint(Sides.Top, null, Sides.Top, 0);
		mScoreListBackground.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0);
		mScoreListContainer.AddChild(mScoreListBackground);

		if (mScoreScrollList == null)
		{
			mScoreScrollList = new FUIScrollList("MMBOScoreScrollList");
			// The list is initialised once with the size from the first Layout; later runs pass
			// the new size to LayoutHorizontal instead.
			mScoreScrollList.Initialize(mScoreScrollListSize, mScoreScrollListItemSize);
		}
		mScoreScrollList.AddSimpleConstraintX(mScoreScrollListSize.x - starWidth, null, Sides.CenterX, Sides.CenterX, 0);
		mScoreScrollList.AddSimpleConstraintY(mScoreScrollListSize.y, null, Sides.CenterY, Sides.CenterY, 0);
		mScoreListContainer.AddChild(mScoreScrollList);
		
		// This needs to be here or when you click a ScorePanel when shown from the GameOver page it will cause a bad crash
		mDialog.HandleResize();

		mScoreScrollList.ClipToExtents = true;
		// Scrolls horizontally only; panels are laid out in one row.
		mScoreScrollList.CanScrollY = false;
		mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
		
		// Panels already in the list are laid out again in the current style; items that are not
		// FScorePanel are skipped.
		for (int i = 0; i < mScoreScrollList.ListItems.Count; i++)
		{
			FScorePanel panel = mScoreScrollList.ListItems[i] as FScorePanel;
			if (panel != null)
			{
				panel.Layout(style, mScoreScrollListItemSize);
			}
		}
		
		mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));

		// Layout not connected if not connected. Constructs Not connected page
		LayoutNotConnected(style);

		// Add star bar
		if (FConfig.EnableStarBar && FApp.PlayerData.GetLevelScore(LevelName) > 0)
		{
			float width = 30;
			// For a 480 tall dialog the star bar is 30 by 380.
			float height = mDialog.Extents.height - 100;
			
			// Star bar
			if (mStarBar == null)
			{
				mStarBar = new FStarBar();
				mStarBar.Initialize(new Vector2(width, height), FStarBar.ScaleType.CalibratedBisected);
				mStarBar.ShowStars = true;	// For this version of the star bar, need to show the star graphics
			}
			mStarBar.AddSimpleConstraintX(width, mDialogBackground, Sides.Left, Sides.CenterX, 48);
			mStarBar.AddSimpleConstraintY(height, mDialogBackground, Sides.CenterY, Sides.CenterY);
			mDialogBackground.AddChild(mStarBar);
			
			// Collider so that user can tap on the star bar and see picture
			if (mStarBarCollider == null)
			{
				mStarBarCollider = new FUICollider();
				mStarBarCollider.SignalRelease += HandleStarBarTouched;
			}
			mStarBarCollider.AddSimpleConstraintX(width, mDialogBackground, Sides.Left, Sides.CenterX, 48);
			mStarBarCollider.AddSimpleConstraintY(height, mDialogBackground, Sides.CenterY, Sides.CenterY);
			mDialogBackground.AddChild(mStarBarCollider);
		}

		// The final resize settles the star bar and logged-out panel. CheckVisibility then
		// detaches whatever buttons and stars the current level state doesn't allow, overriding
		// the attachments made above.
		ResizeChildren();

		CheckVisibility();
	}
	
	/// <summary>
	/// Puts the action button group at the bottom of the dialog. With send-to-all shown, the group
	/// is right-aligned 44 in from the edge without leaves; otherwise it is centred with both leaf
	/// accents. The null checks matter on the first Layout, which calls this before the leaves
	/// exist.
	/// </summary>
	protected void LayoutActionButton(bool showSendToAll)
	{
		if (showSendToAll)
		{
			if (mActionButtonLALeft != null)
			{
				mActionButtonNode.RemoveChild(mActionButtonLALeft);
			}
			if (mActionButtonLARight != null)
			{
				mActionButtonNode.RemoveChild(mActionButtonLARight);
			}
			mActionButtonNode.AddSimpleConstraintX(200, mDialogBackground, Sides.Right, Sides.Right, -44);
			mActionButtonNode.AddSimpleConstraintY(72, mDialogBackground, Sides.Bottom, Sides.CenterY, 6);
		}
		else
		{
			if (mActionButtonLALeft != null)
			{
				mActionButtonNode.AddChild(mActionButtonLALeft);
			}
			if (mActionButtonLARight != null)
			{
				mActionButtonNode.AddChild(mActionButtonLARight);
			}
			mActionButtonNode.AddSimpleConstraintX(200, mDialogBackground, Sides.CenterX, Sides.CenterX, 0);
			mActionButtonNode.AddSimpleConstraintY(72, mDialogBackground, Sides.Bottom, Sides.CenterY, 6);
		}
	}

	/// <summary>
	/// Shown only on a level-start dialog for a logged-out player; otherwise any panel left from an
	/// earlier Layout is detached. The panel is sized to cDialogSize, not the widened size. It
	/// shows either a lock with text or the player's local score, and then, unless Facebook is
	/// disabled, a connect prompt and button.
	/// </summary>
	protected void LayoutNotConnected(FNode.LayoutStyles style)
	{ 
		// returns if we don't need to show the not connected modal
		if (mLoggedIn || !LevelStartDialog)
		{
			if (mNotConnectedContainer != null)
			{
				mDialogBackground.RemoveChild(mNotConnectedContainer);
			}
			return;
		}
		
		// -1 stands for a locked level. Any score of 0 or less hides both score labels below.
		int score = -1;
		bool showLock = IsLevelLocked();
		if (!showLock)
		{
			score = FApp.PlayerData.GetLevelScore(LevelName);
		}

		if (mNotConnectedContainer == null)
		{
			mNotConnectedContainer = new FNode();
		}
		mNotConnectedContainer.AddSimpleConstraintX(cDialogSize.x, null, Sides.CenterX, Sides.CenterX, 0);
		mNotConnectedContainer.AddSimpleConstraintY(cDialogSize.y, null, Sides.CenterY, Sides.CenterY, 0);
		mDialogBackground.AddChild(mNotConnectedContainer);

		if (mNotConnectedLock == null)
		{
			mNotConnectedLock = new FSprite("MetaMapLock.png");
			mNotConnectedLock.Rotation = -15;
		}
		mNotConnectedLock.AddSimpleConstraintX(110, null, Sides.Left, Sides.Left, cDialogSize.x * 0.06f);
		mNotConnectedLock.AddSimpleConstraintY(110, null, Sides.Top, Sides.Top, -80);
		if (showLock)
		{
			mNotConnectedContainer.AddChild(mNotConnectedLock);
		}
		else
		{
			mNotConnectedContainer.RemoveChild(mNotConnectedLock);
		}

		if (mNotConnectedLockedLevelText == null)
		{
			mNotConnectedLockedLevelText = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.LockedLevelDetails"));
			mNotConnectedLockedLevelText.PointSize = 36;
			mNotConnectedLockedLevelText.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			mNotConnectedLockedLevelText.ClipAndWrap(true);
		}
		mNotConnectedLockedLevelText.AddSimpleConstraintX(cDialogSize.x * 0.8f - 50, mDialogBackground, Sides.Right, Sides.Right, cDialogSize.x * -0.06f);
		mNotConnectedLockedLevelText.AddSimpleConstraintY(110, null, Sides.Top, Sides.Top, -80);
		if (showLock)
		{
			mNotConnectedContainer.AddChild(mNotConnectedLockedLevelText);
		}
		else
		{
			mNotConnectedContainer.RemoveChild(mNotConnectedLockedLevelText);
		}

		if (mNotConnectedScoreHeader == null)
		{
			mNotConnectedScoreHeader = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.YouScored"));
			mNotConnectedScoreHeader.PointSize = 36;
			mNotConnectedScoreHeader.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
		}
		mNotConnectedScoreHeader.AddSimpleConstraintX(300, null, Sides.CenterX, Sides.CenterX);
		mNotConnectedScoreHeader.AddSimpleConstraintY(40, null, Sides.Top, Sides.Top, -100);
		if (score > 0)
		{
			mNotConnectedContainer.AddChild(mNotConnectedScoreHeader);
		}
		else
		{
			mNotConnectedContainer.RemoveChild(mNotConnectedScoreHeader);
		}

		if (mNotConnectedScore == null)
		{
			mNotConnectedScore = new FLabel("LockedLevelText", "DimboBodyStroke", string.Empty);
			mNotConnectedScore.PointSize = 80;
			mNotConnectedScore.Color = Color.white;
		}
		mNotConnectedScore.AddSimpleConstraintX(300, null, Sides.CenterX, Sides.CenterX);
		// Hangs under the header by its top, 5 units down, even when the header is detached.
		mNotConnectedScore.AddSimpleConstraintY(70, mNotConnectedScoreHeader, Sides.Bottom, Sides.Top, -5);
		if (score > 0)
		{
			mNotConnectedContainer.AddChild(mNotConnectedScore);
			mNotConnectedScore.Text = "" + score;
		}
		else
		{
			mNotConnectedContainer.RemoveChild(mNotConnectedScore);
		}

		// With Facebook disabled, the panel keeps the lock or score but no connect prompt is
		// added.
		if (FConfig.DisableFacebook)
		{
			return;
		}
		
		float buttonHeightPadding = 80;
		float buttonWidthPadding = 30;
		float textToButtonWidth = 10;
		float buttonDimSize = 72;
		float textPointSize = 36;
		// At the base width this is 610 - 60 - 72 - 10 = 468, leaving room for the 72 unit button
		// and a 10 unit gap inside the 30 unit side paddings.
		float textWidth = cDialogSize.x - (buttonWidthPadding * 2) - buttonDimSize - textToButtonWidth;
		float connectedDescTextHeight = 80;
		if (mConnectedDescText == null)
		{
			mConnectedDescText = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString(Yodo1Manager.IsLanguageChinese() ? "SNS.MetaMapOverlay.ConnectDesc":"MetaMapOverlay.ConnectDesc"));
			mConnectedDescText.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			mConnectedDescText.ClipAndWrap(true);
		}
		mConnectedDescText.PointSize = 36;
		mConnectedDescText.ShrinkToFitContainer(true, textPointSize, 14);
		mConnectedDescText.AddSimpleConstraintX(textWidth, mDialogBackground, Sides.Right, Sides.Right, -buttonWidthPadding);
		mConnectedDescText.AddSimpleConstraintY(connectedDescTextHeight, null, Sides.Bottom, Sides.Bottom, buttonHeightPadding);
		mNotConnectedContainer.AddChild(mConnectedDescText);

		if (mConnectedDescCollider == null)
		{
			// Covers the description text, so tapping the text starts the connection just like the
			// button.
			mConnectedDescCollider = new FUICollider("ConnectedDescCollider");
			mConnectedDescCollider.SignalRelease += HandleConnectCollider;
		}
		mConnectedDescCollider.SetSize(textWidth, connectedDescTextHeight);
		mConnectedDescCollider.AddSimpleConstraintX(textWidth, mConnectedDescText, Sides.CenterX, Sides.CenterX, 0);
		mConnectedDescCollider.AddSimpleConstraintY(connectedDescTextHeight, mConnectedDescText, Sides.CenterY, Sides.CenterY, 0);
		mNotConnectedContainer.AddChild(mConnectedDescCollider);
		if (mConnectButton == null)
		{
			mConnectButton = new FUIButton("ConnectButton");
			mConnectButton.HandleRelease += HandleConnectButton;
			mConnectButton.SetBackground(Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png", buttonDimSize, buttonDimSize);
		}
		mConnectButton.AddSimpleConstraintX(buttonDimSize, mConnectedDescText, Sides.Left, Sides.Right, -textToButtonWidth);
		mConnectButton.AddSimpleConstraintY(buttonDimSize, mConnectedDescText, Sides.CenterY, Sides.CenterY, 0);
		mNotConnectedContainer.AddChild(mConnectButton);
	}
	
	/// <summary>
	/// Swaps between two bottom layouts: the play or replay button with the corner back button, or
	/// the Close button alone. When hidden, the group is centred again, so the leaf accents stay
	/// and flank the Close button, which has the same 200 by 72 spot.
	/// </summary>
	protected void ShowActionButton(bool show)
	{
		if (show)
		{
			LayoutActionButton(mShowSendToAll);
			mActionButtonNode.AddChild(mActionButton);
			mDialog.AddChild(mBackButton);
			mDialog.RemoveChild(mCloseButton);
		}
		else
		{
			LayoutActionButton(false);
			mActionButtonNode.RemoveChild(mActionButton);
			mDialog.RemoveChild(mBackButton);
			mDialog.AddChild(mCloseButton);
		}
	}
	
	public override void HandleResize()
	{
		// Lays out the score list again and scrolls it to (MaxScrollX, MinScrollY), then refreshes
		// all text, visibility and scores through UpdateDialogData.
		base.HandleResize();
		
		if (mScoreScrollList != null)
		{
			mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
			mScoreScrollList.Container.HandleResize();
			mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
		}

		UpdateDialogData();
	}
	
	/// <summary>
	/// Returns true only when both the level and its episode are found and either one is not
	/// unlocked. A name with no level or episode returns false.
	/// </summary>
	protected bool IsLevelLocked()
	{
		// This can be triggered from the game over page so sometimes the level will be an invalid level
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);
		if (level != null && episode != null)
		{
			if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the dialog's transition in each time the page is put on stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog, mFade);
	}

	/// <summary>
	/// Applies the level-start or plain colour set, sets the title and action text from the lock
	/// and score state, and updates the stars. It then clears the score list and starts the source
	/// of scores that fits the login state.
	/// </summary>
	protected void UpdateDialogData()
	{
		if (LevelStartDialog)
		{
			mDialogBackground.SetSprite(cLevelStartBackground);
			mTopPattern.Color = cLevelStartTopPatternColor;
			mScoreListBackground.Color = cLevelStartScoreBackgroundColor;
			mTitle.Color = cLevelStartTitleColor;
		}
		else
		{
			mDialogBackground.SetSprite(cNonLevelStartBackground);
			mTopPattern.Color = cNonLevelStartTopPatternColor;
			mScoreListBackground.Color = cNonLevelStartScoreBackgroundColor;
			mTitle.Color = cNonLevelStartTitleColor;
		}

		// This can be triggered from the game over page so sometimes the level will be an invalid level
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);
		if (level != null && episode != null)
		{
			if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
			{
				// The title number is ID + 1, so the level with ID 0 is titled 1.
				mTitle.Text = FLoc.Format("MetaMap.LockedLevelTitle", level.ID + 1);
			}
			else if (FApp.PlayerData.GetLevelScore(LevelName) > 0)
			{
				mTitle.Text = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
				mActionButton.SetText(FLoc.GetString("ReplayButton"));
				
				if (FConfig.EnableStarBar)
				{
					// Set star bar
					if (mStarBar != null)
					{
						// The star bar is filled from the level and its score only when Layout
						// created it, which needs a score above zero.
						mStarBar.Update(level, FApp.PlayerData.GetLevelScore(level.Name));
					}
				}
				else
				{
					// Old star data
					if (mStars != null)
					{
						int starCount = level.GetStarCount();
						// A star count outside 1 to 3 leaves the current sprite unchanged.
						switch (starCount)
						{
						case 1 :
							mStars.SetSprite("ScoreStar1.png");
							break;
						case 2 :
							mStars.SetSprite("ScoreStar2.png");
							break;
						case 3 :
							mStars.SetSprite("ScoreStar3.png");
							break;
						}
					}
				}
			}
			else
			{
				mTitle.Text = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
				mActionButton.SetText(FLoc.GetString("PlayButton"));
			}
		}

		// Layout again not sure why we need to do it again but otherwise it doesn't update appropriately for all situations
		CheckVisibility();

		// Always remove score list first (When flash is clicked really quickly could add scores even if we don't want to)
		mScoreScrollList.RemoveItems();
		mDialog.RemoveChild(mNoScoresText);
		ShowNoScoresText = false;
		// Chinese-language path: show the spinner, refresh the map's requests and ask the server
		// for friends' scores. ShowFriendsOnThisLevel: fill the list at once from the local friend
		// list, with no spinner. Otherwise: show the spinner only if the Facebook request was
		// actually started.
		if (mLoggedIn)
		{
			if (Yodo1Manager.IsLanguageChinese())
			{
				TurnOnSpinner();
				// update all request etc.
				FApp.HUD.PageMetaMap.UpdateRequests();
				FApp.HUD.PageMetaMap.Refresh();
				
				Yodo1SnsManager.Instance.GetTopScoreOfFriendsInServer(Yodo1SDK.KRSNS.KRSNSType.WEIBO, LevelName, 
				                                                      ScoresReturned, 
				                                                      ScoresFailed);
			}
			else if (ShowFriendsOnThisLevel)
			{
				// This can only be triggered from game page after exiting from game
				List<FFacebookFriend> friendsOnThisLevel = null;
				// A missing level leaves the list null, so the score container is removed instead.
				if (level != null)
				{
					friendsOnThisLevel = FFacebook.GetFriendsOnLevel(level.ID, true);
				}
				if (friendsOnThisLevel != null)
				{
					// Fill in the scores and the icons
					FillOutScores(friendsOnThisLevel);
					mDialog.AddChild(mScoreListContainer);
				}
				else
				{
					mDialog.RemoveChild(mScoreListContainer);
				}
			}
			else if (FFacebook.GetTopScoresOfFriends(LevelName, ScoresReturned, ScoresFailed, false))
			{
				// Get the scores and then once we have them or the request when wrong we can fill it in 
				TurnOnSpinner();
			}
		}
		else
		{
			// Show not logged in scores
			mDialog.RemoveChild(mScoreListContainer);
			TurnOffSpinner();			
		}
	}
	
	/// <summary>
	/// Decides which buttons and stars show. A locked level, a missing level, or a dialog that
	/// isn't a level start gets only the Close button. Example: on a level-start dialog, a scored
	/// level other than the current one shows the action button and stars. The player's current
	/// level falls to the last branch, which flags no stars, but the check after the branches
	/// clears the flag when that level has a score, so the attached stars stay.
	/// </summary>
	protected void CheckVisibility()
	{
		// This can be triggered from the game over page so sometimes the level will be an invalid level
		bool doesNotNeedStars = false;
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);
		if (level != null && episode != null)
		{
			if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
			{
				ShowActionButton(false);
				doesNotNeedStars = true;
			}
			else if (level.ID != FApp.PlayerData.CurrentLevel && FApp.PlayerData.GetLevelScore(level.Name) > 0)
			{
				if (LevelStartDialog) {
					ShowActionButton(true);
					// Display star count
					if (FConfig.EnableStarBar) {
						mDialogBackground.AddChild(mStarBar);
					} else {
						mDialogBackground.AddChild(mStars);
					}
				}
				else
				{
					ShowActionButton(false);
					doesNotNeedStars = true;
				}
			}
			else
			{
				if (LevelStartDialog) {
					ShowActionButton(true);
					// Don't display stars
				}
				else
				{
					ShowActionButton(false);
				}
				doesNotNeedStars = true;
			}
		}
		else
		{
			ShowActionButton(false);
		}

		// doesNotNeedStars becomes true only after level was found, so level is not null here.
		if (doesNotNeedStars && level.ID == FApp.PlayerData.CurrentLevel && FApp.PlayerData.GetLevelScore(level.Name) > 0)
		{
			doesNotNeedStars = false;
		}

		if (doesNotNeedStars)
		{
			// Don't display star count
			if (FConfig.EnableStarBar)
			{
				if (mStarBar != null)
				{
					mDialogBackground.RemoveChild(mStarBar);
				}
			}
			else
			{
				if (mStars != null)
				{
					mDialogBackground.RemoveChild(mStars);
				}
			}
		}
	}
	
	/// <summary>
	/// An existing spinner is reused and only re-placed. A new one gets an action that tweens
	/// Rotation by 360 over 1.5 s inside a repeat action with count -1.
	/// </summary>
	protected void TurnOnSpinner()
	{
		// If the spinner is already turned on then don't add it again
		if (mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
			mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear)));
		}
		mSpinner.AddSimpleConstraintX(64, null, Sides.CenterX, Sides.CenterX);
		mSpinner.AddSimpleConstraintY(64, null, Sides.CenterY, Sides.CenterY);
		mDialog.AddChild(mSpinner);
	}
	
	// NOTE: Not public in order to prevent calling from outside the class
	protected void TurnOffSpinner(bool fromTimeout = false)
	{
		if (mSpinner == null)
		{
			return;
		}
		
		mSpinner.RemoveFromContainer();
		mSpinner = null;
		
		// Show text so that the user knows the attempt to get the scores failed or returned nothing
		if (fromTimeout)
		{
			if (IsInternetReachable())
			{
				mNoScoresText.Text = FLoc.GetString("NoScoresAvailable");
			}
			else
			{
				mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
			}
			mDialog.AddChild(mNoScoresText);
			ShowNoScoresText = true;
			mDialog.ResizeChildren();
		}
	}
	
	/// <summary>
	/// A null list, or a reply for a level other than LevelName, goes to ScoresFailed. That method
	/// returns early on a level mismatch, so a late reply for a previous level changes nothing.
	/// </summary>
	public void ScoresReturned(string levelName, List<FFacebookFriend> topScores)
	{
		if (topScores != null && LevelName == levelName)
		{
			TurnOffSpinner(false);

			mDialog.RemoveChild(mNoScoresText);

			// An empty but valid reply shows the plain no-scores message, not the no-internet one.
			if (topScores.Count == 0)
			{
				mNoScoresText.Text = FLoc.GetString("NoScoresAvailable");
				ShowNoScoresText = true;
				mDialog.AddChild(mNoScoresText);
				mDialog.ResizeChildren();
				Debug.Log("  There are no server scores for this level because the server has none");
			}
			else 
			{
				mDialog.AddChild(mScoreListContainer);
				ShowNoScoresText = false;
				// Fill in the scores and the icons
				FillOutScores(topScores);
			}
		}
		else
		{
			ScoresFailed(levelName);
		}
	}
	
	/// <summary>
	/// Replies for other levels are ignored. If the request failed and the player has a local score
	/// above zero, it is shown as a single "Me" entry with its stars. Otherwise the no-internet
	/// message is shown.
	/// </summary>
	public void ScoresFailed(string levelName)
	{
		if (levelName != LevelName)
		{
			return;
		}

		TurnOffSpinner(false);
		int localLevelScore = FApp.PlayerData.GetLevelScore(levelName);
		if (localLevelScore > 0)
		{
			FFacebookFriend score = new FFacebookFriend();
			score.Name = FLoc.GetString("Me");
			score.SetScoreForLevel(levelName, localLevelScore);
			score.SetStarsForLevel(levelName, FApp.PlayerData.GetLevelStars(levelName));
			List<FFacebookFriend> topScores = new List<FFacebookFriend>() { score };

			mDialog.RemoveChild(mNoScoresText);
			mDialog.AddChild(mScoreListContainer);
			ShowNoScoresText = false;
			
			// Fill in the scores and the icons
			FillOutScores(topScores);
			Debug.Log("  There are no server scores for this level because the request failed, showing local score");
		}
		else
		{
			mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
			mDialog.AddChild(mNoScoresText);
			ShowNoScoresText = true;
			mDialog.ResizeChildren();
			Debug.Log("  There are no scores for this level because the request failed");
		}
	}
	
	/// <summary>
	/// Rebuilds the list from topScores in order, with each panel laid out in the game over page's
	/// style. If FocusOnFriendsScore matches a friend ID, the list centres on that panel, and with
	/// several matches the last one wins; otherwise it scrolls to (MaxScrollX, MinScrollY). If the
	/// level is not found, nothing changes.
	/// </summary>
	protected void FillOutScores(List<FFacebookFriend> topScores)
	{
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		if (level != null)
		{
			mScoreScrollList.RemoveItems();
			
			FNode scorePanelToCenterOn = null;
			for (int i = 0; i < topScores.Count; i++)
			{
				FScorePanel panel = new FScorePanel();
				panel.Friend = topScores[i];
				panel.Layout(FApp.HUD.PageGameOver.LayoutStyle, mScoreScrollListItemSize);
				mScoreScrollList.AddItem(panel);
				panel.HandleAddedToStage(level, topScores[i]);
				
				// This is so that the gift button is only enabled when we are in the bounds of the list
				panel.SendGiftButton.Collider.SetParentContainerCollider(mScoreScrollList.GetCollider());

				if (FocusOnFriendsScore != null && FocusOnFriendsScore.ID == topScores[i].ID)
				{
					scorePanelToCenterOn = panel;
				}
			}

			mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
			mScoreScrollList.Container.HandleResize();

			if (scorePanelToCenterOn != null)
			{
				Vector2 newScrollPosition = mScoreScrollList.GetScrollPositionForCentering(scorePanelToCenterOn.Position, false);
				mScoreScrollList.SetScrollPosition(newScrollPosition);
			}
			else
			{
				mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
			}
		}
	}

	protected void HandleActionButton(FUIButton button, FTouch touch)
	{
		// Can be triggered from the game over page but we don't want to restart the current level			
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		if (level == null)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Don't allow MetaMap to update stuff while in the level
		FApp.HUD.PageMetaMap.AllowUpdates = false;
		
		// On success the game page is pushed under the map page and the map transitions out. On
		// failure, updates are enabled again so the map doesn't stay frozen.
		bool success = FApp.StartLevel(level);
		if (success)
		{
			FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageMetaMap);
			FApp.HUD.PageMetaMap.TransitionOut();
		}
		else
		{
			FApp.HUD.PageMetaMap.AllowUpdates = true;
		}
	}
	
	/// <summary>
	/// On the Chinese-language path, every server friend is marked as gifted and saved. Then the
	/// gift buttons refresh, the darkening and spinner are removed, and Layout runs again so
	/// mShowSendToAll is recomputed and the send-to-all button goes once no friend is giftable.
	/// </summary>
	protected void SendLifeToAllSuccess()
	{
		if (Yodo1Manager.IsLanguageChinese())
		{
			foreach (FFacebookFriend friend in Yodo1SnsManager.Instance.ServerFriends)
			{
				FApp.PlayerData.SetGiftSent(friend.ID);
			}
			FApp.PlayerData.Save();
		}

		// refresh ui
		RefreshGiftButtons();
		UnDarken();
		TurnOffSpinner();
		
		Layout(LayoutStyle);
		if (Yodo1Manager.IsLanguageChinese())
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("MetaMapOverlay.SendToAll"), FLoc.GetString("SNS.SendToAll.Success"));
		}
	}
	
	/// <summary>
	/// Undoes the darkening and spinner set by HandleSendToAllButton without marking any gift as
	/// sent.
	/// </summary>
	protected void SendLifeToAllFail()
	{
		RefreshGiftButtons();
		UnDarken();
		TurnOffSpinner();
		if (Yodo1Manager.IsLanguageChinese())
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("MetaMapOverlay.SendToAll"), FLoc.GetString("SNS.SendToAll.Fail"));
		}
	}
	
	/// <summary>
	/// Refreshes every list item so each gift button reflects the current gift-sent state.
	/// </summary>
	protected void RefreshGiftButtons()
	{
		for (int i = 0; i < mScoreScrollList.ListItems.Count; i++)
		{
			mScoreScrollList.ListItems[i].Refresh();
		}
	}
	
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog, mFade);
	}

	/// <summary>
	/// On the Chinese-language path, an empty friend ID string shows a no-friends message and
	/// returns before Darken. Otherwise the page is darkened and the spinner shown until one of the
	/// callbacks removes both. The Facebook call receives SendLifeToAllFail for both of its last
	/// two callbacks.
	/// </summary>
	protected void HandleSendToAllButton(FUIButton button, FTouch touch)
	{
		if (Yodo1Manager.IsLanguageChinese())
		{
			string sendgiftfbids = Yodo1SnsManager.Instance.GetServerFriendsFbids();
			
			if (string.IsNullOrEmpty(sendgiftfbids))
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("MetaMapOverlay.SendToAll"), FLoc.GetString("SNS.RequestLife.No.Friends"));
				return;
			}
			Yodo1SnsManager.Instance.SendLife(sendgiftfbids, SendLifeToAllSuccess, SendLifeToAllFail);
		}
		else
		{
			FFacebook.SendLifeToAllFriends(SendLifeToAllSuccess, SendLifeToAllFail, SendLifeToAllFail);
		}
		Darken();
		TurnOnSpinner();
	}
	
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		// A press on the full-screen background closes the dialog the same way as the back button,
		// but without the button sound.
		TransitionOut(mDialog, mFade);
	}
	
	// The android back button behaves the same as if you had pressed done, overrride to change behavior
	public override bool HandleAndroidBackButton()
	{
		// Just transition out as would happen when you press Done
		TransitionOut(mDialog, mFade);
		return true;
	}

	protected void HandleStarBarTouched(FUICollider collider, FTouch touch)
	{
		// Opens the star summary for this level in its post-game mode on top of this page.
		FPageLevelStarSummary page = FApp.HUD.PageLevelStarSummary;
		page.Situation = FPageLevelStarSummary.SituationType.PostGame;
		page.LevelName = LevelName;
		FApp.HUD.PushPage(page);
	}

	protected void HandleConnectButton(FUIButton button,FTouch touch)
	{
		HandleConnect();
	}

	protected void HandleConnectCollider(FUICollider col,FTouch touch)
	{
		HandleConnect();
	}

	/// <summary>
	/// The Chinese-language path logs in only when not already logged in, with no failure handler.
	/// The other path subscribes HandleLoginSuccess to the server's login event on every tap and
	/// starts the Facebook login only when no session exists.
	/// </summary>
	protected void HandleConnect()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (Yodo1Manager.IsLanguageChinese())
		{
			if (!Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.WEIBO))
			{
				Yodo1SnsManager.Instance.Login(Yodo1SDK.KRSNS.KRSNSType.WEIBO, HandleLoginSuccess, null);
			}
		}
		else
		{
			FComboServer.LoginSuccessEvent += HandleLoginSuccess;
			if (!FFacebook.IsLoggedIn())
			{
				FFacebook.Login();
			}			
		}
	}

	public void HandleLoginSuccess()
	{
		// Checks the full login condition again, because on the non-Chinese path both the Facebook
		// session and the server login must be active before the dialog refreshes.
		if (Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.WEIBO) : FFacebook.IsLoggedIn() && FComboServer.IsLoggedIn())
		{
			HandleResize();
			UpdateDialogData();
		}
	}

	/// <summary>
	/// Returns false when the device has no connection, when the Chinese-language login is missing,
	/// or when the Facebook and server login states differ. Being logged out of both still returns
	/// true.
	/// </summary>
	protected bool IsInternetReachable()
	{
		if (!FApp.IsInternetReachable())
		{
			return false;
		}
		
		// If logged into facbeook but not server
		if ((Yodo1Manager.IsLanguageChinese() && !Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.WEIBO)) || (!Yodo1Manager.IsLanguageChinese() && FFacebook.IsLoggedIn() != FComboServer.IsLoggedIn()))
		{
			return false;
		}
		
		return true;
	}
}
