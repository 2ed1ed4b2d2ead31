/*
 * One customization category read from XML: its Name and a set of option names taken from each
 * child element's Name attribute. The first child with a Name becomes DefaultOption; children
 * without one are skipped.
 */
using System.Collections.Generic;

public class FCustomizationCategory
{
    public FCustomizationCategory()
    {
    }

    public string Name
    {
        get { return mName; }
    }

    public HashSet<string> Options
    {
        get { return mOptions; }
    }

    public string DefaultOption
    {
        get { return mDefaultOption; }
    }

    public static FCustomizationCategory CreateFromXml(System.Xml.XmlElement root)
    {
        FCustomizationCategory ret = new FCustomizationCategory();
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
            string name = element.GetAttrib("Name");
            if (name == null)
                continue;

            // Fields aren't reset, so a second LoadXml on the same instance keeps the old default
            // and adds to the old options.
            if (mDefaultOption == null)
                mDefaultOption = name;
            // Duplicates collapse in the set, which keeps no order; DefaultOption is the only
            // record of which came first.
            mOptions.Add(name);
        }

        return true;
    }

    protected string mName;
    protected string mDefaultOption;
    protected HashSet<string> mOptions = new HashSet<string>();
}
