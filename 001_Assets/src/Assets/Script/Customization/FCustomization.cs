/*
 * A named customization set read from XML, with one FCustomizationCategory per child element, kept
 * by category name. LoadXml fails only when the root lacks a Name, and CreateFromXml then returns
 * null; children that fail to load are skipped.
 */
using System.Collections.Generic;

public class FCustomization
{
    public FCustomization()
    {
    }

    public string Name
    {
        get { return mName; }
    }

    public static FCustomization CreateFromXml(System.Xml.XmlElement root)
    {
        FCustomization ret = new FCustomization();
        bool success = ret.LoadXml(root);
        if (!success)
            return null;
        return ret;
    }

    public bool LoadXml(System.Xml.XmlElement root)
    {
        mName = root.GetAttrib("Name");
        if (mName == null)
            return false;

        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != System.Xml.XmlNodeType.Element)
                continue;

            System.Xml.XmlElement element = node as System.Xml.XmlElement;
            FCustomizationCategory category = FCustomizationCategory.CreateFromXml(element);
            if (category == null)
                continue;
            // Indexer assignment: a later category with the same name replaces the earlier one
            // instead of throwing.
            mCategories[category.Name] = category;
        }

        return true;
    }

    /// <summary>
    /// Null or unknown names give null.
    /// </summary>
    public FCustomizationCategory GetCategory(string categoryName)
    {
        if (categoryName == null)
            return null;

        FCustomizationCategory ret = null;
        mCategories.TryGetValue(categoryName, out ret);
        return ret;
    }

    protected string mName;
    protected Dictionary<string, FCustomizationCategory> mCategories = new Dictionary<string, FCustomizationCategory>();
}
