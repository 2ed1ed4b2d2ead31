/*
 * Holds one terrain definition read from an XML element: its movement and placement flags, the
 * item type it is passable for, and a list of sprite names. LoadXml fills the fields and the
 * sprite list. GetSprite then picks one sprite per tile coordinate: at random, in a checkerboard
 * cycle, or the first one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FTerrainType
{
	public FTerrainType()
	{
	}

	protected List<string> mSprites;
	
	public int ID {get;set;}
	
	public string Name {get;set;}
	public string VisibleName {get;set;}
	
	public bool Fill {get;set;}
	public bool Slide {get;set;}
	public bool Block {get;set;}
	public string PassableForType {get;set;}
	public int PassableForTypeID {get;set;}
	public bool Impassable {get;set;}
	public bool RandomSprites {get;set;}
	public bool CheckerboardSprites {get;set;}
	public bool AllowPlacement {get;set;}
	
	/// <summary>
	/// Returns an empty string when no sprites were loaded. RandomSprites takes priority over
	/// CheckerboardSprites, and with neither set index 0 is used. Example: three sprites at tile
	/// (2,4) give index (2 + 4) % 3 = 0.
	/// </summary>
	public string GetSprite(int x, int y)
	{
		if(mSprites == null || mSprites.Count <= 0) {
			return string.Empty;
		}
		
		int index = 0;
		if(RandomSprites) {
			index = FApp.World.Random.RangeIntExclusive(0, mSprites.Count);
		} else if(CheckerboardSprites) {
			index = (x + y) % mSprites.Count;
		}
		return mSprites[index];
	}
	
	/// <summary>
	/// Returns false when Name is missing, before any other field is read, and the manager then
	/// does not register the type. Sprite names without ".png" get it appended, so "Grass" becomes
	/// "Grass.png".
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		if(string.IsNullOrEmpty(Name)) {
			return false;
		}
		
		VisibleName = root.GetAttribute("VisibleName");
		if(string.IsNullOrEmpty(VisibleName)) {
			VisibleName = Name;
		}
		
		mSprites = new List<string>();
		string sprite = root.GetAttribute("Sprite");
		if(!string.IsNullOrEmpty(sprite)) {
			if(! sprite.Contains(".png")) sprite += ".png";
			mSprites.Add(sprite);
		}
		
		CheckerboardSprites = root.GetAttrib("CheckerboardSprites", false);
		RandomSprites = root.GetAttrib("RandomSprites", false);
		Fill = root.GetAttrib("Fill", true);
		Slide = root.GetAttrib("Slide", false);
		Block = root.GetAttrib("Block", false);
		PassableForType = root.GetAttribute("PassableForType");
		PassableForTypeID = FApp.ItemTypeManager.GetAbstractTypeID(PassableForType);
		// Only the literal value "None" marks the terrain impassable.
		Impassable = PassableForType == "None";
		AllowPlacement = root.GetAttrib("AllowPlacement", true);
		
		// Child Terrain elements add more sprites after the root's own Sprite attribute, forming
		// the list that GetSprite picks from.
		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			XmlElement element = node as XmlElement;
			if(element.Name == "Terrain") {
				sprite = element.GetAttrib("Sprite", string.Empty);
				if(!string.IsNullOrEmpty(sprite)) {
					if(! sprite.Contains(".png")) sprite += ".png";
					mSprites.Add(sprite);
				}
			}
		}
		
		return true;
	}
}
