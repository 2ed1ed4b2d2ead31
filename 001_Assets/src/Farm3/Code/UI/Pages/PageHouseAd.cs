/*
 * Shows a modal page that frames a downloaded ad image over the screen, with a spinning gear until
 * the image arrives. Setup stores the placement entry, and SetMainTexture registers the texture as
 * an atlas, builds the ad sprite and fits it inside the dialog. Layout creates or reuses every
 * child and adds them in drawing order for portrait or landscape. Tapping the ad, the close button
 * or the Android back button reports to the placement entry, transitions the dialog out and clears
 * the entry. Leaving the stage unloads the ad atlas.
 */
using UnityEngine;

public class FPageHouseAd : FUIPage
{
    /// <summary>
    /// Subtracted once from the dialog size for the black fill and the click area, but twice (once
    /// per side) when fitting the ad image.
    /// </summary>
    protected const float cBorderSize =  17;
    protected const float cAdWidth    = 560;
    protected const float cAdHeight   = 750;

    /// <summary>
    /// Portrait dialog size; Layout swaps the two for landscape, giving 784 x 594.
    /// </summary>
    protected const float cPortraitWidth  = 594;
    protected const float cPortraitHeight = 784;

    protected FUICollider mBackground = null;
    protected FNode       mDialog     = null;

    protected FSprite       mDialogBackground = null; // just to fill in behind the ad images
    protected FSprite       mAdSprite   = null;
    protected FUIButton     mCancelButton = null;
    protected FSlicedSprite mDialogFrame = null;
    protected FUICollider   mAdClickCollider = null;
    protected FSprite       mSpinner = null;

    /// <summary>
    /// Name the ad texture was registered under as an atlas; RemoveMainTexture unloads it and
    /// resets this to null.
    /// </summary>
    protected string        mAdAtlasName = null;

    /// <summary>
    /// Receives AdPanelTap or AdPanelDismiss when the user closes the page; Cleanup sets it to
    /// null, so a later close notifies nothing.
    /// </summary>
    private FAdPlacementEntryBXP mAdPlacementEntry = null;
    /// <summary>
    /// Pixel size of the current ad texture; while it is zero, SetAdSpriteConstraints skips
    /// fitting.
    /// </summary>
    protected Vector2 mTextureSize = new Vector2(0, 0);

    public FPageHouseAd()
        : base("HouseAd")
    {
    }

    public override void Initialize()
    {
        base.Initialize();

        TransitionStyle = TransitionStyles.Scale;
        DarkenLowerPages = true;

        Layout(LayoutStyles.CenterOnPortrait);
    }

    /// <summary>
    /// Children are created only on the first call and reused afterwards, then added in order so
    /// that later ones (close button, frame) sit above the ad or spinner.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        float w = cPortraitWidth;
        float h = cPortraitHeight;
        // Landscape swaps the portrait dimensions instead of using separate constants.
        if (style == LayoutStyles.CenterOnLandscape)
        {
            float tmp = w;
            w = h;
            h = tmp;
        }

