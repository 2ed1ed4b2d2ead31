/*
 * Builds and fills a dialog box that shows one of three panels inside a shared inset frame:
 * friends' scores for a level, a link to the upgrades page, or a gameplay tip. Layout must run
 * first, because it creates the box, the panels and their labels and measures the inset frame that
 * sizes the score list. SetState then picks one panel for a level result, partly at random. The
 * score request answers later through ScoresReturned or ScoresFailed, which can switch the dialog
 * to the tip panel. A small data class for news entries follows.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A multi-use info dialog for random bits of information such as high scores of friends, helpful tips, and upgrade tips
/// </summary>
public class FMultiUseInfoDialog : FNode
{
  /// <summary>
  /// Result of the most recent friends' score reply: Unknown until a reply arrives, then Yes for a
  /// non-empty list or No for an empty list or a failure.
  /// </summary>
  public enum ScoresAvailable
  {
    Unknown = 0,
    Yes = 1,
    No = 2,
  }

  /// <summary>
  /// Which panel the dialog shows. UpdatePanelVisiblity only handles Score, Upgrade and Tip;
  /// LevelFailedTip only affects which tip HandleAddedToStageTip loads.
  /// </summary>
  public enum States
  {
    None,
    Score,
    Upgrade,
    Tip,
    LevelFailedTip,
  }

  protected FNode mBoxContainer;
  protected FSlicedSprite mMultiuseBox;
  protected FNode mMultiuseInteriorBox;

  protected FNode mUpgradePanel;
  protected FNode mScorePanel;
  protected FNode mTipPanel;

  // Upgrade panel bits
  protected FLabel mUpgradeTitle;
  protected FLabel mExtraInfo;
  protected FUIButton mActionButtonUpgrades;
  protected FUIButton mActionButtonScores;
  protected FUpgrade mUpgrade;
  protected FNode mUpgradeItem;

  // Score panel bits
  protected FNode.LayoutStyles mLayoutStyle = LayoutStyles.Normal;

  protected FUIScrollList mScoreScrollList;
  /// <summary>
  /// Placeholder sizes; Layout overwrites both from the measured inner box before LayoutForScore
  /// uses them.
  /// </summary>
  protected Vector2 mScoreScrollListSize = new Vector2(10, 10);

  protected Vector2 mScoreScrollListItemSize = new Vector2(68, 84);
  
  // Tip panel bits
  protected FLabel mTipTitle;
  protected FLabel mTipDetails;
  protected FNode mTipVisual;

  // General bits
  protected States mState = States.Score;
  protected FCampaignLevel mLevel;
  protected FSprite mSpinner;
  protected FTip mFailTip;
  protected ScoresAvailable mScoresAvailable = ScoresAvailable.Unknown;

  /// <summary>
  /// Level whose scores are awaited. The score callbacks compare its Name with the reply's level
  /// name and drop replies for any other level or when it is null.
  /// </summary>
  protected FCampaignLevel CurrentLevel { get; set; }

  public bool PlaySounds { get; set; }

  public static int sTestStuff = 0;

  public static void TestStuff()
  {
    sTestStuff++;
  }

  public FMultiUseInfoDialog(string name) : base(name)
  {
    PlaySounds = true;
    CurrentLevel = null;
  }

  /// <summary>
  /// Safe to call again, such as after a layout style change: each node is created only once, and
  /// its constraints are re-added and the node re-parented on every call.
  /// </summary>
  public void Layout(FNode.LayoutStyles style, FNode parent)
  {
    mLayoutStyle = style;

    if (mBoxContainer == null)
    {
      mBoxContainer = new FNode();
    }

    mBoxContainer.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.Nothing);
    mBoxContainer.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.Nothing);
    mBoxContainer.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mBoxContainer.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.Nothing);
    parent.AddChild(mBoxContainer);

    if (mMultiuseBox == null)
    {
      mMultiuseBox = new FSlicedSprite("DialogBG01.png");
    }
    mMultiuseBox.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.Nothing);
    mMultiuseBox.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.Nothing);
    mMultiuseBox.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mMultiuseBox.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.Nothing);
    mBoxContainer.AddChild(mMultiuseBox);

    if (mMultiuseInteriorBox == null)
    {
      mMultiuseInteriorBox = new FNode();
    }
    // Each edge of the inner box is offset by 10 from the background, with the sign flipped for
    // RIGHT and TOP, so the panels sit inside the border of the sliced sprite.
    float insetAmount = 10.0f;
    mMultiuseInteriorBox.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, insetAmount, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, -insetAmount, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, -insetAmount, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, insetAmount, FNode.ScaleControls.Nothing);
    mBoxContainer.AddChild(mMultiuseInteriorBox);
    // The resize has to run before the Extents reads below, because the score list sizes come from
    // the inner box's resolved size.
    mBoxContainer.Container.HandleResize();

    mScoreScrollListSize.Set(mMultiuseInteriorBox.Extents.width, mMultiuseInteriorBox.Extents.height);
    // Each score item is 40% of the list width and 10 shorter than the list, 5 at top and bottom.
    // For example, a 400 by 120 inner box gives 160 by 110 items, so about two and a half items
    // fit in view.
    mScoreScrollListItemSize.Set((float)(mScoreScrollListSize.x * 0.40f), mScoreScrollListSize.y - (2 * 5));

    // Upgrade Panel
    if (mUpgradePanel == null)
    {
      mUpgradePanel = new FNode("UpgradePanel");
    }
    mUpgradePanel.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.Nothing);
    mUpgradePanel.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.Nothing);
    mUpgradePanel.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mUpgradePanel.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddChild(mUpgradePanel);
    LayoutForUpgrades(style);

    // Score panel
    if (mScorePanel == null)
    {
      mScorePanel = new FNode("ScorePanel");
    }
    mScorePanel.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.Nothing);
    mScorePanel.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.Nothing);
    mScorePanel.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mScorePanel.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddChild(mScorePanel);
    LayoutForScore(style);

    // Tip panel
    if (mTipPanel == null)
    {
      mTipPanel = new FNode("UpgradePanel");
    }
    mTipPanel.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.Nothing);
    mTipPanel.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.Nothing);
    mTipPanel.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mTipPanel.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.Nothing);
    mMultiuseInteriorBox.AddChild(mTipPanel);
    LayoutForTip(style);

    UpdatePanelVisiblity();

    ResizeChildren();
  }

  /// <summary>
  /// Call only after Layout, since this touches the panels and labels it creates. A level with
  /// RequiresLife false clears CurrentLevel and returns before any panel changes. A null level
  /// leaves no upgrade and no scores, so only a fail tip or a plain tip can be chosen.
  /// </summary>
  public void SetState(FCampaignLevel level, FWorld.OverStates finishState)
  {
    bool scoreAvailable = false;
    mUpgrade = null;
    if (level == null)
    {
      CurrentLevel = null;
    }
    else
    {
      if (level.RequiresLife == false)
      {
        CurrentLevel = null;
        return;
      }
      CurrentLevel = level;
      mUpgrade = FUpgradeManager.GetRandomAvailableAndAffordableUpgrade(false, true);
      mLevel = level;
      // Starting the score request here sets the spinner, and the return value says whether scores
      // may appear. The request may still be pending when the panel is picked.
      HandleAddedToStageUpgrades();
      scoreAvailable = HandleAddedToStageScore(mLevel);
    }

    // All three panels are detached first so that exactly one is attached after the branches
    // below.
    mMultiuseInteriorBox.RemoveChild(mUpgradePanel);
    mMultiuseInteriorBox.RemoveChild(mScorePanel);
    mMultiuseInteriorBox.RemoveChild(mTipPanel);

    if (finishState == FWorld.OverStates.Win && scoreAvailable == true)
    {
      mMultiuseInteriorBox.AddChild(mScorePanel);
      mState = States.Score;
    }
    else if (FApp.World != null && FApp.World.CheckFailTips(out mFailTip) == true)
    {
      mMultiuseInteriorBox.AddChild(mTipPanel);
      mState = States.LevelFailedTip;
    }
    else
    {
      // One roll chooses among the leftovers. For example, 0.03 with an upgrade available gives
      // Upgrade. 0.03 with no upgrade, or 0.5, gives Score if scores are possible. 0.9, or any
      // roll without scores, gives Tip.
      float test = FRandom.Generic.RangeFloat(0, 1);
      if (mUpgrade != null && test < 0.05f)
      {
        mMultiuseInteriorBox.AddChild(mUpgradePanel);
        mState = States.Upgrade;
      }
      else if (test < 0.80f && scoreAvailable == true)
      {
        mMultiuseInteriorBox.AddChild(mScorePanel);
        mState = States.Score;
      }
      else
      {
        mMultiuseInteriorBox.AddChild(mTipPanel);
        mState = States.Tip;
      }
    }
    // Runs after the state is chosen because it reads mState to decide between the stored fail tip
    // and the next general tip.
    HandleAddedToStageTip();

    mMultiuseInteriorBox.ResizeChildren();
    if (mScoreScrollList != null)
    {
      // Scrolls to the largest X offset, so the list opens at its far horizontal end.
      mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
    }
  }

  /// <summary>
  /// Re-lays out the score items for the stored sizes and resets the scroll to the far end, since
  /// item positions change when the list is laid out again.
  /// </summary>
  public void HandleOrientationChange()
  {
    if (mScoreScrollList != null)
    {
      mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
      mScoreScrollList.Container.HandleResize();
      mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
    }
    UpdatePanelVisiblity();
    return;
  }

  /// <summary>
  /// Attaches the panel that matches mState and detaches the others. For None and LevelFailedTip no
  /// case matches, so whatever panels are attached stay as they are.
  /// </summary>
  public void UpdatePanelVisiblity()
  {
    switch (mState)
    {
      case States.Score:
        mMultiuseInteriorBox.RemoveChild(mUpgradePanel);
        mMultiuseInteriorBox.AddChild(mScorePanel);
        mMultiuseInteriorBox.RemoveChild(mTipPanel);
        break;
      case States.Upgrade:
        mMultiuseInteriorBox.AddChild(mUpgradePanel);
        mMultiuseInteriorBox.RemoveChild(mScorePanel);
        mMultiuseInteriorBox.RemoveChild(mTipPanel);
        break;
      case States.Tip:
        mMultiuseInteriorBox.RemoveChild(mUpgradePanel);
        mMultiuseInteriorBox.RemoveChild(mScorePanel);
        mMultiuseInteriorBox.AddChild(mTipPanel);
        break;
    }
    mMultiuseInteriorBox.ResizeChildren();
  }

  protected void LayoutForUpgrades(LayoutStyles style)
  {
    // Upgrades title:
    if (mUpgradeTitle == null)
    {
      mUpgradeTitle = new FLabel("DimboBody", FLoc.GetString("MultiUseBoxUpgrade"));
      mUpgradeTitle.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemTitle", FUtil.FromHex(this.Color, "4C260C"));
      mUpgradeTitle.PointSize = 42;
      mUpgradeTitle.ShrinkToFitContainer(true, 42, 14);
    }
    // Labels get the inner width minus 10 on each side. For example, a 400-wide inner box leaves
    // 380.
    float actualAvailableWidth = mMultiuseInteriorBox.Extents.width - (2 * 10);
    mUpgradeTitle.AddSimpleConstraintX(actualAvailableWidth, mUpgradePanel, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    mUpgradeTitle.AddSimpleConstraintY(62, mUpgradePanel, FNode.Sides.TOP, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mUpgradePanel.AddChild(mUpgradeTitle);

    // Upgrade description
    if (mExtraInfo == null)
    {
      mExtraInfo = new FLabel("DimboBody", FLoc.GetString("MultiUseBoxUpgrade"));
      mExtraInfo.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemDesc", FUtil.FromHex(this.Color, "BD742A"));
      mExtraInfo.PointSize = 32;
      mExtraInfo.ClipAndWrap(true);
      mExtraInfo.ShrinkToFitContainer(true, mExtraInfo.PointSize, 14);
      mExtraInfo.Justify(FNode.Sides.CENTER_H, FNode.Sides.TOP);
    }
    mExtraInfo.AddSimpleConstraintX(actualAvailableWidth, mUpgradePanel, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    // The description is anchored below the title rather than to the panel, so it moves when the
    // title moves.
    mExtraInfo.AddSimpleConstraintY(128, mUpgradeTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0, FNode.ScaleControls.Nothing);
    mUpgradePanel.AddChild(mExtraInfo);

    // Button:
    if (mActionButtonUpgrades == null)
    {
      mActionButtonUpgrades = new FUIButton("MUActionButton");
      mActionButtonUpgrades.SetBackground("ButtonInternal.png", 100, 60, string.Empty);
      mActionButtonUpgrades.SetBackgroundColor(FUtil.FromHex(this.Color, "ef9c20"));
      // The handler is attached only when the button is created, so calling Layout again does not
      // stack duplicate handlers.
      mActionButtonUpgrades.HandleRelease += HandleUpgradeButton;
    }

    mActionButtonUpgrades.SetText(FLoc.GetString("MultiUseBoxGotoUpgrades"), "DimboBodyStroke", 32, float.MinValue);
    mActionButtonUpgrades.AddSimpleConstraintX(256, null, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    mActionButtonUpgrades.AddSimpleConstraintY(60, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 8, FNode.ScaleControls.Nothing);
    mActionButtonUpgrades.Enable(true, false);
    mUpgradePanel.AddChild(mActionButtonUpgrades);
  }

  protected void HandleAddedToStageUpgrades()
  {
    mExtraInfo.Text = FLoc.GetString("MultiUseBoxUpgradeItemAlt");
  }

  /// <summary>
  /// Opens the upgrades page on the HUD and stops the rain effect on the game-over page.
  /// </summary>
  protected void HandleUpgradeButton(FUIButton button, FTouch touch)
  {
    FApp.SoundManager.PlaySoundSet("UIButton");

    FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
    FApp.HUD.PageGameOver.StopRain();
  }
  
  /// <summary>
  /// Plays the failure sound and returns if there is no chosen upgrade or the purchase returns
  /// false. After a success it disables the upgrades button.
  /// </summary>
  protected void ConfirmPurchase(int foo)
  {
    if (mUpgrade == null || mUpgrade.Purchase(false) == false)
    {
      FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
      return;
    }
    FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
    mActionButtonUpgrades.Enable(false, false);
  }

  protected void LayoutForScore(LayoutStyles style)
  {
    if (mScoreScrollList == null)
    {
      mScoreScrollList = new FUIScrollList("ScoreScrollList");

      // The list is initialized once with the sizes known at that moment. Later size changes reach
      // it only through LayoutHorizontal.
      mScoreScrollList.Initialize(mScoreScrollListSize, mScoreScrollListItemSize);
    }
    mScoreScrollList.AddSimpleConstraintX(mScoreScrollListSize.x, null, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    mScoreScrollList.AddSimpleConstraintY(mScoreScrollListSize.y, null, FNode.Sides.CENTER_V, FNode.Sides.CENTER_V, 0, FNode.ScaleControls.Nothing);
    mScorePanel.AddChild(mScoreScrollList);

    mScoreScrollList.ClipToExtents = true;
    // The list scrolls horizontally only, matching LayoutHorizontal.
    mScoreScrollList.CanScrollY = false;
    mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
    // Items that are not FScorePanel are skipped. The spinner is not a list item; it is attached
    // to the score panel itself.
    for (int i = 0; i < mScoreScrollList.ListItems.Count; i++)
    {
      FScorePanel scorePanel = mScoreScrollList.ListItems[i] as FScorePanel;
      if (scorePanel != null)
      {
        scorePanel.Layout(style, mScoreScrollListItemSize);
      }
    }

    mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
  }

  /// <summary>
  /// Returns false for a null level or when neither social login is active. Otherwise the language
  /// decides which service is asked. If the request starts, the spinner is shown and the result is
  /// true, so the panel is chosen before scores exist. If the request does not start, the result is
  /// false only when an earlier reply set No; Unknown and Yes both give true.
  /// </summary>
  protected bool HandleAddedToStageScore(FCampaignLevel level)
  {
    if (level == null)
    {
      return false;
    }

    bool scoreAvailable = true;
    if (FFacebook.IsLoggedIn() == false && Yodo1SnsManager.Instance.IsLogin(Yodo1SDK.KRSNS.KRSNSType.Facebook) == false)
    {
      return false;
    }
    else
    {
      if ((Yodo1Manager.IsLanguageChinese() == true && Yodo1SnsManager.Instance.GetTopScoreOfFriendsInServer(Yodo1SDK.KRSNS.KRSNSType.Facebook, level.Name, this.ScoresReturned, this.ScoresFailed) == true) ||
          (Yodo1Manager.IsLanguageChinese() == false && FFacebook.GetTopScoresOfFriends(level.Name, this.ScoresReturned, this.ScoresFailed, true) == true))
      {
        TurnOnSpinner();
      }
      else
      {
        if (mScoresAvailable == ScoresAvailable.No)
        {
          scoreAvailable = false;
        }
      }
    }
    return scoreAvailable;
  }

  /// <summary>
  /// A null list is treated as a failure and forwarded to ScoresFailed. An empty list sets No but
  /// leaves the current panel showing.
  /// </summary>
  public void ScoresReturned(string levelName, List<FFacebookFriend> topScores)
  {
    if (CurrentLevel == null || CurrentLevel.Name != levelName)
    {
      return;
    }

    if (topScores != null)
    {
      TurnOffSpinner();
      if (topScores.Count > 0)
      {
        FillOutScores(topScores);
        mScoresAvailable = ScoresAvailable.Yes;
      }
      else
      {
        mScoresAvailable = ScoresAvailable.No;
      }
      return;
    }

    ScoresFailed(levelName);
  }

  /// <summary>
  /// Ignores replies for other levels. Otherwise it hides the spinner, records No and switches the
  /// dialog to the tip panel.
  /// </summary>
  public void ScoresFailed(string levelName)
  {
    if (CurrentLevel == null || CurrentLevel.Name != levelName)
    {
      return;
    }

    TurnOffSpinner();
    mScoresAvailable = ScoresAvailable.No;
    mState = States.Tip;
    UpdatePanelVisiblity();
  }

  protected void FillOutScores(List<FFacebookFriend> topScores)
  {
    // Any earlier items are removed, so a repeated reply replaces the list instead of appending to
    // it.
    mScoreScrollList.RemoveItems();
    for (int i = 0; i < topScores.Count; i++)
    {
      FScorePanel scorePanel = new FScorePanel();
      scorePanel.Friend = topScores[i];
      scorePanel.Layout(FApp.HUD.PageGameOver.LayoutStyle, mScoreScrollListItemSize);
      mScoreScrollList.AddItem(scorePanel);
      scorePanel.HandleAddedToStage(CurrentLevel, topScores[i]);
      // Each gift button's collider is parented to the scroll list's collider.
      scorePanel.SendGiftButton.Collider.SetParentContainerCollider(mScoreScrollList.GetCollider());
    }
    // Items are laid out and resized again after all are added, then scrolled to the far end as in
    // SetState.
    mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
    mScoreScrollList.Container.HandleResize();
    mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
  }

  /// <summary>
  /// Clears the score list and puts a 64 by 64 gear in the centre of the score panel.
  /// </summary>
  protected void TurnOnSpinner()
  {
    if (mScoreScrollList != null)
    {
      mScoreScrollList.RemoveItems();
    }

    if (mSpinner == null)
    {
      mSpinner = new FSprite("UIGear.png");
      // The gear turns by 360 every 1.5 units of time; a repeat count of -1 keeps it turning.
      mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360)));
    }

    mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.CENTER_V, FNode.Sides.CENTER_V, 0, FNode.ScaleControls.Nothing);
    mScorePanel.AddChild(mSpinner);
  }

  protected void TurnOffSpinner(bool fromTimeout = false)
  {
    if (mSpinner == null)
    {
      return;
    }
    mSpinner.RemoveFromContainer();
    // Clearing the field makes the next TurnOnSpinner build a new gear and animation. A second
    // call here is harmless because of the null check above.
    mSpinner = null;

    // Only a timeout also gives up on scores and moves the dialog to the tip panel.
    if (fromTimeout == true)
    {
      mState = States.Tip;
      UpdatePanelVisiblity();
    }
  }

  protected void HandleShareButton(FUIButton button, FTouch touch)
  {
  }

  protected void LayoutForTip(LayoutStyles style)
  {
    if (mTipTitle == null)
    {
      mTipTitle = new FLabel("DimboBody", string.Empty);
      mTipTitle.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemTitle", FUtil.FromHex(this.Color, "4C260C"));
    }
    mTipTitle.PointSize = 42;
    mTipTitle.ShrinkToFitContainer(true, 42, 14);
    // The title is pinned 8 from the left and 16 down from the top in a 330-wide box, leaving the
    // top-right area for the 96 by 96 tip visual.
    mTipTitle.AddSimpleConstraintX(330, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 8, FNode.ScaleControls.Nothing);
    mTipTitle.AddSimpleConstraintY(62, null, FNode.Sides.TOP, FNode.Sides.TOP, -16, FNode.ScaleControls.Nothing);
    mTipPanel.AddChild(mTipTitle);

    if (mTipDetails == null)
    {
      mTipDetails = new FLabel("DimboBody", string.Empty);
      mTipDetails.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemDesc", FUtil.FromHex(this.Color, "BD742A"));
      mTipDetails.ClipAndWrap(true);
      mTipDetails.Justify(FNode.Sides.CENTER_H, FNode.Sides.TOP);
    }
    mTipDetails.PointSize = 32;
    mTipDetails.ShrinkToFitContainer(true, 32, 14);
    mTipDetails.AddSimpleConstraintX(440, null, FNode.Sides.CENTER_H, FNode.Sides.CENTER_H, 0, FNode.ScaleControls.Nothing);
    mTipDetails.AddSimpleConstraintY(178, null, FNode.Sides.TOP, FNode.Sides.TOP, -110, FNode.ScaleControls.Nothing);
    mTipPanel.AddChild(mTipDetails);
  }

  /// <summary>
  /// Forces the plain tip state and loads the next general tip, even after a fail tip was showing.
  /// </summary>
  public void ChangeTip()
  {
    mState = States.Tip;
    UpdatePanelVisiblity();
    HandleAddedToStageTip();
  }

  /// <summary>
  /// If no tip is available it returns early, so the labels and visual keep the previous tip.
  /// </summary>
  protected void HandleAddedToStageTip()
  {
    FTip tip;
    if (mState == States.LevelFailedTip && mFailTip != null)
    {
      tip = mFailTip;
    }
    else
    {
      tip = FTipManager.GetNextTip();
    }

    if (tip == null)
    {
      return;
    }

    if (mTipTitle != null)
    {
      mTipTitle.Text = tip.Title;
    }
    if (mTipDetails != null)
    {
      mTipDetails.Text = tip.Details;
    }

    // The old visual is released back through FVisualDefinition before a new one is allocated, so
    // each tip change releases one node and allocates at most one.
    if (mTipVisual != null)
    {
      FVisualDefinition.ReleaseNode(mTipVisual);
      mTipVisual = null;
    }

    if (mTipVisual == null && tip.VisualDefinition != null)
    {
      mTipVisual = tip.VisualDefinition.AllocateNode();
    }

    if (mTipVisual != null)
    {
      // The visual is a 96 by 96 square, 8 in from the top-right corner of the tip panel.
      mTipVisual.AddSimpleConstraintX(96, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -8, FNode.ScaleControls.Nothing);
      mTipVisual.AddSimpleConstraintY(96, null, FNode.Sides.TOP, FNode.Sides.TOP, -8, FNode.ScaleControls.Nothing);
      mTipPanel.AddChild(mTipVisual);
      mTipVisual.HandleResize();
    }
  }
}

/// <summary>
/// Plain data holder for a news entry with an ID, title, description, URL and a Popup flag. Nothing
/// in this class reads or checks them.
/// </summary>
public class FNewsItem
{
  public FNewsItem()
  {

  }
  public int ID { get; set; }

  public string Title { get; set; }

  public string Description { get; set; }

  public string URL { get; set; }

  public bool Popup { get; set; }
}
