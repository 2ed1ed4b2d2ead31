/*
 * Reads one resource kind from an XML element: attributes give its name, icons, event flag and
 * maximum, and child elements give its flyoff text color and visual definition. LoadXml returns
 * false only when Name is missing or empty. ID is not set here.
 */
using System.Xml;
using UnityEngine;

//===============================================================
// FResourceType
//===============================================================
public class FResourceType {

	//--------------------------------------------------------------
	public FResourceType() {

	}

	public int					ID { get; set; }
	public string				Name { get; set; }
	public string               VisibleName { get; set; }
	public string				Icon { get; set; }
	public string               StrokedIcon { get; set; }
	public bool					UseableInEvents { get; set; }

	public int					Maximum { get; set; }	// How many of this can you have at one time?  -1 == infinite?

	public Color				FlyoffTextColor { get; set; } // Allow for special flyoff text colors

    public FVisualDefinition    VisualDefinition { get; set; }

	//--------------------------------------------------------------
	public bool LoadXml(XmlElement root) {
		Name = root.GetAttribute("Name");
		if (string.IsNullOrEmpty(Name))
			return false;

        // The localization key is built from Name, so Name must be read first.
        VisibleName = FLoc.GetString("ItemType." + Name + ".VisibleName", false);

		Icon = root.GetAttribute("Icon");
		// Appends .png unless the value already contains it anywhere.
		if (!Icon.Contains(".png")) {
			Icon += ".png";
		}
        
        StrokedIcon = root.GetAttribute("StrokedIcon");
        if (string.IsNullOrEmpty(StrokedIcon))
        {
            // Falls back to the icon, which already ends in .png.
            StrokedIcon = Icon;
        }
        if (!StrokedIcon.Contains(".png"))
        {
            StrokedIcon += ".png";
        }

		// The attribute's presence alone sets true, whatever its value.
		UseableInEvents = root.HasAttribute("UseableInEvents") ? true : false;
		// Defaults to -1 when the attribute is absent.
		Maximum = root.GetAttrib("Maximum", -1);

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            // Unknown child elements are ignored, and a repeated one overwrites the earlier value.
            switch (node.Name)
            {
                case "FlyoffTextColor":
                    FlyoffTextColor = FUtil.ParseXMLColorNode(node as XmlElement);
                    break;

                case "Visual":
                    VisualDefinition = FVisualDefinition.CreateFromXmlNode(node as XmlElement);
                    break;
            }
        }

		return true;
	}
}
