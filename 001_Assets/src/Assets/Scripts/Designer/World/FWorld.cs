/*
 * Builds a level from its XML description, then serves as the world's hub for players,
 * coordinates, item counts, item creation and removal, and saving the map. InitializeXml reads the
 * root's child elements in document order, so Size and DefaultTerrain must come before Tiles, and
 * Name must come before any element whose key or loot-table name is built from mName. After that
 * loop it creates the pather, fills the tiles and switches the HUD panels. Items are tracked in
 * several places at once: per-type count arrays, per-type lists, their tile, their owner and
 * mItems. DestroyItem removes an item from every one of them, and QueueForDestroy defers that
 * removal.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;

public partial class FWorld : MonoBehaviour {
	/// <summary>
	/// Returns true on every path, because no branch aborts the load. Elements with unknown names
	/// are skipped. An element that appears twice overwrites scalar settings, while Objective, Tip
	/// and similar elements are appended.
	/// </summary>
	protected bool InitializeXml(XmlElement root) {
		int mapSizeX = 1;
		int mapSizeY = 1;
		int defaultTerrainTypeID = 0;
		
		// Initialize defaults
		LootTable = string.Empty;
		// These defaults are overwritten only by valid Rules attributes or by unnamed inline
		// tables. If none are set, the fallbacks after the loop apply.
		StartLootTable = string.Empty;
		PrizeBoxLootTable = string.Empty;
		BonusResourcesPercentChanceToSpawn = 0;
		BonusResourcesExtraAmount = 2;

		SetTileSizeAndCenter();
		mItemDesyncDetected = false;
		
		// Choose a random key
		if (sBaseRandomSeed < 0)
			sBaseRandomSeed = FRandom.Generic.RangeInt(0, 0xFFFF);
		// The base seed is consumed once. It is reset to -1 right after use, so the next load
		// picks a fresh random seed unless SetBaseRandomSeed is called again.
		mRandom.SetSeed(sBaseRandomSeed);
		sBaseRandomSeed = -1;

		if (sLevelRandomSeed < 0)
			sLevelRandomSeed = Random.RangeInt(0, 0xFFFF);
		// Unlike the base seed, the level seed is not reset here. Later loads reuse it until
		// ClearRandomKeyForLevel sets it back to -1.
		sFillRandom.SetSeed(sLevelRandomSeed);
		
		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element) continue;
			
			XmlElement element = node as XmlElement;
			
			if (element.Name == "Name") {
				mName = element.GetAttribute("Name");
			}
			else if (element.Name == "Background") {
				mBackground = element.GetAttribute("File");
			} 
			else if (element.Name == "Player") {
				// The World attribute takes precedence over Human, and an element with neither
				// becomes an AI player. Only the presence of the attribute matters, not its value.
				bool world = element.HasAttribute("World");
				bool human = element.HasAttribute("Human");
				FPlayer player = null;
				if (world) {
					player = AddPlayer(element.GetAttribute("Name"), FPlayer.Types.World);
				} else if (human) {
					player = AddPlayer(element.GetAttribute("Name"), FPlayer.Types.Human);
				}
				else {
					player = AddPlayer(element.GetAttribute("Name"), FPlayer.Types.AI);
				}
				
				for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; ++i) {
					FResourceType resType = FApp.ResourceManager.GetType(i);
					
					// Any attribute named after a resource type is added to that player's starting
					// amount. For example, Gold="50" adds 50 Gold.
					if (element.HasAttribute(resType.Name)) {
						player.AdjustResourceAmount(resType.Name, element.GetAttrib(resType.Name, 0));
						FApp.HUD.PageGame.UpdateResources = true;	// flag the need to update resource display				
					}
				}

				if (player.IsHuman) {
					// Human players also get the civ's extra turns and starting power, rounded to
					// whole numbers. For example, 2.5 extra turns rounds to 2 and 3.5 rounds to 4,
					// because Mathf rounds halves to the even value.
					player.AdjustResourceAmount("Turns", Mathf.RoundToInt(FApp.PlayerCiv.NumberOfExtraTurns));
					player.AdjustResourceAmount("Power", Mathf.RoundToInt(FApp.PlayerCiv.StartGameWithAPower));
					FApp.HUD.PageGame.UpdateResources = true;
				}

				string age = element.GetAttrib("StartingAge");
				int age_id = FApp.AgeManager.GetID(age);
				// An unknown or missing StartingAge gives a negative id, which leaves the player's
				// age unchanged.
				if (age_id >= 0)
					player.Age = age_id;

				int score = element.GetAttrib("StartingScore", -1);
				// The -1 default means "not given", so a StartingScore of 0 or more replaces the
				// score and anything below 0 is ignored.
				if (score > -1)
					player.Score = score;

				player.ParseTeamMembers(element);
			}
			else if (element.Name == "Size") {
				mapSizeX = element.GetAttrib("X", 1);
				mapSizeY = element.GetAttrib("Y", 1);
				// The centre is in tile units and can fall between tiles. For example, a 9x7 map
				// centres at (4.5, 3.5), and GetVisualPosition uses this point as its origin.
				CenterOfWorld = new Vector3(mapSizeX / 2.0f, mapSizeY / 2.0f, 0.0f);
			}
			else if (element.Name == "Music") {
				Music = element.GetAttrib("Name", string.Empty);
			}
			else if (element.Name == "DefaultTerrain") {
				string name = element.GetAttrib("Name", "Grass");
				FTerrainType tt = FApp.TerrainTypeManager.GetType(name);
				// An unknown terrain name falls back to type 0. The value only takes effect if
				// this element comes before Tiles.
				if (tt != null)
					defaultTerrainTypeID = tt.ID;
				else
					defaultTerrainTypeID = 0;
			}
			else if (element.Name == "Tiles") {
				mTileMap = new FTileMap();
				// The map is allocated with the size and default terrain read so far, and ReadXml
				// then fills in the listed tiles. If Size has not appeared yet, the map is 1x1.
				mTileMap.Allocate(mapSizeX, mapSizeY, defaultTerrainTypeID);
				mTileMap.ReadXml(element);
			}
			else if (element.Name == "Rules" ) {
				// Loot table
				string ltName = element.GetAttrib("LootTable", string.Empty);
				// Only non-empty names replace the current table names. An empty attribute keeps
				// whatever an earlier element or the defaults set.
				if (ltName.Valid())
					LootTable = ltName;
				ltName = element.GetAttrib("StartLootTable", string.Empty);
				if (ltName.Valid())
					StartLootTable = ltName;
				ltName = element.GetAttrib("PrizeBoxLootTable", string.Empty);
				if (ltName.Valid())
					PrizeBoxLootTable = ltName;
					
				// Collecting rules
				RequireMatches = element.GetAttrib("RequireMatches", true);
				AllowDiagonals = element.GetAttrib("AllowDiagonals", false);
				
				MinimumMatchCount = element.GetAttrib("MinimumMatchCount", 3);
				AllowMultipleMatchTypes = element.GetAttrib("AllowMultipleMatchTypes", false);
				MatchContiguous = element.GetAttrib("MatchContiguous", false);
				MinimumInitialSlideDistanceInPixels = element.GetAttrib("MinimumInitialSlideDistanceInPixels", 10);
				
				SwapTime = element.GetAttrib("SwapTime", 0.125f);
				FauxSwapTime = element.GetAttrib("FailSwapTime", 0.2f);
				MatchTimeBuffer = element.GetAttrib("MatchTimeBuffer", 0.05f);
				
				// Lock
				LockHitpoints = element.GetAttrib("LockHitpoints", 5);
				
				// Turns
				TurnWarnThreshold = element.GetAttrib("TurnWarnThreshold", 5);
				
				// Fall
				FallSpeed = element.GetAttrib("FallSpeed", 1000);
				
				// Cascade
				CascadeLimit = element.GetAttrib("CascadeLimit", 0);
				
				// Bounce
				MinimumBounceHeight = element.GetAttrib("MinimumBounceHeight", 15);
				MaximumBounceHeight = element.GetAttrib("MaximumBounceHeight", 45);
				MinimumBounceTime = element.GetAttrib("MinimumBounceTime", 0.04f);
				MaximumBounceTime = element.GetAttrib("MaximumBounceTime", 0.2f);
				
				// Other game timing
				SlideDelay = element.GetAttrib("SlideDelay", 0.01f);
				MatchDelayAfterPlayerTurn = element.GetAttrib("MatchDelayAfterPlayerTurn", 0.05f);
				SwipeDuration = element.GetAttrib("SwipeDuration", 0.35f);
				
				// FlyOff Timing
				ResourceFlyoffMoveDuration = element.GetAttrib("ResourceFlyoffMoveDuration", 0.2f);
				ResourceFlyoffHoldDuration = element.GetAttrib("ResourceFlyoffHoldDuration", 0.55f);
				
				// Undo
				UndoLimit = element.GetAttrib("UndoLimit", 5);

				// Powers
				StunDamageMultiplier = element.GetAttrib("StunDamageMultiplier", 1.5f);

				// Shuffles
				AllowShuffles = element.GetAttrib("AllowShuffles", true);
				
				// Panels on/off
				TurnsOn = element.GetAttrib("TurnsOn", true);
				ResourcePanelOn = element.GetAttrib("ResourcePanelOn", true);
				PowerPanelOn = element.GetAttrib("PowerPanelOn", true);
				TeachPanelOn = element.GetAttrib("TeachPanelOn", false);
				UnitPanelOn = element.GetAttrib("UnitPanelOn", true);
				IntroPopupOn = element.GetAttrib("IntroPopupOn", true);

				// Toots
				TootsEatType = element.GetAttrib("TootsEatType", string.Empty);
				DesiredHintKey = element.GetAttrib("DesiredHintKey", string.Empty);
				
				// Base
				MobBaseName = element.GetAttrib("MobBaseName", string.Empty);
				
				// Teaching
				float x = TeachPanelStart.x, y = TeachPanelStart.y;
				// The current start and end points serve as the defaults, so a missing X or Y
				// keeps the earlier coordinate instead of resetting it to zero.
				x = element.GetAttrib("TeachPanelStartX", x);
				y = element.GetAttrib("TeachPanelStartY", y);
				TeachPanelStart = new Vector2(x, y);
				x = TeachPanelEnd.x; 
				y = TeachPanelEnd.y;
				x = element.GetAttrib("TeachPanelEndX", x);
				y = element.GetAttrib("TeachPanelEndY", y);
				TeachPanelEnd = new Vector2(x, y);
				ForceAutomaticHints = element.GetAttrib("ForceAutomaticHints", false);
				HintDelay = element.GetAttrib("HintDelay", (int)FPlayerData.DefaultHintDelay);
				HintMatching = element.GetAttrib("HintMatching", true);
				TeachingDelay = element.GetAttrib("TeachDelay", 3);
				TeachMovement = element.GetAttrib("TeachMovement", false);
				TeachMovementTarget1 = element.GetAttrib("TeachMovementTarget1", string.Empty);
				TeachMovementTarget2 = element.GetAttrib("TeachMovementTarget2", string.Empty);
				TeachMatching = element.GetAttrib("TeachMatching", false);
				TeachAgeUp = element.GetAttrib("TeachAgeUp", false);
				TeachTrain = element.GetAttrib("TeachTrain", false);
				TeachTrainIndex = element.GetAttrib("TeachTrainIndex", 0);
				TeachTrainFindMob = element.GetAttrib("TeachTrainFindMob", false);

				// Powers
				ManualUnitPowersEnabled = element.GetAttrib("ManualUnitPowersEnabled", true);
				
				// Popups
				AllowAutoPopTips = element.GetAttrib("AllowAutoPopTips", true);
				
				string ageName = element.GetAttrib("AgeLimit", string.Empty);
				// A missing AgeLimit means 4. A name that is given but not found leaves AgeLimit
				// at its previous value.
				if (ageName.Valid()) {
					FAge age = FApp.AgeManager.GetAge(ageName);
					if (age != null)
						AgeLimit = age.ID;
				} else {
					AgeLimit = 4;
				}
				
				BonusGoldChieftain = element.GetAttrib("BonusGoldChieftain", 50);
				BonusScorePerTurn = element.GetAttrib("BonusScorePerTurn", 1000);
			}
			else if (element.Name == "Objective") {
				FObjective objective = new FObjective();
				// The owner key is "Map." plus the map name, so for a map named Forest it is
				// "Map.Forest". Name must precede this element for the key to be correct.
				objective.ReadXml(element, "Map." + mName);
				mObjectives.Add(objective);
			}
			else if (element.Name == "Tip") {
				// Each tip's id is its position in mTips at the moment it is read, so ids count up
				// from zero in document order.
				FTip tip = new FTip(mTips.Count);
				tip.ReadXml(element, "Map." + mName);
				mTips.Add(tip);
			}
			else if (element.Name == "FailTip") {
				string tipName = element.GetAttribute("Name");
				int failAttempts = element.GetAttrib("FailAttempts", -1);

				FTip tip = FTipManager.GetFailTip(tipName);
				if (tip != null) {
					// A FailAttempts value of 0 or more overrides the shared tip's count. Because
					// the tip comes from FTipManager, the change applies to the object held there.
					// Unknown tip names are dropped without notice.
					if (failAttempts >= 0)
						tip.FailAttempts = failAttempts;
					mFailTips.Add(tip);
				}
			}
			else if (element.Name == "Triggers") {
				mTriggers = FTriggerManager.CreateFromXml(element);
			}
			else if (element.Name == "LootTable") {
				FLootTable ft = new FLootTable();
				bool ft_loaded = ft.LoadXml(element);

				if (ft_loaded) {
					bool namedForMap = false;
					// An unnamed inline table gets the map's name plus "Loot", for example
					// "ForestLoot", and becomes this map's loot table. A named table is only
					// registered and does not change LootTable.
					if (!FUtil.Valid(ft.Name)) {
						ft.Name = mName + "Loot";
						namedForMap = true;
					}

					// If a table with this name is already registered, the new one is discarded
					// but the existing name is still used. This lets a map that is loaded again
					// point at the table from its first load.
					if (FApp.LootTableManager.GetLootTable(ft.Name) != null) {
						if (namedForMap)
							LootTable = ft.Name;
					}
					else if (FApp.LootTableManager.AddLootTable(ft) && namedForMap)
						LootTable = ft.Name;
				}
			}
			else if (element.Name == "StartLootTable") {
				FLootTable ft = new FLootTable();
				bool ft_loaded = ft.LoadXml(element);

				// This follows the same naming and registration rules as LootTable, with the
				// suffix "StartLoot", and it sets StartLootTable instead.
				if (ft_loaded) {
					bool namedForMap = false;
					if (!FUtil.Valid(ft.Name)) {
						ft.Name = mName + "StartLoot";
						namedForMap = true;
					}

					if (FApp.LootTableManager.GetLootTable(ft.Name) != null) {
						if (namedForMap)
							StartLootTable = ft.Name;
					}
					else if (FApp.LootTableManager.AddLootTable(ft) && namedForMap)
						StartLootTable = ft.Name;
				}
			}
			else if (element.Name == "ForbiddenItem") {
                string item = element.GetAttrib("Name", string.Empty);
				// Empty names and duplicates are ignored, so each forbidden item appears once.
				if (item.Valid() && !mForbiddenItems.Contains(item))
					mForbiddenItems.Add(item);
			}
			else if (element.Name == "Facebook") {				
				FacebookLevelObjectID = element.GetAttrib("ObjectID");
			}
			else if (element.Name == "PerkOverride") {				
				string presetStr = element.GetAttrib("Name");
				FPerk perk = FPerkManager.Get(presetStr);
				// Unknown perks, and overrides whose Enable attribute cannot be read, are skipped.
				// A repeated perk name overwrites the earlier setting.
				if (perk == null) {
					continue;
				}
				
				bool enable = false;
				if (!element.GetAttrib("Enable", ref enable)) {
					continue;
				}
				mPerkOverrides[presetStr] = enable;
			}
			else if (element.Name == "PerkIntroString") {
				string stringkey = element.GetAttrib("Name");
				if (stringkey == null) {
					continue;
				}
				// Only the last PerkIntroString element takes effect.
				PerkIntroString = FLoc.GetString(stringkey, false);
			}
			else if (element.Name == "PerkForce") {
				string perkName = element.GetAttrib("Name");
				if (perkName == null) {
					continue;
				}
				FPerkForceEntry pfe = new FPerkForceEntry();
				pfe.Name = perkName;
				pfe.PopupTitle = FLoc.GetString(element.GetAttrib("PopupTitle"), false);
				pfe.PopupDetails = FLoc.GetString(element.GetAttrib("PopupDetails"), false);
				// Each PerkForce element appends a new entry, including repeats of the same perk.
				PerksForced.Add(pfe);
			}
		}
		
		// The pather and the tile fill run only after the whole element loop, so they see the
		// final tile map and rules.
		mPather = new FPather();

		FillTiles2(string.Empty, true, true, false, false);
		
		// Update panels
		FApp.HUD.PageGame.EnableTurnPanel(TurnsOn);
		FApp.HUD.PageGame.EnableResourcePanel(ResourcePanelOn);
		FApp.HUD.PageGame.EnableUnitPanel(UnitPanelOn);
		FApp.HUD.PageGame.EnablePowerPanel(PowerPanelOn);
		FApp.HUD.PageGame.EnableTeachPanel(TeachPanelOn);

		// These are the fallback table names when neither Rules nor an inline table supplied one.
		if (!LootTable.Valid())
			LootTable = "Items";
		if (!StartLootTable.Valid())
			StartLootTable = "Items";
		if (!PrizeBoxLootTable.Valid())
			PrizeBoxLootTable = "PrizeBox1";

		return true;
	}
	
	
	public void ClearRandomKeyForLevel() {
		// Setting -1 makes the next InitializeXml choose a new random level seed.
		sLevelRandomSeed = -1;
	}
	
	
	public static void SetRandomKeyForLevel(int v) {
		sLevelRandomSeed = v;
	}
	
	
	public static void SetBaseRandomSeed(int v) {
		sBaseRandomSeed = v;
	}
	
	
	public void ReleaseStuff() {
		for (int i = 0; i < mItems.Count; ++i) {
			mItems[i].ReleaseStuff();
		}
	}
	
	
	/// <summary>
	/// Ids come from a counter that starts at zero and rises by one per added player. While players
	/// are only added here, each id equals its index in mPlayers, and GetPlayer(int) relies on
	/// that. The first human added becomes the controlled player unless ControlPlayerID is already
	/// set to 0 or more.
	/// </summary>
	protected FPlayer AddPlayer(string name, FPlayer.Types type) {
		FPlayer player = null;
		switch (type) {
			case FPlayer.Types.World: 	player = new FPlayerWorld(); break;
			case FPlayer.Types.Human: 	player = new FPlayerHuman(); break;
			case FPlayer.Types.AI: 		player = new FPlayerAI(); break;
		}
		
		if (player == null)
			return null;
		player.ID = mNextPlayerID;
		player.Name = name;
		if ((ControlPlayerID < 0) && player.IsHuman)
			ControlPlayerID = player.ID;
			
		mPlayers.Add(player);
		mNextPlayerID++;
		return player;
	}

	
	/// <summary>
	/// Returns the first player whose name matches, or null if none does.
	/// </summary>
	public FPlayer GetPlayer(string name) {
		for (int i = 0; i < mPlayers.Count; ++i) {
			if (mPlayers[i].Name == name)
				return mPlayers[i];
		}
		return null;
	}
	
	
	/// <summary>
	/// The id is used directly as an index into mPlayers. Ids outside the list return null instead
	/// of throwing.
	/// </summary>
	public FPlayer GetPlayer(int id) {
		if (id < 0 || id >= mPlayers.Count)
			return null;
		return mPlayers[id];
	}
	
	
	/// <summary>
	/// Returns the first player of the given type, so with two AI players only the earlier one is
	/// found.
	/// </summary>
	public FPlayer GetPlayer(FPlayer.Types type) {
		for (int i = 0; i < mPlayers.Count; ++i) {
			if (mPlayers[i].Type == type)
				return mPlayers[i];
		}
		return null;
	}
	
	
	/// <summary>
	/// Writes to the persistent data path, for example "&lt;persistentDataPath&gt;/ComboMap.xml" by
	/// default. An existing file keeps its document but has its root emptied of attributes and
	/// children, so only Size, DefaultTerrain and the tile data remain. Rules, players and
	/// objectives are not saved.
	/// </summary>
	public void SaveMap(string name = "ComboMap") {
		string path = Application.persistentDataPath + "/" + name + ".xml";
		XmlDocument xmlDoc = new XmlDocument();
		// Setting XmlResolver to null stops the load from resolving external resources referenced
		// by the file.
		xmlDoc.XmlResolver = null;
		XmlElement root = null;

		if (File.Exists(path)) {
			xmlDoc.Load(path);
			root = xmlDoc.DocumentElement;
			root.RemoveAll();
		} else {
			root = xmlDoc.CreateElement("ComboMap");
			xmlDoc.AppendChild(root);
		}
		
		
		
		XmlElement e = xmlDoc.CreateElement("Size");
		XmlAttribute a = xmlDoc.CreateAttribute("X");
		a.Value = mTileMap.Size.x.ToString();
		e.Attributes.Append(a);
		a = xmlDoc.CreateAttribute("Y");
		a.Value = mTileMap.Size.y.ToString();
		e.Attributes.Append(a);
		root.AppendChild(e);
		
		// DefaultTerrain is written only when its id resolves to a type, mirroring the element
		// InitializeXml reads.
		FTerrainType tt = FApp.TerrainTypeManager.GetType(mTileMap.DefaultTerrainTypeID);
		if (tt != null) {
			e  = xmlDoc.CreateElement("DefaultTerrain");
			a = xmlDoc.CreateAttribute("Name");
			a.Value = tt.Name;
			e.Attributes.Append(a);
			root.AppendChild(e);
		}
		
		mTileMap.WriteXml(xmlDoc, root);
		
		// The null encoding argument makes XmlTextWriter use its default encoding. The output is
		// indented by 4 spaces.
		XmlTextWriter xmlWriter = new XmlTextWriter(path, null);
		xmlWriter.Formatting = Formatting.Indented;
		xmlWriter.Indentation = 4;
		xmlDoc.Save(xmlWriter);
		xmlWriter.Close();
	}	
	
	
	public Vector2 GetVisualPosition(Vector2 p) {
		// Converts tile coordinates to coordinates relative to the world's centre. For example,
		// with centre (4,4) and 64x64 tiles, tile (5,3) maps to (64, -64).
		float x = (p.x - CenterOfWorld.x) * TileSize.x;
		float y = (p.y - CenterOfWorld.y) * TileSize.y;
		return new Vector2(x, y);
	}
	
	
	public Vector2 GetVisualPosition(Vector3 p) {
		float x = (p.x - CenterOfWorld.x) * TileSize.x;
		float y = (p.y - CenterOfWorld.y) * TileSize.y;
		return new Vector2(x, y);		
	}
	
	
	public Vector3 GetWorldPositionFromVisualPosition(Vector3 p) {
		// This is the inverse of GetVisualPosition: (64, -64) with the same centre and tile size
		// gives back (5, 3). The z value passes through unchanged.
		float x = p.x / TileSize.x + CenterOfWorld.x;
		float y = p.y / TileSize.y + CenterOfWorld.y;
		return new Vector3(x, y, p.z);
	}	
	
	
	public Vector3 GetScreenPosition(FPoint2 point, float offset = 0.5f) {
		// The offset is passed to FPoint2.ToVector3 before the conversion.
		return GetScreenPosition(point.ToVector3(offset));
	}
		
	
	public Vector3 GetScreenPosition(Vector3 position) {
		// The visual position is widened back to a Vector3 with z equal to 0, then scaled and
		// shifted by the "World" stage when that stage exists. Otherwise the unscaled visual
		// position is returned.
		Vector3 screenPosition = GetVisualPosition(position);
		FStage stage = Futile.GetStage("World");
		if (stage != null) {
			screenPosition *= stage.Scale;
			screenPosition.x += stage.Position.x;
			screenPosition.y += stage.Position.y;
		}
		return screenPosition;	
	}
	
		
	/// <summary>
	/// Converts a screen distance into tiles using tile width only. For example, 128 pixels with
	/// stage scale 2 and 64-pixel tiles gives 128 / 2 / 64 = 1 tile.
	/// </summary>
	public float ScreenToWorldDistance(float d) {
		float w = d;
		FStage stage = Futile.GetStage("World");
		if (stage != null) {
			w /= stage.Scale;
		}
		w /= TileSize.x;
		return w;
	}
	
	
	public int GetAbstractItemCount(string typeName) {
		// All the abstract count arrays are indexed by abstract type id. An unknown type name
		// gives a negative id and a count of 0.
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemCounts[t];
	}

	
	public void TrackAbstractItem(FItemType t, int count = 1) {
		if (t == null)
			return;
		// An item type can belong to several abstract types, and each of them gets the count
		// added.
		for (int i = 0; i < t.AbstractTypes.Count; ++i) {
			int at = t.AbstractTypes[i];
			mAbstractItemCounts[at] += count;
		}
	}
	
	
	public int GetAbstractItemTrainCount(string typeName) {
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemTrainCounts[t];
	}
	
	
	public void TrackAbstractItemTrain(FItemType t, int count = 1) {
		if (t == null)
			return;
		for (int i = 0; i < t.AbstractTypes.Count; ++i) {
			int at = t.AbstractTypes[i];
			// Each abstract type of the item gains exactly one train here.
			++mAbstractItemTrainCounts[at];
		}
	}
	
	
	public int GetAbstractItemPowerCount(string typeName) {
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemPowerCounts[t];
	}
	
	
	public void TrackAbstractItemPower(FItemType t, int count = 1) {
		if (t == null)
			return;
		for (int i = 0; i < t.AbstractTypes.Count; ++i) {
			int at = t.AbstractTypes[i];
			++mAbstractItemPowerCounts[at];
		}
	}
	
	
	public int GetAbstractItemSpawnCount(string typeName) {
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemSpawnCounts[t];
	}
	
	
	public void TrackAbstractItemSpawn(FItemType t, int count = 1) {
		if (t == null)
			return;
		for (int i = 0; i < t.AbstractTypes.Count; ++i) {
			int at = t.AbstractTypes[i];
			mAbstractItemSpawnCounts[at] += count;
		}
	}
	
	
	public int GetAbstractItemKillCount(string typeName) {
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemKillCounts[t];
	}
	
	
	public void TrackAbstractItemKill(FItemType t, int count = 1) {
		if (t == null)
			return;
		for (int i = 0; i < t.AbstractTypes.Count; ++i) {
			int at = t.AbstractTypes[i];
			mAbstractItemKillCounts[at] += count;
		}
	}
	
	
	public int GetAbstractItemActiveCount(string typeName) {
		int t = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if (t < 0)
			return 0;
		return mAbstractItemActiveCounts[t];
	}
	
	
	public void TrackAbstractItemActive(FItem item) {
		if (item == null || item.Type == null)
			return;
		for (int i = 0; i < item.Type.AbstractTypes.Count; ++i) {
			int at = item.Type.AbstractTypes[i];
			// An active item is both counted and added to its abstract type's list, so every Track
			// call needs a matching Untrack.
			++mAbstractItemActiveCounts[at];
			mAbstractItemLists[at].Add(item);
		}
	}
	
	
	public void UntrackAbstractItemActive(FItem item) {
		if (item == null || item.Type == null)
			return;
		for (int i = 0; i < item.Type.AbstractTypes.Count; ++i) {
			int at = item.Type.AbstractTypes[i];
			--mAbstractItemActiveCounts[at];
			// The count is clamped so that an extra Untrack cannot drive it below zero. The list
			// removal does nothing if the item is absent.
			if (mAbstractItemActiveCounts[at] < 0)
				mAbstractItemActiveCounts[at] = 0;
			mAbstractItemLists[at].Remove(item);
		}
	}
	
	
	public void QueueForDestroy(FItem item) {
		// Each item is queued at most once, so queuing it again does not lead to a second destroy.
		if (!mDestroyQueue.Contains(item))
			mDestroyQueue.Add(item);
	}
	
	
	protected void DestroyItem(FItem item) {
		if (item == null)
			return;
		// Removes the item from each place it is tracked: the abstract counts and lists, its
		// owner, its tile, the unit list and mItems.
		UntrackAbstractItemActive(item);
		item.ReleaseStuff();
		if (item.PlayerID >= 0)
			GetPlayer(item.PlayerID).RemoveItem(item);
		if (item.CurrentTile != null) {
			item.CurrentTile.RemoveItem(item);
		}
		if (item.IsMob)
			mUnits.Remove(item as FUnit);
		mItems.Remove(item);
	}
	
	
	public void DestroyItems() {
		// Iterates over a copy because DestroyItem removes entries from mItems while the loop
		// runs.
		List<FItem> list = new List<FItem>();
		for (int i = 0; i < mItems.Count; ++i) {
			list.Add(mItems[i]);
		}
		for (int i = 0; i < list.Count; ++i) {
			DestroyItem(list[i]);
		}
	}
	
	
	protected int mNextPlayerID = 0;
	protected int mNumEnemyItems = 0;	
	
	
	public bool TrainUnit(FPlayer player, FItemType it, FPoint2 point, bool checkPassability = true) {
		if (player == null || it == null)
			return false;
		if (!player.CanTrain(it))
			return false;
		int collected = 0;
		// With passability checking on, the target must be an existing, passable tile that is in
		// mPotentialVillagerTiles and holds nothing that prevents training. Its items are then
		// collected first, and that yield counts toward the score.
		if (checkPassability) {
			FTile tile = mTileMap.GetTile(point);
			if (tile == null)
				return false;
			if (!tile.IsPassableFor(it))
				return false;
			if (!mPotentialVillagerTiles.Contains(tile))
				return false;
			if (tile.ContainsItemsThatPreventTraining(false))
				return false;
			
			mTrainTempTargets.Clear();
			tile.GetItems(mTrainTempTargets, true, true);
			collected = DoMatchCollect(mTrainTempTargets, 1, false);
		}
		FItem item = player.Train(it, point);
		if (item == null)
			return false;
		for (int i = 0; i < item.Type.AbstractTypes.Count; ++i) {
			// This counts the train directly on each abstract type, just as TrackAbstractItemTrain
			// does.
			int at = item.Type.AbstractTypes[i];
			++mAbstractItemTrainCounts[at];
		}
		ClearAllSelection(true);
		NumberTrains++;
		// The score is the collected count plus the type's score. For example, 3 items collected
		// and a unit worth 10 give 13, of which 3 go to ItemsGathered and 10 to UnitsTrained, or
		// to BuildingsConstructed for a building.
		int score = collected + it.Score;
		player.Score += score;
		player.ScoreAccounting.ItemsGathered += collected;
		if (it.IsType("Buildings"))
			player.ScoreAccounting.BuildingsConstructed += it.Score;
		else
			player.ScoreAccounting.UnitsTrained += it.Score;
		FApp.HUD.PageGame.UpdateScore = true;
		FApp.HUD.PageGame.FlyoffScore(score, GetVisualPosition(item.Position));
		if (it.Score > 0)
			item.AwardedScore = true;
		FApp.HUD.PageGame.UpdateResources = true;
		// Objectives are rechecked after the score and counts change, so a train can complete a
		// goal.
		CheckObjectives(false, false, false);
		item.TurnOnHitpointBar();
		return true;
	}
	
	
	public bool CollectItemOnTile(FTile tile) {
		if (tile == null)
			return false;
		mCollectTileTargets.Clear();
		tile.GetItems(mCollectTileTargets, true, true);
		// Collects everything on the tile with a count of 1. The result is false when nothing was
		// collected.
		int c = DoMatchCollect(mCollectTileTargets, 1, true);
		if (c == 0)
			return false;	// wasn't able to collect for some reason
		return true;
	}
	
	
	public FItem SpawnItem(FPoint2 point, string typeName, float spawnDelay, float spawnTime, bool force = false) {
		FItemType type = FApp.ItemTypeManager.GetDefaultType(typeName);
		
		if (type == null)
			return null;
			
		FPlayer player = null;
		// The owner is chosen from the type's flags in order: Human first, then AI, otherwise
		// World.
		if (type.SpawnAsHuman)
			player = GetPlayer(FPlayer.Types.Human);
		else if (type.SpawnAsAI)
			player = GetPlayer(FPlayer.Types.AI);
		else
			player = GetPlayer(FPlayer.Types.World);

		FTile tile = mTileMap.GetTile(point);

		if (tile == null)
			return null;
		
		if (!tile.IsPassableFor(type))
			return null;
		
		// A tile is blocked only when it already holds an obstructing item and the new type
		// obstructs too. With force set, the existing items are killed immediately instead.
		if (tile.ContainsItemsThatObstruct(true) && type.Obstructs) {
			if (!force)
				return null;
			tile.KillItems(null, true, true);
		}

		FItem item = CreateItem(type, tile.Point, player);

		// The pop-in animation waits spawnDelay, grows the node from 0 to 1.25 in half of
		// spawnTime, then settles to 1.0 in the other half. For example, spawnTime 0.4 gives two
		// 0.2-second steps. A spawnTime of 0 leaves the scale untouched.
		if (item != null && item.Node != null && spawnTime > 0.0f) {
			item.Node.Scale = 0.0f;
			GoTween t0 = new GoTween(item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp("Scale", 1.25f));
			GoTween t1 = new GoTween(item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp("Scale", 1.00f));
			GoTweenChain trainChain = new GoTweenChain();
			trainChain.appendDelay(spawnDelay);
			trainChain.append(t0);
			trainChain.append(t1);
			trainChain.play();
		}

		FApp.SoundManager.PlaySoundSet(type.SpawnSoundSet);
		TrackAbstractItemSpawn(type);
		return item;
	}
	
	
	public FItem SwitchItem(FPoint2 point, string typeName, float spawnDelay, float spawnTime) {
		FItemType type = FApp.ItemTypeManager.GetDefaultType(typeName);
		
		if (type == null)
			return null;
			
		FPlayer player = null;
		if (type.SpawnAsHuman)
			player = GetPlayer(FPlayer.Types.Human);
		else if (type.SpawnAsAI)
			player = GetPlayer(FPlayer.Types.AI);
		else
			player = GetPlayer(FPlayer.Types.World);

		FTile tile = mTileMap.GetTile(point);

		if (tile == null)
			return null;
		
		if (!tile.IsPassableFor(type))
			return null;
		
		// Only one item is supported per tile for switch
		FItem prev = tile.GetItem();
		if (prev != null)
			QueueForDestroy(prev);

		FItem item = CreateItem(type, tile.Point, player);

		if (item != null && item.Node != null && spawnTime > 0.0f) {
			item.Node.Scale = 0.0f;
			GoTween t0 = new GoTween(item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp("Scale", 1.25f));
			GoTween t1 = new GoTween(item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp("Scale", 1.00f));
			GoTweenChain trainChain = new GoTweenChain();
			trainChain.appendDelay(spawnDelay);
			trainChain.append(t0);
			trainChain.append(t1);
			trainChain.play();
		}

		FApp.SoundManager.PlaySoundSet(type.SpawnSoundSet);
		// Switches are counted as spawns in the spawn statistics.
		TrackAbstractItemSpawn(type);
		return item;
	}
}
