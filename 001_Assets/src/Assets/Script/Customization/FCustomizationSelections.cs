/*
 * Keeps the player's chosen option per category name and saves and loads it through player-data
 * XML as Choice elements with Name and Value attributes.
 */
using System.Collections.Generic;

public class FCustomizationSelections
{
    protected Dictionary<string, string> mChoices = new Dictionary<string, string>();

    public string GetChoice(string category)
    {
        if (category == null)
            return null;

        string ret = null;
        mChoices.TryGetValue(category, out ret);
        return ret;
    }

    public void SetChoice(string category, string choice)
    {
        // No check against the category's options; a null category throws, as Dictionary does for
        // null keys.
        mChoices[category] = choice;
    }

    public void SavePlayerData(System.Xml.XmlElement root)
    {
        foreach (KeyValuePair<string, string> pair in mChoices)
        {
            root.AddChild("Choice", null, "Name", pair.Key, "Value", pair.Value);
        }
    }

    public void LoadPlayerData(System.Xml.XmlElement root)
    {
        // Any element with both attributes is read whatever its tag, elements missing one are
        // skipped, and choices already held are overwritten, not cleared first.
        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != System.Xml.XmlNodeType.Element)
                continue;

            System.Xml.XmlElement element = node as System.Xml.XmlElement;

            string name = element.GetAttrib("Name");
            if (name == null)
                continue;

            string value = element.GetAttrib("Value");
            if (value == null)
                continue;

            mChoices[name] = value;
        }
    }
}
