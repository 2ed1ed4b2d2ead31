/*
 * Owns a rectangular grid of tiles stored row by row in one array at index y * width + x, plus a
 * matching bit array that records which tiles received an item from level XML. Allocate must run
 * first: it creates every tile with the default terrain. ReadXml then overrides single tiles,
 * whole rows or columns, or removes tiles, which leaves null slots that the loops here skip.
 * Colour, tint, size and terrain-swap operations are passed on to each tile.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//=============================================================================
// FTileMap
//=============================================================================
public class FTileMap
{
	public FTileMap()
	{
		mTiles = null;
		mSize = new FPoint2(-1, -1);
		mTempPath = new FPath();
		mTempItems = new List<FItem>();
		mTempVectors = new List<Vector3>();
	}
	
	protected FPoint2 mSize;
	protected FTile[] mTiles;
	protected FPath mTempPath;
	protected List<FItem> mTempItems;
	protected List<Vector3> mTempVectors;
	protected int mDefaultTerrainTypeID;
	protected BitArray mExplicitlySet;
	
	public FPoint2 Size {
		get {
			return mSize;
		}
	}
	
	public FTile[] Tiles {
		get {
			return mTiles;
		}
	}
	
	public int DefaultTerrainTypeID {
		get {
			return mDefaultTerrainTypeID;
		}
	}
	
	/// <summary>
	/// Each tile gets its coordinates and map before AllocateVisual, because the sprite position
	/// depends on Point. Example: with width 4, tile (1,2) goes to slot 2 * 4 + 1 = 9.
	/// </summary>
	public bool Allocate(int xSize, int ySize, int defaultTerrainTypeID)
	{
		mSize.x = xSize;
		mSize.y = ySize;
		mDefaultTerrainTypeID = defaultTerrainTypeID;
		mTiles = new FTile[mSize.x * mSize.y];
		for(int j = 0; j < mSize.y; ++j) {
			for(int i = 0; i < mSize.x; ++i) {
				FTile tile = new FTile();
				tile.Point.x = i;
				tile.Point.y = j;
				tile.TileMap = this;
				tile.AllocateVisual(mDefaultTerrainTypeID);
								
				mTiles[j * mSize.x + i] = tile;
			}
		}
		// All bits start false.
		mExplicitlySet = new BitArray(mSize.x * mSize.y);
		return true;
	}
	
	public FTile GetTile(FPoint2 p)
	{
		return GetTile(p.x, p.y);
	}
	
	/// <summary>
	/// Returns null outside the grid or for a removed tile.
	/// </summary>
	public FTile GetTile(int x, int y)
	{
		if(x < 0 || x >= mSize.x) {
			return null;
		}
		if(y < 0 || y >= mSize.y) {
			return null;
		}
		return mTiles[y * mSize.x + x];
	}
	
	/// <summary>
	/// A linear scan in array order that returns the first tile whose sprite contains the point.
	/// </summary>
	public FTile GetTileFromTouch(Vector2 point, float scale = 1.0f)
	{
		for(int i = 0; i < mSize.x * mSize.y; ++i) {
			if(mTiles[i] == null) {
				continue;
			}
			if(mTiles[i].ContainsTouch(point, scale)) {
				return mTiles[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Destroys the items and the sprite before clearing the slot. Returns false for out-of-range
	/// or already removed slots.
	/// </summary>
	public bool RemoveTile(int x, int y)
	{
		if(x < 0 || x >= mSize.x) {
			return false;
		}
		if(y < 0 || y >= mSize.y) {
			return false;
		}
		int index = y * mSize.x + x;
		FTile tile = mTiles[index];
		if(tile == null) {
			return false;
		}
		tile.DestroyItems();
		tile.Release();
		mTiles[index] = null;
		return true;
	}
	
	/// <summary>
	/// Tiles are written in row-major order, and removed tiles are left out rather than written as
	/// EmptyTile.
	/// </summary>
	public void WriteXml(XmlDocument doc, XmlElement root)
	{
		if(root == null) {
			return;
		}
		XmlElement tiles = doc.CreateElement("Tiles");
		root.AppendChild(tiles);
		for(int j = 0; j < mSize.y; ++j) {
			for(int i = 0; i < mSize.x; ++i) {
				if(mTiles[j * mSize.x + i] != null) {
					mTiles[j * mSize.x + i].WriteXml(doc, tiles);
				}
			}
		}
	}
	
	/// <summary>
	/// X and Y default to -1 when absent, which GetTile rejects, so a Tile element without a
	/// coordinate is ignored. Row uses only Y and Column uses only X, applying the same element to
	/// every tile along that line.
	/// </summary>
	public void ReadXml(XmlElement root)
	{
		if(root == null) {
			return;
		}
		
		foreach(XmlNode node in root.ChildNodes) {
			// skip any non-element nodes
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			XmlElement element = node as XmlElement;
			int x = element.GetAttrib("X", -1);
			int y =	element.GetAttrib("Y", -1);
			if(element.Name == "Tile") {
				ReadTileXML(element, x, y);
			}
			else if(element.Name == "EmptyTile") {
				RemoveTile(x, y);
			}
			else if(element.Name == "Row") {
				// let the Y value sit, loop across in the X direction
				for(int i = 0; i < mSize.x; ++i) {
					ReadTileXML(element, i, y);
				}
			}
			else if(element.Name == "Column") {
				// let the X value sit, loop across in the Y direction
				for(int j = 0; j < mSize.y; ++j) {
					ReadTileXML(element, x, j);
				}
			}
		}
	}
	
	/// <summary>
	/// Leaves a tile unchanged when its current terrain has PassableForType "None". Otherwise a
	/// known Terrain name replaces the type.
	/// </summary>
	protected void ReadTileXML(XmlElement root, int x, int y)
	{
		FTile tile = GetTile(x, y);
		if(tile == null) {
			return;
		}
		
		// check terrain and set it
		if(tile.Type.PassableForType == "None")
			return;
		
		FTerrainType tType = FApp.TerrainTypeManager.GetType(root.GetAttribute("Terrain"));
		if(tType != null) {
			tile.Type = tType;
		}

		// check player	and spawn something
		FPlayer player = null;
		if(root.HasAttribute("Player")) {
			player = FApp.World.GetPlayer(root.GetAttribute("Player"));
		}
		
		// An Item attribute creates that item directly. Without it, LootItem asks the world for a
		// type chosen using x and y, and that type is created the same way. PrizeBox types go
		// through SpawnPrizeBox, with the loot table defaulting to "PrizeBox1".
		FItemType itemType = FApp.ItemTypeManager.GetDefaultType(root.GetAttribute("Item"));
		
		FItem item = null;
		if(itemType != null) {
			if(itemType.Name == "PrizeBox") {
				string prizeBoxLootTableName = root.GetAttrib("PrizeBoxLootTable", "PrizeBox1");
				item = FApp.World.SpawnPrizeBox(tile.Point, prizeBoxLootTableName);
			} else {
				item = FApp.World.CreateItem(itemType, tile.Point, player);
			}
		} else {
			// see if a loot item is in the definition
			string lootItemName = root.GetAttribute("LootItem");
			if(!string.IsNullOrEmpty(lootItemName)) {
				itemType = FApp.World.GenerateItemTypeThatWillNotMatch(lootItemName, x, y, true);
				if(itemType != null) {
					if(itemType.Name == "PrizeBox") {
						string prizeBoxLootTableName = root.GetAttrib("PrizeBoxLootTable", "PrizeBox1");
						item = FApp.World.SpawnPrizeBox(tile.Point, prizeBoxLootTableName);
					} else {
						item = FApp.World.CreateItem(itemType, tile.Point, player);
					}
				}

			}
		}
		// Only when an item was created are the trigger, bonus and hitpoints applied, the spawn
		// tracked and the tile marked as explicitly set. A hitpoint value of 0 or less is ignored.
		if(item != null) {
			// set any extra stuff
			string trigger = root.GetAttrib("TriggerName", string.Empty);
			if(FUtil.Valid(trigger)) {
				item.TriggerName = trigger;
			}
			
			bool b = root.GetAttrib("BonusResource", false);
			if(b && item.Type.CanBeABonusResource) {
				item.RefreshResourceBonus(true);
			}
			
			int hp = root.GetAttrib("Hitpoints", -1);
			if(hp > 0) {
				item.SetHitpointsOnLoad(hp);
			}
			
			FApp.World.TrackAbstractItemSpawn(itemType, 1);
			MarkTileExplicitlySet(x, y, true);
		}
	}
	
	/// <summary>
	/// Coordinates outside the grid are ignored.
	/// </summary>
	public void MarkTileExplicitlySet(int x, int y, bool isExplicit)
	{
		if(x < 0 || x >= mSize.x) {
			return;	
		}
		if(y < 0 || y >= mSize.y) {
			return;
		}
		
		mExplicitlySet[y * mSize.x + x] = isExplicit;
	}
	
	public bool IsTileExplicitlySet(int x, int y)
	{
		if(x < 0 || x >= mSize.x) {
			return false;
		}
		if(y < 0 || y >= mSize.y) {
			return false;
		}
		
		return mExplicitlySet[y * mSize.x + x];
	}
	
	public void CenterAllItemsOnTiles()
	{
		for(int i = 0; i < mSize.x * mSize.y; ++i) {
			if(mTiles[i] != null) {
				mTiles[i].CenterAllItems();
			}
		}
	}
	
	public void ColorTiles(List<FTile> tiles, Color color, bool applyToItems = true)
	{
		for(int i = 0; i < tiles.Count; ++i) {
			tiles[i].SetColor(color, applyToItems);
		}
	}
	
	/// <summary>
	/// Resets every remaining tile to white, the neutral colour.
	/// </summary>
	public void ClearTileColors(bool applyToItems = true)
	{
		for(int i = 0; i < mSize.x * mSize.y; ++i) {
			if(mTiles[i] != null) {
				mTiles[i].SetColor(Color.white, applyToItems);
			}
		}
	}

	public void AdditiveTintTiles(List<FTile> tiles, Color tint, bool applyToItems = true)
	{
		for(int i = 0; i < tiles.Count; ++i) {
			tiles[i].SetAdditiveTint(tint, applyToItems);
		}
	}

	/// <summary>
	/// Transparent black is the neutral additive tint.
	/// </summary>
	public void ClearAdditiveTileTints(bool applyToItems = true)
	{
		for(int i = 0; i < mSize.x * mSize.y; ++i) {
			if(mTiles[i] != null) {
				mTiles[i].SetAdditiveTint(FUtil.TransparentBlack, applyToItems);
			}
		}
	}

	public void UpdateTileSize()
	{
		for(int i = 0; i < mSize.x * mSize.y; ++i ) {
			if(mTiles[i] != null) {
				mTiles[i].UpdateTileSize();
			}
		}
	}

	/// <summary>
	/// Returns how many tiles changed; null or identical types change nothing and return 0. Each
	/// change refreshes the tile's sprite through the Type setter.
	/// </summary>
	public int SwapTerrainType(FTerrainType oldType, FTerrainType newType)
	{
		if(oldType == null || newType == null || oldType == newType) {
			return 0;
		}

		int count = 0;
		for(int j = 0; j < mSize.y; ++j) {
			for(int i = 0; i < mSize.x; ++ i ) {
				FTile tile = mTiles[j * mSize.x + i];
				if(tile != null && tile.Type == oldType) {
					tile.Type = newType;
					++count;
				}
			}
		}
		return count;
	}
}
