/*
 * A tappable GUI node that layers an optional sliced background, a main visual (a sprite or a node
 * from a visual definition), up to two foreground sprites and a text label with its own backing
 * block. An optional collider child forwards press, release and cancel signals, which tween scale
 * and colour and then raise the public events. HandleResize recomputes the node's extents and then
 * re-applies the visual, collider and text layout from the sizes and anchors stored by the
 * setters, so those setters should run before a resize. It can also fly the node along a vertical
 * parabola, but only if UpdateParabolicMotion is called every frame.
 */
using UnityEngine;
using System;


public class FUIVisualText : FNode
{
	/// <summary>
	/// Passed to the collider as its ReleaseActivationDistance when AddCollider creates it.
	/// </summary>
	public const  float          cDefaultReleaseActivationDistance = 40.0f;
	
	/// <summary>
	/// JustifyText multiplies the measured text width and height by these two scales to size the
	/// text background.
	/// </summary>
	public const  float          cTextBackgroundWidthScale         = 0.85f;
	public const  float          cTextBackgroundHeightScale        = 0.6f;
	
	protected FNode   mVisual        = null;
	protected FUICollider   mCollider = null;
	protected FSlicedSprite mBackground = null;
	/// <summary>
	/// A negative component means "not set", so HandleResize gives the visual the node's full
	/// extents instead of a fraction of them.
	/// </summary>
	protected Vector2 mRelativeVisualSize = new Vector2(-1,-1);
	/// <summary>
	/// Scales the width and height handed to SetVisualSize when sizing the background, which stays
	/// centred on the node.
	/// </summary>
	protected Vector2 mRelativeBackgroundSize = new Vector2(1.0f,1.0f);
	
	protected FSprite mForegroundSprite = null;
	
	protected FSprite mForegroundSprite2 = null;
	
	protected FLabel mText = null;
	protected FSlicedSprite mTextBackground = null;
	/// <summary>
	/// These six text layout fields are saved by JustifyText so that HandleResize can lay the text
	/// out again with the same arguments.
	/// </summary>
	protected Sides mTextXContainerSide = Sides.Center;
	protected Sides mTextYContainerSide = Sides.Middle;
	protected Sides mTextXSide = Sides.Center;
	protected Sides mTextYSide = Sides.Middle;
	protected Vector2 mTextSize = new Vector2(1,1);
	protected Vector2 mTextOffset = Vector2.zero;
	/// <summary>
	/// These are saved by SetTextBackground so JustifyText can resize the text block later and
	/// still keep its anchors, offsets and border.
	/// </summary>
	protected Sides mTextBackgroundXSide;
	protected Sides mTextBackgroundYSide;
	protected float mTextBackgroundXOffset = 0;
	protected float mTextBackgroundYOffset = 0;
	protected float mTextBackgroundBorder = 0;

	
	/// <summary>
	/// Parabolic flight state: StartParabolicMotion fills these fields and UpdateParabolicMotion
	/// reads them each frame until mTime reaches mFlightTime.
	/// </summary>
	protected Vector2 mInitialPosition = Vector2.zero;
	protected Vector2 mInitialVelocity = Vector2.zero;
	protected Vector2 mFinalPosition = Vector2.zero;
	protected float mMaxHeight = 0;
	protected float mFlightTime = 0;
	protected float mTime = 0;
	protected float mGravity = 0;
	protected bool  mMoving = false;
	
	
	
	/// <summary>
	/// Raised by the touch handlers below; HandleDisabled fires in place of HandleTap when a press
	/// arrives while Enabled is false.
	/// </summary>
	public event Action<FUIVisualText, FTouch> HandleTap;
	public event Action<FUIVisualText, FTouch> HandleDisabled;
	public event Action<FUIVisualText, FTouch> HandleRelease;
	public event Action<FUIVisualText, FTouch> HandleCancel;
	
