/*
 * Button that flips a checked flag on each enabled touch release and shows either the normal
 * foreground (checked) or a separate unchecked sprite. Touch begin tweens every present layer,
 * both foregrounds included, to the pressed color and scale. Release toggles the flag, refreshes
 * visibility and tweens back; cancel only tweens back. SetToggleVisibility alone decides which
 * foreground is shown and runs after each change to the flag or the unchecked sprite.
 */
using UnityEngine;

public class FUIToggleButton : FUIButton
{
    /* PUBLIC */

    public FUIToggleButton()
        : this(string.Empty)
    {
    }

    public FUIToggleButton(string name)
        : base(name)
    {
        // New buttons start checked, so the normal foreground is shown until the first toggle.
        mChecked = true;
    }

    public bool Checked
    {
        get
        {
            return mChecked;
        }
        set
        {
            mChecked = value;
            // Setting the flag only refreshes which foreground is visible; it plays no tweens and
            // does no release handling.
            SetToggleVisibility();
        }
    }

    /// <summary>
    /// A width or height of zero or less falls back to the label's measured text size. Left and
    /// Right use separate ifs but cannot both match, so one placement block runs at most. A side
    /// other than these four adds no constraints. Offset moves the label along x for Left and
    /// Right, and along y for Top and Bottom.
    /// </summary>
    public void SetText(string text, string font, float pointSize, FNode.Sides side, float offset = 0, float width = -1f, float height = -1f)
    {
        base.SetText(text, font, pointSize, float.MinValue);

        float w = width > 0f ? width : mLabel.TextWidth;
        float h = height > 0f ? height : mLabel.TextHeight;

        if (side == FNode.Sides.Left)
        {
            mLabel.AddSimpleConstraintX(w, this, FNode.Sides.Left, FNode.Sides.Right, offset, FNode.ScaleControls.Unscaled);
            mLabel.AddSimpleConstraintY(h, this, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

            mLabel.JustificationX = FNode.Sides.Right;
        }

        if (side == FNode.Sides.Right)
        {
            mLabel.AddSimpleConstraintX(w, this, FNode.Sides.Right, FNode.Sides.Left, offset, FNode.ScaleControls.Unscaled);
            mLabel.AddSimpleConstraintY(h, this, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

            mLabel.JustificationX = FNode.Sides.Left;
        }
        else if (side == FNode.Sides.Top)
        {
            mLabel.AddSimpleConstraintX(w, this, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
            // Top and Bottom center the label on x and leave JustificationX as it was.
            mLabel.AddSimpleConstraintY(h, this, side, FNode.Sides.Bottom, offset, FNode.ScaleControls.Unscaled);
        }
        else if (side == FNode.Sides.Bottom)
        {
            mLabel.AddSimpleConstraintX(w, this, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
            mLabel.AddSimpleConstraintY(h, this, side, FNode.Sides.Top, offset, FNode.ScaleControls.Unscaled);
        }
    }

    public void SetTextColor(Color col)
    {
        mLabel.Color = col;
    }

    /// <summary>
    /// -1 for size and border means the sprite keeps its own size; the border value goes straight
    /// to FSlicedSprite.
    /// </summary>
    public void SetForegroundUnchecked(string foreground)
    {
        SetForegroundUnchecked(foreground, -1, -1, -1);
    }

    public void SetForegroundUnchecked(string foreground, float size, float borderSize)
    {
        SetForegroundUnchecked(foreground, size, size, borderSize);
    }

    public void SetForegroundUnchecked(string foreground, float size)
    {
        SetForegroundUnchecked(foreground, size, size, -1f);
    }

    /// <summary>
    /// Null or empty names are ignored. The first call builds the sprite and parents it. Later
    /// calls swap its image in place through SetSprite and skip AddChild, so the child is never
    /// added twice. A width or height of zero or less leaves that dimension unchanged.
    /// </summary>
    public void SetForegroundUnchecked(string foreground, float width, float height, float borderSize)
    {
        if (!string.IsNullOrEmpty(foreground))
        {
            bool recreate = true;
            if (mForegroundUnchecked == null)
            {
                mForegroundUnchecked = new FSlicedSprite(foreground, borderSize);
            }
            else
            {
                mForegroundUnchecked.SetSprite(foreground, borderSize);
                recreate = false;
            }

            if (width > 0f)
            {
                mForegroundUnchecked.Width = width;
            }

            if (height > 0f)
            {
                mForegroundUnchecked.Height = height;
            }

            // Starts in the normal foreground color, which TweenToNormal also tweens it back to.
            mForegroundUnchecked.Color = ForegroundColorNormal;

            if (recreate)
            {
                AddChild(mForegroundUnchecked);
            }

            // With no background, the collider takes the unchecked sprite's size, so the touch
            // area matches that sprite.
            if (mBackground == null)
            {
                mCollider.SetSize(mForegroundUnchecked.Width, mForegroundUnchecked.Height);
            }

            // A button that is currently checked hides the new sprite right away.
            SetToggleVisibility();
        }
    }

    /// <summary>
    /// Either foreground may be missing; a missing one is skipped.
    /// </summary>
    public void SetToggleVisibility()
    {
        if (mChecked)
        {
            if (mForeground != null)
            {
                mForeground.Visible = true;
            }

            if (mForegroundUnchecked != null)
            {
                mForegroundUnchecked.Visible = false;
            }
        }
        else
        {
            if (mForeground != null)
            {
                mForeground.Visible = false;
            }

            if (mForegroundUnchecked != null)
            {
                mForegroundUnchecked.Visible = true;
            }
        }
    }

    /// <summary>
    /// Keeps both foregrounds the same size, so toggling does not change the visible size.
    /// </summary>
    public override void SetForegroundSize(float width, float height)
    {
        base.SetForegroundSize(width, height);

        if (mForegroundUnchecked != null)
        {
            mForegroundUnchecked.Width = width;
            mForegroundUnchecked.Height = height;
        }
    }

    /// <summary>
    /// A disabled button hands the touch to CheckHandleDisabled and skips the press tweens. Both
    /// foregrounds are tweened even though one is hidden, so the one revealed on release is in the
    /// same state.
    /// </summary>
    public override void HandleTouchBegin(FUICollider button, FTouch touch)
    {
        if (!mEnabled)
        {
            CheckHandleDisabled(touch);
            return;
        }

        GoTweenConfig backgroundConfig = new GoTweenConfig().colorProp("Color", BackgroundColorPressed);

        // Background
        if (mBackground != null)
        {
            Go.to(mBackground, TweenTime, backgroundConfig);
            Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("Scale", ScalePressed));
        }

        // Background Border
        if (mBackgroundBorder != null)
        {
            Go.to(mBackgroundBorder, TweenTime, backgroundConfig);
            Go.to(mBackgroundBorder, TweenTime, new GoTweenConfig().floatProp("Scale", ScalePressed));
        }

        GoTweenConfig foregroundConfig = new GoTweenConfig().colorProp("Color", ForegroundColorPressed);
        // Foreground
        if (mForeground != null)
        {
            Go.to(mForeground, TweenTime, foregroundConfig);
            Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("Scale", ScalePressed));
        }
        if (mForegroundUnchecked != null)
        {
            Go.to(mForegroundUnchecked, TweenTime, foregroundConfig);
            Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("Scale", ScalePressed));
        }

        CheckHandleTap(touch);
    }

    public override void HandleTouchRelease(FUICollider button, FTouch touch)
    {
        if (!mEnabled)
        {
            return;
        }

        // The flag flips only on an enabled release, never on begin or cancel, so a cancelled
        // touch leaves the state unchanged.
        mChecked = !mChecked;
        SetToggleVisibility();
        TweenToNormal();
		
        CheckHandleRelease(touch);
    }

    /// <summary>
    /// Restores the normal look without toggling.
    /// </summary>
    public override void HandleTouchCancel(FUICollider button, FTouch touch)
    {
        if (!mEnabled)
        {
            return;
        }

        TweenToNormal();

        CheckHandleCancel(touch);
    }

    /* PROTECTED */

    protected FSlicedSprite mForegroundUnchecked;
    /// <summary>
    /// Toggle state, read by SetToggleVisibility and exposed through Checked.
    /// </summary>
    protected bool mChecked;

    /// <summary>
    /// Each target's running tweens are killed first. Otherwise a press tween still in flight would
    /// keep driving color or scale against the return tween.
    /// </summary>
    protected override void TweenToNormal()
    {
        GoTweenConfig backgroundConfig = new GoTweenConfig().colorProp("Color", BackgroundColorNormal);

        if (mBackground != null)
        {
            Go.killAllTweensWithTarget(mBackground);
            Go.to(mBackground, TweenTime, backgroundConfig);
            Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("Scale", ScaleNormal));
        }

        if (mBackgroundBorder != null)
        {
            Go.killAllTweensWithTarget(mBackgroundBorder);
            Go.to(mBackgroundBorder, TweenTime, backgroundConfig);
            Go.to(mBackgroundBorder, TweenTime, new GoTweenConfig().floatProp("Scale", ScaleNormal));
        }

        GoTweenConfig secondGroundConfig = new GoTweenConfig().colorProp("Color", ForegroundColorNormal);
        if (mForeground != null)
        {
            Go.killAllTweensWithTarget(mForeground);
            Go.to(mForeground, TweenTime, secondGroundConfig);
            Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("Scale", ScaleNormal));
        }

        if (mForegroundUnchecked != null)
        {
            Go.killAllTweensWithTarget(mForegroundUnchecked);
            Go.to(mForegroundUnchecked, TweenTime, secondGroundConfig);
            Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("Scale", ScaleNormal));
        }
    }
}
