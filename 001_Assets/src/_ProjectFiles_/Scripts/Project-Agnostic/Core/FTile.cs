/*
 * Represents one grid cell: its coordinate, its terrain type, the items standing on it and the
 * sprite drawn for it on the world's render stage. Setting Type creates the sprite on first use or
 * swaps its image, placing it from the world centre and tile size. Release removes and disposes
 * the sprite. Terrain flags are read through the current type, so Type must be set before they are
 * used. Item queries walk the item list in order, and most skip non-selectable items unless told
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//=============================================================================
// FTile
//=============================================================================
public class FTile
{
	public FTile()
	{
		mTileMap = null;
		// (-1, -1) marks a tile that has no place yet; FTileMap.Allocate writes the real
		// coordinates before any type is assigned.
		mPoint = new FPoint2(-1, -1);
		mType = null;
		mItems = new List<FItem>();
		mSprite = null;
	}
	
	protected FTileMap mTileMap;
	protected FPoint2 mPoint;
	protected FTerrainType mType;
	protected List<FItem> mItems;
	protected FSprite mSprite;
	
	public FTileMap TileMap {
		get {
			return mTileMap;
		}
		set {
			mTileMap = value;
		}
	}
	
	public FPoint2 Point {
		get {
			return mPoint;
		}
		set {
			mPoint = value;
		}
	}
	
	/// <summary>
	/// Assigning a type updates or creates the sprite at once through SyncTerrainType.
	/// </summary>
	public FTerrainType Type {
		get {
			return mType;
		}
		set {
			mType = value;
			SyncTerrainType();
		}
	}
	
	/// <summary>
	/// Both obstruction properties return false whatever the items are; item obstruction is tested
	/// by ContainsItemsThatObstruct instead.
	/// </summary>
	public bool Obstructed {
		get {
			return false;
		}
	}
	
	public bool ObstructedUnlessGoal {
		get {
			return false;
		}
	}
	
	public FSprite Sprite {
		get {
			return mSprite;
		}
		set {
			mSprite = value;
		}
	}
	
	/// <summary>
	/// These flags read mType directly, so a type must have been assigned.
	/// </summary>
	public bool Fill {
		get {
			return mType.Fill;
		}
	}
	
	public bool Slide {
		get {
			return mType.Slide;
		}
	}
	
	public bool Block {
		get {
			return mType.Block;
		}
	}
	
	public bool Impassable {
		get {
			return mType.Impassable;
		}
	}
	
	public bool AllowPlacement {
		get {
			return mType.AllowPlacement;
		}
	}
	
	public List<FItem> Items {
		get {
			return mItems;
		}
	}
	
	/// <summary>
	/// An unknown terrain ID leaves the tile without a type and without a sprite.
	/// </summary>
	public void AllocateVisual(int terrainTypeID)
	{
		FTerrainType tType = FApp.TerrainTypeManager.GetType(terrainTypeID);
		if(tType == null) {
			return;
		}
		
		Type = tType;
	}
	
	/// <summary>
	/// The first call places the sprite at the tile's centre relative to the world centre, scaled
	/// by the tile size. Example: tile x 3, centre x 5, tile width 64 gives (3 + 0.5 - 5) * 64 =
	/// -96. Later calls keep the position and change only the image, which is chosen by coordinate
	/// so that checkerboard terrain alternates.
	/// </summary>
	public void SyncTerrainType()
	{
		if(mType == null) {
			return;
		}
		
		if(mSprite == null) {
			mSprite = new FSprite(mType.GetSprite(mPoint.x, mPoint.y));
			mSprite.x = (mPoint.x + 0.5f - FApp.World.CenterOfWorld.x) * FApp.World.TileSize.x;
			mSprite.y = (mPoint.y + 0.5f - FApp.World.CenterOfWorld.y) * FApp.World.TileSize.y;
			mSprite.Width = FApp.World.TileSize.x;
			mSprite.Height = FApp.World.TileSize.y;
			mSprite.sortZ = 0.0f;
			
			FApp.World.RenderStage.AddChild(mSprite);
		} else {
			mSprite.SetSprite(mType.GetSprite(mPoint.x, mPoint.y));
		}
	}
	
	/// <summary>
	/// Without a sprite the tile reports white, the same colour that ClearTileColors restores.
	/// </summary>
	public Color GetColor()
	{
		if(mSprite == null) {
			return Color.white;
		}
		
		return mSprite.Color;
	}

	/// <summary>
	/// When there is no sprite, nothing changes, not even the items.
	/// </summary>
	public void SetColor(Color color, bool applyToItems = true)
	{
		if(mSprite == null) {
			return;
		}
		
		mSprite.Color = color;
		if(applyToItems) {
			for(int i = 0; i < mItems.Count; ++i) {
				mItems[i].SetColor(color);
			}
		}
	}	

	public Color GetAdditiveTint()
	{
		if(mSprite == null) {
			return FUtil.TransparentBlack;
		}
		
		return mSprite.AdditiveTintColor;
	}
	
	public void SetAdditiveTint(Color tint, bool applyToItems = true)
	{
		if(mSprite == null) {
			return;
		}
		
		mSprite.AdditiveTintColor = tint;
		if(applyToItems) {
			for(int i = 0; i < mItems.Count; ++i) {
				mItems[i].SetAdditiveTint(tint);
			}
		}
	}
	
	/// <summary>
	/// Does not check for duplicates, and it always returns true; the item's CurrentTile is pointed
	/// back at this tile.
	/// </summary>
	public bool AddItem(FItem item)
	{
		mItems.Add(item);
		item.CurrentTile = this;
		return true;
	}
	
	/// <summary>
	/// CurrentTile is cleared only when the item was really held here.
	/// </summary>
	public bool RemoveItem(FItem item)
	{
		if(!mItems.Contains(item)) {
			return false;
		}
		
		mItems.Remove(item);
		item.CurrentTile = null;
		return true;
	}
	
	/// <summary>
	/// Frees only the sprite; items are handled separately by DestroyItems.
	/// </summary>
	public void Release()
	{		
		ReleaseVisual();
	}
	
	protected void ReleaseVisual()
	{
		if(mSprite != null) {
			FApp.World.RenderStage.RemoveChild(mSprite);
			mSprite.Dispose();
			mSprite = null;
		}
	}

	/// <summary>
	/// Items go to the world's destroy queue, and the list is emptied at once so that they stop
	/// counting as being on this tile.
	/// </summary>
	public void DestroyItems()
	{
		for(int i = 0; i < mItems.Count; ++i) {
			FApp.World.QueueForDestroy(mItems[i]);
		}
		mItems.Clear();
	}
	
	/// <summary>
	/// Moves items to the tile centre in tile units while keeping each item's own z. Example: tile
	/// (2,5) puts items at (2.5, 5.5).
	/// </summary>
	public void CenterAllItems()
	{
		Vector3 v = new Vector3(mPoint.x + 0.5f, mPoint.y + 0.5f, 0.0f);
		for(int i = 0; i < mItems.Count; ++i) {
			v.z = mItems[i].Position.z;
			mItems[i].SetPosition(v);
		}
	}
	
	public int GetNumberItems(bool selectableOnly = true)
	{
		int count = 0;
		for(int i = 0; i < mItems.Count; ++i) {
			if(mItems[i].Type.Selectable || !selectableOnly) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Appends to r without clearing it; with both flags on, only items that are both selectable
	/// and obstructing are added.
	/// </summary>
	public void GetItems(List<FItem> r, bool selectableOnly = true, bool obstructOnly = true)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(!mItems[i].Type.Selectable && selectableOnly) {
				continue;
			}
			if(!mItems[i].Type.Obstructs && obstructOnly) {
				continue;
			}
			r.Add(mItems[i]);
		}
	}
	
	public FItem GetItem()
	{
		return GetItem(-1, false, FItemType.Classes.Any, true);
	}
	
	/// <summary>
	/// Returns the first item that passes every filter. A negative playerID turns off the owner
	/// check. Otherwise matchID true keeps only that player's items and false keeps only other
	/// players' items. Example: playerID 1 with matchID false skips items whose PlayerID is 1.
	/// </summary>
	public FItem GetItem(int playerID, bool matchID, FItemType.Classes classType, bool selectableOnly)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			FItem item = mItems[i];
			if(!item.Type.Selectable && selectableOnly) {
				continue;
			}
			if(playerID >= 0) {
				if(matchID && item.PlayerID != playerID) {
					continue;
				} else if(!matchID && item.PlayerID == playerID) {
					continue;
				}
			}
			if(classType != FItemType.Classes.Any && item.Type.Class != classType) {
				continue;
			}
			return item;
		}
		return null;
	}
	
	/// <summary>
	/// Returns null when the first matching item is not a mob, without searching the rest of the
	/// list.
	/// </summary>
	public FUnit GetUnit(int playerID, bool matchID, FItemType.Classes classType, bool selectableOnly = true)
	{
		FItem item = GetItem(playerID, matchID, classType, selectableOnly);
		if(item == null) {
			return null;
		}
		if(!item.IsMob) {
			return null;
		}
		return item as FUnit;
	}
	
	/// <summary>
	/// Items whose CanMatch is false are skipped even when their MatchKey equals key.
	/// </summary>
	public FItem GetMatchKey(string key, bool selectableOnly = true)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			FItem item = mItems[i];
			if(!item.Type.Selectable && selectableOnly) {
				continue;
			}
			if(!item.CanMatch) {
				continue;
			}
			if(item.Type.MatchKey == key) {
				return item;
			}
		}
		return null;
	}
	
	public bool ContainsItemType(string typeName)
	{
		return ContainsItemType(FApp.ItemTypeManager.GetDefaultType(typeName));
	}
	
	/// <summary>
	/// Compares by type ID, so a null type from an unknown name gives false.
	/// </summary>
	public bool ContainsItemType(FItemType itemType)
	{
		if(itemType == null) {
			return false;
		}
		for(int i = 0; i < mItems.Count; ++i) {
			if(mItems[i].Type.ID == itemType.ID)
				return true;
		}
		return false;
	}
	
	public bool ContainsItemsThatAreLocked(bool selectableOnly = true)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(!mItems[i].Type.Selectable && selectableOnly) {
				continue;
			}
			if(mItems[i].Locked) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Locked items count as obstructing, as do items whose type obstructs.
	/// </summary>
	public bool ContainsItemsThatObstruct(bool selectableOnly = true)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(!mItems[i].Type.Selectable && selectableOnly) {
				continue;
			}
			if(mItems[i].Locked) {
				return true;
			}
			if(mItems[i].Type.Obstructs) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// ignoreItem leaves one item out of the test. Any considered item that is locked or whose type
	/// is not train-stompable blocks training.
	/// </summary>
	public bool ContainsItemsThatPreventTraining(bool selectableOnly = true,
		                                         FItem ignoreItem = null)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(ignoreItem != null && ignoreItem == mItems[i]) {
				continue;
			}
			if(!mItems[i].Type.Selectable && selectableOnly) {
				continue;
			}
			if(mItems[i].Locked) {
				return true;
			}
			if(!mItems[i].Type.TrainStompable) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only living items are killed, and the list is not emptied here.
	/// </summary>
	public void KillItems(FPlayer killer = null, 
	                      bool spawnLoot = true,
	                      bool playEffects = true)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(mItems[i].Alive) {
				mItems[i].Kill(killer, null, spawnLoot, playEffects, true);
			}
		}
	}
	
	/// <summary>
	/// Writes X, Y and Terrain attributes, then an Item or Mob attribute per item. ReadTileXML
	/// reads the Terrain and Item names back.
	/// </summary>
	public void WriteXml(XmlDocument doc, XmlElement root)
	{
		if(root == null) {
			return;
		}
		
		XmlElement tile = doc.CreateElement("Tile");
		root.AppendChild(tile);
		
		XmlAttribute attrib = doc.CreateAttribute("X");
		attrib.Value = mPoint.x.ToString();
		tile.Attributes.Append(attrib);

		attrib = doc.CreateAttribute("Y");
		attrib.Value = mPoint.y.ToString();
		tile.Attributes.Append(attrib);
		
		attrib = doc.CreateAttribute("Terrain");
		attrib.Value = mType.Name;
		tile.Attributes.Append(attrib);
		
		for(int i = 0; i < mItems.Count; ++i) {
			FItem item = mItems[i]; 
			if(item.Type.IsItem) {
				attrib = doc.CreateAttribute("Item");
			}
			else if(item.Type.IsMob) {
				attrib = doc.CreateAttribute("Mob");
			}
			attrib.Value = item.Type.Name;
			tile.Attributes.Append(attrib);
		}
		
	}
	
	/// <summary>
	/// Converts the global point into sprite-local space and tests it against the texture rect. A
	/// scale other than 1 tests the rect from CloneAndMultiply(scale) instead.
	/// </summary>
	public bool ContainsTouch(Vector2 point, float scale = 1.0f)
	{
		if(mSprite == null) {
			return false;
		}
		Vector2 l = mSprite.GlobalToLocal(point);
		if(Mathf.Abs(scale - 1.0f) < float.Epsilon) {
			if(mSprite.TextureRect.Contains(l)) {
				return true;
			}
			return false;
		} 
		Rect rt = mSprite.TextureRect.CloneAndMultiply(scale);
		return rt.Contains(l);
	}
	
	/// <summary>
	/// The tile counts for fill only when its terrain allows fill, the terrain is not impassable,
	/// and no selectable item on it is locked or obstructing.
	/// </summary>
	public bool CanFill2()
	{
		// see if the tile can counted for fill
		if(!Fill) {
			return false;
		}
		if(Impassable) {
			return false;
		}
		if(ContainsItemsThatObstruct(true)) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Otherwise the result depends on whether the item is of the terrain's PassableForTypeID, as
	/// IsType decides.
	/// </summary>
	public bool IsPassableFor(FItem item)
	{
		if(item == null) {
			return false;
		}
		if(Impassable) {
			return false;
		}
		return item.IsType(mType.PassableForTypeID);
	}
	
	public bool IsPassableFor(FItemType itemType)
	{
		if(itemType == null) {
			return false;
		}
		if(Impassable) {
			return false;
		}
		return itemType.IsType(mType.PassableForTypeID);
	}
	
	/// <summary>
	/// Checks only the four edge neighbours; GetTile gives null beyond the map edge or for removed
	/// tiles, so those are skipped.
	/// </summary>
	public bool IsNextToTerrainType(FTerrainType terrainType)
	{
		if(terrainType == null) {
			return false;
		}
		
		FTile tile = mTileMap.GetTile(mPoint.x - 1, mPoint.y);
		if(tile != null && tile.Type == terrainType) {
			return true;
		}
		tile = mTileMap.GetTile(mPoint.x + 1, mPoint.y);
		if(tile != null && tile.Type == terrainType) {
			return true;
		}
		tile = mTileMap.GetTile(mPoint.x, mPoint.y - 1);
		if(tile != null && tile.Type == terrainType) {
			return true;
		}
		tile = mTileMap.GetTile(mPoint.x, mPoint.y + 1);
		if(tile != null && tile.Type == terrainType) {
			return true;
		}
		return false;
	}
	
	public void DoTileMatch(FPlayer player, FUnit unit, FItemType toolType)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			mItems[i].DoTileMatch(player, unit, toolType);
		}
	}
	
	/// <summary>
	/// Uses the same placement formula as SyncTerrainType, leaving the image and sortZ unchanged.
	/// </summary>
	public void UpdateTileSize()
	{
		// recalculate position and tile size
		if(mSprite == null || FApp.World == null) {
			return;
		}
		mSprite.x = (mPoint.x + 0.5f - FApp.World.CenterOfWorld.x) * FApp.World.TileSize.x;
		mSprite.y = (mPoint.y + 0.5f - FApp.World.CenterOfWorld.y) * FApp.World.TileSize.y;
		mSprite.Width = FApp.World.TileSize.x;
		mSprite.Height = FApp.World.TileSize.y;
	}
	
	/// <summary>
	/// Every item must be a basic resource. An empty tile counts only when orBlank is true.
	/// </summary>
	public bool IsBasicResource(bool orBlank)
	{
		for(int i = 0; i < mItems.Count; ++i) {
			if(!mItems[i].Type.IsBasicResource) {
				return false;
			}
		}
		if(!orBlank && mItems.Count <= 0) {
			return false;
		}
		return true;
	}
}
