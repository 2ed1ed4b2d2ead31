/*
 * Represents one piece on the game board: it binds an item type to a tile position, a render-stage
 * node with its child visuals, lock hitpoints, selection and hint tweens, and loot handling.
 * SetPosition keeps the item listed on exactly the tile under its position and then places the
 * node through the world's visual mapping. A tool use enters through ApplyTool, which checks
 * CanApplyTool, takes lock hitpoints off with Unlock, hands damage and healing to virtual hooks,
 * rolls loot with GenerateLoot and ends in Kill, which queues the item with the world for
 * destruction. Initialize resets all state and must run before a type is set with SetType and
 * before any visual is built. Subclasses fill in the virtual hitpoint, damage, heal and state
 * hooks, and animation tags come back through FireTag.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using FormulaBase;


/// <summary>
/// Base board item and responder for animation tags; FireTag dispatches each tag to sound, attack,
/// spawn or reflected method handlers.
/// </summary>
public class FItem : IAnimTagResponder
{
	/// <summary>
	/// Added to a label's existing position, so the label for the item's text sits 25 units right
	/// of and 25 units below where it would otherwise be.
	/// </summary>
	public static Vector2 cTextOffset = new Vector2(25.0f, -25.0f);
	/// <summary>
	/// Width and height of the box the "+1" bonus label is constrained to, pinned to its right and
	/// top sides.
	/// </summary>
	public static Vector2 cBonusIconSize = new Vector2(25.0f, 20.0f);

	// engine stuff
	protected Vector3 mPosition;
	/// <summary>
	/// Stays -1 after Initialize until SetPlayerID assigns an owner; the Player property resolves
	/// it through the world on every access instead of caching a player.
	/// </summary>
	protected int mPlayerID;

	// type info
	protected FItemType mType;

	// visual stuff
	protected FNode mNode;
	/// <summary>
	/// Type-built visual parented under mNode; ReleaseVisual disposes it separately from mNode, and
	/// SetMainVisualGOTree can replace it.
	/// </summary>
	protected FNode mMainVisual;
	protected FLabel mText;
	protected FLabel mBonusText;
	protected FGameObjectNode mBonusFX;
	/// <summary>
	/// Only SetPosition keeps this in step with the tile's own item list; assigning through the
	/// property moves no membership.
	/// </summary>
	protected FTile mCurrentTile;
	protected bool mSelected = false;
	/// <summary>
	/// Looping ping-pong tweens held so SyncVisualAlpha and SyncVisualScale can destroy the running
	/// one before starting a new one.
	/// </summary>
	protected GoTween mNodeAlphaTween = null;
	protected GoTween mNodeScaleTween = null;

	// hint
	protected bool mHinting = false;
	/// <summary>
	/// Hint pulse started by StartHint and destroyed by StopHint or a restart.
	/// </summary>
	protected GoTween mHintTween = null;

	// lock state
	protected int mLockHitpoints;
	/// <summary>
	/// The item counts as locked while mLockHitpoints is above zero; the sprite is made lazily by
	/// Lock and reused afterwards.
	/// </summary>
	protected FSprite mLockedSprite;

	/// <summary>
	/// Created on first TurnOnPowerTargetEffect and then attached and detached as needed rather
	/// than recreated.
	/// </summary>
	protected FNode mPowerTargetEffect = null;

	// tween related stuff for node effects
	protected GoTween mNodeSelectionTween = null;

	// life status
	protected bool mAlive;
	
	// loot
	protected bool mSpawnedLoot;
	
	/// <summary>
	/// Holds no setup; Initialize assigns every default and has to be called before use.
	/// </summary>
	public FItem()
	{}

	public int ID { get; set; }
	
	public int PlayerID { get { return mPlayerID; } }
	/// <summary>
	/// Looked up through the world on each read, so a change of mPlayerID is seen at once.
	/// </summary>
	public FPlayer Player { get { return FApp.World.GetPlayer(PlayerID); } }

	public FItemType Type { get { return mType; } }
	/// <summary>
	/// Gives -1 when no type is assigned, unlike most type-backed properties here, which read mType
	/// directly and need a type.
	/// </summary>
	public int TypeID { get { if (mType != null) { return mType.ID; } return -1; } }
	public bool IsMob { get { if (mType == null) { return false; } return mType.IsMob; } }
	
	public FNode Node { get { return mNode; } }
	public FNode MainVisual { get { return mMainVisual; } }
	public FLabel Text { get { return mText; } }

	public FTile CurrentTile
	{
		get { return mCurrentTile;  }
		set { mCurrentTile = value; }
	}

	public bool Selected { get { return mSelected; } }
	
	// hinting
	public bool Hinting { get { return mHinting; } }
	
	/// <summary>
	/// Any positive count locks the item; Unlock clamps the count to zero once the lock breaks.
	/// </summary>
	public bool Locked { get { return mLockHitpoints > 0; } }

	/// <summary>
	/// A locked item never moves, whatever the type says.
	/// </summary>
	public bool CanMove { get { return !Locked && Type.Moveable; } }
	
	/// <summary>
	/// A locked item matches only when its type is also MatchableWhenLocked; for example a
	/// matchable item holding 2 lock hitpoints matches only if that flag is set.
	/// </summary>
	public bool CanMatch { get { return Type.Matchable && (!Locked || Type.MatchableWhenLocked); } }
	
	public bool IsBonusResource { get; set; }

	// creation type stuff
	public string Name { get { return mType.Name; } }

	// false once this is destroyed and awaiting purge after the current match sequence completes
	public bool Alive { get { return mAlive; } }

	// testing
	public string DebugName { get { return "ID" + ID + mType.Name; } }
	/// <summary>
	/// Like Name, DebugName and ZDepth, this reads mType without a null check, so a type must be
	/// assigned first.
	/// </summary>
	public string VisibleName { get { return mType.VisibleName; } }

	public float ZDepth { get { return mType.ZDepth; } }

	public int MaximumHitpoints { get { return mType.MaximumHitpoints; } }
	
	public Vector3 Position
	{
		get { return mPosition; }
		// Goes through SetPosition, so only x and y are used, z is replaced by the type's ZDepth,
		// and tile membership and the node follow.
		set { SetPosition(value); }
	}

	public bool AwardedScore { get; set; }

	// loot
	public bool HasLoot { get  { return !String.IsNullOrEmpty(mType.LootTable); }}

	/// <summary>
	/// Only reset to zero by Initialize; nothing in this class reads or advances it.
	/// </summary>
	public int ResourceTrickleTimer { get; set; }
	public int SpawnTimer { get; set; }
	
	public string TriggerName { get; set; }
	
	// functional
	public virtual bool Stunned { get { return false; } }
	/// <summary>
	/// The base class has no health: the getter gives 0 and the setter does nothing, which makes a
	/// heal tool look useful to CanApplyTool whenever MaximumHitpoints is above zero.
	/// </summary>
	public virtual int Hitpoints { get { return 0; } set {} }
	
	public virtual int CurrentTargetID { get { return -1; } }
	
	public virtual int SleepTurns { get { return 0; } }

	/// <summary>
	/// Returns the item to a blank state without releasing anything; visuals must be freed first
	/// with ReleaseVisual, because these fields are simply overwritten.
	/// </summary>
	public virtual void Initialize()
	{
		mPlayerID = -1;
		mType = null;

		mNode = null;
		mMainVisual = null;
		mText = null;
		mSelected = false;
		
		mNodeAlphaTween = null;
		mNodeScaleTween = null;

		mHinting = false;
		mHintTween = null;

		mLockHitpoints = 0;
		mLockedSprite = null;

		mPowerTargetEffect = null;

		AwardedScore = false;

		mAlive = true;

		mSpawnedLoot = false;

		ResourceTrickleTimer = 0;
		SpawnTimer = 0;

		IsBonusResource = false;
	}

	public bool IsType(string typeName)
	{
		return Type.IsType(typeName);
	}

	public bool IsType(int typeID)
	{
		return Type.IsType(typeID);
	}
	
	/// <summary>
	/// Returns false for null and true with no work for the current type. The item is untracked
	/// before the swap and tracked again after it, so the world's active-item tracking sees it
	/// leave under the old type and return under the new one. The visual is rebuilt and
	/// repositioned only when the sprite name differs, and a locked new type applies its lock
	/// points at once. A type must already be assigned, since the old sprite is read from it.
	/// </summary>
	public bool TransformType(FItemType newType)
	{
		if (newType == null) { return false; }
		if (newType == mType) { return true; }

		FApp.World.UntrackAbstractItemActive(this);

		string oldSprite = mType.Sprite;

		mType = newType;

		if (mType.Sprite != oldSprite)
		{
			ReleaseVisual();
			InitializeVisual();
			SetVisualPosition();
		}

		FApp.World.TrackAbstractItemActive(this);

		if (Type.Locked)
		{
			Lock(Type.LockPoints);
		}

		return true;
	}
	
	/// <summary>
	/// Virtual so subclasses can react to a change of owner; the base class only stores the ID.
	/// </summary>
	public virtual void SetPlayerID(int id)
	{
		mPlayerID = id;
	}

	public FPoint2 GetPositionAsPoint()
	{
		return new FPoint2(mPosition);
	}

	/// <summary>
	/// Does nothing until a type is set, because z comes from the type's ZDepth. Tile lists change
	/// only when the point falls on a different tile: the item leaves the old tile, joins the new
	/// one, and if the type names a PlaceTerrainUnder terrain the new tile's terrain is switched to
	/// it. The node is placed in every case.
	/// </summary>
	public virtual void SetPosition(float x, float y)
	{
		if (mType == null) { return; }

		Vector3 p = new Vector3(x, y, mType.ZDepth);
		mPosition = p;

		FTile tile = FApp.World.GetTileFromPoint(p);
		if (mCurrentTile != tile)
		{
			if (mCurrentTile != null)
			{
				mCurrentTile.RemoveItem(this);
			}

			if (tile != null)
			{
				tile.AddItem(this);

				if (!String.IsNullOrEmpty(mType.PlaceTerrainUnder))
				{
					FTerrainType tt = FApp.TerrainTypeManager.GetType(mType.PlaceTerrainUnder);
					if (tile.Type != tt)
					{
						tile.Type = tt;
					}
				}
			}
		}

		SetVisualPosition();
	}
	
	public void SetPosition(Vector3 p)
	{
		SetPosition(p.x, p.y);
	}

	public void SetPosition(FPoint2 p)
	{
		// Tile coordinates name a cell's corner, so 0.5 is added to centre the item; point (3, 4)
		// puts it at (3.5, 4.5).
		SetPosition(p.x + 0.5f, p.y + 0.5f);
	}

	public Vector3 GetScreenPosition()
	{
		return FApp.World.GetScreenPosition(mPosition);
	}

	/// <summary>
	/// Gives the node's current position, which may be mid-tween, and Vector3.zero when no node
	/// exists.
	/// </summary>
	public Vector3 GetCurrentVisualPosition()
	{
		if (mNode != null)
		{
			return (Vector3)mNode.Position;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Maps the logical board position to render coordinates through the world; call it after any
	/// change to position or tile size.
	/// </summary>
	public void SetVisualPosition()
	{
		SetVisualPosition((Vector3)FApp.World.GetVisualPosition(mPosition));
	}
	
	public void SetVisualPosition(Vector3 p)
	{
		if (mNode != null)
		{
			mNode.Position = p;
		}
	}

	// initializing visual parts of the unit
	protected virtual void InitializeVisual()
	{
		// Builds nothing for a missing or invisible type, with no world, or when the type names
		// neither a GO tree nor a sprite.
		if (mType == null || !mType.Visible) { return; }
		if (FApp.World == null) { return; }
		if (String.IsNullOrEmpty(mType.GOTreeName) && String.IsNullOrEmpty(mType.Sprite)) { return; }

		// The node is built only once, so a repeat call after SetType keeps the existing node and
		// visual and only resizes children and resets selection.
		if (mNode == null)
		{
			mNode = new FNode();
			mNode.sortZ = mType.ZDepth;
			mNode.ShouldSortByZ = true;

			// custom sorting for visuals
			mMainVisual = mType.CreateVisual(this, FApp.World.TileSize);
			if (mMainVisual != null)
			{
				mNode.AddChild(mMainVisual);
			}
			
			FApp.World.RenderStage.AddChild(mNode);

			// persistent effect
			if (FUtil.Valid(mType.PersistentEffect))
			{
				FGameObjectNode persistentEffectNode = new FGameObjectNode(mType.PersistentEffect);
				persistentEffectNode.sortZ = (float)mType.PersistentEffectSortZ;
				persistentEffectNode.Scale = FApp.World.TileScaleFactor;
				mNode.AddChild(persistentEffectNode);
			}
		}
		mNode.ResizeChildren();

		// The forced deselect starts a tint tween towards transparent black even when the item was
		// already unselected, clearing any leftover tint.
		Select(false, Color.white, false, true);
	}

	/// <summary>
	/// Shrinks the node to zero scale, swaps the bonus badge while it is invisible, then grows it
	/// back; with delay 0.2 the badge changes at 0.3 seconds and the pop ends at 0.4.
	/// </summary>
	public void BonusItemAnimation(bool isBonus, float delay)
	{
		if (mNode == null) { return; }

		float animTime = 0.1f;
		FNodeActionSequence seq = new FNodeActionSequence(new FNodeAction[]
		{
			new FNodeActionDelay(delay),
			new FNodeActionTweenPropertyToFloat(animTime, "Scale", 0.0f, GoEaseType.Linear),
			new FNodeActionCallMethod(delegate() { RefreshResourceBonus(isBonus); }, true),
			new FNodeActionTweenPropertyToFloat(animTime, "Scale", 1.0f, GoEaseType.Linear)
		});

		mNode.AddAction(seq);
	}

    /// <summary>
    /// A locked GasItems item gets no badge even when flagged as a bonus. The label and harvest
    /// effect are created once, kept in fields and added to the node on each call. Without a node,
    /// or when the bonus is cleared, both are removed and disposed.
    /// </summary>
    public void RefreshResourceBonus(bool isBonus)
    {
        using (new FScopedPerf("FItem.RefreshResourceBonus"))
        {
            IsBonusResource = isBonus;
            if (IsBonusResource)
            {
                bool badge = true;
                if (Locked && IsType("GasItems"))
                {
                    badge = false;
                }

                if (badge && mNode != null)
                {
                    if (mBonusText == null)
                    {
                        mBonusText = new FLabel("DimboBodyStroke", "+1");
                        mBonusText.PointSize = 22;
                        mBonusText.Position = new Vector2(20.0f, -20.0f);
                        mBonusText.AddSimpleConstraintX(cBonusIconSize.x,  null, FNode.Sides.Right, FNode.Sides.Right, 0.0f, FNode.ScaleControls.All);
                        mBonusText.AddSimpleConstraintY(cBonusIconSize.y, null, FNode.Sides.Top,   FNode.Sides.Top, 0.0f, FNode.ScaleControls.All);

                        if (FApp.World != null)
                        {
                            // The label's text is replaced by the localized bonus text only when a
                            // world exists; otherwise it keeps "+1".
                            mBonusText.Text = FLoc.Format("Perk.ResourceBoost.OnScreenDisplay", FApp.World.BonusResourcesExtraAmount);
                        }
                    }

                    if (mBonusText != null)
                    {
                        mNode.AddChild(mBonusText);
                    }

                    if (mBonusFX == null)
                    {
                        mBonusFX = new FGameObjectNode("Prefabs/FX/FXHarvest");
                        mBonusFX.sortZ = (float)mType.PersistentEffectSortZ;
                        mBonusFX.Scale = FApp.World.TileScaleFactor;
                    }

                    if (mBonusFX != null)
                    {
                        mNode.AddChild(mBonusFX);
                    }
                }
                else
                {
                    CleanupBonus();
                }
            }
            else
            {
                CleanupBonus();
            }
        }
    }
    
    /// <summary>
    /// Detaches and disposes the bonus label and effect and nulls the fields, so the next badged
    /// refresh builds fresh ones.
    /// </summary>
    protected void CleanupBonus()
    {
        if(mBonusText != null)
        {
            mBonusText.RemoveFromContainer();
            mBonusText.Dispose();
            mBonusText = null;
        }

        if (mBonusFX != null)
        {
            mBonusFX.RemoveFromContainer();
            mBonusFX.Dispose();
            mBonusFX = null;
        }    
    }

	// returns true if the visual changed
	protected bool SyncMainVisual(string n)
	{
		// Only an FSprite main visual can be switched by name; returns true only when the sprite
		// actually changed.
		if (mMainVisual == null) { return false; }

		FSprite s = mMainVisual as FSprite;
		if (s != null && s.Element.Name != n)
		{
			s.SetSprite(n);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Destroys any running alpha tween and resets alpha to 1 first. Equal bounds set a fixed alpha
	/// and start nothing; otherwise alpha starts at minimum and ping-pongs without end, so minimum
	/// 0.5, maximum 1 and time 0.4 move it from 0.5 to 1 and back every 0.8 seconds.
	/// </summary>
	protected void SyncVisualAlpha(float minimum, float maximum, float time)
	{
		if (mNode == null) { return; }

		if (mNodeAlphaTween != null)
		{
			mNodeAlphaTween.destroy();
			mNodeAlphaTween = null;
			mNode.Alpha = 1.0f;
		}

		if (Mathf.Abs(minimum - maximum) < float.Epsilon)
		{
			mNode.Alpha = minimum;
			return;
		}

		mNode.Alpha = minimum;

		mNodeAlphaTween = new GoTween(mNode, time,
			new GoTweenConfig()
				.floatProp("Alpha", maximum)
				.setIterations(-1, GoLoopType.PingPong)
		);

		Go.addTween(mNodeAlphaTween);
		mNodeAlphaTween.play();
	}

	/// <summary>
	/// Works like SyncVisualAlpha but on scale, resetting to 1 before a new loop; equal bounds give
	/// a fixed scale with no tween.
	/// </summary>
	protected void SyncVisualScale(float minimum, float maximum, float time)
	{
		if (mNode == null) { return; }

		if (mNodeScaleTween != null)
		{
			mNodeScaleTween.destroy();
			mNodeScaleTween = null;
			mNode.Scale = 1.0f;
		}

		if (Mathf.Abs(minimum - maximum) < float.Epsilon)
		{
			mNode.Scale = minimum;
			return;
		}

		mNode.Scale = minimum;

		mNodeScaleTween = new GoTween(mNode, time,
			new GoTweenConfig()
				.floatProp("Scale", maximum)
				.setIterations(-1, GoLoopType.PingPong)
		);

		Go.addTween(mNodeScaleTween);
		mNodeScaleTween.play();
	}

	public Color GetColor()
	{
		if (mNode == null) { return Color.white; }
		return mNode.Color;
	}

	public void SetColor(Color color)
	{
		if (mNode != null)
		{
			mNode.Color = color;
		}
	}

	/// <summary>
	/// Without a node this reports transparent black, the same value used to clear tints elsewhere.
	/// </summary>
	public Color GetAdditiveTint()
	{
		if (mNode == null) { return FUtil.TransparentBlack; }
		return mNode.AdditiveTintColor;
	}

	public void SetAdditiveTint(Color tint)
	{
		if (mNode != null)
		{
			mNode.AdditiveTintColor = tint;
		}
	}

	/// <summary>
	/// Rejects null or the current type, and refuses a type whose VisualPrefab differs from the
	/// current one because the node built by InitializeVisual is reused. Unlike TransformType it
	/// touches neither tile nor world tracking nor lock state.
	/// </summary>
	public virtual bool SetType(FItemType newType, FPlayer owner)
	{
		if (newType == mType || newType == null) { return false; }

		// new type must use the same visual or else change to visuals would not be possible
		if (mType != null && mType.VisualPrefab != newType.VisualPrefab) { return false; }

		mType = newType;
		if (mType.Visible)
		{
			InitializeVisual();
		}

		return true;
	}

	public virtual void ReleaseStuff()
	{
		ReleaseVisual();
	}

	/// <summary>
	/// Takes the node off the render stage before disposing it and its tracked children; the bonus
	/// badge is cleaned up last. The fields are nulled so InitializeVisual can build afresh.
	/// </summary>
	public virtual void ReleaseVisual()
	{
		DisableVisual();

		if (mNode != null)
		{
			mNode.Dispose();
			mNode = null;
		}

		if (mMainVisual != null)
		{
			mMainVisual.Dispose();
			mMainVisual = null;
		}
		
		if (mText != null)
		{
			mText.Dispose();
			mText = null;
		}

		if (mLockedSprite != null)
		{
			mLockedSprite.Dispose();
			mLockedSprite = null;
		}

		if (mPowerTargetEffect != null)
		{
			mPowerTargetEffect.Dispose();
			mPowerTargetEffect = null;
		}

        CleanupBonus();
	}

	public void EnableVisual()
	{
		if (mNode != null)
		{
			// Re-adds the node to the render stage after DisableVisual; it does nothing once
			// ReleaseVisual has disposed the node.
			FApp.World.RenderStage.AddChild(mNode); 
		}
	}

	public void DisableVisual()
	{
		if (mNode != null)
		{
			FApp.World.RenderStage.RemoveChild(mNode);
		}
	}

	// make sure we have somewhere to write our visible name
	public void TurnOnText(string text)
	{
		if (mText == null)
		{
			mText = new FLabel("DimboBodyStroke", "");
			
			mText.Scale = 0.6f;
			mText.Position += cTextOffset;
			mText.sortZ = 100.0f;
		}

		if (mText.OnStage == false)
		{
			mNode.AddChild(mText);
		}
			
		mText.Text = text;
	}

	// turn off the text by taking it off the node
	public void TurnOffText()
	{
		if (mText != null)
		{
			if (mText.OnStage)
			{
				mNode.RemoveChild(mText);
			}
		}
	}
	
	/// <summary>
	/// Fades the label from 0 to 1 and back over two 0.25 second ping-pong passes, half a second in
	/// all, after which EndFlashText takes it off the node.
	/// </summary>
	public void FlashText(string text, Color col)
	{
		if (mText == null)
		{
			mText = new FLabel("DimboBodyStroke", "");

			mText.Scale = 0.8f;
			mText.Position += cTextOffset;
			mText.sortZ = 100.0f;
		}

		if (mText.OnStage == false)
		{
			mNode.AddChild(mText);
		}
		
		mText.Text = text;
		mText.Color = col;
		mText.Alpha = 0.0f;
		
		GoTween tween = new GoTween(mText, 0.25f,
			new GoTweenConfig()
				.floatProp("Alpha", 1.0f)
				.setIterations(2, GoLoopType.PingPong)
				.setEaseType(GoEaseType.SineInOut)
		);
		
		tween.setOnCompleteHandler(EndFlashText);

		Go.addTween(tween);
	}
	
	/// <summary>
	/// Kills every tween still targeting the label before detaching it, so a later flash does not
	/// start alongside a leftover tween.
	/// </summary>
	public void EndFlashText(AbstractGoTween tween)
	{
		if (mText != null)
		{
			if (mText.OnStage)
			{
				Go.killAllTweensWithTarget(mText);
				mNode.RemoveChild(mText);
			}
		}
	}

	/// <summary>
	/// Sets the flag only, with no tint tween, for selections that should not be shown.
	/// </summary>
	public virtual void SelectInvisible(bool v)
	{
		mSelected = v;
	}

	/// <summary>
	/// Without a node only a deselection is recorded. An active hint is stopped first so the tint
	/// tweens don't compete. A repeat of the current state is ignored unless forced. Selecting
	/// tints towards the selection colour in 0.05 seconds; deselecting fades back to transparent in
	/// 0.15.
	/// </summary>
	public virtual void Select(bool v, UnityEngine.Color color, bool primary, bool force = false)
	{
		if (mNode == null)
		{
			if (v)
			{
			}
			else
			{
				mSelected = false;
			}
			return;
		}

		// stop hinting if we are selecting
		if (mHinting)
		{
			StopHint();
		}

		if (mSelected == v && !force)
		{
			return;
		}

		mSelected = v;

		if (mNodeSelectionTween != null)
		{
			mNodeSelectionTween.destroy();
			mNodeSelectionTween = null;
		}

		if (mSelected)
		{
			mNodeSelectionTween = new GoTween(mNode, 0.05f, new GoTweenConfig().colorProp("AdditiveTintColor", FWorld.SelectionTint));
			Go.addTween(mNodeSelectionTween);
		}
		else
		{
			mNodeSelectionTween = new GoTween(mNode, 0.15f, new GoTweenConfig().colorProp("AdditiveTintColor", FUtil.TransparentBlack));
			Go.addTween(mNodeSelectionTween);
		}
	}

	public void PlayUnlockTransformEffect()
	{
		// Silently skips a type with no unlock effect or an effect name the manager can't resolve.
		if (FUtil.Valid(mType.UnlockTransformEffect) == false) { return; }
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(mType.UnlockTransformEffect);
		if (effect == null) { return; }
		effect.SpawnOnTarget(this);
	}

	/// <summary>
	/// The death effect is placed at the item's screen position on the HUD game page and lives for
	/// the type's DeathEffectTime. An AI-owned item also plays the mob death stinger.
	/// </summary>
	public void PlayDestroyEffect()
	{
		if (string.IsNullOrEmpty(mType.DeathEffect) == false)
		{
			FGameObjectNode effect = new FGameObjectNode(mType.DeathEffect);
			effect.Position = (Vector2)GetScreenPosition();

			// adding it here instead of World.RenderStage because of bug in bloom shader that I couldn't fix (z-fighting)
			FApp.HUD.PageGame.AddChild(effect);
			effect.BeginLifespan(mType.DeathEffectTime);
		}

		if (FUtil.Valid(Type.DeathSoundSet))
		{
			FApp.SoundManager.PlaySoundSet(Type.DeathSoundSet);
		}

		if (Player != null && Player.IsAI == true)
		{
			FApp.SoundManager.PlaySoundSet("MobDeathStinger");
		}
	}

	/// <summary>
	/// A duration of zero or less, including the default -1, starts no lifespan timer on the
	/// effect.
	/// </summary>
	public void PlayGenericEffect(string effectName, float duration = -1.0f)
	{
		if (string.IsNullOrEmpty(effectName) == false)
		{
			FGameObjectNode effect = new FGameObjectNode(effectName);
			effect.Position = (Vector2)GetScreenPosition();

			// adding it here instead of World.RenderStage because of bug in bloom shader that I couldn't fix (z-fighting)
			FApp.HUD.PageGame.AddChild(effect);
			if (duration > 0.0f)
			{
				effect.BeginLifespan(duration);
			}
		}
	}
	
	/// <summary>
	/// Needs a node on stage. Any earlier hint tween is destroyed, scale and tint are reset, then
	/// six 0.3 second ping-pong passes run, 1.8 seconds in all, pulsing scale to 1.1 and tint to
	/// the hint colour.
	/// </summary>
	public virtual void StartHint()
	{
		if (mNode == null || Node.OnStage == false) { return; }

		if (mHinting || mHintTween != null)
		{
			mHintTween.destroy();
			mHintTween = null;
		}

		mNode.Scale = 1.0f;
		mNode.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		mHintTween = new GoTween(mNode, 0.3f,
			new GoTweenConfig()
				.floatProp("Scale", 1.1f)
				.colorProp("AdditiveTintColor", FWorld.HintTint)
				.setIterations(6, GoLoopType.PingPong)
		);
		Go.addTween(mHintTween);

		mHinting = true;
	}

	/// <summary>
	/// Does nothing off stage or when no hint runs; otherwise it destroys the tween and restores
	/// scale 1 and a transparent tint.
	/// </summary>
	public virtual void StopHint()
	{
		if (mNode == null || Node.OnStage == false) { return; }
		if (mHinting == false || mHintTween == null) { return; }

		mHintTween.destroy();
		mNode.Scale = 1.0f;
		mNode.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		mHintTween = null;

		mHinting = false;
	}

	/// <summary>
	/// Checks run in order: a null tool, dead item, no owner or no tile fail first. With checkRange
	/// the unit must be within the tool's straight-line MaximumRange. A locked item accepts only
	/// tools with a DamageLockCount above lockCount, so a count of 2 accepts lockCount 0 or 1 but
	/// not 2. A heal tool needs missing hitpoints, and a type with a tool list accepts only listed
	/// tools.
	/// </summary>
	public bool CanApplyTool(FItemType toolType, FUnit unit = null, bool checkRange = false, int lockCount = 0)
	{
		if (toolType == null) { return false; }

		if (!Alive) { return false; }
		if (Player == null) { return false; }
		if (CurrentTile == null) { return false; }

		if (checkRange == true)
		{
			if (unit == null) { return false; }
			float distance = DistanceToItemFloat(unit);
			if (distance > toolType.MaximumRange) { return false; }
		}

		if (Locked == true)
		{
			if (toolType.DamageLockCount > 0 && lockCount < toolType.DamageLockCount)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		if (toolType.DoesHeal == true)
		{
			// heal only works if we need to heal
			if (Hitpoints < MaximumHitpoints)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			if (mType.HasTools == true)
			{
				if (mType.HasTool(toolType.Name) == false)
				{
					return false;
				}
			}
		}
		return true;
	}

	// apply a generic tool/power
	// player is the killer, could be an AI player
	// resources is who should receive any consequences for loot
	// for power cascades, we may need to supply a unit as well
	public bool ApplyTool(FPlayer player, FResourceCollector resources, FUnit unit, FItemType toolType, int unlockOverride)
	{
		// Returns false only when the tool can't apply or a damage tool misses on its owner's own
		// turn; every other path returns true.
		if (toolType == null) { return false; }

		// Checked with no unit, no range check and lockCount 0, so range limits are left to the
		// caller.
		if (CanApplyTool(toolType, null, false, 0) == false) { return false; }

		bool wasLocked = false;

		if (Locked == true)
		{
			// locked
			// damage or heal lock
			int damage = toolType.Damage;
			// An unlockOverride of -1 keeps the tool's own Damage as the lock damage; 0 or more
			// replaces it.
			if (unlockOverride > -1)
			{
				damage = unlockOverride;
			}

			// While the lock holds, a generic tool with a collector reports the type's loot as a
			// fake roll (zero amounts), and nothing else happens this use.
			if (Unlock(damage) == false)
			{
				if (toolType.Name == "ToolGeneric")
				{
					if (resources != null)
					{
						if (FUtil.Valid(Type.LootTable) && CurrentTile != null)
						{
							GenerateLoot(Type.LootTable, CurrentTile.Point, player, resources, true, 0);
						}
					}
				}

				return true;
			}

			// Remembered so a lock that has just broken transforms the item instead of killing it
			// further down.
			wasLocked = true;
		}

		// unlocked
		if (toolType.DoesDamage == true)
		{
			// damage
			if (DoDamage(player, unit, toolType, true, 0))
			{
				return true;
			}
			else
			{
				// A miss counts only when the acting player owns the item; otherwise the code
				// falls through as a hit to the sound, loot and kill steps.
				if (player == Player) // my turn
				{
					return false; // i missed
				}
				// otherwise it is the AI's turn and it can't miss
			}
		}
		else if (toolType.DoesHeal == true)
		{
			// heal
			DoHeal(toolType.Heal);
			// Healing ends the use with no sound, loot or kill.
			return true;
		}

		FApp.SoundManager.PlaySoundSetAtPoint(toolType.UseToolSoundSet, mPosition, 1.0f, 1.0f, false, true);

		// A null entry means the type lists no entry for this tool, which leads to a plain kill
		// with loot.
		FToolEntry te = mType.GetToolEntry(toolType.Name);

		bool spawnLoot = true;

		// the tool is not mandatory. an realistic example of when to use this is purchasable
		// pickaxes. this cool thing, when destroyed by a tool definitely wants to generate its loot
		if (te != null && CurrentTile != null)
		{
			// A tool entry with its own loot table pays that table and stops Kill from paying the
			// type's table as well.
			if (String.IsNullOrEmpty(te.LootTable) == false)
			{
				GenerateLoot(te.LootTable, CurrentTile.Point, player, resources, false, 0);

				// we would want this to be a generic loot table, and allow it to spawn the lock type's loot without
				// destroying it, but it isn't the case, so I am using the false flag to indicate no deal
				spawnLoot = false;
			}
			else
			{
				// generic tool unlocking specialness
				if (te.ToolName == "ToolGeneric")
				{
					// A generic tool on an item that is or was locked reports the type's loot to a
					// collector as a fake roll.
					if (Locked || wasLocked)
					{
						if (resources != null)
						{
							if (FUtil.Valid(Type.LootTable))
							{
								GenerateLoot(Type.LootTable, CurrentTile.Point, player, resources, true, 0);
							}
						}
					}
				}
			}
			
			if (te.DestroyItem == true)
			{
				FItemType defaultItem = FApp.ItemTypeManager.GetDefaultType("ToolGeneric");

				// new boost logic. mobs and locked terrain will not be boosted!
				int finalBonus = 0;
				// The extra amount goes only to bonus-flagged items hit by a tool other than the
				// generic default; for example an extra amount of 1 adds 1 to each rolled loot
				// type.
				if (toolType != defaultItem && IsBonusResource == true)
				{
					finalBonus = FApp.World.BonusResourcesExtraAmount;
				}

				// An item whose lock broke during this use is never killed here; at most it plays
				// the unlock effect and transforms.
				if (!wasLocked)
				{
					Kill(player, resources, spawnLoot, true, true, finalBonus);
				}
				else
				{
					if (FUtil.Valid(Type.UnlockTransformType))
					{
						PlayUnlockTransformEffect();

						// only transform if available
						FApp.World.TransformItem(this, FApp.ItemTypeManager.GetDefaultType(Type.UnlockTransformType));
					}
				}
			}
		}
		else
		{
			// With no tool entry the item dies and drops its type's loot, with no bonus amount.
			Kill(player, resources, spawnLoot, true, true);
		}

		return true;
	}

	// how far away one item is to another
	public int DistanceToItem(FItem item)
	{
		if (item == null) { return 0; }

		Vector3 d = item.Position - Position;

		int a = Mathf.CeilToInt(Mathf.Abs(d.x));
		int b = Mathf.CeilToInt(Mathf.Abs(d.y));

		return a + b;
	}

	/// <summary>
	/// Straight-line distance in the board plane with z ignored; a null item again gives 0.
	/// </summary>
	public float DistanceToItemFloat(FItem item)
	{
		if (item == null) { return 0.0f; }

		Vector3 d = item.Position - Position;
		d.z = 0.0f;
		return d.magnitude;
	}

	/// <summary>
	/// Rolls the table for the recipient, then handles one distinct item type at a time: the first
	/// entry is counted together with every later entry of the same type, which is removed, and the
	/// bonus is added once per type. Rolling [Wood, Stone, Wood] with bonus 1 gives Wood 3, then
	/// Stone 2. Nothing happens without a recipient or a rolled list.
	/// </summary>
	public void GenerateLoot(string lootTable, FPoint2 lootPoint, FPlayer recipientPlayer, FResourceCollector resources, bool fakeForCollector = false, int bonusAmount = 0)
	{
		if (recipientPlayer == null) { return; }

		List<FItemType> items = FApp.ItemTypeManager.RollItems(recipientPlayer, FApp.LootTableManager.GetLootTable(lootTable), null);
		if ( items == null )
		{
			return;
		}
		while(items.Count > 0)
		{
			// Null entries are dropped without effect.
			if(items[0] == null) 
			{
				items.RemoveAt(0);
				continue;
			}
			int quantity = 1;
			for( int i = 1; i < items.Count; i++)
			{
				if(items[i] == items[0] ) 
				{
					quantity ++;
					items.RemoveAt(i);
					// Stepping back after RemoveAt keeps the entry that shifted into slot i from
					// being skipped.
					i--;
				}
			}
			
			quantity += bonusAmount;
			
			if (items[0].IsResource == true)
			{
				int id = FApp.ResourceManager.GetID(items[0].Resource);
				
				// A fake roll tells the collector only the score, with a zero amount and no source
				// item, so nothing is granted.
				if (fakeForCollector == true && resources != null)
				{
					resources.AddAmount(id, 0, items[0].Score, null, lootPoint, false);
				}
				else
				{
					// Without a collector the resource goes straight to the player, with a HUD
					// flyoff or, for a prize box, a celebration aimed at the matching HUD panel.
					if (resources == null)
					{
						FResourceType res = FApp.ResourceManager.GetType(id);
						if(Type.Name == "PrizeBox" && res != null) 
						{
							// Fallback target used when the matching panel can't be found or isn't
							// on stage.
							Vector2 prizeBoxRes = new Vector2(1024f, 1024f);
							// special case for prizebox
							FNode targetNode = null;
							if(res.Name == "Power") 
							{
								targetNode = FApp.HUD.GetNodeByName("PowerPanel");
							} 
							else if(res.Name == "Turns") 
							{
								targetNode = FApp.HUD.GetNodeByName("TurnPanel");
							}
							else 
							{
								targetNode = FApp.HUD.GetNodeByName("ResourcePanel");
							}
							
							if (targetNode != null && targetNode.OnStage == true) 
							{
								prizeBoxRes = FApp.HUD.PageGame.LocalToLocal(targetNode, Vector2.zero);
							}
							FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award", quantity, res.VisibleName), res.VisualDefinition, quantity, 
								(Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f), prizeBoxRes, Color.white);
						}
						else 
						{
							FApp.HUD.PageGame.QueueFlyoffResource(id, -1, quantity, (Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f));
						}
						
						// adjust resource amounts on the map
						recipientPlayer.AdjustResourceAmount(id, quantity);
						// flag hud to redraw. this should only happen for stuff triggered in the world
						// directly, not for resource collection stuff because resource collector will do this
						// for us later.
						FApp.HUD.PageGame.UpdateResources = true;
					}
					else
					{
						// The collector receives the full quantity with this item as the source
						// and handles HUD updates itself.
						resources.AddAmount(id, quantity, items[0].Score, this, lootPoint, true);
					}
				}
			}
			// consumable
			else if (items[0].IsConsumable == true && !fakeForCollector)
			{
				bool isPrize = Type.Name == "PrizeBox";
				// Perks are earned through player data rather than the consumable manager, so this
				// branch removes its entry and continues on its own.
				if( items[0].Consumable == "Perk") 
				{
					if(isPrize) 
					{
						Vector2 headerImageTarget = new Vector2(1024f, 1024f);
						// Chooses the plural or singular localized word for the celebration text.
						if(quantity > 1)
						{
							FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award", quantity, FLoc.GetString("Perks", false)), FPerkManager.VisualDefinition, quantity, 
								(Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f), headerImageTarget, Color.white);							
						}
						else 
						{
							FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award", quantity, FLoc.GetString("Perk", false)), FPerkManager.VisualDefinition, quantity, 
								(Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f), headerImageTarget, Color.white);							
						}
					}
					else 
					{
						FApp.HUD.PageGame.QueueFlyoffResource(-1, -999, quantity, (Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f));
					}
					FApp.PlayerData.EarnPerks(quantity);
					items.RemoveAt(0);
					continue;
				}
				// A consumable name with no prototype is skipped without any award.
				FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(items[0].Consumable);
				if( proto != null)
				{
					if(isPrize) 
					{
						Vector2 prizeBoxRes = new Vector2(1024f, 1024f);
						// special case for prizebox
						FNode targetNode = FApp.HUD.GetNodeByName("ConsumableButton");
						if (targetNode != null && targetNode.OnStage == true) 
						{
							prizeBoxRes = FApp.HUD.PageGame.LocalToLocal(targetNode, Vector2.zero);
						}
						FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award", quantity, proto.VisibleName), proto.VisualDefinition, quantity, 
							(Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f), prizeBoxRes, Color.white);
					}
					else 
					{
						FApp.HUD.PageGame.QueueFlyoffResource(-1, proto.ID, quantity, (Vector2)FApp.World.GetScreenPosition(lootPoint, 0.5f));
					}
					FApp.PlayerData.AddConsumable(proto.Name, quantity, true, false);

					FApp.HUD.PageGame.CelebrateConsumables();
				}
			}
			// Drops the head entry; its duplicates were removed while counting.
			items.RemoveAt(0);
		}
	}

	// make the item locked. items only start locked if a publisher defines lock hitpoints
	// to sync its visual presentation.
	public void Lock(int lockHitpoints)
	{
		mLockHitpoints = lockHitpoints;

		// gets created here if it did not exist yet from publisher defined info
		if (mLockedSprite == null)
		{
			mLockedSprite = new FSprite(mType.LockSprite);
		}

		SyncLockedSpriteWithHitpoints();

		mLockedSprite.sortZ = (float)mType.LockSpriteDepthOffset;
		mLockedSprite.Scale = mType.LockSpriteScale * FApp.World.TileScaleFactor;
		mNode.AddChild(mLockedSprite);
	}

	// in case we have multiple lock sprites enabled, this makes sure to sync this
	protected void SyncLockedSpriteWithHitpoints()
	{
		if (mType.SyncLockSpriteWithHitpoints == true && mLockedSprite != null)
		{
			FHitpointLayer layer = mType.GetHitpointLayer(mLockHitpoints);

			// if we have hitpoint layers with sprites to use
			if (layer != null && FUtil.Valid(layer.Sprite))
			{
				mLockedSprite.SetSprite(layer.Sprite);
			}
			else
			{
				mLockedSprite.Alpha = 0.75f * ((float)mLockHitpoints / (float)FApp.World.LockHitpoints);
				mLockedSprite.Alpha += 0.25f;
			}
		}
	}

	// unlock an item by doing a given hitpoint damage. normally using a tool
	// will use one damage but special items might handle this as multi-damage
	//
	// returns true if the unlock succeeded (item is no longer locked)
	public bool Unlock(int points)
	{
		if (Locked == false) { return true; }

		PlayUnlockTransformEffect();

		// bleed off lock hitpoints
		mLockHitpoints -= points;

		// still locked
		if (mLockHitpoints > 0)
		{
			SyncLockedSpriteWithHitpoints();

			FApp.SoundManager.PlaySoundSetAtPoint(Type.LockDamageSoundSet, mPosition, 1.0f, 1.0f, false, true);
			return false;
		}

		// just unlocked
		mLockHitpoints = 0;
		if (mLockedSprite != null)
		{
			// The lock sprite is detached but not disposed, so a later Lock reuses it.
			mNode.RemoveChild(mLockedSprite);
		}

		FApp.World.NumberItemsUnlocked += 1; // track unlocks

		FApp.SoundManager.PlaySoundSetAtPoint(Type.LockDeathSoundSet, mPosition, 1.0f, 1.0f, false, true);

		// Read before the transform, which may change Type, so the animation of the locked type is
		// used.
		string unlockAnim = Type.UnlockAnim;

		// transform into resulting type
		if (FUtil.Valid(Type.UnlockTransformType))
		{
			FApp.World.TransformItem(this, FApp.ItemTypeManager.GetDefaultType(Type.UnlockTransformType));
		}
		
        // Repeats the bonus refresh because a locked GasItems item had its badge held back.
        RefreshResourceBonus(IsBonusResource);

		if (FUtil.Valid(unlockAnim))
		{
			// play unlock animation
			PlayAnimation(unlockAnim);
		}
		else
		{
			// play idle
			PlayAnimation("Idle");
		}

		// since we may have played an "unlock" anim, we need to go back to our idle
		// anim speed, so reset that too
		if (mNode != null && Mathf.Abs(Type.LockedAnimSpeed - 1.0f) > float.Epsilon)
		{
			mNode.SetAnimSpeed(1.0f, true);
		}

		// look for objectives that were triggered when we unlocked
		FApp.World.CheckObjectives(false, false, false);

		return true;
	}

	/// <summary>
	/// Builds the effect without attaching it; TurnOnPowerTargetEffect adds it to the node.
	/// </summary>
	protected void CreatePowerTargetEffect()
	{
		if (mNode == null) { return; }
		FGameObjectNode effect = new FGameObjectNode("Prefabs/FX/FXPowerTarget2");
		effect.sortZ = -1.0f;
		effect.Scale = FApp.World.TileScaleFactor;
		mPowerTargetEffect = effect;
	}

	public void TurnOnPowerTargetEffect()
	{
		if (mPowerTargetEffect == null)
		{
			CreatePowerTargetEffect();
		}

		// Needs a node, since the effect is added to it whenever it is not yet on stage.
		if (mPowerTargetEffect.OnStage == false)
		{
			mNode.AddChild(mPowerTargetEffect);
		}
	}

	public void TurnOffPowerTargetEffect()
	{
		if (mPowerTargetEffect == null) { return; }

		if (mPowerTargetEffect.OnStage == true)
		{
			mNode.RemoveChild(mPowerTargetEffect);
		}
	}

	/// <summary>
	/// Builds a new effect on each call, given a lifespan of duration seconds; a node must exist.
	/// </summary>
	public void TurnOnTargetEffect(float duration = 5.0f)
	{
		FNode fx = new FGameObjectNode("Prefabs/FX/FXMobTarget");
		fx.BeginLifespan(duration);
		mNode.AddChild(fx);
	}

	// return the amount of manual power to award to a player if they destroy
	// this with a match
	public virtual int GetManualPowerCharge()
	{
		return 0;
	}

	// returns true if we can slide
	public bool CanSlide()
	{
		if (Type.Block) { return false; }
		if (Locked) { return false; }
		if (!Type.Moveable) { return false; }
		return Type.Slideable;
	}

	public FPowerEntry GetPower(FPowerEntry.Modes mode)
	{
		return Type.GetPower(mode);
	}

	public bool HasPower(FPowerEntry.Modes mode)
	{
		return Type.HasPower(mode);
	}

	/// <summary>
	/// The base item cannot be damaged, so ApplyTool treats every damage tool used on it as a miss.
	/// </summary>
	public virtual bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, bool primaryDamage, int damageAmount = 0)
	{
		return false;
	}

	public virtual bool DoTileMatch(FPlayer player, FUnit unit, FItemType toolType)
	{
		return false;
	}

	public virtual void PlaySoundSet(string name)
	{
		FApp.SoundManager.PlaySoundSetAtPoint(name, mPosition, 1.0f, 1.0f, false, true);
	}

	public virtual void ProcessAttackTag()
	{}

	/// <summary>
	/// A GO tree is used before a prefab. A tree instance is scaled to the tile on any axis where
	/// its canonical size differs, so a canonical width of 128 on a 96 wide tile gives ScaleX 0.75.
	/// The spawn goes to a hook object named by SpawnAt when one is found, else to the node's
	/// position, and nothing is spawned without a node.
	/// </summary>
	public virtual void ProcessSpawnTag(FAnimTagSpawn spawnTag)
	{
		if (spawnTag == null) { return; }

		FGameObjectNode spawnNode = null;

		if (spawnTag.GOTree != null)
		{
			FGOTreeInstance instance = FGOTreeManager.Build(spawnTag.GOTree, this);
			spawnNode = new FGameObjectNode(instance.Base, false, instance.BasePrefab);
			spawnNode.AnchorX = instance.AnchorOffset.x;
			spawnNode.AnchorY = instance.AnchorOffset.y;
			spawnNode.CanonicalSizeX = instance.CanonicalSize.x;
			spawnNode.CanonicalSizeY = instance.CanonicalSize.y;
			if (Mathf.Abs(instance.CanonicalSize.x - FApp.World.TileSize.x) > float.Epsilon)
			{
				spawnNode.ScaleX = FApp.World.TileSize.x / instance.CanonicalSize.x;
			}
			if (Mathf.Abs(instance.CanonicalSize.y - FApp.World.TileSize.y) > float.Epsilon)
			{
				spawnNode.ScaleY = FApp.World.TileSize.y / instance.CanonicalSize.y;
			}
		}
		else if (spawnTag.Prefab != null)
		{
			spawnNode = new FGameObjectNode(spawnTag.Prefab, true, spawnTag.Prefab);
			spawnNode.Scale = FApp.World.TileScaleFactor;
		}

		if (spawnNode != null)
		{
			if (mNode != null)
			{
				if (spawnTag != null)
				{
					spawnNode.sortZ = mNode.sortZ + spawnTag.ZOffset;
					bool placeAtMainSprite = true;
					if (spawnTag.SpawnAt != null)
					{
						FGameObjectNode gn = mNode.FindNodeOfType<FGameObjectNode>();
						if (gn != null && gn.GameObj != null)
						{
							GameObject spawnHook = null;
							if (gn.BasePrefab != null)
							{
								spawnHook = gn.GameObj.FindFirstRecursiveMatchingPrefab(spawnTag.SpawnAt, gn.BasePrefab);
							}
							else
							{
								spawnHook = gn.GameObj.FindFirstRecursive(spawnTag.SpawnAt);
							}
							if (spawnHook != null)
							{
								spawnNode.Position = new Vector2(spawnHook.transform.position.x, spawnHook.transform.position.y);
								placeAtMainSprite = false;
							}
						}
					}
					if (placeAtMainSprite == true)
					{
						spawnNode.Position = mNode.Position;
					}
				} 

				FApp.World.RenderStage.AddChild(spawnNode);

				if (spawnTag.Lifespan >= 0.0f)
				{
					spawnNode.BeginLifespan(spawnTag.Lifespan);
				}
			}
		}
	}

	// fire an animation tag.
	public virtual void FireTag(FAnimTag tag)
	{
		switch (tag.TagType)
		{
		case AnimTagTypes.Sound :
		{   
			FAnimTagSound soundTag = tag as FAnimTagSound;

			PlaySoundSet(soundTag.SoundSetName);

			break;
		}
		case AnimTagTypes.Attack :
		{
			ProcessAttackTag();
			break;
		} 
		case AnimTagTypes.Spawn :
		{
			ProcessSpawnTag(tag as FAnimTagSpawn);
			break;
		}
		case AnimTagTypes.CallMethod :
		{
			FAnimTagCallMethod cmTag = tag as FAnimTagCallMethod;

			// ######
			// CALL A METHOD
			// ######

			System.Reflection.MethodInfo mi = GetType().GetMethod(cmTag.MethodName);
			if (mi == null) { break; } // no method by that name. fall out

			try
			{
				mi.Invoke(this, cmTag.Params);
			}
			catch (System.Reflection.TargetParameterCountException) { } // method and params not matching argument counts
			catch (System.ArgumentException) { } // params wrong type for method

			break;
		}
		}
	}

	// wait until animation events are done before doing things like
	// the enemy attacking
	public virtual void WorldWait()
	{
		if (FApp.World != null)
		{
			FApp.World.WaitOnItem();
		}
	}

	/// <summary>
	/// The string argument is not used by the base class; it only labels the caller.
	/// </summary>
	public virtual void StopWorldWait(string test)
	{
		if (FApp.World != null)
		{
			FApp.World.StopWaitOnItem();
		}
	}

	// destroy the item
	public virtual void Kill(FPlayer killer = null, FResourceCollector collector = null, bool spawnLoot = false, bool playEffects = false, bool countKill = true, int bonusAmount = 0)
	{
		if (!mAlive) { return; }

		if (playEffects == true)
		{
			PlayDestroyEffect();
		}

		if (spawnLoot == true && HasLoot && !mSpawnedLoot)
		{
			if (Type == FApp.ItemTypeManager.WildcardItemType)
			{
				collector.GenerateLootForWildCard(this, killer);
			}
			else
			{
				GenerateLoot(Type.LootTable, CurrentTile.Point, killer, collector, false, bonusAmount);
			}

			mSpawnedLoot = true;

			if (!String.IsNullOrEmpty(Type.DeathPrizeBoxLootTable))
			{
				FApp.World.SpawnPrizeBox(CurrentTile.Point, Type.DeathPrizeBoxLootTable);
			}
		}

		// track kills (turn spawners don't count for achievement purposes)
		if (countKill == true)
		{
			FApp.World.TrackAbstractItemKill(mType, 1);
		}

		mAlive = false;
		FApp.World.QueueForDestroy(this);
	}

	/// <summary>
	/// Hands the node over to the tweens: mNode is cleared first, so DisableVisual leaves the node
	/// on stage. It scales to 2 over the full duration and fades out from 35% to 70% of it, so
	/// duration 1 fades between 0.35 and 0.7 seconds, and then removes itself from its container.
	/// Afterwards the item has no node.
	/// </summary>
	public void PlayMatchedEffect(float duration)
	{
		if (mNode == null) { return; }

		FNode newParent = mNode;
		mNode = null;

		DisableVisual();

		GoTweenFlow flow = new GoTweenFlow();
		GoTween tween1 = new GoTween(newParent, duration,
			new GoTweenConfig()
				.floatProp("Scale", 2.0f)
		);
		GoTween tween2 = new GoTween(newParent, duration * 0.35f,
			new GoTweenConfig()
				.floatProp("Alpha", 0.0f)
				.onComplete(newParent.RemoveFromContainer)
		);

		flow.insert(0.0f, tween1);
		flow.insert(0.35f * duration, tween2);
		flow.play();
	}

	// fills state. each derived item should call the base state filler
	// then add its own stuff
	public virtual void FillState(FStateItem s)
	{
		s.PlayerID = PlayerID;
		s.Point = CurrentTile.Point;
		s.ItemType = mType;
		s.AwardedScore = AwardedScore;
		s.LockHitpoints = mLockHitpoints;
	}

	/// <summary>
	/// Restores only lock hitpoints and the score flag; the lock sprite is not updated here.
	/// </summary>
	public virtual void ApplyState(FStateItem s)
	{
		mLockHitpoints = s.LockHitpoints;
		AwardedScore = s.AwardedScore;
	}

	/// <summary>
	/// Builds the tree, scales it to the tile as ProcessSpawnTag does, disposes any old main visual
	/// and parents the new one under mNode, which must exist. An unbuildable tree leaves everything
	/// as it was.
	/// </summary>
	public virtual void SetMainVisualGOTree(string GOTreeName)
	{
		FGOTreeInstance instance = FGOTreeManager.Build(GOTreeName, this);
		if (instance == null) { return; }

		FGameObjectNode fgon = new FGameObjectNode(instance.Base, false, instance.BasePrefab);
		fgon.AnimDef = instance.AnimDef;
		fgon.AnchorX = instance.AnchorOffset.x;
		fgon.AnchorY = instance.AnchorOffset.y;
		fgon.CanonicalSizeX = instance.CanonicalSize.x;
		fgon.CanonicalSizeY = instance.CanonicalSize.y;
		if (Mathf.Abs(instance.CanonicalSize.x - FApp.World.TileSize.x) > float.Epsilon)
		{
			fgon.ScaleX = FApp.World.TileSize.x / instance.CanonicalSize.x;
		}
		if (Mathf.Abs(instance.CanonicalSize.y - FApp.World.TileSize.y) > float.Epsilon)
		{
			fgon.ScaleY = FApp.World.TileSize.y / instance.CanonicalSize.y;
		}
		fgon.sortZ = 0.0f;
		if (mMainVisual != null)
		{
			mMainVisual.RemoveFromContainer();
			mMainVisual.Dispose();
			mMainVisual = null;
		}
		mMainVisual = fgon;
		mNode.AddChild(mMainVisual);
	}

	/// <summary>
	/// Returns false without an anim definition or a known animation. Otherwise a sequence runs an
	/// optional one-frame delay, the animation, an optional call that ends the world wait started
	/// here, and an optional return to idle. A node must exist.
	/// </summary>
	public bool PlayAnimation(string animation, bool waitForCompletion = false, bool returnToIdle = true, bool delayFrameBeforeAnimating = false)
	{
		FAnimDef animDef = GetAnimDef();
		if (animDef == null) { return false; }

		int animID = FAnimDefManager.GetAnimTypeID(animation);
		if (animID < 0) { return false; }
		if (!animDef.HasAnim(animID)) { return false; }

		if (waitForCompletion == true)
		{
			WorldWait();
		}

		FNodeActionSequence seq = new FNodeActionSequence();

        // sometimes anims jump from one frame to another because unity doesn't sample them evenly. delaying by one frame can sometimes help
        if(delayFrameBeforeAnimating == true)
    	{
            seq.AddAction(new FNodeActionDelayFrame(1));
        }

        seq.AddAction(new FNodeActionPlayAnimType(animID, true, this, false, false));
		if (waitForCompletion == true)
		{
			seq.AddAction(new FNodeActionCallMethod(delegate() { StopWorldWait(animation + " anim finish"); }, true));
		}
		if (returnToIdle == true)
		{
			seq.AddAction(new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false));
		}

		mNode.AddAction(seq);

		return true;
	}

	public void StopNodeActions(bool fromDamage = false)
	{
		if (mNode != null)
		{
			mNode.StopAllActions(fromDamage);
		}
	}

	public virtual void TurnOnHitpointBar()
	{ }

	public virtual void TurnOffHitpointBar(bool instant = true)
	{ }

	public virtual void SyncHitpoints(bool force = false) { }

	public virtual int DoHeal(int amount)
	{
		return 0;
	}

	public void FlyoffText(string text, Color start, Color end)
	{
		Vector3 ps = mPosition;
		ps.y += 1.0f;
		FApp.HUD.PageGame.FlyoffText2(text, (Vector2)GetScreenPosition(), (Vector2)FApp.World.GetScreenPosition(ps), start, end, 1.0f);
	}

	public virtual void SetHitpointsOnLoad(int amount)
	{ }

	/// <summary>
	/// Uses the node itself when it is an FGameObjectNode, else the main visual; null when neither
	/// is one.
	/// </summary>
	public virtual FAnimDef GetAnimDef()
	{
		if (mNode == null) { return null; }

		FGameObjectNode gn = mNode as FGameObjectNode;
		if (gn == null)
		{
			if (mMainVisual != null)
			{
				gn = mMainVisual as FGameObjectNode;
			}

			if (gn == null) { return null; }
		}

		return gn.AnimDef;
	}

	/// <summary>
	/// Rescales the main visual, lock sprite and power target effect to the current tile scale and
	/// then re-maps the node's position; nothing happens without a world.
	/// </summary>
	public virtual void UpdateTileSize()
	{
		if (FApp.World == null) { return; }

		if (mMainVisual != null)
		{
			mMainVisual.Scale = FApp.World.TileScaleFactor;
		}

		if (mLockedSprite != null)
		{
			mLockedSprite.Scale = mType.LockSpriteScale * FApp.World.TileScaleFactor;
		}

		if (mPowerTargetEffect != null)
		{
			mPowerTargetEffect.Scale = FApp.World.TileScaleFactor;
		}

		SetVisualPosition();
	}

	/// <summary>
	/// True only when the type's automatic power uses the attack action.
	/// </summary>
	public bool CanAttack()
	{
		// check for a power that allows me to attack. this is worst case scenario
		FPowerEntry pe = GetPower(FPowerEntry.Modes.Automatic);
		if (pe != null && pe.Action == FPowerEntry.Actions.Attack)
		{
			return true;
		}
		return false;
	}
}
