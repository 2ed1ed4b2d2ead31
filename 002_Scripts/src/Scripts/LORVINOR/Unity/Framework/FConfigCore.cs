using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

// base class that supports the idea of 'configuration' for debugging/etc
// must call Set_DerivedType to the derived type
public class FConfigCore
{
    protected static Type mDerivedType;

    protected static Dictionary<string, string> mNonPropertyStrings = new Dictionary<string, string>();

    public static bool ObfuscateAndCompressInEditor
    {
        get;
        set;
    }

    public static bool FailOnBadSignatureInEditor
    {
        get;
        set;
    }

    public static bool ForceUnityLog
    {
        get;
        set;
    }

    public static void ProcessString(string str)
    {
        //  look for lines of form:
        //      <Name>=<Value>
        //      Name = StaticBoolProperty that will be set to true
        //      -Name = StaticBoolProperty that will be set to false
        //      Name="Value" = StaticStringProperty that will be set to Value
        //      Name=Value or Name=true,false = StaticBoolProperty that will be set to parsed value
        //      //<comment> = comment - ignored
        string[] lines = str.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            string curLine = lines[i].Trim();
            if (curLine.Length == 0 || (curLine.Length >= 2 && curLine[0] == '/' && curLine[1] == '/'))
            {
                // ignore lines like this
                continue;
            }

            int eqNdx = curLine.IndexOf('=');
            if (eqNdx < 0)
            {
                // simple bool, either [value] or -[value]
                bool setTo = true;
                if (curLine[0] == '-')
                {
                    setTo = false;
                    curLine = curLine.Substring(1);
                    curLine = curLine.Trim();
                }

                if (curLine.Length <= 0)
                {
                    continue;
                }

                Set<bool>(curLine, setTo);

            }
            else
            {
                string curName = curLine.Substring(0, eqNdx);
                curName = curName.Trim();
                if (curName.Length <= 0)
                {
                    continue;
                }

                string curValue = curLine.Substring(eqNdx + 1);
                curValue = curValue.Trim();
                if (curValue.Length <= 0)
                {
                    continue;
                }

                int intValue = 0;
                float floatValue = 0f;
                bool boolValue = false;
                bool setOk = false;
                if (curValue[0] == '\"')
                {
                    // string value, remove quotes
                    int length;
                    if (curValue[curValue.Length - 1] == '\"')
                    {
                        length = curValue.Length - 2;
                    }
                    else
                    {
                        length = curValue.Length - 1;
                    }
                    curValue = curValue.Substring(1, length);

                    setOk = Set<string>(curName, curValue);
                }
                else if (FParse.TryInt(curValue, out intValue))
                {
                    setOk = Set<int>(curName, intValue);
                }
                else if (FParse.TryFloat(curValue, out floatValue))
                {
                    setOk = Set<float>(curName, floatValue);
                }
                else if (FParse.TryBool(curValue, out boolValue))
                {
                    setOk = Set<bool>(curName, boolValue);
                }
                else
                {
                    // this is some other 'type'.  ignore it and just do the string value
                    // this is getting ugly, really it should be just the various ways of parsing
                    // values should also just be handled by Set (and return false if it couldn't)
                    setOk = Set<string>(curName, curValue);
                }

                if (!setOk)
                {
                    // not a configuration property - just store in an arbitrary string this way
                    mNonPropertyStrings[curName] = curValue;
                }
            }
        }
    }

    public static bool Set<T>(string name, T val)
    {
        PropertyInfo propInfo = mDerivedType.GetProperty(name, BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);

        // not an error.  We may read values from this file that we don't use, and we may
        //  allow values to be set in the razor cfg file for things we can't actually
        //  adjust (new flags we haven't added or aren't enabled by default in the build, etc)
        if (propInfo == null)
        {
            return false;
        }

        // we need the mechanism to set all numbers for us (because the type is more
        //  difficult to predict w/ number strings).  By using 'T' we don't have to
        //  do something special below
        if (propInfo.PropertyType == typeof(T))
        {
            propInfo.SetValue(null, val, null);
        }
        else if ((propInfo.PropertyType == typeof(float)) && (typeof(T) == typeof(int)))
        {
            // force an int to a float - possiby need the  number parsing to opt in, eh?
            propInfo.SetValue(null, Convert.ToSingle(val), null);
        }
        
        return true;
    }

    public static string GetString(string name)
    {
        PropertyInfo propInfo = mDerivedType.GetProperty(name, BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);

        // not an error.  We may read values from this file that we don't use, and we may
        //  allow values to be set in the razor cfg file for things we can't actually
        //  adjust (new flags we haven't added or aren't enabled by default in the build, etc)
        if (propInfo != null)
        {
            object val = propInfo.GetValue(null, null);
            if (val == null)
            {
                return null;
            }

            return val.ToString();
        }

        // not an 'official property'.. return the value if we have it
        return FUtil.Get(mNonPropertyStrings, name);
    }
}
