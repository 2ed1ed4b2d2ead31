using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// A UI page used to display and process Facebook requests related to episodes and playable character tokens.
/// </summary>
public class FPageRequests : FUIPage {
    public enum RequestType
    {
        RequestMail,
        RequestLife,
        RequestEpisode
    }

	/// <summary>
    /// Size of the dialog that contains all the stuff to show to the user.
    /// </summary>
    protected Vector2 mDialogSize = new Vector2(540, 690);
    
    /// <summary>
    /// Size of the scrolling list that allows selectable request entries.
    /// </summary>
    protected Vector2 mScrollSize = new Vector2(512, 440);
    
    /// <summary>
    /// Size each individual entry.
    /// </summary>
    protected Vector2 mEntrySize = new Vector2(472, 132);
    
    /// <summary>
    /// The size of the border for the entry
    /// </summary>
    protected float mEntryBorderSize = 8;
    
    /// <summary>
    /// Size of the background image for the entry.  This is the image with the rounded edges.
    /// </summary>
    protected Vector2 mBackgroundSize = new Vector2(492, 128);
    
    /// <summary>
    /// Size of the image to use for an icon or portrait or whatever.
    /// </summary>
    protected Vector2 mVisualSize = new Vector2(96, 96);
    
    /// <summary>
    /// The size of the checkbox on the entries.
    /// </summary>
    protected static Vector2 cToggleSize = new Vector2(42, 42);
    
    /// <summary>
    /// Text size for the main string.
    /// </summary>
    protected float mRequestPointSize = 40;
    
    /// <summary>
    /// Default color for text in entries.
    /// </summary>
    protected Color mRequestColor = Color.white;
    
    /// <summary>
    /// Text size for request details.
    /// </summary>
    protected float mRequestDetailsPointSize = 24;
    
    /// <summary>
    /// Default color for text in entries.
    /// </summary>
    protected Color mRequestDetailsColor = Color.gray;
    
    /// <summary>
    /// Master BG collider.  Stops taps before they propagate to lower collide.
    /// </summary>
    protected FUICollider mBackgroundCollider;
    
    /// <summary>
    /// All of the visible content.
    /// </summary>
    protected FNode mDialog;
    
    /// <summary>
    /// The background of the dialog itself.
    /// </summary>
    protected FSlicedSprite mBackground;
    
    /// <summary>
    /// The triangle thing at the top.
    /// </summary>
    protected FMapLevelGridTiledSprite mTopPattern;    
    
    /// <summary>
    /// The title of the panel.
    /// </summary>
    protected FLabel mTitle;
    
    /// <summary>
    /// Helpful instructions regarding the purpose of the panel.
    /// </summary>
    protected FLabel mInstructions;
    
    /// <summary>
    /// Where the entries are stored.
    /// </summary>
    protected FUIScrollList mEntryList;
    
    /// <summary>
    /// A button to select/unselect all entries.
    /// </summary>
    protected FUIToggleButton mCheckAllToggle;
    
    /// <summary>
    /// The Ok button, does stuff.
    /// </summary>
    protected FUIButton mOkButton;
    
    /// <summary>
    /// Leaf accents.
    /// </summary>
    protected FSprite mLALeft;
    protected FSprite mLARight;
    
    /// <summary>
    /// The close box at the top corner.
    /// </summary>
    protected FUIButton mCancelButton;
    
    /// <summary>
    /// Set while the entries are being processed, so the list isn't rebuilt.
    /// </summary>
    protected bool mLoopingThroughEntries;

    /// <summary>
    /// How many entries are checked at once?
    /// </summary>
    protected int mCheckedCount;

    /// <summary>
    /// The order in which request types are listed.
    /// </summary>
    protected static Dictionary<FFacebookRequestType, int> sRequestSortOrder = new Dictionary<FFacebookRequestType, int>
    {
        { FFacebookRequestType.ReceiveEpisodeToken, 0 },
        { FFacebookRequestType.RequestEpisodeToken, 1 },
        { FFacebookRequestType.RequestLife, 2 },
        { FFacebookRequestType.ReceiveLife, 3 },
        { FFacebookRequestType.None, 4 }
    };

    /// <summary>
    /// The entries currently shown in the list.
    /// </summary>
    protected List<FUIRequestEntry> mEntries = new List<FUIRequestEntry>();

    /// <summary>
    /// What kind of requests this page shows.
    /// </summary>
    private RequestType mType;

    /// <summary>
    /// Instructions shown for life and episode requests.
    /// </summary>
    private FLabel mInstructionsSNS;

    /// <summary>
    /// Shown when there are not enough friends to ask.
    /// </summary>
    private FLabel mInstructionsNoFriendsSNS;
    