	/// <summary>
	/// ColliderScalar is not set here and stays 0 until AddCollider sets it to 1.
	/// </summary>
	public FUIVisualText (string name = "") : base(name)
	{
		this.Enabled = true;
		this.ColorNormal = Color.white;
		this.ColorPressed = new Color(0.8f, 0.8f, 0.8f);
		this.ColorDisabled = new Color(0.4f, 0.4f, 0.4f);
		this.ScaleNormal = 1.0f;
		this.ScalePressed = 0.95f;
		this.TweenTime = 0.05f;
		this.Data = 0;
	}
	
	public bool Enabled
	{
		get;
		set;
	}
	
	
	
	public Color ColorNormal
	{
		get; 
		set;
	}
	
	public Color ColorPressed
	{
		get;
		set;
	}
	
	public Color ColorDisabled
	{
		get;
		set;
	}
	
	public float ScaleNormal
	{
		get;
		set;
	}
	
	public float ScalePressed
	{
		get;
		set;
	}
	
	public float TweenTime
	{
		get;
		set;
	}
	
	public int Data
	{
		get;
		set;
	}
	
	public float ColliderScalar
	{
		get;
		set;
	}
	
	/// <summary>
	/// Calling this again does nothing once a collider exists. It resets ColliderScalar to 1, so
	/// any custom scalar must be set after this call.
	/// </summary>
	public void AddCollider ()
	{
		if (mCollider != null)
		{
			return;
		}
		
		mCollider = new FUICollider(this.Name, false);
		mCollider.SignalPress += HandleTouchBegin;
		mCollider.SignalRelease += HandleTouchRelease;
		mCollider.SignalCancel += HandleTouchCancel;
		mCollider.ReleaseActivationDistance = cDefaultReleaseActivationDistance;
		
		this.AddChild(mCollider);
		
		this.ColliderScalar = 1;
	}
	
