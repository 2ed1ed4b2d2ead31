using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/**
 * This captures the data for any spawnable item, and provides utility
 * functions for querying the data based on high-level type.
 *
 * The ItemTypeManager class provides global access to the various item type 
 * instances. Each item type is loaded from an xml file.
 *
 * It is accessed via:
 *
 * FApp.ItemTypeManager.GetDefaultType(string name);
 *
 * An item type can inherit its defaults from an existing item type
 * through the "Parent" attribute.
 *
 * In addition it stores the abstract type data. This is used to identify
 * item types that should be referred to as a mass - ie "all land tiles",
 * "any resource", "any unit", etc.
 */

//---------------------------------
// FAbstractType
//---------------------------------
/**
 * This represents meta data for a type of ItemType
 */
public class FAbstractType {
    public string   Name;           // name of the abstract type
    public int      ID;             // unique id
    public FAbstractType() {
    }
}

//---------------------------------
// FItemTypeManager
//---------------------------------
/**
 * This is the global manager for all item types and abstract types.
 * It also rolls loot tables into lists of item types.
 */
public class FItemTypeManager {

    // State
    protected List<FItemType>                       mItemTypes;
    protected Dictionary<string, FItemType>         mItemTypesDictionary;
    protected int                                   mNextID;        // counter for item types
    protected string                                mFilename;      // name of loaded file
    protected List<FItemType>                       mLootResults;   // temporary object thats filled out and returned each time loot evaluation occurs
    protected Dictionary<int, List<FItemType>>      mTypesForAbstractType = new Dictionary<int, List<FItemType>>();     // mapping of abstract type to items

    // Fast look up for item types that need to scale by another
    protected List<FItemType> mScaleByItemTypeItems = new List<FItemType>();

    // Abstract type data
    protected Dictionary<string, FAbstractType>     mAbstractTypes; // pool of all distinct abstract types
    protected int                                   mNextAbstractTypeID;
        
    /**
     * Accessors
     */
    public List<FItemType> ItemTypes {get{return(mItemTypes);}}
    /// <summary>
    /// IDs are handed out from 0 upward, so the next ID equals the count.
    /// </summary>
    public int NumberAbstractTypes {get{return(mNextAbstractTypeID);}}

    // Cached item type for "wildcard" item types. These are item types that match the
    // "Any" type (ie "any resource") selections in abstract types.
    public FItemType WildcardItemType {get; set;}

    //--------------------------------------
    // CreateFromXmlFile
    //--------------------------------------
    /**
    * Helper function to load inline without worrying about creating a FItemTypeManager instance.
    * This can be used anywhere to get a FItemTypeManager instance easily
    */
    public static FItemTypeManager CreateFromXmlFile(string filename) {
        FItemTypeManager ltm = new FItemTypeManager();
        ltm.LoadXml(filename);
        return(ltm);
    }

    //--------------------------------------
    // LoadXml
    //--------------------------------------
    /**
     * This loads all items types from a file, as well as abstract type info.
     */
    public bool LoadXml(string filename) {
        mFilename = filename;

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
            return(false);

        // load all xml data, create item type instances
        if (!LoadXml(root))
            return(false);

        // Fixup load of all item types
        for (int i = 0; i < mItemTypes.Count; ++i) {
            // Runs only after every element has been read, so each fixup sees the complete set of
            // types. If any element failed, the method returns before this and no fixups or
            // wildcard lookup happen.
            mItemTypes[i].FixupLoad(this);
        }

        // Null when no type is named "Wildcard".
        WildcardItemType = GetDefaultType("Wildcard");

        return(true);
    }

    //--------------------------------------
    // LoadXml
    //--------------------------------------
    /**
     * This loads all items as indidivual child elements of
     * the root element.
     */
    public bool LoadXml(XmlElement root) {

        // Allocate state
        mItemTypes = new List<FItemType>();
        mItemTypesDictionary = new Dictionary<string, FItemType>();
        // Reset here and advanced only after a successful load, so each type's ID equals its index
        // in mItemTypes; GetDefaultType(int) depends on this.
        mNextID = 0;    //this guarantees that the items will always exist at the index they were loaded

        mAbstractTypes = new Dictionary<string, FAbstractType>();
        // On a fresh manager these are registered first, so "All" gets ID 0 and "None" gets ID 1.
        GetOrCreateAbstractTypeID("All");
        GetOrCreateAbstractTypeID("None");

        bool success = true;

        // Iterate over all items
        foreach (XmlNode n in root.ChildNodes) {
            if (n.NodeType != XmlNodeType.Element)
                continue;

            FItemType type = null;
            XmlElement e = n as XmlElement;

            // Inherit from parent
            string parentName = e.GetAttrib("Parent", string.Empty);
            // Remembers that the parent was basic or bonus. It is reapplied after the child's own
            // load, so the child stays a bonus resource even if its xml sets that flag otherwise.
            bool doubleApplyToAbstractTypes = false;
            if (!string.IsNullOrEmpty(parentName)) {
                // The parent is looked up among types already loaded, so it must appear earlier in
                // the file. An unknown parent skips this element without clearing success.
                FItemType baseType = GetDefaultType(parentName);
                if (baseType != null) {
                    // A deep copy lets the child override its fields without changing the parent.
                    type = baseType.DeepCopy();

                    // newly created stuff shouldn't be basic by default
                    if(type.IsBasicResource || type.CanBeABonusResource) {
                        type.CanBeABonusResource = true;
                        doubleApplyToAbstractTypes = true;
                    }
                        
                    type.IsBasicResource = false;
                }
                else 
                    continue;
            }

            if (type == null) {
                type = new FItemType();
                if (type == null)
                    continue;
            }

            // Set before loading. A failed load does not advance mNextID, so the next element
            // reuses this ID.
            type.ID = mNextID;
            
            // load
            bool b = type.LoadXml(this, e);
            // Adding to the dictionary throws if a second type has the same name.
            if (b) {
                // add to item type manager
                if(type.IsBasicResource || doubleApplyToAbstractTypes) 
                    type.CanBeABonusResource = true;
                mItemTypes.Add(type);

                // add to item type dictionary for quick lookup by name
                mItemTypesDictionary.Add(type.Name, type);

                // Make note of items that need to be fixed up post-load
                if (type.ScaleByItemType != null) {
                    mScaleByItemTypeItems.Add(type);    
                }

                //add to map of abstract type to item types
                for(int i = 0; i < type.AbstractTypes.Count; ++i) {
                    int abstractTypeID = type.AbstractTypes[i];
                    // Each abstract ID's list is created on first use and holds item types in load
                    // order.
                    List<FItemType> itemsForAbstractType = GetItemTypesWithAbstractType(abstractTypeID);
                    if(itemsForAbstractType == null) {
                        itemsForAbstractType = new List<FItemType>();
                        mTypesForAbstractType[abstractTypeID] = itemsForAbstractType;
                    }
                    
                    itemsForAbstractType.Add(type);
                }
                
                mNextID++;
            }
            else
                success = false;
        }

        return(success);
    }