    #region Constructors
    /// <summary>
    /// Constructor for a page showing mail requests.
    /// </summary>
    public FPageRequests() : base("PageRequests") {
        mType = RequestType.RequestMail;
    }

    public FPageRequests(RequestType type) : base("PageRequests")
    {
        mType = type;
    }
    #endregion


    #region Getters and Setters
    public Vector2 EntrySize
    {
        get { return mEntrySize; }
    }
    
    public float EntryBorderSize
    {
        get { return mEntryBorderSize; }
    }
    
    public Vector2 BackgroundSize
    {
        get { return mBackgroundSize; }
    }
    
    public Vector2 VisualSize
    {
        get { return mVisualSize; }
    }

    public Vector2 ToggleButtonSize
    {
        get
        {
            return cToggleSize;
        }
    }
    #endregion //Getters and Setters
    

    #region Initialization and Layout
    /// <summary>
    /// Initializes the specified page.
    /// </summary>
    public override void Initialize() {
        base.Initialize();

        // Set some defaults regarding Transition behavior.
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;

        TransitionStyle = FUIPage.TransitionStyles.Position;
        TransitionInPosition = new Vector2(0.0f, 0.0f);
        TransitionOutPosition = new Vector2(0.0f, -Futile.Screen.HalfHeight - 400.0f);
        
        Layout(LayoutStyle);
    }
    
    
    /// <summary>
    /// A messy way to layout the dialog.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
    	base.Layout(style);
        if (mType == RequestType.RequestLife || mType == RequestType.RequestEpisode)
        {
            mScrollSize.y -= 10f;
        }
        // Create the BG collider.  This is an important blocker for touches.
        if (mBackgroundCollider == null)
        {
            mBackgroundCollider = new FUICollider("RequestCollider", false);
            mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
        }
        mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
        mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width,  null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        AddChild(mBackgroundCollider);
        
        // Create our dialog container.  The dialog is the actual object
        // that gets transitioned in/out.
        if (mDialog == null)
        {
         // Create our dialog container.  The dialog is the actual object
         // that gets transitioned in/out.
         mDialog = new FNode("RequestDialog");
        }
        mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
		AddChild(mDialog);
        
