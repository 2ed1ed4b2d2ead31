/*
 * Loads an animation tag that names a method and the arguments to call it with, all read from one
 * XML element. LoadXml runs the base loading first, then requires a non-empty Name, then collects
 * arguments into the values exposed by MethodName and Params.
 */
using UnityEngine;
using System.Collections.Generic;
using Entry.InputOutput;
using System.Xml;

public class FAnimTagCallMethod : FAnimTag
{

    protected string mMethodName;
    protected object[] mParams;

    public FAnimTagCallMethod() : base(AnimTagTypes.CallMethod) {}

    public string MethodName { get { return mMethodName; } }
    public object[] Params { get { return mParams; } }

    public override bool LoadXml(XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }

        mMethodName = root.GetAttrib("Name");
        // A missing or empty Name fails the whole load, even though the base part already loaded.
        if (string.IsNullOrEmpty(mMethodName))
        {
            return false;
        }

        // see if there are any params
        List<object> paramList = new List<object>();

        //   first check for simple params
        string stringParam = root.GetAttrib("StringParam");
        // Attribute arguments are added in a fixed order (string, float, int, bool), whatever
        // their order in the XML; e.g. Name="X" IntParam="3" with a child StringParam Value="a"
        // gives Params {3, "a"}.
        if (stringParam != null)
        {
            paramList.Add(stringParam);
        }
        float floatParam = 0f;
        if (root.GetAttrib("FloatParam", ref floatParam))
        {
            paramList.Add(floatParam);
        }
        int intParam = 0;
        if (root.GetAttrib("IntParam", ref intParam))
        {
            paramList.Add(intParam);
        }
        bool boolParam = false;
        if (root.GetAttrib("BoolParam", ref boolParam))
        {
            paramList.Add(boolParam);
        }

        //   now check the children for any others
        foreach (XmlNode node in root.ChildNodes)
        {
            // Child elements add arguments after all attribute ones, in document order; text,
            // comments and unknown element names add nothing.
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;
            if (child.Name == "StringParam")
            {
                paramList.Add(child.GetAttrib("Value"));
            }
            else if (child.Name == "FloatParam")
            {
                paramList.Add(child.GetAttrib("Value", 0f));
            }
            else if (child.Name == "IntParam")
            {
                paramList.Add(child.GetAttrib("Value", 0));
            }
            else if (child.Name == "BoolParam")
            {
                paramList.Add(child.GetAttrib("Value", false));
            }
        }

        // package this up as an array
        if (paramList.Count > 0)
        {
            mParams = paramList.ToArray();
        }
        else
        {
            // Params is null rather than an empty array when no argument was found, so callers
            // must check for null.
            mParams = null;
        }

        return true;
    }

}