        // I'm putting a big collider across the whole background to absorb touches that go outside the dialog.
        if (mBackground == null)
        {
            mBackground = new FUICollider("HouseAdCollider");
        }
        // The collider size is floored to whole pixels, while the constraints use the unrounded
        // screen size.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("HouseAdDialog");
        }
        mDialog.AddSimpleConstraintX(w, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mDialog.AddSimpleConstraintY(h, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSprite("WhiteSquare.png");
        }
        mDialogBackground.Color = Color.black;
        mDialogBackground.AddSimpleConstraintX(w - cBorderSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mDialogBackground.AddSimpleConstraintY(h - cBorderSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        mDialog.AddChild(mDialogBackground);

        // Handlers are attached only when a control is created, so calling Layout again does not
        // subscribe them a second time.
        if (mAdClickCollider == null)
        {
            mAdClickCollider = new FUICollider("AdClickCollider");
            mAdClickCollider.SignalPress += HandleAdClick;
        }
        mAdClickCollider.SetSize(Mathf.FloorToInt(w - cBorderSize), Mathf.FloorToInt(h - cBorderSize));
        mAdClickCollider.AddSimpleConstraintX(w - cBorderSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mAdClickCollider.AddSimpleConstraintY(h - cBorderSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        mDialog.AddChild(mAdClickCollider);

        if (mAdSprite != null)
        {
            mDialog.AddChild(mAdSprite);
            TurnOffSpinner();
        }
        else
        {
            TurnOnSpinner();
        }

        if (mCancelButton == null)
        {
            mCancelButton = new FUIButton("HouseAdCancelButton");
            mCancelButton.HandleRelease += HandleCancelButton;
        }
        // Makes the touch area twice the button's drawn size.
        mCancelButton.SetColliderSizeScale(2.0f, 2.0f);
        mCancelButton.SetBackground("Close03.png");
        // A 56-unit square whose right and top sides sit 21 units in from the matching sides.
        mCancelButton.AddSimpleConstraintX(56, null, FNode.Sides.Right, FNode.Sides.Right, -21, FNode.ScaleControls.Always);
        mCancelButton.AddSimpleConstraintY(56, null, FNode.Sides.Top, FNode.Sides.Top, -21, FNode.ScaleControls.Always);
        mDialog.AddChild(mCancelButton);

        if (mDialogFrame == null)
        {
            mDialogFrame = new FSlicedSprite("FrameEmpty.png");
        }
        mDialogFrame.AddSimpleConstraintX(w, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mDialogFrame.AddSimpleConstraintY(h, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        mDialog.AddChild(mDialogFrame);

        // The ad is fitted after ResizeChildren, from mDialog.Extents as it stands at that point.
        ResizeChildren();

        if (mAdSprite != null)
        {
            SetAdSpriteConstraints();
            mAdSprite.HandleResize();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TransitionIn(mDialog, null);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Unloading here frees the ad atlas however the page was closed.
        RemoveMainTexture();
    }

    public void Setup(FAdPlacementEntryBXP adPlacementEntry)
    {
        mAdPlacementEntry = adPlacementEntry;
    }

    protected void Cleanup()
    {
        mAdPlacementEntry = null;
    }


    /// <summary>
    /// Closes without notifying the placement entry, unlike the cancel, back and tap handlers.
    /// </summary>
    public void TurnOff()
    {
        TransitionOut(mDialog, null);
        Cleanup();
    }

    /// <summary>
    /// Replaces any current ad by removing the old sprite and atlas first. If texture is null or
    /// the dialog has not been built, the old ad is still removed but nothing replaces it. The
    /// close button and frame are added again after the ad so they stay above it.
    /// </summary>
    public void SetMainTexture(string textureName, Texture2D texture)
    {
        RemoveMainTexture();

        if (texture != null)
        {
            if (mDialog != null)
            {
                mAdAtlasName = textureName;
                Futile.AtlasManager.LoadAtlasFromTexture(textureName, texture);

                mTextureSize.x = texture.width;
                mTextureSize.y = texture.height;

                mAdSprite = new FSprite(textureName);
                SetAdSpriteConstraints();
                mDialog.AddChild(mAdSprite);

                if (mCancelButton != null)
                {
                    mDialog.AddChild(mCancelButton);
                }

                if (mDialogFrame != null)
                {
                    mDialog.AddChild(mDialogFrame);
                }

                TurnOffSpinner();

                mAdSprite.HandleResize();
            }
        }
    }

    /// <summary>
    /// Does nothing when no ad is loaded, so calling it again after removal has no effect.
    /// </summary>
    public void RemoveMainTexture()
    {
        if (mAdSprite != null)
        {
            if (mDialog != null)
            {
                mDialog.RemoveChild(mAdSprite);
            }
            mAdSprite = null;
        }

        if (mAdAtlasName != null)
        {
            if (mAdAtlasName.Length > 0)
            {
                Futile.AtlasManager.UnloadAtlas(mAdAtlasName);
                mAdAtlasName = null;
            }
        }
    }


    protected void SetAdSpriteConstraints()
    {
        // Constrain the Ad sprite so it fits inside mDialogFrame with a nice border.
        if (mAdSprite == null)
        {
            return; // isn't any texture attached yet
        }
        if (mDialog == null)
        {
            return; // no idea what the size is
        }
        if ((mTextureSize.x <= FUtil.Epsilon) || (mTextureSize.y <= FUtil.Epsilon))
        {
            return; // no valid dimension to talk about
        }

        // Example: with a 594 x 784 dialog, the space is 560 x 750; a 1120 x 1600 texture gives
        // wScale 0.5 and hScale 0.46875, so the image becomes 525 x 750 with borders of 34.5 and
        // 17.
        float desiredW = mDialog.Extents.width - 2 * cBorderSize;
        float desiredH = mDialog.Extents.height - 2 * cBorderSize;

        float wScale = desiredW / mTextureSize.x;
        float hScale = desiredH / mTextureSize.y;

        // take the smaller scale to use... and then we will compute the border as the remainder
        float scale = Mathf.Min(wScale, hScale);
        desiredW = mTextureSize.x * scale;
        desiredH = mTextureSize.y * scale;
        float wBorder = (mDialog.Extents.width - desiredW)/2;
        float hBorder = (mDialog.Extents.height - desiredH)/2;
        // Right and top offsets are negated to pull those edges inward, while left and bottom move
        // inward with positive offsets.
        mAdSprite.AddConstraint(FNode.Sides.Left,   mDialog, FNode.Sides.Left,   wBorder, FNode.ScaleControls.Always);
        mAdSprite.AddConstraint(FNode.Sides.Right,  mDialog, FNode.Sides.Right,  -1 * wBorder, FNode.ScaleControls.Always);
        mAdSprite.AddConstraint(FNode.Sides.Top,    mDialog, FNode.Sides.Top,    -1 * hBorder, FNode.ScaleControls.Always);
        mAdSprite.AddConstraint(FNode.Sides.Bottom, mDialog, FNode.Sides.Bottom, hBorder, FNode.ScaleControls.Always);
    }

    protected void TurnOnSpinner()
    {
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
            // Turns one full rotation every 1.5 seconds at constant speed.
            mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear)));
        }

        mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        mDialog.AddChild(mSpinner);
    }

    protected void TurnOffSpinner()
    {
        if (mSpinner == null)
        {
            return;
        }
        // The spinner is discarded, so the next TurnOnSpinner builds a fresh sprite with its own
        // animation.
        mSpinner.RemoveFromContainer();
        mSpinner = null;
    }

    /// <summary>
    /// Reports a dismiss, plays the click sound and closes.
    /// </summary>
    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        if (mAdPlacementEntry != null)
        {
            mAdPlacementEntry.AdPanelDismiss();
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, null);
        Cleanup();
    }

    /// <summary>
    /// Closes like the close button but without the sound, and returns true.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        if (mAdPlacementEntry != null)
        {
            mAdPlacementEntry.AdPanelDismiss();
        }
        TransitionOut(mDialog, null);
        Cleanup();

        return true;
    }

    /// <summary>
    /// A touch anywhere over the ad area reports a tap instead of a dismiss, then closes the page.
    /// </summary>
    protected void HandleAdClick(FUICollider collider, FTouch touch)
    {
        if (mAdPlacementEntry != null)
        {
            mAdPlacementEntry.AdPanelTap();
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, null);
        Cleanup();
    }
}