        // The container that holds everything.
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("RequestBackground", "DialogBG02.png", -1);
        }
        mBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        mDialog.AddChild(mBackground);
        
        // The Pattern that sits up at the top.
        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex(Color, "266DA899");
            mTopPattern.Angle = 90f;
            mTopPattern.SetBackground("DialogPattern.png", 75f, 260f, new Vector2(1f, 2f));
		}
        mTopPattern.AddSimpleConstraintX(500, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, -129, FNode.ScaleControls.NONE);
        mTopPattern.AddSimpleConstraintY(90, null, FNode.Sides.TOP, FNode.Sides.TOP, -10, FNode.ScaleControls.NONE);
        mDialog.AddChild(mTopPattern);
        
        // The title label.
        if (mTitle == null)
        {
            switch (mType)
            {
            case RequestType.RequestLife:
                mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("SNS.RequestLife.Title"));
                break;
            case RequestType.RequestEpisode:
                mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("Requests.Facebook.RequestEpisodeTokenTitle"));
                break;
            default:
                mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("Requests.Title"));
                break;
            }
            mTitle.PointSize = 48;
		}
        mTitle.AddSimpleConstraintX(mDialogSize.x - 48, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mTitle.AddSimpleConstraintY(58, null, FNode.Sides.TOP, FNode.Sides.TOP, -24, FNode.ScaleControls.NONE);
        mDialog.AddChild(mTitle);
        
        bool isNoFriends = false;
        if (mType == RequestType.RequestMail)
        {
            // Something to tell the user what to do.
            if (mInstructions == null)
            {
                mInstructions = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("Requests.Instructions"));
                mInstructions.PointSize = 32;
                mInstructions.Color = Color.white;
                mInstructions.ShrinkToFitContainer(true, 32f, 14f);
            }
            mInstructions.AddSimpleConstraintX(mDialogSize.x * 0.9f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
            mInstructions.AddSimpleConstraintY(40, mTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10, FNode.ScaleControls.NONE);
            mDialog.AddChild(mInstructions);
        }
        else
        {
            if (mInstructionsNoFriendsSNS == null)
            {
                mInstructionsNoFriendsSNS = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("SNS.RequestLife.No.Friends"));
                mInstructionsNoFriendsSNS.PointSize = 42;
                mInstructionsNoFriendsSNS.Color = Color.white;
                mInstructionsNoFriendsSNS.Wrap = true;
            }
            mInstructionsNoFriendsSNS.AddSimpleConstraintX(mDialogSize.x * 0.9f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
            mInstructionsNoFriendsSNS.AddSimpleConstraintY(40, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 20, FNode.ScaleControls.NONE);
            if (mType == RequestType.RequestLife && Yodo1SnsManager.Instance.mRequestsLife.Count == 0)
            {
                isNoFriends = true;
                mDialog.AddChild(mInstructionsNoFriendsSNS);
            }
            else if (mType == RequestType.RequestEpisode && Yodo1SnsManager.Instance.mRequestsLife.Count < 3)
            {
                isNoFriends = true;
                mInstructionsNoFriendsSNS.Text = FLoc.GetString("SNS.RequestEpisode.Less.3Friends");
                mDialog.AddChild(mInstructionsNoFriendsSNS);
            }
        }
        
        // The list of selectable requests.
        if (mEntryList == null)
        {
            mEntryList = new FUIScrollList("RequestList");
            mEntryList.Initialize(mScrollSize, mEntrySize);
        }
        mEntryList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
        mEntryList.AddSimpleConstraintY(mScrollSize.y, (mType == RequestType.RequestLife || mType == RequestType.RequestEpisode) ? mTitle : mInstructions as FNode, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10, FNode.ScaleControls.NONE);
        mEntryList.SignalDeselect += HandleDeselect;
        mDialog.AddChild(mEntryList);
        
        mEntryList.LayoutVertical(mScrollSize, mEntrySize);
        mEntryList.HandleResize();
        mEntryList.DeselectDistance = mEntrySize.x * 0.5f;
        mEntryList.ClipToExtents = true;
        
        // Create the toggle button to select/unselect all entries.
        if (mCheckAllToggle == null)
        {
            float fontSize = 42f;
            mCheckAllToggle = new FUIToggleButton("ToggleRequest");
            mCheckAllToggle.SetForeground("ButtonOn.png");
            mCheckAllToggle.SetForegroundUnchecked("ButtonOff.png");
            mCheckAllToggle.SetText(FLoc.GetString("Requests.CheckAll"), "DimboBody", fontSize, FNode.Sides.RIGHT, 10f, 200f, fontSize + 10f);
            mCheckAllToggle.SetTextColor(
                FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"))
            );
            mCheckAllToggle.HandleRelease += HandleCheckAllButton;
            mCheckAllToggle.TextShrinkToFitContainer(true, fontSize);
            mCheckAllToggle.Checked = false;
        }
        mCheckAllToggle.AddSimpleConstraintX(ToggleButtonSize.x,  null, FNode.Sides.LEFT, FNode.Sides.LEFT, 30, FNode.ScaleControls.NONE);
        mCheckAllToggle.AddSimpleConstraintY(ToggleButtonSize.y,  null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 34, FNode.ScaleControls.NONE);
        mDialog.AddChild(mCheckAllToggle);
        
        // The Ok button, which does most of the accepting.
        if (mOkButton == null)
        {
            mOkButton = new FUIButton("RequestOkbutton");
            mOkButton.SetBackground("ButtonConfirm.png");
            mOkButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 42f, float.MinValue);
            mOkButton.HandleRelease += HandleOkButtonRelease;
            mOkButton.HandleDisabled += HandleOkButtonDisabled;
		}
        mOkButton.AddSimpleConstraintX(164, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -60, FNode.ScaleControls.NONE);
        mOkButton.AddSimpleConstraintY(72,  null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 22, FNode.ScaleControls.NONE);
        
        // Things that make the real mOkButton wider.  They mimic FUnitPicker.
        if (mLALeft == null)
        {
			mLALeft = new FSprite("LeafAccent01.png");
			mLALeft.Rotation = -90;
            mLALeft.ScaleX = -1;
        }
        if (mLARight == null)
        {
            mLARight = new FSprite("LeafAccent01.png");
            mLARight.Rotation = 90;
        }
        mDialog.AddChild(mLALeft);
        mDialog.AddChild(mLARight);
        mDialog.AddChild(mOkButton);
        mLALeft.AddSimpleConstraintX(64,  mOkButton, FNode.Sides.LEFT, FNode.Sides.CENTER_X, -10, FNode.ScaleControls.NONE);
        mLALeft.AddSimpleConstraintY(64,  mOkButton, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        mLARight.AddSimpleConstraintX(64,  mOkButton, FNode.Sides.RIGHT, FNode.Sides.CENTER_X, 10, FNode.ScaleControls.NONE);
        mLARight.AddSimpleConstraintY(64,  mOkButton, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
        
        // The cancel and close button.
        if (mCancelButton == null)
        {
            mCancelButton = new FUIButton("UnitPickerCancelbutton");
            mCancelButton.SetColliderSizeScale(2.0f, 2.0f);
            mCancelButton.SetBackground("Close03.png");
            mCancelButton.HandleRelease += HandleCancelButtonRelease;
        }
        mCancelButton.AddSimpleConstraintX(56, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -16, FNode.ScaleControls.NONE);
        mCancelButton.AddSimpleConstraintY(56, null, FNode.Sides.TOP, FNode.Sides.TOP, -16, FNode.ScaleControls.NONE);
        mDialog.AddChild(mCancelButton);

        if (mType == RequestType.RequestLife || mType == RequestType.RequestEpisode)
        {
            if (mInstructionsSNS == null)
            {
                mInstructionsSNS = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("SNS.RequestLife.Instructions"));
                mInstructionsSNS.PointSize = 30;
                mInstructionsSNS.Color = Color.white;
                mInstructionsSNS.Wrap = true;
            }
            mInstructionsSNS.AddSimpleConstraintX(mDialogSize.x * 0.9f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
            if (isNoFriends)
            {
                mInstructionsSNS.AddSimpleConstraintY(40, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 70, FNode.ScaleControls.NONE);
            }
            else
            {
                mInstructionsSNS.AddSimpleConstraintY(40, mOkButton, FNode.Sides.TOP, FNode.Sides.TOP, 70, FNode.ScaleControls.NONE);
            }
            
            mDialog.AddChild(mInstructionsSNS);
            if (isNoFriends)
            {
                mDialog.RemoveChild(mEntryList);
                mDialog.RemoveChild(mCheckAllToggle);
                mDialog.RemoveChild(mLALeft);
                mDialog.RemoveChild(mLARight);
                mDialog.RemoveChild(mOkButton);
            }
        }
        
        HandleResize();		// Needed to setup scale
    }
    
    
    /// <summary>
    /// Create a list of entries, with some clever sorting.
    /// </summary>
    protected void FillRequestEntries()
    {        
         if (!mLoopingThroughEntries)
         {
            mEntries.Clear();
            mEntryList.RemoveItems();

            if (Yodo1Manager.IsLanguageChinese())
            {
                Dictionary<string, FFacebookRequest> fbRequests = (mType == RequestType.RequestLife || mType == RequestType.RequestEpisode) ? Yodo1SnsManager.Instance.mRequestsLife : Yodo1SnsManager.Instance.mRequests;
            
                // Fill the list with fresh entries based on the cached list of Facebook requests.
                foreach (KeyValuePair<string, FFacebookRequest> fRequest in fbRequests)
                {               
                    if (mType == RequestType.RequestLife)
                    {
                        fRequest.Value.RequestType = FFacebookRequestType.AskLifeRequest;
                    }
                    else if (mType == RequestType.RequestEpisode)
                    {
                        fRequest.Value.RequestType = FFacebookRequestType.AskEpisodeTokenRequest;
                    }
                    FUIRequestEntry entry = new FUIRequestEntry(this);
                    entry.Initialize(fRequest.Value);
                    entry.AddSimpleConstraintX(mEntrySize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
                    entry.AddSimpleConstraintY(mEntrySize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
                    if (fRequest.Value.RequestType == FFacebookRequestType.ReceiveEpisodeToken)
                    {
                        mEntryList.AddItemAtIndex(0, entry);
                    }
                    else
                    {
                        mEntryList.AddItem(entry);
                    }
                    mEntries.Add(entry);
                }
            }
            else
            {
                // Make local list of requests from cached keys.
                List<FFacebookRequest> sortedRequest = new List<FFacebookRequest>(FFacebook.Requests.Values);

                sortedRequest.Sort(delegate(FFacebookRequest a, FFacebookRequest b)
                {
                    if (a == null || b == null || !sRequestSortOrder.ContainsKey(a.RequestType) || !sRequestSortOrder.ContainsKey(b.RequestType))
                    {
                        return 0;
                    }
                    return sRequestSortOrder[a.RequestType] - sRequestSortOrder[b.RequestType];
                });

                
                // Fill the list with fresh entries based on the new cached request.
                foreach (FFacebookRequest request in sortedRequest)
                {
                    FUIRequestEntry entry = new FUIRequestEntry(this);
                    entry.Initialize(request);
                    entry.AddSimpleConstraintX(mEntrySize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.NONE);
                    entry.AddSimpleConstraintY(mEntrySize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0, FNode.ScaleControls.NONE);
                    mEntryList.AddItem(entry);
                    mEntries.Add(entry);
                }
            }
            mEntryList.LayoutVertical(mScrollSize, mEntrySize);
            mEntryList.HandleResize();

            // Reset the count of checked entries.
            UpdateCheckedCount(-mCheckedCount);
         }
    }
    
    
    /// <summary>
    /// Freshen up the request list when it is added.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        
        // Build our entries.
        FillRequestEntries();
        
        // Sign up for future list changed notifications while this page is on the stage.
        FFacebook.RequestsChangedEvent += FillRequestEntries;
        
        // Toggle this back after adding stuff to the entry.
        mLoopingThroughEntries = false;
        
        // Scroll all the way down and left when we show the dialog.
        mEntryList.SetScrollPosition(new Vector2(mEntryList.MaxScrollX, mEntryList.MinScrollY));

        TransitionIn(mDialog);
    }

    
	/// <summary>
    /// Stop listening for changes when the page leaves the stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        
        FFacebook.RequestsChangedEvent -= FillRequestEntries;
    }
    #endregion
    
    
    #region Request Handling
    /// <summary>
    /// A slick way to track the number of checked entries.  May include some magic numbers.
    /// </summary>
    /// <param name="delta">
    /// The increment to the checked count, use negatives for decrement.
    /// </param>
    public void UpdateCheckedCount(int delta)
    {
        mCheckedCount += delta;
        mOkButton.Enable(mCheckedCount > 0, false);
    }
    
    
    /// <summary>
    /// Someone gets huffy about pressing an unclickable ok button.
    /// </summary>
    /// <param name="button">
    /// A <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// A <see cref="FTouch"/>
    /// </param>
    protected void HandleOkButtonDisabled(FUIButton button, FTouch touch)
    {
        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIFail");
    }
    
    
    /// <summary>
    /// Ok button pressed, now do things.
    /// </summary>
    /// <param name="button">
    /// A <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// A <see cref="FTouch"/>
    /// </param>
    protected void HandleOkButtonRelease(FUIButton button, FTouch touch)
    {
        SaveSelection();
    }
    
    
    /// <summary>
    /// Save checked entries and dismiss depending on checked entries.
    /// </summary>
    protected void SaveSelection()
    {
        FApp.HUD.ClearPopups();
        
        // Remember not to touch the entry list while doing this!
        mLoopingThroughEntries = true;
        
        bool selectedEntries = false;
        for (int i = mEntries.Count - 1; i >= 0; i--)
        {
            if (mEntries[i].IsChecked)
            {
                if (mEntries[i].Request != null)
                {
                    mEntries[i].Request.Accept();
                }

                // Oh?  How kind of them to tell us.
                selectedEntries = true;
            }
        }
        
        mLoopingThroughEntries = false;
        
        if (!selectedEntries)
        {
            // Quit outta here, woman!
            return;
        }
        
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }
    
    
    /// <summary>
    /// Handle a tap on the CheckAll button.
    /// </summary>
    /// <param name="button">
    /// The button that was tapped.
    /// <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// The touch that caused the tap.
    /// <see cref="FTouch"/>
    /// </param>
    protected void HandleCheckAllButton(FUIButton button, FTouch touch)
    {        
        for (int i = 0; i < mEntries.Count; i++)
        {
            mEntries[i].IsChecked = mCheckAllToggle.Checked;
        }
        UpdateCheckedCount(mCheckAllToggle.Checked ? mEntries.Count - mCheckedCount : -mCheckedCount);
    }
	#endregion


	#region Exit Behaviors

    /// <summary>
    /// Called when cancel button pressed, will close and restore lower dialog.
    /// </summary>
    /// <param name="button">
    /// The button that was tapped.
    /// <see cref="FUIButton"/>
    /// </param>
    /// <param name="touch">
    /// The touch that caused the tap.
    /// <see cref="FTouch"/>
    /// </param>
    protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
    {
        CancelSelection();
    }
    
    
    /// <summary>
    /// Handle the android back button by leaving the page.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        CancelSelection();
        return true;
    }
    
    
    /// <summary>
    /// Hide away the page.
    /// </summary>
    protected void CancelSelection()
    {
        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIWhooshDown");
        TransitionOut(mDialog);
    }
    

    /// <summary>
    /// Stop clicks on the background.  Key for multipage.
    /// </summary>
    protected void HandleBackgroundTapStart(FUICollider button, FTouch touch) 
    {
        FApp.HUD.ClearPopups();
    }
    
    
    /// <summary>
    /// Clears popups when someone deselects the list.
    /// </summary>
    protected void HandleDeselect()
    {
        FApp.HUD.ClearPopups();
    }
    #endregion
}
