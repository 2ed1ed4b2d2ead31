/*
 * Draws a horizontal bar from three sliced sprites: a background, an optional trailing midground
 * and a foreground. The two fill sprites are anchored at their left edge, so setting ScaleX to the
 * clamped percentage shows how full the bar is. SetData must run first to create the sprites and
 * constraints; until then SetPercentage only stores the value. Each percentage change kills any
 * running tweens on the fill sprites, snaps one layer and animates the other through GoKit. A drop
 * leaves the midground trailing behind, and a rise lets the foreground grow over the
 * already-snapped midground. Fill colors come from sorted threshold lists, with a default color
 * per layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class FUIProgressBar : FNode
{
    /// <summary>
    /// Tween timings in seconds shared by every bar: the foreground color fade on a drop, the
    /// foreground fill on a rise, and the wait and then the length of the midground catching up
    /// after a drop.
    /// </summary>
    public static float cForegroundAnimationLengthDown = 0.2f;
    public static float cForegroundAnimationLengthUp = 0.4f;
    public static float cMidgroundAnimationDelay = 0.8f;
    public static float cMidgroundAnimationLength = 0.1f;

    protected FSlicedSprite mBackground;
    protected FSlicedSprite mMidground;
    protected FSlicedSprite mForeground;

    protected Vector2 mBackgroundSize = new Vector2(0.0f, 0.0f);
    protected Vector2 mForegroundSize = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Fill fraction in [0, 1]; it starts full and changes only through SetPercentage, which clamps
    /// it.
    /// </summary>
    protected float mPercentage = 1.0f;

    /// <summary>
    /// The Add methods keep these lists in ascending Percentage order, and GetMidgroundColor and
    /// GetForegroundColor depend on that order.
    /// </summary>
    protected List<FUIProgressBarPoint> mMidgroundPoints = new List<FUIProgressBarPoint>();
    protected List<FUIProgressBarPoint> mForegroundPoints = new List<FUIProgressBarPoint>();

    /// <summary>
    /// Colors used when a value lies above every threshold, or when the list is empty.
    /// </summary>
    protected Color mDefaultMidgroundColor = Color.white;
    protected Color mDefaultForegroundColor = Color.white;

    public FUIProgressBar(string name = "") : base(name)
    {

    }

    public float Percentage
    {
        get { return mPercentage; }
        // Assigning animates the change; call SetPercentage directly to force it or to skip the
        // tweens.
        set { SetPercentage(value, false, false); }
    }

    public Color DefaultMidgroundColor
    {
        get { return mDefaultMidgroundColor; }
        set { mDefaultMidgroundColor = value; }
    }

    public Color DefaultForegroundColor
    {
        get { return mDefaultForegroundColor; }
        set { mDefaultForegroundColor = value; }
    }

    public void AddMidgroundPoint(float percentage, Color color)
    {
        // Insert sorted
        for( int i = 0; i < mMidgroundPoints.Count; ++i )
        {
            // The strict comparison puts a new point after existing points with the same
            // percentage, so the earlier duplicate is the one returned by GetMidgroundColor.
            if( mMidgroundPoints[i].Percentage > percentage )
            {
                mMidgroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }
        mMidgroundPoints.Add(new FUIProgressBarPoint(percentage, color));
    }

    public void ClearMidgroundPoints()
    {
        mMidgroundPoints.Clear();
    }

    /// <summary>
    /// Returns the color of the first point whose percentage is at or above the value. With points
    /// 0.25 red and 0.5 yellow, 0.2 gives red, 0.3 falls in (0.25, 0.5] and gives yellow, and 0.7
    /// is above all points and gives the default.
    /// </summary>
    public Color GetMidgroundColor(float percentage)
    {
        for( int i = 0; i < mMidgroundPoints.Count; ++i )
        {
            if( i == 0 )
            {
                if( percentage <= mMidgroundPoints[i].Percentage )
                {
                    return mMidgroundPoints[i].Color;
                }
            }
            else if( percentage > mMidgroundPoints[i - 1].Percentage && percentage <= mMidgroundPoints[i].Percentage )
            {
                return mMidgroundPoints[i].Color;
            }
        }
        return DefaultMidgroundColor;
    }

    public void AddForegroundPoint(float percentage, Color color)
    {
        // Insert sorted
        for (int i = 0; i < mForegroundPoints.Count; ++i)
        {
            if (mForegroundPoints[i].Percentage > percentage)
            {
                mForegroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }
        mForegroundPoints.Add(new FUIProgressBarPoint(percentage, color));
    }

    public void ClearForegroundPoints()
    {
        mForegroundPoints.Clear();
    }

    /// <summary>
    /// Same lookup as GetMidgroundColor over the foreground points; the first point also covers
    /// every value below it, including negatives.
    /// </summary>
    public Color GetForegroundColor(float percentage)
    {
        for( int i = 0; i < mForegroundPoints.Count; ++i )
        {
            if( i == 0 )
            {
                if( percentage <= mForegroundPoints[i].Percentage )
                {
                    return mForegroundPoints[i].Color;
                }
            }
            else if( percentage > mForegroundPoints[i - 1].Percentage && percentage <= mForegroundPoints[i].Percentage )
            {
                return mForegroundPoints[i].Color;
            }
        }
        return DefaultForegroundColor;
    }

    /// <summary>
    /// Creates the three sprites on the first call and only swaps their sprite names on later
    /// calls. It then records the sizes, adds width and height constraints from the background size
    /// and lays the node out.
    /// </summary>
    public void SetData(string background, Vector2 backgroundSize, string midground, Vector2 midgroundSize, string foreground, Vector2 foregroundSize)
    {
        if( mBackground == null )
        {
            mBackground = new FSlicedSprite(background);
            AddChild(mBackground);
        }
        else
        {
            mBackground.SetSprite(background);
        }
        mBackground.SetSize(backgroundSize);
        mBackgroundSize = backgroundSize;

        if( mMidground == null )
        {
            mMidground = new FSlicedSprite(midground);
            // A left anchor plus an offset of half the width puts the sprite's left edge at the
            // bar's left edge, so ScaleX shrinks it toward the left.
            mMidground.AnchorX = 0.0f;
            mMidground.Position = new Vector2(-midgroundSize.x / 2, 0);
            // Initial tint only; SetPercentage replaces it with the color from the midground
            // lookup.
            mMidground.Color = Color.yellow;
            AddChild(mMidground);
        }
        else
        {
            mMidground.SetSprite(midground);
        }
        // The midground takes foregroundSize here; midgroundSize is used only for its offset when
        // it is created.
        mMidground.SetSize(foregroundSize);

        if( mForeground == null )
        {
            mForeground = new FSlicedSprite(foreground);
            mForeground.AnchorX = 0.0f;
            mForeground.Position = new Vector2(-foregroundSize.x / 2, 0);
            AddChild(mForeground);
        }
        else
        {
            mForeground.SetSprite(foreground);
        }
        mForeground.SetSize(foregroundSize);
        mForegroundSize = foregroundSize;

        AddSimpleConstraintX(backgroundSize.x, null, Sides.WIDTH, Sides.WIDTH, 0, ScaleControls.SCALE_BOTH);
        AddSimpleConstraintY(backgroundSize.y, null, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        HandleResize();
    }

    /// <summary>
    /// Two-layer variant: no midground is made, so every midground step in SetPercentage is skipped
    /// and a drop shows at once, apart from the color fade.
    /// </summary>
    public void SetData(string background, Vector2 backgroundSize, string foreground, Vector2 foregroundSize)
    {
        if( mBackground == null )
        {
            mBackground = new FSlicedSprite(background);
            AddChild(mBackground);
        }
        else
        {
            mBackground.SetSprite(background);
        }
        mBackground.SetSize(backgroundSize);
        mBackgroundSize = backgroundSize;

        if (mForeground == null)
        {
            mForeground = new FSlicedSprite(foreground);
            mForeground.AnchorX = 0.0f;
            mForeground.Position = new Vector2(-foregroundSize.x / 2, 0);
            AddChild(mForeground);
        }
        else
        {
            mForeground.SetSprite(foreground);
        }
        mForeground.SetSize(foregroundSize);
        mForegroundSize = foregroundSize;

        AddSimpleConstraintX(backgroundSize.x, null, Sides.WIDTH, Sides.WIDTH, 0, ScaleControls.SCALE_BOTH);
        AddSimpleConstraintY(backgroundSize.y, null, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        HandleResize();
    }

    /// <summary>
    /// Does nothing until SetData has created the sprite.
    /// </summary>
    public void SetForeground(string foreground)
    {
        if( this.mForeground != null )
        {
            this.mForeground.SetSprite(foreground);
        }
    }

    public void SetMidground(string midground)
    {
        if( this.mMidground != null )
        {
            this.mMidground.SetSprite(midground);
        }
    }

    public override void HandleResize()
    {
        // When the constraints resolve to extents, the node is recentred on them before its
        // children lay out.
        if (HasConstraints() && CalculateExtents())
        {
            Position = mExtents.center;
        }

        for (int i = 0; i < mChildNodes.Count; ++i)
        {
            mChildNodes[i].HandleResize();
        }
    }

    public void SetPercentage(float v, bool force = false, bool skipTween = false)
    {
        // Changes smaller than float.Epsilon are ignored unless force is set, so repeating the
        // same value does not restart the tweens.
        if (!force && Mathf.Abs(mPercentage - v) < float.Epsilon)
        {
            return;
        }

        // True for a drop, and also for an equal value that got past the check through force.
        bool wetter = true;
        if (mPercentage < v)
        {
            wetter = false;
        }

        mPercentage = v;
        if (mPercentage < 0.0f)
        {
            mPercentage = 0.0f;
        }
        else if (mPercentage > 1.0f)
        {
            mPercentage = 1.0f;
        }

        // Colors are looked up with v before clamping, while the sprites use the clamped
        // mPercentage.
        Color midgroundColor = GetMidgroundColor(v);
        Color foregroundColor = GetForegroundColor(v);

        if( mMidground != null )
        {
            // Killing the running tweens first keeps an earlier animation from overwriting the new
            // scale or color.
            Go.killAllAbstractTweensWithTarget(mMidground);
        }
        if (mForeground != null)
        {
            Go.killAllAbstractTweensWithTarget(mForeground);
        }

        if( wetter )
        {
            if (mForeground != null)
            {
                // On a drop the foreground snaps to the new fill at once, exposing the midground
                // behind it.
                mForeground.ScaleX = mPercentage;
            }
            if (skipTween)
            {
                if( mMidground != null )
                {
                    mMidground.ScaleX = mPercentage;
                    mMidground.Color = midgroundColor;
                }
                if (mForeground != null)
                {
                    mForeground.Color = foregroundColor;
                }
            }
            else
            {
                if (mMidground != null)
                {
                    GoTween m = new GoTween(
                        mMidground,
                        cMidgroundAnimationLength,
                        new GoTweenConfig()
                            .floatProp("ScaleX", mPercentage)
                            .colorProp("Color", midgroundColor)
                    );
                    // The midground waits cMidgroundAnimationDelay, then shrinks and recolors over
                    // cMidgroundAnimationLength: with the defaults, 0.8 s of visible trailing
                    // fill, then 0.1 s to catch up.
                    GoTweenChain c = new GoTweenChain();
                    c.appendDelay(cMidgroundAnimationDelay).append(m);
                    c.play();
                }
                if (mForeground != null)
                {
                    GoTween f = new GoTween(
                        mForeground,
                        cForegroundAnimationLengthDown,
                        new GoTweenConfig()
                            .colorProp("Color", foregroundColor)
                    );
                    Go.addTween(f);
                    f.play();
                }
            }
        }
        else
        {
            if( mMidground != null )
            {
                // On a rise the midground jumps to the new fill immediately, and the foreground
                // then grows up to it.
                mMidground.ScaleX = mPercentage;
            }
            if (skipTween)
            {
                if( mMidground != null )
                {
                    mMidground.Color = midgroundColor;
                }
                if (mForeground != null)
                {
                    mForeground.ScaleX = mPercentage;
                    mForeground.Color = foregroundColor;
                }
            }
            else
            {
                if (mMidground != null)
                {
                    mMidground.Color = midgroundColor;
                }
                if (mForeground != null)
                {
                    // Foreground fill and color animate together over
                    // cForegroundAnimationLengthUp.
                    GoTween f = new GoTween(
                        mForeground,
                        cForegroundAnimationLengthUp,
                        new GoTweenConfig()
                            .colorProp("Color", foregroundColor)
                            .floatProp("ScaleX", mPercentage)
                    );
                    Go.addTween(f);
                    f.play();
                }
            }
        }
    }
}