    //--------------------------------------
    // GetDefaultType
    //--------------------------------------
    public FItemType GetDefaultType(string name) {

        if (name == null)
            return(null);

        FItemType et;
        if (mItemTypesDictionary.TryGetValue(name, out et)) {
            return(et);
        }

        return(null);
    }
    
    //--------------------------------------
    // GetDefaultType
    //--------------------------------------
    public FItemType GetDefaultType(int id) {
        // Valid because an ID is its index in mItemTypes. Out-of-range IDs, including -1, give
        // null.
        if(id >= 0 && id < mItemTypes.Count) {
            return mItemTypes[id];
        }
        
        return(null);
    }

    public void GetDefaultTypes(string itemType, List<FItemType> its)
    {
        // Appends to its without clearing it.
        int id = GetAbstractTypeID(itemType);
        for (int i = 0; i < mItemTypes.Count; i++) {
            if (mItemTypes[i].IsType(id))
                its.Add(mItemTypes[i]);
        }
    }

    //--------------------------------------
    // GetAbstractTypeID
    //--------------------------------------
    public int GetAbstractTypeID(string name) {
        FAbstractType at;
        if (mAbstractTypes.TryGetValue(name, out at))
            return(at.ID);

        // Unknown names return -1 and are not registered.
        return(-1);
    }

    //--------------------------------------
    // GetOrCreateAbstractTypeID
    //--------------------------------------
    public int GetOrCreateAbstractTypeID(string name) {
        FAbstractType at;
        if (mAbstractTypes.TryGetValue(name, out at))
            return(at.ID);

        at = new FAbstractType();
        at.Name = name;
        // IDs are sequential from 0, so NumberAbstractTypes equals how many are registered.
        at.ID = mNextAbstractTypeID;
        mAbstractTypes.Add(at.Name, at);
        ++mNextAbstractTypeID;
        return(at.ID);
    }

    //--------------------------------------
    // RollItems
    //--------------------------------------
    /**
     * The heart of the evaluation engine. The loot table has a huge inheritance-style tree of nodes 
     * it evaluates in order and returns the resulting item types. 
     * 
     * This function runs a loot table with the game's state for additional input. (ie "2 heroes in the party")
     * 
     * @arg FPlayer         player
     *   Description        the player that is having loot rolled for them
     * @arg FLootTable      loot
     *   Description        the loot table for the lot
     * @arg FRandom         random[optional]
     *   Description        the random object we're using to run this roll
     *   Default            Current world random (this could be bad in MP)
     */
    public List<FItemType> RollItems(FPlayer player, FLootTable loot, FRandom rand = null) {
        // A null table returns null, not an empty list.
        if (loot == null)
            return(null);

        // The same list instance is returned on every call and cleared by the next roll, so
        // callers must copy it to keep results across rolls.
        if(mLootResults == null) {
            mLootResults = new List<FItemType>();
        }
        else {
            mLootResults.Clear();
        }

        // Falls back to the shared world random when none is given.
        if (rand == null)
            rand = FApp.World.Random;

        loot.Evaluate(player, mLootResults, rand);

        return(mLootResults);
    }
    
    public List<FItemType> GetItemTypesWithAbstractType(int abstractTypeID) {
        // Null, not an empty list, when no loaded type has this abstract type.
        List<FItemType> its = null;
        mTypesForAbstractType.TryGetValue(abstractTypeID, out its);
        return its;
    }
    
    // This method helps map a resource (ie, "Ore") to an abstract type name (ie "OreResource")
    public string GetAbstractTypeForResource(string resource) {
        // For example, "Ore" becomes "OreResource".
        return resource + "Resource";
    }
    
    public void StartLevel() {
        // Applies the deferred scaling for every type loaded with a ScaleByItemType.
        foreach (FItemType it in mScaleByItemTypeItems) {
            it.ProcessScaleByItemType();
        }
    }
}
