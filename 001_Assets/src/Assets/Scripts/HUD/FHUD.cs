/*
 * Keeps the game's stack of UI pages on the Futile "UI" stage. Start builds each page once, and
 * the push, pop and remove methods keep mPageStack and the stage's children in step, with the last
 * list entry as the top page. Once a full-screen page has transitioned in, the pages below it
 * leave the stage. Popping it, or starting its exit, adds them back down to the next full-screen
 * page. Pages flagged DarkenLowerPages dim the pages beneath them on push and brighten the rest
 * when removed. Dialog helpers build and push a new FPageOkDialog, Update sends the Escape key to
 * the top page, and LoadLevel rebuilds the world in a coroutine spread over frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple implementation for displaying a game HUD.
/// Also create the UI pages.
/// </summary>
public class FHUD : MonoBehaviour
{   
    // Page related
    public FPageGame PageGame { get; set; }
    public FPagePause PagePause { get; set; }
    public FPageMainMenu PageMainMenu { get; set; }
    public FPageGameOutOfTurns PageGameOutOfTurns { get; set; }
    public FPageGameOver PageGameOver { get; set; }
    public FPageDebug PageDebug { get; set; }
    public FPageOptions PageOptions { get; set; }    
    public FPageOptionsDebug PageOptionsDebug { get; set; }
    public FPageMetaMapButtonOverlay PageMetaMapButtonOverlay { get; set; }
    public FPageMetaMap PageMetaMap { get; set; }
    public FPageUpgrades2 PageUpgrades { get; set; }
    public FPageStore PageStore { get; set; }
    public FPagePurchaseItem PagePurchaseItem { get; set; }
    public FPageObjectives PageObjectives { get; set; }
    public FPagePerks PagePerks { get; set; }
    public FPageAgeUp2 PageAgeUp { get; set; }
    public FPageRateApp PageRateApp { get; set; }
    public FPageHouseAd PageHouseAd { get; set; }
    public FPageWaitingForAd PageWaitingForAd { get; set; }    
    public FPageNews PageNews { get; set; }
    public FPageUnitInfo PageUnitInfo { get; set; }
    public FPageAbout PageAbout { get; set; }
    public FPageCredits PageCredits { get; set; }
    public FPageEpisodeUnlock PageEpisodeUnlock { get; set; }
    public FPageSpecialOffer PageSpecialOffer { get; set; }
    public FPageProfiles PageProfiles { get; set; }
    public FPageLeaderboards PageLeaderboards { get; set; }
    public FPageLevelStarSummary PageLevelStarSummary { get; set; }
    
    /// <summary>
    /// Returns null before CreateUIPages has made the list or when it is empty; otherwise the last
    /// entry, which is the page most recently pushed or left on top by pops.
    /// </summary>
    public FUIPage TopPage
    {
		get
		{
            if (mPageStack == null || mPageStack.Count <= 0)
                return null;

			return mPageStack[mPageStack.Count-1];
        }
    }
    /// <summary>
    /// Checks membership anywhere in the stack, not only the top. It reads mPageStack without a
    /// null check, so it must only be called after Start has created the list.
    /// </summary>
    public bool PageOpen(FUIPage page)
    {
        return mPageStack.Contains(page);
    }

    // General
    public static string DefaultBodyFont { get { return "DimboBody"; } }
    public static string DefaultTitleFont { get { return "DimboBodyStroke"; } }

    public FStage UIStage { get { return mUIStage; } }
    public bool Initialized { get { return mInitialized; } }
    public bool Landscape { get { return Futile.Screen.IsLandscape; } }
    public bool Portrait { get { return Futile.Screen.IsPortrait; } }
    
    // setup
    protected FStage mUIStage;
    protected FStage mDebugStage;
    /// <summary>
    /// Index 0 is the bottom page and the last entry is the top one. The list stays null until
    /// CreateUIPages runs, and the stack methods return false while it is null.
    /// </summary>
    protected List<FUIPage> mPageStack;
    /// <summary>
    /// Becomes true only at the end of Start; ShowRequests reads it to queue its request until
    /// then.
    /// </summary>
    protected bool mInitialized = false;
    protected bool mCheckDebugInput = false;
                    
    /// <summary>
    /// Resets the flag so Initialized reads false until Start has built every page.
    /// </summary>
    void Awake()
    {
        mInitialized = false;
    }
    
    void Start()
    {
        // Debug input is polled only when running inside the editor.
        if (Application.isEditor)
            mCheckDebugInput = true;
        else
            mCheckDebugInput = false;
        
        // ShowFPS acts only if PageDebug has been assigned.
        ShowFPS(false);
        
        // mUIStage must be set before any PushPage call, because pushing adds the page to this
        // stage.
        mUIStage = Futile.GetStage("UI");
        CreateUIPages();
        // Set last, so Initialized reports true only once every page object exists.
        mInitialized = true;
    }
    
    /// <summary>
    /// Each page is constructed and initialized but added to no stage; it appears only when pushed.
    /// The stack list is created fresh here, so any entries it held would be dropped.
    /// </summary>
    protected void CreateUIPages()
    {
        mPageStack = new List<FUIPage>();        

        PageGame = new FPageGame("PageGame");
        PageGame.Initialize();

        PageGameOutOfTurns = new FPageGameOutOfTurns("GameOutOfTurns");
        PageGameOutOfTurns.Initialize();
        
        PageGameOver = new FPageGameOver("GameOver");
        PageGameOver.Initialize();
        
        PageMainMenu = new FPageMainMenu("MainMenu");
        PageMainMenu.Initialize();

        PagePause = new FPagePause("Pause");
        PagePause.Initialize();
        
        PageOptions = new FPageOptions("Options");
        PageOptions.Initialize();

        PageOptionsDebug = new FPageOptionsDebug("Debug");
        PageOptionsDebug.Initialize();

        PageProfiles = new FPageProfiles("Profiles");
        PageProfiles.Initialize();

        PageMetaMapButtonOverlay = new FPageMetaMapButtonOverlay("MMButtonOverlay");
        PageMetaMapButtonOverlay.Initialize();
        
        PageMetaMap = new FPageMetaMap("MetaMap");
        PageMetaMap.Initialize();
        
        PageUpgrades = new FPageUpgrades2();
        PageUpgrades.Initialize();
        
        PageStore = new FPageStore("Store");
        PageStore.Initialize();

        PagePurchaseItem = new FPagePurchaseItem("PurchaseItem");
        PagePurchaseItem.Initialize();

        PageObjectives = new FPageObjectives();
        PageObjectives.Initialize();

        PagePerks = new FPagePerks();
        PagePerks.Initialize();

        PageAgeUp = new FPageAgeUp2();
        PageAgeUp.Initialize();
        
        PageRateApp = new FPageRateApp();
        PageRateApp.Initialize();
        
        PageHouseAd = new FPageHouseAd();
        PageHouseAd.Initialize();
        
        PageWaitingForAd = new FPageWaitingForAd();
        PageWaitingForAd.Initialize();

		PageNews = new FPageNews();
		PageNews.Initialize();
		
        PageUnitInfo = new FPageUnitInfo("PageUnitInfo");
        PageUnitInfo.Initialize();
        
        PageAbout = new FPageAbout();
        PageAbout.Initialize();
		
		PageCredits = new FPageCredits();
		PageCredits.Initialize();
        
        PageEpisodeUnlock = new FPageEpisodeUnlock("EpisodeUnlock");
        PageEpisodeUnlock.Initialize();

        PageSpecialOffer = new FPageSpecialOffer();
        PageSpecialOffer.Initialize();
        
        PageLeaderboards = new FPageLeaderboards();
        PageLeaderboards.Initialize();
        
        PageLevelStarSummary = new FPageLevelStarSummary();
        PageLevelStarSummary.Initialize();
    }

    /// <summary>
    /// Returns at once when no debug stage is set. Otherwise the debug page is added to that stage
    /// before Initialize and is never part of the page stack.
    /// </summary>
    protected void CreateDebugPages()
    {
        if (mDebugStage == null)
            return;
        
        PageDebug = new FPageDebug("Debug");
        mDebugStage.AddChild(PageDebug);        
        PageDebug.Initialize();
    }

#region UIPageStack
    /// <summary>
    /// Fails on a null page, before Start, or if the page is already in the stack, so each page
    /// appears once. Darkening runs before the add, so the new page itself stays bright. Example:
    /// with [Game, Pause], pushing Options with DarkenLowerPages darkens Pause and Game and gives
    /// [Game, Options] on top of them as [Game, Pause, Options].
    /// </summary>
    public bool PushPage(FUIPage page)
    {
        if (page == null || mPageStack == null)
            return false;
        
        if (mPageStack.Contains(page))
            return false;
        
        // Any pages that were previously on the stack get darkened
        if (page.DarkenLowerPages)
        {
            if (mPageStack.Count > 0)
            {
                for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
                {
                    mPageStack[pageIndex].Darken();
                }
            }
        }
        
        mPageStack.Add(page);
        mUIStage.AddChild(page);
        // CheckLayout runs only after the page is on the stage.
        page.CheckLayout();
        
        return true;
    }

    // If page doesn't exist inside the page stack, insert it before (closer to bottom) of oldPage.
    public bool PushPageUnder(FUIPage page, FUIPage oldPage)
    {
        // Unlike PushPage, this neither darkens nor brightens any page. Example: with [Game,
        // Pause], PushPageUnder(Store, Pause) gives [Game, Store, Pause], with Store placed just
        // before Pause on the stage.
        if (page == null || mPageStack == null || oldPage == null)
            return false;
        
        if (mPageStack.Contains(page))
            return false;
        
        if(!mPageStack.Contains(oldPage))
        {
            return false;
        }
        
        int oldPageIndex = mPageStack.IndexOf(oldPage);
        if (oldPageIndex < 0)
        {
            return false;
        }
        
        mPageStack.Insert(oldPageIndex, page);
        mUIStage.AddChildBefore(page, oldPage);
        page.CheckLayout();
        
        return true;
    }
    
    // If passed 'popDown', all pages between 'page' and the top of the stack will be removed.
    public bool PopPage(FUIPage page, bool popDown=false)
    {
        if (page == null || mPageStack == null)
            return false;
        
        if (!mPageStack.Contains(page))
            return false;
        
        if (!popDown)
        {
            // Must be the top page        
            if (mPageStack[mPageStack.Count-1] != page)
                return false;
        }
        else
        {
            // Popping down - remove all pages up to this entry.            
            while (mPageStack[mPageStack.Count-1] != page)
            {
                FUIPage popPage = mPageStack[mPageStack.Count-1];
                mPageStack.Remove(popPage);
                mUIStage.RemoveChild(popPage);
            }
        }

        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);
        
        // With the stack now empty, nothing is left to re-add or brighten.
        if (mPageStack.Count <= 0)
            return true;
        
        // PageTransitionedIn takes the pages under a full-screen page off the stage. This walks
        // from the top of the remaining stack downward, adding pages back and stopping after the
        // first full-screen one, so the pages it hid return to the stage.
        if (page.FullScreen) 
        {
            // Re-add pages from the top down to and including the next full screen page
            for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
            {
                mUIStage.AddChild(mPageStack[pageIndex]);
                if (mPageStack[pageIndex].FullScreen)
                    break;
            }
        }
        
        // Unflag pages below
        if (page.DarkenLowerPages)
        {
            // Brighten all remaining pages
            for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
            {
                mPageStack[pageIndex].UnDarken();
            }
        }

        return true;
    }
    
    // Remove page and don't worry if it's in the middle of the stack
    public bool RemovePage(FUIPage page)
    {
        if (page == null || mPageStack == null)
            return false;
        
        if (!mPageStack.Contains(page))
            return false;
        
        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);
        
        // Brighten remaining pages
        if (page.DarkenLowerPages)
        {
            // Brighten all
            if (mPageStack.Count > 0)
            {
                for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
                {
                    mPageStack[pageIndex].UnDarken();
                }
            }
        }
        
        return true;
    }
    
    // Remove all pages up to but not including 'page'. Does nothing if page is not in the stack.
    public bool RemovePagesOver(FUIPage page)
    {
        if (page == null || mPageStack == null)
            return false;
        
        // Page not in stack
        if (!mPageStack.Contains(page))
            return false;
        
        // Remove from stack and the UI - top to bottom 
        for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
        {
            if (mPageStack[pageIndex] == page)
                break;
            
            mUIStage.RemoveChild(mPageStack[pageIndex]);
            mPageStack.RemoveAt(pageIndex);
        }        
        
        // Brighten remaining pages
        if (mPageStack.Count > 0)
        {
            for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
            {
                mPageStack[pageIndex].UnDarken();
            }
        }
        
        return true;
    }

    /// <summary>
    /// Example: with [Game, Pause, Options], RemovePagesUnder(Options) leaves [Options]. No pages
    /// are darkened or brightened here.
    /// </summary>
    public bool RemovePagesUnder(FUIPage page)
    {
        if (page == null || mPageStack == null)
            return false;

        // Page not in stack
        if (!mPageStack.Contains(page))
            return false;

        // Remove from stack and the UI - bottom to top 
        for (int pageIndex = 0; pageIndex < mPageStack.Count; pageIndex++)
        {
            if (mPageStack[pageIndex] == page)
                break;

            mUIStage.RemoveChild(mPageStack[pageIndex]);
            mPageStack.RemoveAt(pageIndex);
            // RemoveAt shifts the next page down into the same slot, so the index steps back. In
            // effect index 0 is removed repeatedly until the given page reaches it.
            pageIndex--;
        }

        return true;
    }

    /// <summary>
    /// Only full-screen pages are handled. Walking down from the outgoing page, each lower page
    /// that is not on the stage is added back, until the first full-screen page below it. The
    /// incoming page then has something to scale against. If the page is not in the stack, the loop
    /// finds nothing.
    /// </summary>
    public void OnBeginPageTransitionOut(FUIPage page)
    {
        if (page.FullScreen)
        {
            // ScaledDown pages need to remain visible so the incoming scaling page will have something
            // to scale up to
            FUIPage scaledDownPage;
            FUIPage lastChangedPage = page;
            bool foundPage = false;
            for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
            {
                scaledDownPage = mPageStack[pageIndex];
                if (scaledDownPage == page)
                {
                    foundPage = true;
                    continue;
                }
                
                if (!foundPage) 
                    continue;

                if (!mUIStage.HasChild(scaledDownPage))
                {
                    // Inserting before lastChangedPage, which starts as the outgoing page, stacks
                    // the re-added pages in order beneath it. Example: with [Game, Map, Store] and
                    // Store outgoing, Map goes just before Store, then Game just before Map.
                    mUIStage.AddChildBefore(scaledDownPage, lastChangedPage);
                    lastChangedPage = scaledDownPage;
                }

                // Don't show any more pages
                if (scaledDownPage.FullScreen)
                    break;
            }
        }
    }
    
    /// <summary>
    /// After a full-screen page has finished transitioning in, every page below it leaves the
    /// stage, not just those down to the next full-screen page. The pages stay in mPageStack for
    /// PopPage or OnBeginPageTransitionOut to add back.
    /// </summary>
    public void PageTransitionedIn(FUIPage page)
    {
        // Hide any pages under it since they are behind it
        if (page.FullScreen)
        {
            bool foundPage = false;
            for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
            {
                if (mPageStack[pageIndex] == page)
                {
                    foundPage = true;
                    continue;
                }
                if (foundPage)
                {
                    mUIStage.RemoveChild(mPageStack[pageIndex]);
                }
            }
        }
    }
    
    // Refresh ALL pages on the stack
    public void RefreshPages()
    {        
        // Refresh is called on every stacked page, including pages currently taken off the stage.
        for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
        {
            mPageStack[pageIndex].Refresh();
        }
    }
#endregion // UIPageStack

#region Dialogs

    // A standard OK dialog: e.g. "You won the age, congratulations!"
    // Returns the dialog that you can inspect or change, after it opens.
    public FPageOkDialog OpenOkDialog(string titleText, string bodyText, Action okPress=null,
        FPageOkDialog.Styles style=FPageOkDialog.Styles.Normal,
        FUIPage.TransitionStyles transition=FUIPage.TransitionStyles.Fade,
        FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0
    )
    {
        // A new dialog object is built on each call. SetupFinalize comes after the style, text and
        // button setup. The PushPage result is ignored, so the dialog is returned even if it could
        // not be pushed, for example before Start.
        FPageOkDialog page = new FPageOkDialog("OkDialog");
        page.SetupStyle(style, string.Empty);
        page.SetupText(titleText, bodyText, false);
        page.SetupSingleButton(FLoc.GetString("OkButton", false), okPress);
        page.SetupFinalize();
        page.TransitionStyle = transition;
        page.AndroidBackButton = androidBackButton;
        this.PushPage(page);
        return page;
    }

    // A standard yes/no dialog: e.g. "Do you want to go under attack?"
    public void OpenYesNoDialog(string titleText, string bodyText,
                                string buttonText0, Action press0,
                                string buttonText1, Action press1,
                                FPageOkDialog.Styles style=FPageOkDialog.Styles.Normal,
                                FUIPage.TransitionStyles transition=FUIPage.TransitionStyles.Fade,
                                FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1
    )
    {
        FPageOkDialog page = new FPageOkDialog("OkDialog");
        page.SetupStyle(style, string.Empty);
        page.SetupText(titleText, bodyText, false);
        page.SetupDoubleButton(buttonText0, press0, buttonText1, press1);
        page.SetupFinalize();
        page.TransitionStyle = transition;
        page.AndroidBackButton = androidBackButton;
        this.PushPage(page);
    }

    // A standard dialog with Yes and No button used to force exiting to meta or main menu
    public void OpenYesNoDialogForcedFlow(string titleText, string bodyText,
                                string buttonText0, Action press0,
                                string buttonText1, Action press1,
                                FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
                                FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade
    )
    {
        FPageOkDialog page = new FPageOkDialog("OkDialog");
        page.SetupStyle(style, string.Empty);
        page.SetupText(titleText, bodyText, false);
        page.SetupDoubleButtonForcedFlow(buttonText0, press0, buttonText1, press1);
        page.SetupFinalize();
        page.TransitionStyle = transition;
        // The back-button type is fixed to None here, whatever the caller wants.
        page.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        this.PushPage(page);
    }

    // A wait dialog: e.g. "loading data, please wait. Cancel?"
    // Returns the dialog that you can inspect or change, after it opens.
    public FPageOkDialog OpenWaitDialog(string titleText, string bodyText, Action cancelPress=null,
        FPageOkDialog.Styles style=FPageOkDialog.Styles.Normal,
        FUIPage.TransitionStyles transition=FUIPage.TransitionStyles.Fade,
        Boolean cancelButton=true)
    {
        // The single button is the cancel button. When cancelButton is false it is hidden before
        // SetupFinalize, and the back-button type follows the same flag: Button0 with a cancel
        // button, None without one.
        FPageOkDialog page = new FPageOkDialog("WaitDialog");
        
        page.SetupStyle(style, string.Empty);
        page.SetupText(titleText, bodyText, false);
        page.SetupSingleButton(FLoc.GetString("CancelButton", false), cancelPress);
        if (!cancelButton)
        {
            page.SetButton0Visible(false);
        }
        page.SetupFinalize();
        
        page.TransitionStyle = transition;
        
        page.TurnOnSpinner();
        if (cancelButton)
        {
            page.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        }
        else
        {
            page.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        }
        this.PushPage(page);
        return page;
    }

    // Complex standard OK dialog: e.g. "You won the age, congratulations!" along with a dancing unit
    // Returns the dialog that you can inspect or change, after it opens.
    public FUIPage OpenVisualOKDialog(FVisualDefinition vd, string animName, string titleText, string bodyText, Action okPress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0, Boolean includeBackground = false)
    {
        // No SetupStyle call is made here, unlike the text-only dialogs.
        FPageOkDialog page = new FPageOkDialog("CharacterDialog");
        page.SetupText(titleText, bodyText, false);
        page.SetupModel(vd, animName, includeBackground);
        page.SetupSingleButton(FLoc.GetString("OkButton", false), okPress);
        page.SetupFinalize();
        page.TransitionStyle = transition;
        page.AndroidBackButton = androidBackButton;
        this.PushPage(page);
        return page;
    }

    // Complex standard OK dialog: e.g. A portal transporting a unit announcement with an auto-dismiss timer
    // Returns the dialog that you can inspect or change, after it opens.
    public FUIPage OpenVisualOKDialogForcedFlow(FVisualDefinition vd, string animName, string titleText, string bodyText, Action okPress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade)
    {
        // This variant sets up no button, passes true as the third SetupText argument, and clears
        // DarkenLowerPages before the push, so PushPage leaves the lower pages undarkened.
        FPageOkDialog page = new FPageOkDialog("CharacterDialog");
        page.SetupText(titleText, bodyText, true);
        page.SetupModel(vd, animName, false);
        page.SetupFinalize();
        page.TransitionStyle = transition;
        page.DarkenLowerPages = false;
        page.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        this.PushPage(page);
        return page;
    }
    #endregion

    protected void Update()
    {
        if (mCheckDebugInput)
            HandleDebugInput();

        HandleAndroidBackKey();
        
        // Check for lives refresh
        FApp.PlayerData.UpdateLives();
    }
    
    //checks for a Android back(ESCAPE) key and asks the top page how to proceed
    protected void HandleAndroidBackKey()
    {
        // GetKeyUp fires once per release of the key, and only the top page is asked to handle it.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            if(mPageStack != null && mPageStack.Count > 0 && mPageStack[mPageStack.Count-1] != null)
            {
                mPageStack[mPageStack.Count-1].HandleAndroidBackButton();
            }
        }
    }
    
    protected void HandleDebugInput()
    {
    }

    /// <summary>
    /// Logs the two arguments it receives.
    /// </summary>
    protected void TestACharacterDialogAction(float flt, string str)
    {
        Debug.Log("The inputs to the function are :  flt = " + flt + " and str = " + str);
    }

    protected void TestFoo(int number)
    {
        for (int pageIndex = mPageStack.Count-1; pageIndex >= 0; pageIndex--)
        {
        }
    }
    
    protected void TestYes(int number)
    {
    }
    protected void TestNo(int number)
    {
    }
    
    /// <summary>
    /// Does nothing while PageDebug is null.
    /// </summary>
    public void ShowFPS(bool show)
    {
        if (PageDebug != null)
            PageDebug.ShowFPS(show);
    }
    
    /// <summary>
    /// Records the level name and tears down the current world before the coroutine loads the new
    /// map.
    /// </summary>
    public void LoadLevel(string mapFilename)
    {
        FApp.LastLevelName = mapFilename;
        
        FApp.DestroyWorld();      
        
        StartCoroutine(LoadLevelInternal(mapFilename));
    }

    protected IEnumerator LoadLevelInternal(string mapFilename)
    {
        bool ok = false;
        // If a world object still exists after DestroyWorld, it is re-initialized in place;
        // otherwise a new one is created.
        if (FApp.World == null)
        {
            ok = FApp.CreateWorld(mapFilename);
        }
        else
        {
            ok = FApp.World.Initialize(mapFilename);
        }
        
        // One frame passes before the result is acted on.
        yield return null;
        
        // On failure the partly built world is destroyed and the level never starts.
        if (!ok)
        {
            FApp.DestroyWorld();
            yield break;
        }
        
        if (FApp.World != null)
        {
            FApp.ItemTypeManager.StartLevel();
            FApp.World.StartGame();

            // The game page's StartGame is called only when the page is On.
            if (PageGame != null)
            {
                if (PageGame.On)
                {
                    PageGame.StartGame();
                }
            }
            
            /* Many things in the game don't wait for two frames to initialize, and so they don't
             * work when we don't wait. This makes me sad, but we'll just wait.
             */
            yield return null;
        }
    }

    /// <summary>
    /// Point coordinates are centered on the screen and the bounds are inclusive. Example: with
    /// HalfWidth 512, x = 512 counts as on screen and x = 513 does not.
    /// </summary>
    public bool IsOnScreen(Vector2 point)
    {
        if (point.x < -Futile.Screen.HalfWidth || point.x > Futile.Screen.HalfWidth)
            return false;
        if (point.y < -Futile.Screen.HalfHeight || point.y > Futile.Screen.HalfHeight)
            return false;
        return true;
    }

    /// <summary>
    /// Walks from the top down and adds up the counts from pages currently on the stage. Stacked
    /// pages hidden from the stage are skipped.
    /// </summary>
    public int ClearPopups(FNode dismissingNode=null, bool force=false)
    {
        int num = 0;
        for (int i = mPageStack.Count-1; i >= 0; i--)
        {
            if (mPageStack[i].OnStage)
                num += mPageStack[i].ClearPopups(dismissingNode, force);
        }
        return num;
    }
    
    /// <summary>
    /// Stops at the first on-stage page, from the top down, that reports it removed the popup.
    /// </summary>
    public void RemovePopup(IUIPopup p)
    {
        for (int i = mPageStack.Count-1; i >= 0; i--)
        {
            if (mPageStack[i].OnStage && mPageStack[i].RemovePopup(p))
                return;
        }
    }
    
    /// <summary>
    /// If prefab does not pass FUtil.Valid, one of two fixed firework prefabs is picked with
    /// FRandom. The effect goes on the UI stage with a lifespan set by BeginLifespan(1.5f).
    /// </summary>
    public void CreateFirework(Vector2 position, string prefab="")
    {
        FNode firework = null;
        if (FUtil.Valid(prefab))
        {
            firework = new FGameObjectNode(prefab);
        }
        else
        {
            // Createa random firework
            int randNum = FRandom.Generic.RangeInt(0, 1);
            if (randNum == 0)
                firework = new FGameObjectNode("Prefabs/FX/FXFireworks01");
            else
                firework = new FGameObjectNode("Prefabs/FX/FXFireworks02");
        }

        firework.sortZ = 1000f;
        firework.Position = position;
        firework.BeginLifespan(1.5f);
        FApp.HUD.UIStage.AddChild(firework);
    }
    
    /// <summary>
    /// Returns null for every name, even ones outside the unit panel, while PageGame or its
    /// UnitPanel is missing. Unknown names also return null. The entry names count from 1 and
    /// GetEntry counts from 0, so "UnitPanelEntry3" maps to GetEntry(2).
    /// </summary>
    public FNode GetNodeByName(string name)
    {
        if (PageGame == null)
            return null;
        if (PageGame.UnitPanel == null)
            return null;
        
        switch(name)
        {
            // Resource Bank
            case "ResourcePanel":
                return PageGame.ResourcePanel;
            case "ResourcePanelFood":
                return PageGame.ResourcePanelFood;
            case "ResourcePanelWood":
                return PageGame.ResourcePanelWood;
            case "ResourcePanelStone":
                return PageGame.ResourcePanelStone;
            case "ResourcePanelGold":
                return PageGame.ResourcePanelGold;
            
            // Objectives
            case "ObjectivePanel":
                return PageGame.ObjectivePanel;
            case "ObjectiveIcon1":
                return PageGame.ObjectiveIcon1;
            case "ObjectiveIcon2":
                return PageGame.ObjectiveIcon2;
            case "ObjectiveIcon3":
                return PageGame.ObjectiveIcon3;
            
            // Turn count panel
            case "TurnPanel":
                return PageGame.TurnPanel;
            
            // Powers
            case "PowerPanel":
                return PageGame.PowerPanel;
            case "PowerIcon1":
                return PageGame.PowerIcon1;
            case "PowerIcon2":
                return PageGame.PowerIcon2;
            case "PowerIcon3":
                return PageGame.PowerIcon3;
            case "PowerIcon4":
                return PageGame.PowerIcon4;
            case "PowerIcon5":
                return PageGame.PowerIcon5;
            case "PowerIcon6":
                return PageGame.PowerIcon6;
            
            // Unit entries 
            case "UnitPanelEntry1":
                return PageGame.UnitPanel.GetEntry(0);
            case "UnitPanelEntry2":
                return PageGame.UnitPanel.GetEntry(1);
            case "UnitPanelEntry3":
                return PageGame.UnitPanel.GetEntry(2);
            case "UnitPanelEntry4":
                return PageGame.UnitPanel.GetEntry(3);
            
            // Other buttons
            case "ConsumableButton":
                return PageGame.UnitPanel.ConsumableButton;
        }
        return null;
    }
    
    /// <summary>
    /// Reuses the single PageAgeUp, clearing its item and setting the age before pushing. Teach
    /// mode is chosen only when a world exists with TeachAgeUp set. It returns true even when
    /// PushPage rejects the page because it is already stacked.
    /// </summary>
    public bool OpenAgeUp(FAge age)
    {
		//open Age Up page, set the age and show the page
        FApp.SoundManager.PlaySoundSet("AgeUp");
        PageAgeUp.ClearItem();
        PageAgeUp.Age = age;
        PageAgeUp.Item = null;
		
		//if we're in teaching mode, make sure to override
		if(FApp.World != null && FApp.World.TeachAgeUp == true)
		{
			PageAgeUp.Mode = FPageAgeUp2.Modes.Teach;
		}
		else
		{
			PageAgeUp.Mode = FPageAgeUp2.Modes.Normal;
        }
		
        PushPage(PageAgeUp);
		
        return true;
    }

    /// <summary>
    /// Reads FApp.World.ControlPlayer without null checks, so a world must be loaded. This uses the
    /// same page object as OpenAgeUp, switched to Building mode, so pushing fails while that page
    /// is already open.
    /// </summary>
    public void OpenBuildingPicker(FItem item)
    {
        FApp.SoundManager.PlaySoundSet("UIMenuRise");
        PageAgeUp.Age = FApp.AgeManager.GetAge(FApp.World.ControlPlayer.Age);
        PageAgeUp.ClearItem();
        PageAgeUp.Item = item;
        PageAgeUp.Mode = FPageAgeUp2.Modes.Building;
        PushPage(PageAgeUp);
    }

    /// <summary>
    /// A new page is built on each call and pushed without an Initialize call here. The
    /// out-of-lives stat is counted whenever outOfLivesFlow is set, whether or not the push
    /// succeeded.
    /// </summary>
    public void ShowGetLives(FPageGetLives.DialogType dialogType, bool outOfLivesFlow)
    {
        FPageGetLives page = new FPageGetLives(dialogType);
        this.PushPage(page);
        if (outOfLivesFlow)
        {
            FStat.OutOfLivesFlowShown.Add(1);
        }
    }
    
    /// <summary>
    /// Before Start finishes, this only sets FApp.QueueShowRequests and returns null, so callers
    /// must handle null. Showing the page clears the flag again.
    /// </summary>
    public FPageRequests ShowRequests()
    {
        if (!this.Initialized)
        {
            FApp.QueueShowRequests = true;
            return null;
        }
        FApp.QueueShowRequests = false;
        
        FPageRequests page = new FPageRequests();
        page.Initialize();
        PushPage(page);
        return page;
    }
    
    /// <summary>
    /// Same queueing rule as the overload above, with a page built for the given request type.
    /// </summary>
    public FPageRequests ShowRequests(FPageRequests.RequestType type)
    {
        if (!this.Initialized)
        {
            FApp.QueueShowRequests = true;
            return null;
        }
        FApp.QueueShowRequests = false;

        FPageRequests page = new FPageRequests(type);
        page.Initialize();
        PushPage(page);
        return page;
    }
    
    
    /// <summary>
    /// Holds at most one rain effect. MakeItRain returns the existing one unchanged, ignoring new
    /// arguments, until StopRain clears it.
    /// </summary>
    protected FNode mRainFX = null;
    public FNode MakeItRain(float duration=30f, bool addToUIStage=true)
    {
        if (mRainFX == null)
        {
            mRainFX = new FGameObjectNode("Prefabs/FX/FXDefeat");
            mRainFX.sortZ = 1000f;

            // The effect starts at the top center of the screen. A duration of zero or less sets
            // no lifespan. With addToUIStage false, the caller must add the returned node to a
            // container itself.
            Vector2 position = new Vector2(0f, Futile.Screen.HalfHeight);
            mRainFX.Position = position;
            if (duration > 0f)
            {
                mRainFX.BeginLifespan(duration);
            }

            if (addToUIStage)
            {
                UIStage.AddChild(mRainFX);
            }
        }
        return mRainFX;
    }
    
    /// <summary>
    /// Detaches and disposes the effect, then clears the field so the next MakeItRain builds a new
    /// one.
    /// </summary>
    public void StopRain()
    {
        if (mRainFX != null)
        {
            mRainFX.RemoveFromContainer();
            mRainFX.Dispose();
            mRainFX = null;
        }
    }
}
