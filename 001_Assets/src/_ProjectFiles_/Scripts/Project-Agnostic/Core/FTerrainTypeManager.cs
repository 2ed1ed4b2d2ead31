/*
 * Loads every terrain definition from an XML asset and indexes the loaded types both by list
 * position and by name. IDs are handed out in order of successful loads, so each stored type's ID
 * equals its index in the list, which GetType(int) relies on.
 */
using System.Xml;
using System.Collections.Generic;

public class FTerrainTypeManager
{
	public FTerrainTypeManager()
	{
	}

	protected List<FTerrainType> mTerrainTypes;
	protected Dictionary<string, FTerrainType> mTerrainTypesDictionary;
	protected int mNextID;
	protected string mFilename;
	
	public List<FTerrainType> TerrainTypes {
		get {
			return mTerrainTypes;
		}
	}
	
	public static FTerrainTypeManager CreateFromXmlFile(string filename)
	{
		FTerrainTypeManager tm = new FTerrainTypeManager();
		tm.LoadXml(filename);
		return tm;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;
		
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null) {
			return false;
		}
		
		return LoadXml(root);
	}

	/// <summary>
	/// Rebuilds both collections from scratch. A child that fails to load is skipped without using
	/// up an ID, and the method then returns false but keeps the other types. Dictionary.Add throws
	/// when two types share a Name.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mTerrainTypes = new List<FTerrainType>();
		mTerrainTypesDictionary = new Dictionary<string, FTerrainType>();
		mNextID = 0;
		bool result = true;
		
		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			
			FTerrainType tType = new FTerrainType();
			
			tType.ID = mNextID;
			bool success = tType.LoadXml(node as XmlElement);
			
			if(success) {
				mTerrainTypes.Add(tType);
				mTerrainTypesDictionary.Add(tType.Name, tType);
				mNextID += 1;
			} else {
				result = false;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns null for an unknown name; LoadXml must have run first so that the dictionary exists.
	/// </summary>
	public FTerrainType GetType(string name)
	{
		FTerrainType tType = null;
		if(mTerrainTypesDictionary.TryGetValue(name, out tType)) {
			return tType;
		}
		return null;
	}
	
	public FTerrainType GetType(int id)
	{
		if(id >= 0 && id < mTerrainTypes.Count) {
			return mTerrainTypes[id];
		}
		return null;
	}
}
