/*
 * Runs the pre-game perk dialog, where the player turns on any of four fixed perks before play
 * starts. Layout builds each widget on its first call and re-applies constraints on every call,
 * and Refresh then updates the resource counter, the play button tint and which of three
 * explanation labels is shown. Each entry's change event goes to PerkChanged, which keeps
 * mSelectionOrder and mForcedIndex current; mForcedIndex walks the world's list of forced perks
 * and drives the guidance popups. Pressing play starts every activated perk in the order it was
 * picked, and only the first of them is started as free.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class FPagePerks : FUIPage
{
    public static float cTopTitleBuffer = 26f;
    
    /// <summary>
    /// Level whose score marks a returning player: a score above zero here, with the perks-info
    /// flag still set, brings up the old-player popup in OnCompleteTransitionIn.
    /// </summary>
    public const string OLD_PLAYER_DEF_LEVEL = "Map005";

    public static Vector2 cDialogSize = new Vector2(670f, 670f);
    public static float cPatternHeight = 90f;
    public static float cPerkMargin = 15f;
    /// <summary>
    /// Perk rows fill the dialog width minus a margin on each side: 670 - 2*15 = 640 wide, 100
    /// tall.
    /// </summary>
    public static Vector2 cPerkSize = new Vector2(cDialogSize.x-2*cPerkMargin, 100f);
    public static Vector2 cTitleSize = new Vector2(592f, 256f);
    public static Vector2 cButtonSize = new Vector2(164f, 82f);
    public static float cButtonSpacing = 15f;

    public static float cTitleBGHeight = 80f;
    
    protected const float cExplainTextMargin = 20f;

    protected const float cInventorySize = 90f;
    protected const float cInventoryMargin = 5f;
    
    protected FUICollider mBackground = null;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FMapLevelGridTiledSprite mPattern;
    protected FSlicedSprite mTitleBackground;
    protected FLabel mTitle;
    protected FUIButton mPerkInfoButton;
    protected FLabel mIntroText;
    
    protected FNode mExplainBox;
    protected FLabel mExplainFreeText;
    protected FLabel mExplainMoreText;
    protected FLabel mExplainFullText;
    /// <summary>
    /// Tracks which explanation label is current, so Refresh only plays the swap animation when the
    /// state really changes. Layout resets it to Free.
    /// </summary>
    protected FPagePerks.ExplainState mExplainState = ExplainState.Free;

    /// <summary>
    /// Position in FApp.World's forced-perk list of the next forced perk the player must turn on.
    /// PerkChanged moves it forward and back, and ClearChoices puts it back to 0.
    /// </summary>
    protected int mForcedIndex = 0;

    protected FNodePerkInventory mPerkInventory;
    
    protected FUIButton mBackButton;
    protected FUIButton mNextButton;
    
    /// <summary>
    /// The four rows shown on the page, in display order; LayoutPerks stacks them top to bottom in
    /// this order.
    /// </summary>
    protected List<FNodePerkEntry> mPerkEntries;
    /// <summary>
    /// Activated entries, ordered by when each was last turned on. HandleNextButton walks this
    /// list, so the perk picked first is the one started as free.
    /// </summary>
    protected List<FNodePerkEntry> mSelectionOrder;
    
    public FPagePerks() : base("PagePerks")
    {
        // Each row wraps a perk fetched by name from FPerkManager; GetEntryForPerk later matches
        // rows by that perk's Name.
        mPerkEntries = new List<FNodePerkEntry>
        {
            new FNodePerkEntry(cPerkSize, FPerkManager.Get("FastStart")),
            new FNodePerkEntry(cPerkSize, FPerkManager.Get("ResourceBoost")),
            new FNodePerkEntry(cPerkSize, FPerkManager.Get("Pet")),
            new FNodePerkEntry(cPerkSize, FPerkManager.Get("DamageBonus"))
        };

        mSelectionOrder = new List<FNodePerkEntry>();

        foreach(FNodePerkEntry entry in mPerkEntries)
        {
            // Every toggle on a row is routed to PerkChanged, which updates the selection order
            // and forced-perk progress and then calls Refresh.
            entry.PerkChangedEvent += PerkChanged;
        }
    }

    /// <summary>
    /// Sets how the page slides in and that lower pages are darkened, then builds the widgets.
    /// Layout must have run before Refresh, because Refresh uses the labels and inventory that
    /// Layout creates.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        TransitionStyle = TransitionStyles.Right;
        DarkenLowerPages = true;
        
        Layout(LayoutStyles.Normal);
    }
    
    /// <summary>
    /// Each widget is created only while its field is still null, so calling this again reuses the
    /// same nodes and only re-applies sizes, constraints and parents. Ends by laying out the perk
    /// rows, raising popups, resizing, running PostLayout and calling Refresh.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);
        
        // A collider the size of the screen, added before the dialog so it sits behind it.
        if(mBackground == null) mBackground = new FUICollider("BackgroundGame", false);
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Scale);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        AddChild(mBackground);
        
        if(mDialog == null) mDialog = new FNode("DialogPerks");
        float dialogHeight = cDialogSize.y;
        mDialog.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Scale);
        mDialog.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        this.AddChild(mDialog);
        
        if(mDialogBackground == null) mDialogBackground = new FSlicedSprite("DialogBG02.png", -1);
        mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Scale);
        mDialogBackground.AddSimpleConstraintY(dialogHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        mDialog.AddChild(mDialogBackground);
        
        if(mPattern == null)
        {
            mPattern = new FMapLevelGridTiledSprite();
            mPattern.Color = FUtil.FromHex(Color, "266DA84D");
            mPattern.Angle = cInventorySize;
            mPattern.SetBackground("DialogPattern.png", cPatternHeight, 216f, new Vector2(1f, 3f));
        }
        mPattern.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Left, FNode.Sides.CenterX, 119f, FNode.ScaleControls.Scale);
        mPattern.AddSimpleConstraintY(cPatternHeight, mExplainBox, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mPattern);
        
        if(mTitleBackground == null) mTitleBackground = new FSlicedSprite("ObjectivePanel.png", -1f);
        // The title banner is 81 units wider than the dialog (751 against 670) and shifted 3 units
        // left, so it overhangs both edges.
        mTitleBackground.AddSimpleConstraintX(cDialogSize.x + 81f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -3f, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mTitleBackground);
        
        if(mTitle == null)
        {
            mTitle = new FLabel("DimboBody", "Title");
            mTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
            mTitle.ClipAndWrap(true);
            mTitle.ShrinkToFitContainer(true, 54f, 18f);
        }
        mTitle.PointSize = 54f;
        mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mTitle.AddSimpleConstraintY(cTitleSize.y, null, FNode.Sides.Top, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        // The text quads are built here so that TextHeight holds the measured height of the title
        // before the second Y constraint below uses it.
        mTitle.CreateTextQuads();
        mTitleBackground.AddSimpleConstraintY(cTitleBGHeight, null, FNode.Sides.Top, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        mTitle.AddSimpleConstraintY(mTitle.TextHeight, null, FNode.Sides.Top, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mTitle);
                
        if(mPerkInfoButton == null)
        {
            mPerkInfoButton = new FUIButton("GOHelp");
            mPerkInfoButton.SetColliderSizeScale(3.5f, 3.5f);
            mPerkInfoButton.SetBackground("ButtonInternal.png", 40f, 40f);
            mPerkInfoButton.ForegroundColorNormal = FLoc.GetFontColor("InfoButton", FUtil.FromHex(Color, "4C260C"));
            mPerkInfoButton.SetText(FLoc.GetString("InfoButton"), "DimboBody", 32f);
            mPerkInfoButton.JustifyText(FNode.Sides.CenterX, FNode.Sides.CenterY);
            mPerkInfoButton.HandleRelease += HandlePerkInfoButton;
        }
        // The small info button is pinned to the title's right edge and centred on it vertically,
        // so it moves when the title moves.
        mPerkInfoButton.AddSimpleConstraintX(40f, mTitle, FNode.Sides.Right, FNode.Sides.Right, 0f, FNode.ScaleControls.Scale);
        mPerkInfoButton.AddSimpleConstraintY(40f, mTitle, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
        mDialog.AddChild(mPerkInfoButton);
        
        if(mIntroText == null)
        {
            mIntroText = new FLabel("DimboBody", FLoc.GetString("PagePerks.Intro"));
            mIntroText.Color = Color.white;
            mIntroText.ShrinkToFitContainer(true, 36f, 10f);
            mIntroText.AddConstraint(FNode.Sides.Left, mDialogBackground, FNode.Sides.Left, cExplainTextMargin, FNode.ScaleControls.Scale);
            mIntroText.AddConstraint(FNode.Sides.Right, mDialogBackground, FNode.Sides.Right, -cExplainTextMargin, FNode.ScaleControls.Scale);
            // The intro line sits 35 units tall just under the title banner, overlapping it by 5.
            // The first perk row is then hung below this label.
            mIntroText.AddSimpleConstraintY(35f, mTitleBackground, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.Scale);
        }
        mDialogBackground.AddChild(mIntroText);
        
        if(mExplainBox == null)
        {
            mExplainBox = new FNode("ExplainBox");
            // Clipping matters because explanation labels slide in from beyond the box's right
            // edge and drop out below it during their animations.
            mExplainBox.ClipToExtents = true;
        }
        mExplainBox.AddConstraint(FNode.Sides.Left, mDialogBackground, FNode.Sides.Left, cExplainTextMargin, FNode.ScaleControls.Scale);
        mExplainBox.AddConstraint(FNode.Sides.Right, mDialogBackground, FNode.Sides.Right, -cExplainTextMargin, FNode.ScaleControls.Scale);
        mExplainBox.AddSimpleConstraintY(cInventorySize, mNextButton, FNode.Sides.Top, FNode.Sides.Bottom, cInventoryMargin, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mExplainBox);
        
        if(mExplainFreeText == null)
        {
            mExplainFreeText = new FLabel("DimboBody", FLoc.GetString("PagePerks.ExplainFirst"));
            mExplainFreeText.PointSize = 32f;
            mExplainFreeText.ShrinkToFitContainer(true, 32f, 10f);
            mExplainFreeText.Color = Color.white;
            mExplainFreeText.ClipAndWrap(true);
        }
        mExplainFreeText.AddConstraint(FNode.Sides.Left, mExplainBox, FNode.Sides.Left, 0, FNode.ScaleControls.Scale);
        mExplainFreeText.AddConstraint(FNode.Sides.Right, mExplainBox, FNode.Sides.Right, 0, FNode.ScaleControls.Scale);
        mExplainFreeText.AddConstraint(FNode.Sides.Top, mExplainBox, FNode.Sides.Top, 0, FNode.ScaleControls.Scale);
        mExplainFreeText.AddConstraint(FNode.Sides.Bottom, mExplainBox, FNode.Sides.Bottom, 0, FNode.ScaleControls.Scale);
        mExplainFreeText.Alpha = 1f;
        mExplainBox.AddChild(mExplainFreeText);
        // Every Layout starts from the Free state: the free text is attached at full alpha and the
        // more text is detached just below. The full text is built but not attached, and Refresh
        // picks the proper state afterwards.
        mExplainState = ExplainState.Free;
        
        if(mExplainMoreText == null)
        {
            mExplainMoreText = new FLabel("DimboBody", FLoc.GetString("PagePerks.Explain"));
            mExplainMoreText.PointSize = 32f;
            mExplainMoreText.ShrinkToFitContainer(true, 32f, 10f);
            mExplainMoreText.Color = Color.white;
            mExplainMoreText.ClipAndWrap(true);
        }
        mExplainMoreText.AddConstraint(FNode.Sides.Left, mExplainBox, FNode.Sides.Left, 0, FNode.ScaleControls.Scale);
        // The more label stops cInventorySize (90) units short of the box's right edge, which
        // leaves room for the perk inventory counter.
        mExplainMoreText.AddConstraint(FNode.Sides.Right, mExplainBox, FNode.Sides.Right, -cInventorySize, FNode.ScaleControls.Scale);
        mExplainMoreText.AddConstraint(FNode.Sides.Top, mExplainBox, FNode.Sides.Top, 0, FNode.ScaleControls.Scale);
        mExplainMoreText.AddConstraint(FNode.Sides.Bottom, mExplainBox, FNode.Sides.Bottom, 0, FNode.ScaleControls.Scale);
        mExplainMoreText.RemoveFromContainer();
        
        if(mExplainFullText == null)
        {
            mExplainFullText = new FLabel("DimboBody", FLoc.GetString("PagePerks.ExplainFull"));
            mExplainFullText.PointSize = 32f;
            mExplainFullText.ShrinkToFitContainer(true, 32f, 10f);
            mExplainFullText.Color = Color.white;
            mExplainFullText.ClipAndWrap(true);
        }
        mExplainFullText.AddConstraint(FNode.Sides.Left, mExplainBox, FNode.Sides.Left, 0, FNode.ScaleControls.Scale);
        mExplainFullText.AddConstraint(FNode.Sides.Right, mExplainBox, FNode.Sides.Right, 0, FNode.ScaleControls.Scale);
        mExplainFullText.AddConstraint(FNode.Sides.Top, mExplainBox, FNode.Sides.Top, 0, FNode.ScaleControls.Scale);
        mExplainFullText.AddConstraint(FNode.Sides.Bottom, mExplainBox, FNode.Sides.Bottom, 0, FNode.ScaleControls.Scale);
        mExplainFullText.Alpha = 1f;
        
        if(mPerkInventory == null)
        {
            mPerkInventory = new FNodePerkInventory(cInventorySize);
        }
        // The inventory's left edge is placed on the more label's right edge, filling the 90-unit
        // gap. Because it is a child of that label, it is shown, hidden and animated together with
        // it.
        mPerkInventory.AddSimpleConstraintX(cInventorySize, mExplainMoreText, FNode.Sides.Right, FNode.Sides.Left, 0, FNode.ScaleControls.Scale);
        mPerkInventory.AddSimpleConstraintY(cInventorySize, mExplainMoreText, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        mExplainMoreText.AddChild(mPerkInventory);

        // buttonX = 0.5*164 + 15 = 97. With the play button centred at +97 and back at -97, their
        // inner edges sit at +15 and -15, leaving a 30-unit gap.
        float buttonX = .5f*cButtonSize.x + cButtonSpacing;
        if (mNextButton == null)
        {
            mNextButton = new FUIButton(Name + "NextButton");
            mNextButton.SetBackground("ButtonPositive.png");
            mNextButton.SetText(FLoc.GetString("Play!"), "DimboBodyStroke", 48f, 12);
            mNextButton.TextShrinkToFitContainer(true, 48f);
            mNextButton.HandleRelease += HandleNextButton;
        }
        mNextButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, buttonX, FNode.ScaleControls.Scale);
        mNextButton.AddSimpleConstraintY(cButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 8f, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mNextButton);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton(Name + "BackButton");
            mBackButton.SetBackground("ButtonNegative.png");
            mBackButton.SetText(FLoc.GetString("BackButton"), "DimboBodyStroke", 48f, 12);
            mBackButton.TextShrinkToFitContainer(true, 48f);
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -buttonX, FNode.ScaleControls.Scale);
        mBackButton.AddSimpleConstraintY(cButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.CenterY, 8f, FNode.ScaleControls.Scale);
        mDialogBackground.AddChild(mBackButton);


        // Re-applies the vertical constraints of the dialog and its background after all children
        // are attached.
        mDialog.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        
        LayoutPerks(style);
 
        //move popups to top
        for (int p = 0; p < mPopups.Count; ++p)
        {
            // Only entries that are FUIPopup are re-added; others in mPopups are left where they
            // are.
            FUIPopup popup = mPopups[p] as FUIPopup;
            if (popup != null) AddChild(popup);
        }
                
        // Order matters: children are sized first, PostLayout may change the title and measure it
        // again, and Refresh then sets text and state on the laid-out nodes.
        ResizeChildren();
        PostLayout();
        Refresh();
    }
    
    /// <summary>
    /// Stacks the rows down the dialog: the first sits 10 units below the intro text, and each
    /// later one sits 2 units below the row above it.
    /// </summary>
    protected void LayoutPerks(LayoutStyles style)
    {
        FNode entryAbove = mIntroText;
        bool firstPerk = true;
        foreach(FNodePerkEntry entry in mPerkEntries)
        {
            entry.AddSimpleConstraintX(cPerkSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
            entry.AddSimpleConstraintY(cPerkSize.y, entryAbove, FNode.Sides.Bottom, FNode.Sides.Top, firstPerk ? -10f : -2f, FNode.ScaleControls.Scale);
            entry.Refresh();
            mDialog.AddChild(entry);
            entryAbove = entry;
        }
    }
    
    /// <summary>
    /// Does nothing when there is no world. Otherwise it sets the localized perk title, measures it
    /// again and re-centres the dialog. It also runs when the page is added to the stage, so the
    /// title is current each time the page is shown.
    /// </summary>
    protected void PostLayout()
    {
        if(FApp.World == null)
        {
            return;
        }
        if (mTitle != null)
        {
            mTitle.Text = FLoc.GetString("PerkTitle");
            mTitle.AddSimpleConstraintY(256f, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Scale);
            mTitle.UpdateJustification();
            mTitle.CreateTextQuads();
            mTitleBackground.AddSimpleConstraintY(cTitleBGHeight, null, FNode.Sides.Top, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Scale);
            mTitle.AddSimpleConstraintY(mTitle.TextHeight, null, FNode.Sides.Top, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        }
        mDialog.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        ResizeChildren();
    }
    
    /// <summary>
    /// True when there is no world or the forced list is empty. It returns false as soon as any
    /// forced perk has no row on this page or has a row that is not activated.
    /// </summary>
    public bool AreForcedPerksSelected()
    {
        if(FApp.World == null)
        {
            return true;
        }
        foreach(FPerkForceEntry entry in FApp.World.PerksForced)
        {
            FNodePerkEntry node = GetEntryForPerk(entry.Name);
            if(node == null)
            {
                return false;
            }
            if(!node.Activated)
            {
                return false;
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Only tints the button grey or white. The button still takes presses, and HandleNextButton
    /// repeats the same two checks before it acts.
    /// </summary>
    public void RefreshOKButton()
    {
        int numActivated = GetNumActivated();
        if (numActivated < 1 || !AreForcedPerksSelected())
        {
            mNextButton.Color = Color.grey;
        }
        else
        {
            mNextButton.Color = Color.white;
        }
    }
    
    /// <summary>
    /// Linear search by perk name that returns the first matching row. A null or empty name gives
    /// null without searching.
    /// </summary>
    protected FNodePerkEntry GetEntryForPerk(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        foreach (FNodePerkEntry entry in mPerkEntries)
        {
            if (entry.Perk.Name == name)
            {
                return entry;
            }
        }
        
        return null;
    }

    /// <summary>
    /// PostLayout runs again here because the world may only be set by the time the page reaches
    /// the stage. The dialog then animates in.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        PostLayout();
        
        TransitionIn(mDialog);
    }
    
    public override void HandleResize()
    {
        base.HandleResize();
        
        // Zeroing the entry position and copying it into the dialog puts the dialog back at its
        // resting place after a resize.
        TransitionInPosition = Vector2.zero;
        mDialog.Position = new Vector2(TransitionInPosition.x, TransitionInPosition.y);
    }
    
    protected void HandleNextButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        // A missing forced perk is checked first and shows its popup. Only after that does an
        // empty selection show the must-pick reminder; either case returns without leaving the
        // page.
        if(!AreForcedPerksSelected())
        {
            ShowForcedPopupIfNeeded();
            return;
        }
        if (GetNumActivated() < 1)
        {
            FreePerkReminderPopup();
            return;
        }
        
        FApp.HUD.PageGame.IntroDismissed();
        TransitionOutLeft();
        // Example: if Pet was turned on and then FastStart, mSelectionOrder is [Pet, FastStart],
        // so Pet starts free and FastStart does not. The flag is cleared after the first activated
        // entry whether or not that perk actually started.
        bool free = true;
        foreach(FNodePerkEntry entry in mSelectionOrder)
        {
            if(!entry.Activated)
            {
                continue;
            }
            TriggerActivatedPerk(entry, free);
            free = false;
        }
        // Turns every row off and resets forced progress after the perks have started, so the next
        // visit begins empty.
        ClearChoices();
    }
    
    protected void FreePerkReminderPopup()
    {
        ClearPopups();
        FUIPopup popup = StartPopup(null);
        if(popup == null)
        {
            return;
        }

        // A plain hint pointing at the play button that closes on any tap and has no title or
        // button.
        popup.DismissWithScreenTap = true;
        popup.SetString(mNextButton, true, Vector2.zero, null, FLoc.GetString("PagePerks.MustPick"), null, false, false);
        FinishPopup(popup);
    }
    
    protected void ConvertedBoostsToPerksPopup()
    {
        ClearPopups();
        FUIPopup popup = StartPopup(null);
        if(popup == null)
        {
            return;
        }

        popup.Modal = true;
        popup.DoTimeout = false;
        popup.SetString(mPerkInventory, true, Vector2.zero, FLoc.GetString("PagePerks.ConvertedBoostsToPerksTitle"), FLoc.GetString("PagePerks.ConvertedBoostsToPerksDetails"), FLoc.GetString("OkButton"), true, false);
        FinishPopup(popup);

        // The flag is cleared and saved as soon as the popup is built, so this notice shows only
        // once.
        FApp.PlayerData.NeedToShowConvertedBoostsToPerks = false;
        FApp.PlayerData.Save();
    }
    
    /// <summary>
    /// Returns true only when a popup for the forced perk at mForcedIndex was actually shown. It
    /// returns false with no world, when no forced entry remains at that index, when the perk has
    /// no row here, or when no popup could be started.
    /// </summary>
    public bool ShowForcedPopupIfNeeded()
    {
        if(FApp.World == null)
        {
            return false;
        }
        FPerkForceEntry forceEntry = FApp.World.GetPerkForced(mForcedIndex);
        if(forceEntry == null)
        {
            return false;
        }
        FNodePerkEntry entry = GetEntryForPerk(forceEntry.Name);
        if(entry == null)
        {
            return false;
        }
        
        // Show a clear popup and then the popup for the forced perk
        ClearPopups();
        FUIPopup popup = StartPopup(null);
        if(popup == null)
        {
            return false;
        }
        
        popup.ForcedFlowModal = true;
        popup.DoTimeout = false;
        // Points at the forced row's toggle with the entry's own title and details and an empty
        // button label. The popup uses the forced-flow modal mode instead of Modal and has no
        // timeout.
        popup.SetString(entry.Toggle, true, Vector2.zero, forceEntry.PopupTitle, forceEntry.PopupDetails, string.Empty, true, false);
        FinishPopup(popup);
        return true;
    }
    
    protected void OldPlayerBoostInfoPopup()
    {
        ClearPopups();
        FUIPopup popup = StartPopup(null);
        if(popup == null)
        {
            return;
        }

        popup.Modal = true;
        popup.DoTimeout = false;
        popup.SetString(mPerkInfoButton, true, Vector2.zero, FLoc.GetString("PagePerks.OldPlayerBoostInfoPopup.Title"), FLoc.GetString("PagePerks.OldPlayerBoostInfoPopup.Details"), FLoc.GetString("OkButton"), true, false);
        FinishPopup(popup);
    }
    
    /// <summary>
    /// Skips null or inactive rows and perks whose CanStart refuses the given free flag. After a
    /// start, the game page is told to refresh resources and sync its boost display.
    /// </summary>
    protected void TriggerActivatedPerk(FNodePerkEntry entry, bool free)
    {
        if(entry == null || !entry.Activated)
        {
            return;
        }
        FPerk perk = entry.Perk;
        if(perk == null || !perk.CanStart(free))
        {
            return;
        }
        
        perk.Start(free);

        FApp.HUD.PageGame.UpdateResources = true;
        FApp.HUD.PageGame.SyncBoost();
    }
    
    public void ClearChoices()
    {
        foreach(FNodePerkEntry entry in mPerkEntries)
        {
            entry.Activated = false;
        }
        // Choices are reset from the rows only. mSelectionOrder is left as it is and is updated
        // through PerkChanged.
        mForcedIndex = 0;
    }
    
    protected void HandlePerkInfoButton(FUIButton button, FTouch touch)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("PerkTitle"), FLoc.GetString("PerkInfo"), null);
    }
    
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        DoBackButton();
    }

    /// <summary>
    /// Slides this page out to the right and pushes the objectives page in intro mode, set to come
    /// in from the left.
    /// </summary>
    protected void DoBackButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        TransitionOutRight();
        
        FApp.HUD.PageObjectives.IsIntro = true;
        FApp.HUD.PageObjectives.TransitionStyle = TransitionStyles.Left;
        FApp.HUD.PushPage(FApp.HUD.PageObjectives);
    }

    public override bool HandleAndroidBackButton()
    {
        DoBackButton();
        // Returns true after going back to the objectives page.
        return true;
    }

    protected override void TransitionOut(FNode dialog, FNode fade, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
    {
        // Popups are cleared before any exit animation starts, so none stay on screen after the
        // page leaves.
        ClearPopups();
        base.TransitionOut(dialog, fade, dialogTime, fadeTime, transitionStyle);
    }
    
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);

        // Whatever direction the exit used, the next entrance defaults to sliding from the right
        // again.
        TransitionStyle = TransitionStyles.Right;
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // A forced-perk popup takes priority. The old-player popup appears only when no forced
        // popup was shown, the info flag is set and the player has scored on OLD_PLAYER_DEF_LEVEL.
        // The flag is then cleared and saved even if no popup appeared, so this check happens
        // once.
        bool popup = ShowForcedPopupIfNeeded();
        if(!popup && FApp.PlayerData.NeedToShowPerksInfo && (FApp.PlayerData.GetLevelScore(OLD_PLAYER_DEF_LEVEL) > 0))
        {
            OldPlayerBoostInfoPopup();
        }
        if(FApp.PlayerData.NeedToShowPerksInfo)
        {
            FApp.PlayerData.NeedToShowPerksInfo = false;
            FApp.PlayerData.Save();
        }
    }
    
    /// <summary>
    /// Counts rows whose Activated flag is set; it ranges from 0 to the number of rows (4).
    /// </summary>
    public int GetNumActivated()
    {
        int numActivated = 0;
        foreach (FNodePerkEntry entry in mPerkEntries)
        {
            if(entry.Activated)
            {
                numActivated++;
            }
        }
        return numActivated;
    }
    
    public int GetNumAvailable()
    {
        int numAvailable = 0;
        foreach (FNodePerkEntry entry in mPerkEntries)
        {
            if(entry.IsPerkAvailable())
            {
                numAvailable++;
            }
        }
        return numAvailable;
    }

    /// <summary>
    /// Uses the world's perk intro text when there is one and the localized default otherwise. It
    /// then updates the counter, the explanation state, the play button and every row.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        
        if (FApp.World != null && FApp.World.PerkIntroString != null)
        {
            mIntroText.Text = FApp.World.PerkIntroString;
        }
        else
        {
            mIntroText.Text = FLoc.GetString("PagePerks.Intro");
        }

        int numActivated = GetNumActivated();
        
        // The first activated perk is free, so only the extra ones are subtracted from the stored
        // count for this preview. Example: 5 stored and 3 activated gives 5 - (3 - 1) = 3; with 0
        // or 1 activated the stored count is shown unchanged.
        int numResources = FApp.PlayerData.Perks;
        if (numActivated > 1)
        {
            numResources -= numActivated - 1;
        }
        
        mPerkInventory.CountPinball.SetNumber(numResources, .2f, false);

        int numAvailable = GetNumAvailable();
        
        // With none activated the free hint is shown. When every available perk is activated the
        // full text is shown, and any other count shows the more text with the inventory. Example:
        // 4 available and 2 activated gives More.
        if (numActivated == 0)
        {
            if (mExplainState != ExplainState.Free)
            {
                mExplainState = ExplainState.Free;
                mExplainBox.AddChild(mExplainFreeText);
                mExplainFreeText.HandleResize();
                // The Container checks rely on TransitionOutExplainText detaching each label when
                // its fade ends, so only labels still attached are animated out.
                if (mExplainMoreText.Container != null)
                {
                    TransitionOutExplainText(mExplainMoreText);
                }
                if (mExplainFullText.Container != null)
                {
                    TransitionOutExplainText(mExplainFullText);
                }
                TransitionInExplainText(mExplainFreeText);
            }
        }
        else if (numActivated == numAvailable)
        {
            if (mExplainState != ExplainState.Full)
            {
                mExplainState = ExplainState.Full;
                mExplainBox.AddChild(mExplainFullText);
                mExplainFullText.HandleResize();
                if (mExplainFreeText.Container != null)
                {
                    TransitionOutExplainText(mExplainFreeText);
                }
                if (mExplainMoreText.Container != null)
                {
                    TransitionOutExplainText(mExplainMoreText);
                }
                TransitionInExplainText(mExplainFullText);
            }
        }
        else
        {
            if (mExplainState != ExplainState.More)
            {
                mExplainState = ExplainState.More;
                mExplainBox.AddChild(mExplainMoreText);
                mExplainMoreText.HandleResize();
                if (mExplainFreeText.Container != null)
                {
                    TransitionOutExplainText(mExplainFreeText);
                }
                if (mExplainFullText.Container != null)
                {
                    TransitionOutExplainText(mExplainFullText);
                }
                
                // When the converted-boosts notice is still owed, its popup is queued to open only
                // after the more text, with the inventory it points at, has finished sliding in.
                System.Action completeAction = null;
                if (FApp.PlayerData.NeedToShowConvertedBoostsToPerks)
                {
                    completeAction = new System.Action(ConvertedBoostsToPerksPopup);
                }
                TransitionInExplainText(mExplainMoreText, completeAction);
            }
        }
        
        RefreshOKButton();
        
        foreach(FNodePerkEntry entry in mPerkEntries)
        {
            entry.Refresh();
        }
    }
    
    /// <summary>
    /// Stops any running animation, attaches the node and lets it find its laid-out x. It then
    /// starts the node 10 units past the box's right edge, skewed by 30, and tweens x and skew back
    /// over 0.4 seconds. Alpha is reset to 1 because a previous exit faded it to 0.
    /// </summary>
    protected void TransitionInExplainText(FNode node, System.Action completeAction = null)
    {
        node.StopAllActions(false);
        mExplainBox.AddChild(node);
        node.HandleResize();
        float left = node.x;
        node.x = mExplainBox.Extents.width + 10f;
        node.SkewX = 30f;
        node.Alpha = 1f;
        FNodeActionSequence action = new FNodeActionSequence(new FNodeAction[]
        {
            new FNodeActionSpawn(new FNodeAction[]
            {
                new FNodeActionTweenPropertyToFloat(.4f, "SkewX", 0f, GoEaseType.BackIn),
                new FNodeActionTweenPropertyToFloat(.4f, "x", left, GoEaseType.BackIn)
            })
        });
        if(completeAction != null)
        {
            // The callback is added after the slide inside the same sequence, so it runs only when
            // the slide is complete.
            action.AddAction(new FNodeActionCallMethod(completeAction, false));
        }
        node.AddAction(action);
    }
    
    /// <summary>
    /// Fades the node to transparent while moving it down to half the box height below, over 0.2
    /// seconds. It then removes the node from its container, which is the signal the Container
    /// checks in Refresh look for.
    /// </summary>
    protected void TransitionOutExplainText(FNode node)
    {
        node.StopAllActions(false);
        
        FNodeAction action = new FNodeActionSequence(new FNodeAction[]
        {
            new FNodeActionSpawn(new FNodeAction[]
            {
                new FNodeActionTweenPropertyToFloat(.2f, "Alpha", 0f, GoEaseType.Linear),
                new FNodeActionTweenPropertyToFloat(.2f, "y", -.5f * mExplainBox.Extents.height, GoEaseType.Linear)
            }),
            new FNodeActionCallMethod(delegate
            {
                node.RemoveFromContainer();
            }, false)
        });
        node.AddAction(action);
    }
    
    protected void TransitionOutRight()
    {
        TransitionStyle = TransitionStyles.Right;
        // Left is used when starting play and Right when going back, so the page leaves in the
        // direction of the next screen.
        TransitionOut(mDialog);
    }

    protected void TransitionOutLeft()
    {
        TransitionStyle = TransitionStyles.Left;
        TransitionOut(mDialog);
    }
    
    protected void PerkChanged(FNodePerkEntry entry)
    {
        // Removing first and adding only when activated keeps each row at most once and moves a
        // reactivated row to the end of the order.
        mSelectionOrder.Remove(entry);
        if(entry.Activated)
        {
            mSelectionOrder.Add(entry);
            string forcedPerkName = GetCurrentForcedPerkName();
            // Turning on the perk the forced list is waiting for moves to the next forced entry
            // and shows its popup, or none once the list is exhausted. Example: with forced list
            // [FastStart, Pet] at index 0, activating FastStart sets index 1 and points at Pet.
            if(forcedPerkName != null && entry.Perk.Name == forcedPerkName)
            {
                ++mForcedIndex;
                ClearPopups();
                ShowForcedPopupIfNeeded();
            }
        }
        else
        {
            // Turning off the perk that was last reached in the forced list steps the index back,
            // so that perk becomes the pending one again.
            string forcedPerkName = GetPreviousForcedPerkName();
            if(forcedPerkName != null && entry.Perk.Name == forcedPerkName)
            {
                --mForcedIndex;
            }
        }
        Refresh();
    }
    
    /// <summary>
    /// Returns null when the world has no forced entry at the current index. Unlike the other world
    /// checks here, it has no guard for a missing world.
    /// </summary>
    public string GetCurrentForcedPerkName()
    {
        FPerkForceEntry entry = FApp.World.GetPerkForced(mForcedIndex);
        if(entry == null)
        {
            return null;
        }
        return entry.Name;
    }
    
    public string GetPreviousForcedPerkName()
    {
        FPerkForceEntry entry = FApp.World.GetPerkForced(mForcedIndex - 1);
        if(entry == null)
        {
            return null;
        }
        return entry.Name;
    }
    
    /// <summary>
    /// While the current forced perk is pending (it has a row here and is not yet activated), only
    /// that perk may be turned on. Once it is active, or when no forced entry or row exists, any
    /// perk is allowed; a null perk or missing world is refused.
    /// </summary>
    public bool IsPerkOkToActivate(FPerk perk)
    {
        if(perk == null || FApp.World == null)
        {
            return false;
        }
        FPerkForceEntry entry = FApp.World.GetPerkForced(mForcedIndex);
        if(entry == null)
        {
            return true;
        }
        FNodePerkEntry node = GetEntryForPerk(entry.Name);
        if(node == null || node.Activated)
        {
            return true;
        }
        if(entry.Name == perk.Name)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Any perk the world marks as forced can never be turned off from this page, and a null perk
    /// or missing world is refused.
    /// </summary>
    public bool IsPerkOkToDeactivate(FPerk perk)
    {
        if(perk == null || FApp.World == null)
        {
            return false;
        }
        if(FApp.World.IsPerkForced(perk.Name))
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// The three explanation labels: Free when nothing is picked, More for a partial selection with
    /// the inventory, and Full when every available perk is picked.
    /// </summary>
    protected enum ExplainState
    {
        Free,
        More,
        Full
    }

    /// <summary>
    /// Looks up the in-app pack by its fixed name and returns whatever the manager gives back, with
    /// no check of its own.
    /// </summary>
    public static FIAPPack GetJustInTimePerksPack()
    {
        string name = "perks1";
        FIAPPack pack = FIAPManager.GetPack(name);
        
        return pack;
    }
}