	/// <summary>
	/// Centres the node on its parent. The collider gets the same size multiplied by ColliderScalar
	/// but no offset, so it is centred on this node.
	/// </summary>
	public void AddConstraints (float xSize, float ySize, float xOffset = 0, float yOffset = 0)
	{
		this.AddSimpleConstraintX(xSize, null, Sides.Center, Sides.Center, xOffset);
		this.AddSimpleConstraintY(ySize, null, Sides.Middle, Sides.Middle, yOffset);

		if (mCollider != null)
		{		
			mCollider.AddSimpleConstraintX(xSize*ColliderScalar, null, Sides.Center, Sides.Center);
			mCollider.AddSimpleConstraintY(ySize*ColliderScalar, null, Sides.Middle, Sides.Middle);
		}
	}
	
	
	public void SetBackground (string sprite)
	{
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite(sprite);
			this.AddChild(mBackground);
		}
		else
		{
			mBackground.SetSprite(sprite);
		}	
	}	
	
	public void SetBackgroundSizeRelative (Vector2 r)
	{
		mRelativeBackgroundSize = r;
	}
	
	
	public void SetSpriteResource (int resourceID, bool stroked = false)
	{
		FResourceType type = FApp.ResourceManager.GetType(resourceID);
		
		if (type != null)
		{
			if (stroked)
			{
				SetVisualAsSprite(type.StrokedIcon);
			}
			else
			{
				SetVisualAsSprite(type.Icon);
			}
		}
	}
	
	/// <summary>
	/// If the current visual is already a sprite, only its image is swapped and the node is kept.
	/// Any other visual is released and replaced by a new sprite.
	/// </summary>
	public void SetVisualAsSprite (string spriteName)
	{
		bool v = false;
		
		if (mVisual != null)
		{
			v = true;
			
			FSprite spr = mVisual as FSprite;
			if (spr != null)
			{
				spr.SetSprite(spriteName);
				return;
			}
		}
		
		FVisualDefinition.ReleaseNode(mVisual);
		mVisual = null;
	
		if (this.Name.Valid())
		{
			mVisual = new FSprite(this.Name + "Sprite", spriteName);	
		}
		else
		{
			mVisual = new FSprite(spriteName);
		}
		
		this.AddChild(mVisual);
		
		// When an earlier visual was replaced, the new one is moved to the bottom first and the
		// background after it, so the background is moved last.
		if (v)
		{
			mVisual.MoveToBottom();
			if (mBackground != null)
			{
				mBackground.MoveToBottom();
			}
		}		
	}

	
	
	
	/// <summary>
	/// A null definition leaves the current visual in place. A definition that fails to allocate
	/// leaves the node with no visual, because the old one has already been released.
	/// </summary>
	public void SetVisual (FVisualDefinition visualDef, float animSpeed = 0)
	{	
		if (visualDef == null)
		{
			return;
		}
		
		
		bool v = false;
		if (mVisual != null)
		{
			FVisualDefinition.ReleaseNode(mVisual);
			mVisual = null;
			v = true;
		}
		
		mVisual = visualDef.AllocateNode();
		
		if (mVisual == null)
		{
			return;
		}
		
		if (this.Name.Valid())
		{
			mVisual.Name = this.Name + "Visual";
		}
		
		this.AddChild(mVisual);
		mVisual.SetAnimSpeed(animSpeed, true);
		
		if (v)
		{
			mVisual.MoveToBottom();
			if (mBackground != null)
			{
				mBackground.MoveToBottom();
			}
		}
	}
	
	
	/// <summary>
	/// Reads mExtents at call time, so the result depends on the last resize. For example, extents
	/// of 200x100 with r = (0.5, 0.8) give a 100x80 visual.
	/// </summary>
	public void SetVisualSizeRelative (Vector2 r)
	{
		mRelativeVisualSize = r;
		SetVisualSize(mExtents.width*mRelativeVisualSize.x, mExtents.height*mRelativeVisualSize.y);
	}
	
	/// <summary>
	/// The background is centred and scaled by mRelativeBackgroundSize. The visual keeps the given
	/// size but is left-aligned horizontally. The collider is scaled by ColliderScalar.
	/// </summary>
	public void SetVisualSize (float width, float height)
	{
		if (mBackground != null)
		{
			mBackground.AddSimpleConstraintX(width*mRelativeBackgroundSize.x, null, Sides.Center, Sides.Center, 0);
			mBackground.AddSimpleConstraintY(height*mRelativeBackgroundSize.y, null, Sides.Middle, Sides.Middle, 0);	
			mBackground.HandleResize();
		}

		if (mVisual != null)
		{
			mVisual.AddSimpleConstraintX(width, null, Sides.Left, Sides.Left);
			mVisual.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);
			mVisual.HandleResize();
		}
		
		if (mCollider != null)
		{
			mCollider.AddSimpleConstraintX(width*ColliderScalar, null, Sides.Center, Sides.Center);
			mCollider.AddSimpleConstraintY(height*ColliderScalar, null, Sides.Middle, Sides.Middle);	
			mCollider.HandleResize();	
		}
	}
	
	
	
	
	
	
	public void SetForegroundSprite (string spriteName)
	{
		if (mForegroundSprite == null)
		{
			if (this.Name.Valid())
			{
				mForegroundSprite = new FSprite(this.Name + "Foreground", spriteName);	
			}
			else
			{
				mForegroundSprite = new FSprite(spriteName);
			}
		
			this.AddChild(mForegroundSprite);	
		}
		else
		{
			mForegroundSprite.SetSprite(spriteName);
		}
	}
	
	public void SetForegroundSpriteSize (float width, 
											   float height, 
											   Sides parentXAnchor, 
											   Sides xAnchor, 
											   Sides parentYAnchor, 
											   Sides yAnchor,
											   Vector2 offset)
	{
		if (mForegroundSprite != null)
		{
			mForegroundSprite.AddSimpleConstraintX(width, null, parentXAnchor, xAnchor, offset.x);
			mForegroundSprite.AddSimpleConstraintY(height, null, parentYAnchor, yAnchor, offset.y);
			mForegroundSprite.HandleResize();
		}
	}
	
	
	/// <summary>
	/// The sprite stays in its field while detached, so passing true later re-adds the same node.
	/// </summary>
	public void EnableForegroundSprite (bool v)
	{
		if (mForegroundSprite == null)
		{
			return;
		}
		
		if (v)
		{
			this.AddChild(mForegroundSprite);	
		}
		else
		{
			this.RemoveChild(mForegroundSprite);
		}
	}
	
	//Same thing but with foreground 2
	public void SetForegroundSprite2 (string spriteName)
	{
		if (mForegroundSprite2 == null)
		{
			if (this.Name.Valid())
			{
				mForegroundSprite2 = new FSprite(this.Name + "Foreground2", spriteName);	
			}
			else
			{
				mForegroundSprite2 = new FSprite(spriteName);
			}
		
			this.AddChild(mForegroundSprite2);	
		}
		else
		{
			mForegroundSprite2.SetSprite(spriteName);
		}
	}
	
	public void SetForegroundSprite2Size (Vector2 size,
											   Sides parentXAnchor, 
											   Sides xAnchor, 
											   Sides parentYAnchor, 
											   Sides yAnchor,
											   Vector2 offset)
	{
		if (mForegroundSprite2 != null)
		{
			mForegroundSprite2.AddSimpleConstraintX(size.x, null, parentXAnchor, xAnchor, offset.x);
			mForegroundSprite2.AddSimpleConstraintY(size.y, null, parentYAnchor, yAnchor, offset.y);
			mForegroundSprite2.HandleResize();
		}
	}
	
	
	public void EnableForegroundSprite2 (bool v)
	{
		if (mForegroundSprite2 == null)
		{
			return;
		}
		
		if (v)
		{
			this.AddChild(mForegroundSprite2);	
		}
		else
		{
			this.RemoveChild(mForegroundSprite2);
		}
	}
	//end foreground2
	
	public void SetTextBackground (float width, float height, float border, Sides jx, Sides jy, float xOffset, float yOffset)
	{
		if (mTextBackground == null)
		{
			if (this.Name.Valid())
			{
				mTextBackground = new FSlicedSprite(this.Name + "TextBackground", "WhiteBlock.png");
			}
			else
			{
				mTextBackground = new FSlicedSprite("WhiteBlock.png");
			}
			
			this.AddChild(mTextBackground);
		}
		
		mTextBackground.AddSimpleConstraintX(width + border, null, jx, jx, xOffset);
		mTextBackground.AddSimpleConstraintY(height + border, null, jy, jy, yOffset);
		
		mTextBackgroundXSide = jx;
		mTextBackgroundYSide = jy;
		mTextBackgroundXOffset = xOffset;
		mTextBackgroundYOffset = yOffset;
		mTextBackgroundBorder = border;
	}
	
	
	/// <summary>
	/// Does nothing until the three-argument overload has created the label.
	/// </summary>
	public void SetText (string text)
	{
		if (mText != null)
		{
			mText.Text = text;
		}
	}
	
	/// <summary>
	/// The font is used only when the label is first created; an invalid font name falls back to
	/// the default body font. Later calls change only text and point size.
	/// </summary>
	public void SetText (string text, string fontName, float pointSize)
	{
		if (mText == null)
		{
			string name = string.Empty;
			if (this.Name.Valid())
			{
				name = this.Name + "Text";
			}
			
			if (!fontName.Valid())
			{
				mText = new FLabel(name, FHUD.DefaultBodyFont, text);
			}
			else
			{
				mText = new FLabel(name, fontName,text);
			}
			
			this.AddChild(mText);
		}

		mText.Text = text;
		mText.PointSize = pointSize;
	}
	
	public void SetTextColor (Color textColor)
	{
		if (mText != null)
		{
			mText.Color = textColor;
		}
	}
	
	public void SetTextShrinkToFit (bool v, float pointSize)
	{
		if (mText != null)
		{
			mText.ShrinkToFitContainer(v, pointSize, 14 );
		}	
	}
	
	/// <summary>
	/// Rebuilds the label's quads so any shrink-to-fit applies now, then returns the resulting
	/// point size, or 0 when there is no label.
	/// </summary>
	public float UpdateTextShrinkToFit ()
	{
		if (mText == null)
		{
			return 0;
		}
		
		mText.CreateTextQuads(0);
		return mText.PointSize;
	}
	
	public void SetTextPointSize (float p)
	{
		if (mText != null)
		{
			mText.PointSize = p;
		}
	}
	
	public void JustifyText (float xSize, float ySize, 
						     Sides containerXAnchor, Sides xAnchor, float xOffset, 
						     Sides containerYAnchor, Sides yAnchor, float yOffset)
	{
		if (mText == null)
		{
			return;
		}
		
		mTextXContainerSide = containerXAnchor;
		mTextYContainerSide = containerYAnchor;
		mTextXSide = xAnchor;
		mTextYSide = yAnchor;
		mTextSize = new Vector2(xSize,ySize);
		mTextOffset = new Vector2(xOffset, yOffset);

		
		// The label is constrained relative to mTextBackground, which is null until
		// SetTextBackground has been called.
		mText.AddSimpleConstraintX(xSize, mTextBackground, containerXAnchor, xAnchor, xOffset);
		mText.AddSimpleConstraintY(ySize, mTextBackground, containerYAnchor, yAnchor, yOffset);
		 
		mText.Justify(xAnchor, yAnchor);
		mText.HandleResize();
		
		// The backing block follows the measured text. For example, text 200 wide and 50 tall with
		// border 10 gives a block of 170+10 by 30+10.
		if (mTextBackground != null)
		{	
			SetTextBackground(mText.TextWidth * cTextBackgroundWidthScale, 
							  mText.TextHeight * cTextBackgroundHeightScale, 
							  mTextBackgroundBorder, 
							  mTextBackgroundXSide, mTextBackgroundYSide, 
							  mTextBackgroundXOffset, mTextBackgroundYOffset);
		}
	}
	
	public override void HandleResize ()
	{
		// Layout is re-applied only when the node has constraints and CalculateExtents succeeds;
		// child nodes are resized either way.
		if (HasConstraints() && CalculateExtents())
		{
			this.Position = mExtents.center;
			
			// Both components must be positive, otherwise the visual gets the full extents.
			if (mRelativeVisualSize.x > 0 && mRelativeVisualSize.y > 0)
			{
				SetVisualSize(mExtents.width*mRelativeVisualSize.x, mExtents.height*mRelativeVisualSize.y);
			}
			else
			{
				SetVisualSize(mExtents.width, mExtents.height);
			}
			
			if (mText != null)
			{
				JustifyText(mTextSize.x, mTextSize.y, 
						    mTextXContainerSide, mTextXSide, mTextOffset.x,
						    mTextYContainerSide, mTextYSide, mTextOffset.y);	
			}
		}
		
		for (int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].HandleResize();
		}
	}
	
	
	
	/// <summary>
	/// Horizontal speed is constant. Vertical speed and gravity are solved so the node peaks at
	/// maxHeight and lands on endPosition.y at flightTime. For example, start y 0, end y 0, height
	/// 10 and time 2 give vy 20 and gravity 20, so y is 10 at t=1 and 0 at t=2.
	/// </summary>
	public void StartParabolicMotion (Vector2 startPosition, Vector2 endPosition, float maxHeight, float flightTime)
	{
		mInitialPosition = startPosition;
		mFinalPosition = endPosition;
		mMaxHeight = maxHeight;
		mFlightTime = flightTime;
		
		// maxHeight is raised to at least both endpoint heights, so the product under the square
		// root, (H-yEnd)(H-yStart), is never negative.
		if (mMaxHeight < mFinalPosition.y)
		{
			mMaxHeight = mFinalPosition.y;
		}
		
		if (mMaxHeight < mInitialPosition.y)
		{
			mMaxHeight = mInitialPosition.y;
		}
		
		
		if (mFlightTime > 0.001f)
		{
			float x = (mFinalPosition.x - mInitialPosition.x)/mFlightTime;
			float y = -2*(	-Mathf.Sqrt(-mFlightTime*mFlightTime*(mMaxHeight-mFinalPosition.y)*(mInitialPosition.y-mMaxHeight)) +
							mInitialPosition.y*mFlightTime -
							mFlightTime*mMaxHeight) / (mFlightTime*mFlightTime);	
			
			mInitialVelocity = new Vector2(x, y);
			
			float d = mMaxHeight - mInitialPosition.y;
			// When the start is already at the peak, the vertical speed comes out as 0 and gravity
			// alone drops the node. For example, start y 10, end y 0 and time 2 give gravity 5.
			if (d > 0.001f)
			{
				mGravity = (0.5f*(y*y))/d;
			}
			else
			{
				mGravity = (2*(mInitialPosition.y-mFinalPosition.y))/(mFlightTime*mFlightTime);
			}
		}
		else
		{
			mInitialPosition = Vector2.zero;
			this.Position = mFinalPosition;
		}
		
		this.Position = mInitialPosition;
		mTime = 0;
		mMoving = true;
	}
	
	/// <summary>
	/// Returns true once the flight has finished or when no flight is running. On the frame where
	/// mTime reaches mFlightTime it snaps the node to the exact end position, so the last position
	/// is not an overshot point on the curve.
	/// </summary>
	public bool UpdateParabolicMotion ()
	{
		if (mMoving == false)
		{
			return true;
		}
		
		float dt = Time.deltaTime;
		mTime += dt;
		
		if (mTime >= mFlightTime)
		{
			this.Position = mFinalPosition;
			mMoving = false;
			return true;
		}
		
		float x = mInitialPosition.x + mTime*mInitialVelocity.x;
		float y = mInitialPosition.y + mTime*mInitialVelocity.y - 0.5f*mGravity*mTime*mTime; 
		Vector2 pos = new Vector2(x, y);

		this.Position = pos;
		
		return false;
	}
	
	
	// Events
	public void CheckHandleTap (FTouch touch)
	{
		if (HandleTap != null)
		{
			HandleTap(this, touch);
		}
	}
	
	public void CheckHandleDisabled (FTouch touch)
	{
		if (HandleDisabled != null)
		{
			HandleDisabled(this, touch);
		}
	} 
	
	public void CheckHandleRelease (FTouch touch)
	{
		if (HandleRelease != null)
		{
			HandleRelease(this, touch);
		}
	}
	
	public void CheckHandleCancel (FTouch touch)
	{
		if (HandleCancel != null)
		{
			HandleCancel(this, touch);
		}
	}
	
    /// <summary>
    /// Disabled nodes raise HandleDisabled and skip the pressed tween. Enabled nodes shrink and
    /// tint first, then raise HandleTap.
    /// </summary>
    public virtual void HandleTouchBegin (FUICollider button, FTouch touch)
	{
		if (Enabled == false)
		{
			CheckHandleDisabled(touch);
			return;
		}
		
		TweenToPressed();
		
		CheckHandleTap(touch);
	}
	
    /// <summary>
    /// While disabled, releases are ignored entirely: no tween back to normal and no event.
    /// </summary>
    public virtual void HandleTouchRelease (FUICollider button, FTouch touch)
	{
		if (Enabled == false)
		{
			return;
		}

		TweenToNormal();
		
		CheckHandleRelease(touch);
	}
	
    public virtual void HandleTouchCancel (FUICollider button, FTouch touch)
	{
		if (Enabled == false)
		{
			return;
		}

		TweenToNormal();

		CheckHandleCancel(touch);
	}
	
	/// <summary>
	/// Returns early when the state is unchanged unless force is true. Use force to reapply the
	/// colour after ColorNormal or ColorDisabled changes.
	/// </summary>
	public void Enable (bool v, bool force = false)
	{
		if (force == false && Enabled == v)
		{
			return;
		}
		
		this.Enabled = v;
		
		if (Enabled)
		{
			Color = ColorNormal;
		}
		else
		{
			Color = ColorDisabled;
		}
	}
	
	
    protected virtual void TweenToPressed ()
    {
        // Killing this node's running tweens first stops a pending pressed or normal tween from
        // competing with the new one on Scale and Color.
        Go.killAllTweensWithTarget(this);
        Go.to (this, TweenTime, new GoTweenConfig()
                        .floatProp("Scale", ScalePressed)
                        .colorProp("Color", ColorPressed)
                        );
    }   
	
    protected virtual void TweenToNormal ()
    {
        Go.killAllTweensWithTarget(this);
        Go.to (this, TweenTime, new GoTweenConfig()
                        .floatProp("Scale", ScaleNormal)
                        .colorProp("Color", ColorNormal)
                        );
	}
	
}
