/*
 * Holds static customization data in two tables: definitions parsed from the Data/Customizations
 * asset, keyed by name, and the player's chosen options, keyed by item type name and then by
 * category. A choice lookup checks the player's selection first and, when asked, falls back to the
 * category's default option from the item type's own customization. Init must run before any
 * definition can be found. The player selections are written to, and rebuilt from, a
 * Customizations element of the player data.
 */
using System.Collections.Generic;
using System.Xml;

public class FCustomizationManager
{
    /// <summary>
    /// Player selections per item type name. Entries are created lazily by SetCustomizationChoice
    /// or LoadPlayerData and are emptied only by ResetPlayerData.
    /// </summary>
    protected static Dictionary<string, FCustomizationSelections> mCustomizationSelections =
        new Dictionary<string, FCustomizationSelections>();
	
    protected static Dictionary<string, FCustomization> mCustomizations =
        new Dictionary<string, FCustomization>();
	
    public static bool Init()
    {
	    XmlElement root = FUtil.LoadXmlAsset("Data/Customizations");
	    if (root == null)
	    {
	        return false;
	    }

		return LoadXml(root);
    }

    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement childElement = node as XmlElement;
            FCustomization customization = FCustomization.CreateFromXml(childElement);
            if (customization == null)
            {
                continue;
            }

            // Keyed by the parsed name, so a later element with the same name replaces the earlier
            // one. Elements that fail to parse are skipped, and the method still returns true.
            mCustomizations[customization.Name] = customization;
        }

        return true;
    }

    public static FCustomization GetCustomization(string customizationName)
    {
        // Guards the lookup, since Dictionary.TryGetValue throws on a null key. An unknown name
        // leaves outVal null.
        if (customizationName == null)
        {
            return null;
        }

        FCustomization outVal;
        mCustomizations.TryGetValue(customizationName, out outVal);
        return outVal;
    }

    public static string GetCustomizationChoice(string itemTypeName, string category, bool defaultIfNoChoice)
    {
        // Resolves the name to its default item type first. An unknown name gives null, and the
        // overload below then returns null.
        return FCustomizationManager.GetCustomizationChoice(FApp.ItemTypeManager.GetDefaultType(itemTypeName), category, defaultIfNoChoice);
	}
	
    public static string GetCustomizationChoice(FItemType itemType, string category, bool defaultIfNoChoice)
    {
	    if (itemType == null || itemType.Name == null)
	    {
	        return null;
	    }
	
		FCustomizationSelections selections = null;
		mCustomizationSelections.TryGetValue(itemType.Name, out selections);
		
		string choice = null;
		if (selections != null)
		{
			choice = selections.GetChoice(category);
			if (choice != null)
			{
				return choice;
			}
		}
				
		// Without the default fallback, a category the player never set yields null here.
		if (defaultIfNoChoice == false)
		{
			return null;
		}
		
		if (itemType.Customization == null)
		{
			return null;
		}
		
		FCustomizationCategory category2 = itemType.Customization.GetCategory(category);
		if (category2 == null)
		{
			return null;
		}

		return category2.DefaultOption;
    }
	
    public static void SetCustomizationChoice(string itemType, string category, string choice)
    {
		FCustomizationSelections selections = null;
		mCustomizationSelections.TryGetValue(itemType, out selections);
		if (selections == null)
		{
			selections = new FCustomizationSelections();
			mCustomizationSelections[itemType] = selections;
		}
		
		selections.SetChoice(category, choice);
    }
	
    public static void SavePlayerData(XmlElement root)
    {
    	// Rebinds root to the new Customizations element, so each item type is written as a
    	// Customization child carrying an ItemType attribute.
    	root = root.AddChild("Customizations", null);
    
    	foreach (var entry in mCustomizationSelections)
    	{
    		XmlElement child = root.AddChild("Customization", null, "ItemType", entry.Key);
    		entry.Value.SavePlayerData(child);
    	}
    }
	
    public static void LoadPlayerData(XmlElement root)
    {
    	// Clearing first means item types absent from the saved data end up with no selections
    	// rather than keeping earlier ones.
    	ResetPlayerData();
    
    	root = root.GetChild("Customizations");
    	if (root == null)
    	{
    		return;
    	}
    	
    	foreach(XmlNode node in root.ChildNodes)
    	{
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
			
            XmlElement child = node as XmlElement;
            string itemType = child.GetAttrib("ItemType");
            // Entries without an ItemType attribute are ignored.
            if (itemType == null)
            {
                continue;
            }
            
            FCustomizationSelections selections = null;
            mCustomizationSelections.TryGetValue(itemType, out selections);
            if (selections == null)
            {
                selections = new FCustomizationSelections();
                mCustomizationSelections[itemType] = selections;
            }
            
            selections.LoadPlayerData(child);            
    	}
    }
    
    public static void ResetPlayerData()
    {
    	mCustomizationSelections.Clear();
    }
}
