/*
 * Spawns item types into empty board tiles, animates them dropping or popping into place, and
 * tests whether items near two orthogonally adjacent positions form a match. FillTiles2 walks each
 * column and picks a type through GenerateItemTypeThatWillNotMatch or a plain loot roll. It then
 * creates the item and hands it to SlideItemToTile, whose tween flow ends in a bounce and may fire
 * impact sounds and mob announce effects when it completes. A roll can return several types; the
 * extras wait in mQueuedSpawns, and later tiles draw from it first in both selection paths.
 * CheckForMatchLimitedScope scans short lines around the pair using the shared scratch lists
 * mTempTargets and mTempTargets2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using G = GoEaseType;

public partial class FWorld : MonoBehaviour
{
	#region Methods

	/// <summary>
	/// Builds and plays one GoTweenFlow that slides the item's node from where it is drawn to the
	/// centre of tile1, optionally on to tile2, then bounces it up and back down at its resting
	/// point. The returned time is slideDelay plus the slide legs, without the two bounce phases,
	/// so the flow keeps running after that moment. A null item, tile1 or node returns 0 and starts
	/// nothing.
	/// </summary>
	protected float SlideItemToTile(FItem item, FTile tile1, FTile tile2, float slideDelay, bool playImpactSound, bool playMobSpawnFX = false)
	{
		if (item == null || tile1 == null || item.Node == null)
		{
			return 0f;
		}

		// Slide duration scales with visual distance: with FallSpeed 10, a leg of 3 visual units
		// takes 0.1 * 3 = 0.3 seconds.
		float timePerTile = 1f / FallSpeed;

		// SetPosition places the item on its final tile, which is tile2 when given and otherwise
		// tile1. The node position read afterwards is kept as the bounce's resting point. The node
		// is then put back at its original position so the tweens start from where the item was
		// drawn.
		Vector2 originalPosition = item.Node.Position;

		// Get our end position(s)
		if (tile2 != null)
		{
			item.SetPosition(new FPoint2(tile2.Point.x, tile2.Point.y));
		}
		else
		{
			item.SetPosition(new FPoint2(tile1.Point.x, tile1.Point.y));
		}
		Vector2 modelEndPosition = item.Node.Position;

		item.Node.Position = originalPosition;
		// Tile centres sit half a tile into the tile, so tile (2, 4) goes through
		// GetVisualPosition as (2.5, 4.5).
		Vector2 tile1EndPosition = this.GetVisualPosition(new Vector2(tile1.Point.x + 0.5f, tile1.Point.y + 0.5f));

		float visualDistance = (originalPosition - tile1EndPosition).magnitude;
		float totalVisualDistance = visualDistance;
		float tileSlideTime = timePerTile * visualDistance;

		float totalEndTime = slideDelay;

		GoTween tween = null;

		// With a single leg the completion callback sits on that leg. With two legs it goes on the
		// second one, so the sound or effect fires when the item reaches its last tile, not the
		// intermediate one.
		if (tile2 == null)
		{
			GoTweenConfig config = new GoTweenConfig().vector2Prop("Position", tile1EndPosition).setEaseType(G.QuadIn);

			// playImpactSound takes precedence: such items get OnSlideComplete, which also runs
			// the announce for AI items, so the mob branch only matters when no sound is wanted.
			// The IsAI check is made when the tween is built, not when it finishes.
			if (playImpactSound)
			{
				config.onComplete(delegate(AbstractGoTween t) {
					OnSlideComplete(t, item);
				});
			}
			else if (playMobSpawnFX && item.Player.IsAI)
			{
				config.onComplete(delegate(AbstractGoTween t) {
					OnMobSlideComplete(t, item);
				});
			}

			tween = new GoTween(item.Node, tileSlideTime, config);
		}
		else
		{
			tween = new GoTween(item.Node, tileSlideTime, new GoTweenConfig().vector2Prop("Position", tile1EndPosition).setEaseType(G.QuadIn));
		}

		// The flow places each tween at an absolute start time; the first leg starts at
		// slideDelay, which lets FillTiles2 stagger many items that each run in their own flow.
		GoTweenFlow sequence = new GoTweenFlow();
		sequence.insert(totalEndTime, tween);

		totalEndTime += tileSlideTime;

		if (tile2 != null)
		{
			Vector2 tile2EndPosition = this.GetVisualPosition(new Vector2(tile2.Point.x + 0.5f, tile2.Point.y + 0.5f));

			visualDistance = (tile1EndPosition - tile2EndPosition).magnitude;
			totalVisualDistance += visualDistance;
			float endTileSlideTime = timePerTile * visualDistance;

			// This second leg sets no ease type, so it uses the tween library's default rather
			// than QuadIn.
			GoTweenConfig config = new GoTweenConfig().vector2Prop("Position", tile2EndPosition);

			if (playImpactSound)
			{
				config.onComplete(delegate(AbstractGoTween t) {
					OnSlideComplete(t, item);
				});
			}
			else if (playMobSpawnFX && item.Player.IsAI)
			{
				config.onComplete(delegate(AbstractGoTween t) {
					OnMobSlideComplete(t, item);
				});
			}

			GoTween endTween	= new GoTween(item.Node, endTileSlideTime, config);
			sequence.insert(totalEndTime, endTween);

			totalEndTime += endTileSlideTime;
		}

		// Total visual distance can range from one tile to eleven tiles (theoretically)

		// Height
		float bounceHeight = MinimumBounceHeight;
		// Bounce height and time grow linearly with the total distance travelled, reaching their
		// maximum at nine tile widths, with no clamp beyond that. Example: Minimum 0.1, Maximum
		// 0.5, TileSize.x 1 and a 4.5 unit slide give 0.1 + 0.4 * 4.5 / 9 = 0.3.
		bounceHeight += (MaximumBounceHeight - MinimumBounceHeight) * totalVisualDistance / (9f * TileSize.x);

		// Time
		float bounceTime = MinimumBounceTime;
		bounceTime += (MaximumBounceTime - MinimumBounceTime) * totalVisualDistance / (9f * TileSize.x);

		// The up phase lifts the node bounceHeight above the resting point while scaling it to
		// 1.15. The down phase, inserted bounceTime later, returns it to the resting point at
		// scale 1.
		Vector2 upPos = new Vector2(modelEndPosition.x, modelEndPosition.y + bounceHeight);
		GoTween upTweenProps = new GoTween(item.Node, bounceTime, new GoTweenConfig().floatProp("Scale", 1.15f).vector2Prop("Position", upPos).setEaseType(GoEaseType.QuadOut));
		GoTween downTweenProps = new GoTween(item.Node, bounceTime, new GoTweenConfig().floatProp("Scale", 1f).vector2Prop("Position", modelEndPosition).setEaseType(G.QuadIn));

		sequence.insert(totalEndTime, upTweenProps);
		sequence.insert(totalEndTime + bounceTime, downTweenProps);
		sequence.play();

		// Excludes the bounce: the flow runs for another 2 * bounceTime after this time.
		return totalEndTime;
	}

	/// <summary>
	/// Completion callback for slides that should play the item type's impact sound; AI-owned items
	/// additionally get the announce animation with the spawn impact effect.
	/// </summary>
	protected void OnSlideComplete(AbstractGoTween tween, FItem item)
	{
		FApp.SoundManager.PlaySoundSet(item.Type.ImpactSoundSet);

		if (item.Player.IsAI)
		{
			PlayMobAnnounceAnimAndEffects(item, true);
		}
	}

	/// <summary>
	/// Completion callback for the no-sound path. Here it is attached only for AI-owned items, and
	/// it always requests the spawn impact effect.
	/// </summary>
	protected void OnMobSlideComplete(AbstractGoTween tween, FItem item)
	{
		PlayMobAnnounceAnimAndEffects(item, true);
	}

	/// <summary>
	/// Does nothing for a null item or a type with MobAnnounce off. Otherwise it can spawn the
	/// "MobSpawn" impact effect on the item, skipping it quietly when the manager returns none. It
	/// then plays the Announce animation, and plays the announce sound set only when that set is
	/// non-null and non-empty.
	/// </summary>
	public void PlayMobAnnounceAnimAndEffects(FItem item, bool playMobSpawnImpactEffect)
	{
		if (item == null)
		{
			return;
		}

		if (!item.Type.MobAnnounce)
		{
			return;
		}

		if (playMobSpawnImpactEffect)
		{
			FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect("MobSpawn");
			if (impactEffect != null)
			{
				impactEffect.SpawnOnTarget(item);
			}
		}
		item.PlayAnimation("Announce", false, true, true);

		if (item.Type.AnnounceSoundSet != null && item.Type.AnnounceSoundSet.Length > 0)
		{
			item.PlaySoundSet(item.Type.AnnounceSoundSet);
		}
	}

    /// <summary>
    /// Scans the map row by row and returns true at the first tile that reports CanFill2; null
    /// tiles are skipped, and an empty map gives false.
    /// </summary>
    public bool HasEmptyFillableTiles()
    {
        for (int y = 0; y < mTileMap.Size.y; y++)
        {
            for (int x = 0; x < mTileMap.Size.x; x++)
            {
                FTile tile = mTileMap.GetTile(x, y);
                if (tile != null && tile.CanFill2())
                {
                    return true;
                }
            }
        }
        return false;
    }

	/// <summary>
	/// Resolves the loot table by name and delegates; an unknown name yields a null table and
	/// therefore a null result. This overload never draws from the shuffle pool.
	/// </summary>
	public FItemType GenerateItemTypeThatWillNotMatch(string lootTableName, int x, int y, bool checkForward = true)
	{
		return GenerateItemTypeThatWillNotMatch(FApp.LootTableManager.GetLootTable(lootTableName), x, y, checkForward);
	}

	/// <summary>
	/// Tries up to maxAttempts candidates for tile (x, y) and returns the first one the tile
	/// accepts that would not complete a line of three with items already around it. A candidate
	/// comes from the shuffle pool when useShuffleItems is set, otherwise from mQueuedSpawns,
	/// otherwise from a fresh roll. Returns null for a missing table or tile, an empty shuffle
	/// pool, an empty roll, or when every attempt is rejected.
	/// </summary>
	public FItemType GenerateItemTypeThatWillNotMatch(FLootTable lootTable, int x, int y, bool checkForward = true, bool useShuffleItems = false)
	{
		using (new FScopedPerf("FWorld.GenerateItemTypeThatWillNotMatch"))
		{
			if (lootTable == null)
			{
				return null;
			}

			FTile tile = GetTileFromPoint(x, y);
			if (tile == null)
			{
				return null;
			}

			FItemType itemType = null;

			List<FItemType> rolledItemTypes;

			FItem other;
			FItem otherThis;

			// Bounds the retry loop so a table whose results are all rejected cannot spin forever;
			// running out returns null, and FillTiles2 then leaves the tile empty.
			int maxAttempts = 1000;

			int shuffleItemIndex = -1;

			for (int i = 0; i < maxAttempts; i++)
			{
				itemType = null;

				if (useShuffleItems)
				{
					if (mShuffleItems.Count <= 0)
					{
						return null;
					}
					// Picks a random index in [0, Count). The item leaves the pool only after the
					// candidate passes every check, so rejected picks stay available for later
					// attempts.
					shuffleItemIndex = Random.RangeIntExclusive(0, mShuffleItems.Count);
					itemType = mShuffleItems[shuffleItemIndex].Type;
				}
				else if (mQueuedSpawns.Count > 0)
				{
					// First we try to see if there is a queued item type we can use
					// These queued item types have spawned in sets of items from the 
					// latest passable item type we rolled.
					for (int j = 0; j < mQueuedSpawns.Count; j++)
					{
						// A queued type is taken only if this tile accepts it, and it leaves the
						// queue as soon as it is picked.
						if (tile.IsPassableFor(mQueuedSpawns[j]))
						{
							itemType = mQueuedSpawns[j];
							mQueuedSpawns.RemoveAt(j);
							break;
						}
					}
				}

				if (itemType == null)
				{
					// A roll may return several types. The first is tried now, and the rest are
					// appended to mQueuedSpawns, so later attempts and later tiles draw them
					// before rolling again.
					rolledItemTypes = FApp.ItemTypeManager.RollItems(ControlPlayer, lootTable, sFillRandom);
					if (rolledItemTypes == null || rolledItemTypes.Count <= 0)
					{
						return null;
					}
					itemType = rolledItemTypes[0];

					// Save types for later if we ended up rolling more than one.
					for (int j = 1; j < rolledItemTypes.Count; j++)
					{
						mQueuedSpawns.Add(rolledItemTypes[j]);
					}
				}

				// Shuffle and rolled types can still be refused by the tile; a refused candidate
				// just costs one attempt.
				if (!tile.IsPassableFor(itemType))
				{
					continue;
				}

				// Only matchable types are checked. A neighbour pair blocks the candidate when
				// both neighbours share its MatchKey and neither uses MatchAnyMatchKey, so a
				// candidate whose own key is MatchAnyMatchKey is never rejected here. Example:
				// items keyed A at (x-1, y) and (x-2, y) reject a candidate keyed A, and the loop
				// retries.
				if (itemType.Matchable)
				{
					// Skip a type that would create a match.
					other = GetItemOnTile(x - 1, y);
					otherThis = GetItemOnTile(x - 2, y);
					if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
						&& otherThis.Type.MatchKey == itemType.MatchKey 
						&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
						&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
					{
						continue;
					}

					// Same test for the two tiles at lower y.
					other = GetItemOnTile(x, y - 1);
					otherThis = GetItemOnTile(x, y - 2);
					if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
						&& otherThis.Type.MatchKey == itemType.MatchKey
						&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
						&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
					{
						continue;
					}

					// checkForward also covers the far sides, which matter when the board around
					// (x, y) is already populated. That means the two tiles at higher x, the pair
					// straddling x, the two tiles at higher y, and the pair straddling y.
					if (checkForward)
					{
						other = GetItemOnTile(x + 1, y);
						otherThis = GetItemOnTile(x + 2, y);
						if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
							&& otherThis.Type.MatchKey == itemType.MatchKey
							&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
							&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
						{
							continue;
						}

						other = GetItemOnTile(x - 1, y);
						otherThis = GetItemOnTile(x + 1, y);
						if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
							&& otherThis.Type.MatchKey == itemType.MatchKey
							&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
							&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
						{
							continue;
						}

						other = GetItemOnTile(x, y + 1);
						otherThis = GetItemOnTile(x, y + 2);
						if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
							&& otherThis.Type.MatchKey == itemType.MatchKey
							&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
							&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
						{
							continue;
						}

						other = GetItemOnTile(x, y - 1);
						otherThis = GetItemOnTile(x, y + 1);
						if (other != null && otherThis != null && other.Type.MatchKey == itemType.MatchKey
							&& otherThis.Type.MatchKey == itemType.MatchKey
							&& other.Type.MatchKey != FItemType.MatchAnyMatchKey 
							&& otherThis.Type.MatchKey != FItemType.MatchAnyMatchKey)
						{
							continue;
						}
					}
				}

				// Consumes the accepted shuffle item so each pool entry is placed at most once.
				if (useShuffleItems)
				{
					mShuffleItems.RemoveAt(shuffleItemIndex);
				}

				return itemType;
			}

			return null;
		}
	}

    /// <summary>
    /// Fills empty tiles column by column from the resolved loot table and returns the latest end
    /// time among the drop animations. It returns 0 when nothing dropped or no table was found.
    /// With dropTiles, only the run of fillable or sliding tiles at the high-y end of each column
    /// is filled, and each new item falls from above; without it, every fillable tile is filled and
    /// the item pulses in scale. doingShuffle leaves tiles in mEmptyTilesForShuffle empty and draws
    /// types from the shuffle pool.
    /// </summary>
    public float FillTiles2(string lootTableName, bool preventMatches, bool initialFill = false, bool dropTiles = true, bool doingShuffle = false)
    {
        using (new FScopedPerf("FWorld.FillTiles2"))
		{
			FLootTable lootTable = GetLootTableForFill(lootTableName, initialFill);
			if (lootTable == null)
			{
				return 0f;
			}

			FItem item;

			float totalEndTime = 0f;

			float timePerTile = 1f / FallSpeed;

			if (dropTiles)
			{
				timePerTile /= 2f;
			}

			// Accumulates across all columns rather than per column, so each dropped item starts
			// SlideDelay after the previous one; with SlideDelay 0.05, the tenth drop starts 0.45
			// seconds in.
			float slideDelay = 0f;

			for (int x = 0; x < mTileMap.Size.x; x++)
			{
				// Only the first item dropped in each column gets playImpactSound, so one impact
				// sound plays per column; later items pass playMobSpawnFX instead, which only
				// affects AI-owned items.
				bool playedSystemSound = true;

				// Without dropTiles the offset equals the height, so the loop below visits every
				// row.
				int closestBottomTileYOffset = mTileMap.Size.y;

				if (dropTiles)
				{
					// Counts tiles downward from the highest-y row until a null tile or one that
					// can neither be filled nor slide. Example: with height 9, rows 8, 7 and 6
					// fillable and row 5 blocked, the count is 3. Rows 6 to 8 are then filled, and
					// each item starts 3 tiles above its own tile.
					closestBottomTileYOffset = 0;
					for (int y = mTileMap.Size.y - 1; y >= 0; y--)
					{
						FTile checkTile = mTileMap.GetTile(x, y);
						if (checkTile == null)
						{
							break;
						}
						if (!checkTile.CanFill2() && !checkTile.Slide)
						{
							break;
						}
						closestBottomTileYOffset++;
					}
					
					// A column whose highest tile is blocked or missing gets nothing.
					if (closestBottomTileYOffset <= 0)
					{
						continue;
					}
				}

				for (int y2 = mTileMap.Size.y - closestBottomTileYOffset; y2 < mTileMap.Size.y; y2++)
				{
					FTile tile = mTileMap.GetTile(x, y2);
					if (tile == null)
					{
						continue;
					}

					// Sliding tiles that are counted into the run but are not fillable are skipped
					// here; they only lengthen the drop distance.
					if (tile.CanFill2())
					{
						// Shuffle and check for existing items on emptyTiles
						if (doingShuffle)
						{
							// Tiles listed in mEmptyTilesForShuffle are left unfilled; their
							// stored coordinates are truncated to ints for the comparison.
							bool isEmptyShuffleTile = false;
							int count1 = mEmptyTilesForShuffle.Count;
							for (int i = 0; i < count1; i++)
							{
								Vector2 emptyTiles = mEmptyTilesForShuffle[i];
								if (x == (int)emptyTiles.x && y2 == (int)emptyTiles.y)
								{
									isEmptyShuffleTile = true;
									break;
								}
							}
							if (isEmptyShuffleTile)
							{
								continue;
							}
						}

						FItemType itemType = null;

						if (preventMatches)
						{
							// Passes checkForward so the whole neighbourhood is checked and,
							// during a shuffle, draws from the shuffle pool.
							itemType = GenerateItemTypeThatWillNotMatch(lootTable, tile.Point.x, tile.Point.y, true, doingShuffle);
						}
						else
						{
							// Without match prevention the type still comes from the queue first,
							// then from up to 1000 rolls that only have to suit the tile, so
							// matches may be created.
							if (mQueuedSpawns.Count > 0)
							{
								// First we try to see if there is a queued item type we can use
								// These queued item types have spawned in sets of items from the 
								// latest passable item type we rolled.
								for (int j = 0; j < mQueuedSpawns.Count; j++)
								{
									if (tile.IsPassableFor(mQueuedSpawns[j]))
									{
										itemType = mQueuedSpawns[j];
										mQueuedSpawns.RemoveAt(j);
										break;
									}
								}
							}

							if (itemType == null)
							{
								// Unfortunately I have to repeat this code because in the alternative case we
								// don't prevent creating a match automatically, so we need to let it try
								// to find another thing to spawn on this tile.
								for (int attempt = 0; attempt < 1000; attempt++)
								{
									// Unlike the match-preventing path, this roll passes null
									// instead of sFillRandom.
									List<FItemType> rolledItemTypes = FApp.ItemTypeManager.RollItems(ControlPlayer, lootTable, null);
									if (rolledItemTypes == null || rolledItemTypes.Count <= 0)
									{
										itemType = null;
										break;
									}

									if (!tile.IsPassableFor(rolledItemTypes[0]))
									{
										continue;
									}

									itemType = rolledItemTypes[0];

									// Save types for later if we ended up rolling more than one.
									for (int j = 1; j < rolledItemTypes.Count; j++)
									{
										mQueuedSpawns.Add(rolledItemTypes[j]);
									}
									break;
								}
							}
						}

						// No usable type leaves the tile empty and skips the animation and the
						// spawn tracking.
						if (itemType == null)
						{
							continue;
						}

						item = null;

						// The owner follows the type's flags: Human if SpawnAsHuman, else AI if
						// SpawnAsAI, else World. SpawnAsHuman wins when both are set.
						if (itemType.SpawnAsHuman)
						{
							item = this.CreateItem(itemType, tile.Point, GetPlayer(FPlayer.Types.Human));
						}
						else if (itemType.SpawnAsAI)
						{
							item = this.CreateItem(itemType, tile.Point, GetPlayer(FPlayer.Types.AI));
						}
						else
						{
							item = this.CreateItem(itemType, tile.Point, GetPlayer(FPlayer.Types.World));
						}

						if (item == null || item.Node == null)
						{
							continue;
						}

						// Compares RangeFloat(0, 100) against a percentage, so a value of 5 makes
						// about one eligible item in twenty a bonus resource. RefreshResourceBonus
						// is called for every item, with false when the item is not a bonus.
						bool isBonusResource = false;
						if (itemType.CanBeABonusResource)
						{
							float bonusRandom = mRandom.RangeFloat(0, 100);
							if (bonusRandom < BonusResourcesPercentChanceToSpawn)
							{
								isBonusResource = true;
							}
						}
						item.RefreshResourceBonus(isBonusResource);

						float newEndTime = 0f;
						
						if (dropTiles)
						{
							// Starts the node closestBottomTileYOffset tiles above its tile
							// centre, so every item in the run falls the same distance; with
							// offset 3, the item for row 6 starts at y 9.5.
							Vector2 desiredPosition = new Vector2(item.CurrentTile.Point.x + 0.5f, item.CurrentTile.Point.y + 0.5f + closestBottomTileYOffset);
							Vector2 visualDesiredPosition = this.GetVisualPosition(desiredPosition);
							
							item.Node.Position = visualDesiredPosition;
							
							newEndTime = SlideItemToTile(item, item.CurrentTile, null, slideDelay, playedSystemSound, true);
							
							playedSystemSound = false;
							
							// The stagger only advances when SlideItemToTile returns a positive
							// time, which it does not for a null item, tile or node.
							if (newEndTime > 0)
							{
								slideDelay += SlideDelay;
							}
						}
						else
						{
							// Pop-in used without dropping: the item scales to 1.25 and back over
							// 0.1 seconds each. This does not feed the returned end time.
							GoTween upTweenProps = new GoTween(item.Node, 0.1f, new GoTweenConfig().floatProp("Scale", 1.25f) );
							GoTween downTweenProps = new GoTween(item.Node, 0.1f, new GoTweenConfig().floatProp("Scale", 1f) );
							
							GoTweenChain chain = new GoTweenChain();
							chain.append(upTweenProps);
							chain.append(downTweenProps);
							chain.play();
						}
						
						if (newEndTime > totalEndTime)
						{
							totalEndTime = newEndTime;
						}
						
						// Records the type of every created item, whether it dropped or popped in.
						this.TrackAbstractItemSpawn(itemType);
					}
				}
			}

			return totalEndTime;
		}
	}

	// This is a little wasteful, so I wouldn't use it outside of initialization.
	protected FLootTable GetLootTableForFill(string lootTableName, bool firstRound)
	{
		// The named table wins. If it is missing, the level's StartLootTable is tried on the first
		// round only, then the level's LootTable, then a table named "Items". The result can still
		// be null, which makes FillTiles2 return 0.
		FLootTable lootTable = FApp.LootTableManager.GetLootTable(lootTableName);
		if (lootTable != null)
		{
			return lootTable;
		}
		
		// If first round, check for a StartLootTable associated with this level
		if (firstRound)
		{
			lootTable = FApp.LootTableManager.GetLootTable(StartLootTable);
		}
		
		// Then check to see if this level has one associated with it at all.
		if (lootTable == null)
		{
			lootTable = FApp.LootTableManager.GetLootTable(LootTable);
			
			// Finally, look for a default table
			if (lootTable == null)
			{
				lootTable = FApp.LootTableManager.GetLootTable("Items");
			}
		}

		return lootTable;
	}

	/// <summary>
	/// Reports whether lines around two orthogonally adjacent positions hold a match, adding the
	/// matched items to matchedItems when one is given. a may be null if aTile supplies its
	/// position, but b must be on a tile. Positions that coincide or differ in both coordinates
	/// return false at once. Each scan covers at most MinimumMatchCount tiles on either side of a's
	/// position and returns on the first run that CheckForMatchInternal accepts.
	/// </summary>
	public bool CheckForMatchLimitedScope(FItem a, FItem b, List<FItem> matchedItems = null, FTile aTile = null)
	{
		using (new FScopedPerf("FWorld.CheckForMatchLimitedScope"))
		{
			bool isColumn = true;
			int xPoint = a == null ? aTile.Point.x : a.CurrentTile.Point.x;
			int yPoint = a == null ? aTile.Point.y : a.CurrentTile.Point.y;
			int xPoint2 = b.CurrentTile.Point.x;
			int yPoint2 = b.CurrentTile.Point.y;
			if ((xPoint == xPoint2 && yPoint == yPoint2) || (xPoint != xPoint2 && yPoint != yPoint2))

			{
				return false;
			}
			else
			{
				// Positions sharing x set isColumn to false; positions sharing y keep it true.
				if (xPoint == xPoint2)
				{
					isColumn = false;
				}
				else if (yPoint == yPoint2)
				{
					isColumn = true;
				}
			}

			int originalX = xPoint;
			int originalY = yPoint;

			mTempTargets2.Clear();

			int x;
			int y;

			// When checking a column we do rows and when checking a row we do columns.
			if (isColumn)
			{
				// This branch scans the row through a's position, then in one pass the column
				// through it and the column one step higher in x. Example: MinimumMatchCount 3,
				// originalX 1 and width 8 give the window x = 0 to 4.
				y = originalY;
				int lowX = System.Math.Max(0, originalX - MinimumMatchCount);
				int highX = System.Math.Min(mTileMap.Size.x - 1, originalX + MinimumMatchCount);
				
				mTempTargets.Clear();
				
				for (x = lowX; x <= highX; x++)
				{
					// Each scan keeps its current run in mTempTargets. An empty or unmatchable
					// cell ends the run, which is offered to CheckForMatchInternal before being
					// cleared.
					FItem item = GetItemOnTile(x, y);
					if (item == null || !item.CanMatch)
					{
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							return true;
						}
						mTempTargets.Clear();
					}
					else if (mTempTargets.Count <= 0)
					{
						mTempTargets.Add(item);
					}
					else if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
					{
						// While the run's first item carries MatchAnyMatchKey, each new item is
						// inserted at the front, so the run's key then comes from the newest item.
						// Once the first item has a concrete key, that key decides the run.
						mTempTargets.Insert(0, item);
					}
					else
					{
						// A same-key or MatchAnyMatchKey item extends the run, provided
						// RequiredMatchKey is unset or equals the item's key. Once the run reaches
						// MinimumMatchCount and CheckForMatchInternal accepts it, the call
						// returns.
						if (item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							if (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey)
							{
								mTempTargets.Add(item);
								if (mTempTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, mTempTargets))
								{
									if (matchedItems != null)
									{
										for (int i = 0; i < mTempTargets.Count; i++)
										{
											matchedItems.Add(mTempTargets[i]);
										}
									}
									return true;
								}
								
								continue;
							}
						}
						
						// A mismatching item ends the run, which is offered to
						// CheckForMatchInternal. If that fails, a new run starts with this item.
						// The previous cell's item also joins the new run when it is the wildcard
						// item type.
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							
							return true;
						}
						FItem wildcardItem = GetItemOnTile(x - 1, y);
						mTempTargets.Clear();
						mTempTargets.Add(item);
						if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
						{
							mTempTargets.Add(wildcardItem);
						}
					}
				}
				
				// A run still open at highX is dropped here unless it was already accepted while
				// growing.
				mTempTargets.Clear();

				x = originalX;
				int lowY = System.Math.Max(0, originalY - MinimumMatchCount);
				int highY = System.Math.Min(mTileMap.Size.y - 1, originalY + MinimumMatchCount);

				// Holds the run for the neighbouring line, filled in the same loop; it is
				// allocated per call rather than shared.
				List<FItem> cachedTargets = new List<FItem>();

				for (y = lowY; y <= highY; y++)
				{
					FItem item = GetItemOnTile(x, y);
					if (item != null && item.CanMatch)
					{
						if (mTempTargets.Count <= 0)
						{
							mTempTargets.Add(item);
						}
						else if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							mTempTargets.Insert(0, item);
						}
						else
						{
							// extendedRun replaces the continue used in the first scan, so the
							// step for the neighbouring line that follows still runs in this
							// iteration.
							bool extendedRun = false;
							if (item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
							{
								if (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey)
								{
									mTempTargets.Add(item);
									if (mTempTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, mTempTargets))
									{
										if (matchedItems != null)
										{
											for (int i = 0; i < mTempTargets.Count; i++)
											{
												matchedItems.Add(mTempTargets[i]);
											}
										}
										return true;
									}
									
									extendedRun = true;
								}
							}
							
							if (!extendedRun)
							{
								if (CheckForMatchInternal(mTempTargets2, mTempTargets))
								{
									if (matchedItems != null)
									{
										for (int i = 0; i < mTempTargets.Count; i++)
										{
											matchedItems.Add(mTempTargets[i]);
										}
									}
									
									return true;
								}
								FItem wildcardItem = GetItemOnTile(x, y - 1);
								mTempTargets.Clear();
								mTempTargets.Add(item);
								if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
								{
									mTempTargets.Add(wildcardItem);
								}
							}
						}
					}
					else
					{
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							return true;
						}
						mTempTargets.Clear();
					}
					// Same run rules applied to the column at x + 1, kept in cachedTargets.
					FItem item2 = GetItemOnTile(x + 1, y);
					if (item2 != null && item2.CanMatch)
					{
						if (cachedTargets.Count <= 0)
						{
							cachedTargets.Add(item2);
						}
						else if (cachedTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							cachedTargets.Insert(0, item2);
						}
						else
						{
							if (item2.Type.MatchKey == cachedTargets[0].Type.MatchKey || item2.Type.MatchKey == FItemType.MatchAnyMatchKey)
							{
								if (!FUtil.Valid(RequiredMatchKey) || item2.Type.MatchKey == RequiredMatchKey)
								{
									cachedTargets.Add(item2);
									if (cachedTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, cachedTargets))
									{
										if (matchedItems != null)
										{
											for (int i = 0; i < cachedTargets.Count; i++)
											{
												matchedItems.Add(cachedTargets[i]);
											}
										}
										return true;
									}
									
									continue;
								}
							}
							if (CheckForMatchInternal(mTempTargets2, cachedTargets))
							{
								if (matchedItems != null)
								{
									for (int i = 0; i < cachedTargets.Count; i++)
									{
										matchedItems.Add(cachedTargets[i]);
									}
								}
								return true;
							}
							// Previous cell of the neighbouring column, checked for a wildcard to
							// carry into the new run.
							FItem wildcardItem = GetItemOnTile(x + 1, y - 1);
							cachedTargets.Clear();
							cachedTargets.Add(item2);
							if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
							{
								cachedTargets.Add(wildcardItem);
							}
						}
					}
					else
					{
						if (CheckForMatchInternal(mTempTargets2, cachedTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < cachedTargets.Count; i++)
								{
									matchedItems.Add(cachedTargets[i]);
								}
							}
							return true;
						}
						cachedTargets.Clear();
					}
				}
			}
			else
			{
				// Mirrors the other branch: the column through a's position comes first, then the
				// row through it together with the row one step higher in y.
				x = originalX;
				int lowY = System.Math.Max(0, originalY - MinimumMatchCount);
				int highY = System.Math.Min(mTileMap.Size.y - 1, originalY + MinimumMatchCount);

				mTempTargets.Clear();

				for (y = lowY; y <= highY; y++)
				{
					FItem item = GetItemOnTile(x, y);
					if (item == null || !item.CanMatch)
					{
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							return true;
						}
						mTempTargets.Clear();
					}
					else if (mTempTargets.Count <= 0)
					{
						mTempTargets.Add(item);
					}
					else if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
					{
						mTempTargets.Insert(0, item);
					}
					else
					{
						if (item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							if (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey)
							{
								mTempTargets.Add(item);
								if (mTempTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, mTempTargets))
								{
									if (matchedItems != null)
									{
										for (int i = 0; i < mTempTargets.Count; i++)
										{
											matchedItems.Add(mTempTargets[i]);
										}
									}
									return true;
								}
								
								continue;
							}
						}
						
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							
							return true;
						}
						// Previous cell in the column, checked for a wildcard to carry into the
						// new run.
						FItem wildcardItem = GetItemOnTile(x, y - 1);
						mTempTargets.Clear();
						mTempTargets.Add(item);
						if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
						{
							mTempTargets.Add(wildcardItem);
						}
					}
				}
				
				mTempTargets.Clear();

				y = originalY;
				int lowX = System.Math.Max(0, originalX - MinimumMatchCount);
				int highX = System.Math.Min(mTileMap.Size.x - 1, originalX + MinimumMatchCount);

				List<FItem> cachedTargets = new List<FItem>();

				for (x = lowX; x <= highX; x++)
				{
					FItem item = GetItemOnTile(x, y);
					if (item != null && item.CanMatch)
					{
						if (mTempTargets.Count <= 0)
						{
							mTempTargets.Add(item);
						}
						else if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							mTempTargets.Insert(0, item);
						}
						else
						{
							bool extendedRun = false;
							if (item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
							{
								if (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey)
								{
									mTempTargets.Add(item);
									if (mTempTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, mTempTargets))
									{
										if (matchedItems != null)
										{
											for (int i = 0; i < mTempTargets.Count; i++)
											{
												matchedItems.Add(mTempTargets[i]);
											}
										}
										return true;
									}
									
									extendedRun = true;
								}
							}
							
							if (!extendedRun)
							{
								if (CheckForMatchInternal(mTempTargets2, mTempTargets))
								{
									if (matchedItems != null)
									{
										for (int i = 0; i < mTempTargets.Count; i++)
										{
											matchedItems.Add(mTempTargets[i]);
										}
									}
									
									return true;
								}
								FItem wildcardItem = GetItemOnTile(x - 1, y);
								mTempTargets.Clear();
								mTempTargets.Add(item);
								if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
								{
									mTempTargets.Add(wildcardItem);
								}
							}
						}
					}
					else
					{
						if (CheckForMatchInternal(mTempTargets2, mTempTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < mTempTargets.Count; i++)
								{
									matchedItems.Add(mTempTargets[i]);
								}
							}
							return true;
						}
						mTempTargets.Clear();
					}
					// Same run rules applied to the row at y + 1, kept in cachedTargets.
					FItem item2 = GetItemOnTile(x, y + 1);
					if (item2 != null && item2.CanMatch)
					{
						if (cachedTargets.Count <= 0)
						{
							cachedTargets.Add(item2);
						}
						else if (cachedTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
						{
							cachedTargets.Insert(0, item2);
						}
						else
						{
							if (item2.Type.MatchKey == cachedTargets[0].Type.MatchKey || item2.Type.MatchKey == FItemType.MatchAnyMatchKey)
							{
								if (!FUtil.Valid(RequiredMatchKey) || item2.Type.MatchKey == RequiredMatchKey)
								{
									cachedTargets.Add(item2);
									if (cachedTargets.Count >= MinimumMatchCount && CheckForMatchInternal(mTempTargets2, cachedTargets))
									{
										if (matchedItems != null)
										{
											for (int i = 0; i < cachedTargets.Count; i++)
											{
												matchedItems.Add(cachedTargets[i]);
											}
										}
										return true;
									}
									
									continue;
								}
							}
							if (CheckForMatchInternal(mTempTargets2, cachedTargets))
							{
								if (matchedItems != null)
								{
									for (int i = 0; i < cachedTargets.Count; i++)
									{
										matchedItems.Add(cachedTargets[i]);
									}
								}
								return true;
							}
							// Previous cell of the row at y + 1, checked for a wildcard to carry
							// into the new run.
							FItem wildcardItem = GetItemOnTile(x - 1, y + 1);
							cachedTargets.Clear();
							cachedTargets.Add(item2);
							if (wildcardItem != null && wildcardItem.Type == FApp.ItemTypeManager.WildcardItemType)
							{
								cachedTargets.Add(wildcardItem);
							}
						}
					}
					else
					{
						if (CheckForMatchInternal(mTempTargets2, cachedTargets))
						{
							if (matchedItems != null)
							{
								for (int i = 0; i < cachedTargets.Count; i++)
								{
									matchedItems.Add(cachedTargets[i]);
								}
							}
							return true;
						}
						cachedTargets.Clear();
					}
				}
			}

			// If no scan returned, the result rests on mTempTargets2, which was cleared on entry.
			// Empty means no match; otherwise its items are added to matchedItems and the call
			// reports a match.
			if (mTempTargets2.Count <= 0)
			{
				return false;
			}

			if (matchedItems != null)
			{
				for (int i = 0; i < mTempTargets2.Count; i++)
				{
					matchedItems.Add(mTempTargets2[i]);
				}
			}

			return true;
		}
	}

	#endregion
}
