using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;

// Extension methods for reading and writing the game's XML (data files and the player save) and a few strings.
//  Values are written invariantly: numbers and bools as .NET writes them, DateTime in XML round-trip form.
public static class FXmlUtil
{
    #region Attributes

    // The attribute's text, or null when it is missing.
    public static string GetAttrib(this XmlElement element, string name)
    {
        XmlAttribute attrib = element.GetAttributeNode(name);
        return (attrib != null) ? attrib.Value : null;
    }

    public static string GetAttrib(this XmlElement element, string name, string defaultValue)
    {
        XmlAttribute attrib = element.GetAttributeNode(name);
        return (attrib != null) ? attrib.Value : defaultValue;
    }

    // The attribute parsed as T, or T's default when it is missing or does not parse.
    public static T GetAttrib<T>(this XmlElement element, string name)
    {
        return element.GetAttrib(name, default(T));
    }

    // Typed by the default: the parsed attribute, or the default when it is missing or does not parse.
    public static T GetAttrib<T>(this XmlElement element, string name, T defaultValue)
    {
        T value;
        return TryParse(element.GetAttrib(name), out value) ? value : defaultValue;
    }

    // True (and the value) when the attribute is there and parses.
    public static bool GetAttrib<T>(this XmlElement element, string name, out T value)
    {
        return TryParse(element.GetAttrib(name), out value);
    }

    // Leaves the value alone unless the attribute is there and parses.
    public static bool GetAttrib(this XmlElement element, string name, ref bool value)
    {
        return GetAttribRef(element, name, ref value);
    }

    public static bool GetAttrib(this XmlElement element, string name, ref int value)
    {
        return GetAttribRef(element, name, ref value);
    }

    public static bool GetAttrib(this XmlElement element, string name, ref float value)
    {
        return GetAttribRef(element, name, ref value);
    }

    static bool GetAttribRef<T>(XmlElement element, string name, ref T value)
    {
        T parsed;
        if (!TryParse(element.GetAttrib(name), out parsed))
        {
            return false;
        }

        value = parsed;
        return true;
    }

    public static void AddAttribute(this XmlElement element, string name, object value)
    {
        element.SetAttribute(name, ToXmlString(value));
    }

    // Name, value, name, value, ...
    public static void AddAttributes(this XmlElement element, params object[] attributePairs)
    {
        for (int i = 0; i + 1 < attributePairs.Length; i += 2)
        {
            element.AddAttribute(attributePairs[i].ToString(), attributePairs[i + 1]);
        }
    }

    #endregion

    #region Children

    // The first child element with that name, or null.
    public static XmlElement GetChild(this XmlElement element, string name)
    {
        return element[name];
    }

    // The child element's text parsed as the default's type, or the default when it is missing or does not parse.
    public static T GetChildValue<T>(this XmlElement element, string name, T defaultValue)
    {
        XmlElement child = element.GetChild(name);
        T value;
        return (child != null && TryParse(child.InnerText, out value)) ? value : defaultValue;
    }

    // A new child element, with the value as its text (when not null) and the given attribute pairs.
    public static XmlElement AddChild(this XmlElement element, string name, object value = null, params object[] attributePairs)
    {
        XmlElement child = element.OwnerDocument.CreateElement(name);
        if (value != null)
        {
            child.InnerText = ToXmlString(value);
        }
        child.AddAttributes(attributePairs);
        element.AppendChild(child);
        return child;
    }

    #endregion

    #region Dictionaries

    // <name><entryName keyAttrib="key" valueAttrib="value"/>...</name>
    public static XmlElement AddChildDict<T>(this XmlElement element, string name, Dictionary<string, T> dict, string keyAttrib, string valueAttrib, string entryName)
    {
        XmlElement parent = element.AddChild(name);
        if (dict != null)
        {
            foreach (KeyValuePair<string, T> kvp in dict)
            {
                parent.AddChild(entryName, null, keyAttrib, kvp.Key, valueAttrib, kvp.Value);
            }
        }
        return parent;
    }

    public static XmlElement AddChildDictDateTimeTicks(this XmlElement element, string name, Dictionary<string, DateTime> dict, string keyAttrib, string valueAttrib, string entryName)
    {
        Dictionary<string, long> ticks = new Dictionary<string, long>();
        if (dict != null)
        {
            foreach (KeyValuePair<string, DateTime> kvp in dict)
            {
                ticks[kvp.Key] = kvp.Value.Ticks;
            }
        }
        return element.AddChildDict(name, ticks, keyAttrib, valueAttrib, entryName);
    }

    // The dictionary written by AddChildDict; when the element is missing, null if nullIfMissing, else empty.
    public static Dictionary<string, bool> GetChildDictBool(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
    {
        return GetChildDict<bool>(element, name, keyAttrib, valueAttrib, nullIfMissing);
    }

    public static Dictionary<string, int> GetChildDictInt(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
    {
        return GetChildDict<int>(element, name, keyAttrib, valueAttrib, nullIfMissing);
    }

    public static Dictionary<string, string> GetChildDictString(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
    {
        return GetChildDict<string>(element, name, keyAttrib, valueAttrib, nullIfMissing);
    }

    public static Dictionary<string, DateTime> GetChildDictDateTimeTicks(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
    {
        Dictionary<string, long> ticks = GetChildDict<long>(element, name, keyAttrib, valueAttrib, nullIfMissing);
        if (ticks == null)
        {
            return null;
        }

        Dictionary<string, DateTime> result = new Dictionary<string, DateTime>();
        foreach (KeyValuePair<string, long> kvp in ticks)
        {
            result[kvp.Key] = new DateTime(kvp.Value, DateTimeKind.Utc);
        }
        return result;
    }

    static Dictionary<string, T> GetChildDict<T>(XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
    {
        XmlElement parent = element.GetChild(name);
        if (parent == null)
        {
            return nullIfMissing ? null : new Dictionary<string, T>();
        }

        Dictionary<string, T> result = new Dictionary<string, T>();
        foreach (XmlNode node in parent.ChildNodes)
        {
            XmlElement entry = node as XmlElement;
            if (entry == null)
            {
                continue;
            }

            string key = entry.GetAttrib(keyAttrib);
            T value;
            if (key != null && TryParse(entry.GetAttrib(valueAttrib), out value))
            {
                result[key] = value;
            }
        }
        return result;
    }

    #endregion

    #region Documents

    public static string ConvertDocToString(this XmlElement element)
    {
        return element.OwnerDocument.OuterXml;
    }

    #endregion

    #region Strings

    // The rest of the string after the prefix, or the string itself when it does not start with it.
    public static string TrimPrefix(this string str, string prefix)
    {
        return str.StartsWith(prefix, StringComparison.Ordinal) ? str.Substring(prefix.Length) : str;
    }

    public static bool TryInt(this string str, out int value)
    {
        return FParse.TryInt(str, out value);
    }

    // "a=1&b=2" (or a URL or "?a=1&b=2") to { a: "1", b: "2" }; values are left escaped.
    public static Dictionary<string, string> parseQueryString(this string str)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        int queryStart = str.IndexOf('?');
        string query = (queryStart >= 0) ? str.Substring(queryStart + 1) : str;
        int fragmentStart = query.IndexOf('#');
        if (fragmentStart >= 0)
        {
            query = query.Substring(0, fragmentStart);
        }

        foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
            {
                result[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            else if (eq < 0)
            {
                result[pair] = string.Empty;
            }
        }
        return result;
    }

    #endregion

    #region Conversion

    static string ToXmlString(object value)
    {
        if (value is DateTime)
        {
            return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static bool TryParse<T>(string str, out T value)
    {
        value = default(T);
        if (str == null)
        {
            return false;
        }

        Type type = typeof(T);
        object result = null;
        if (type == typeof(string))
        {
            result = str;
        }
        else if (type == typeof(int))
        {
            int v;
            if (FParse.TryInt(str, out v)) result = v;
        }
        else if (type == typeof(float))
        {
            float v;
            if (FParse.TryFloat(str, out v)) result = v;
        }
        else if (type == typeof(bool))
        {
            bool v;
            if (FParse.TryBool(str, out v)) result = v;
        }
        else if (type == typeof(long))
        {
            long v;
            if (FParse.TryLong(str, out v)) result = v;
        }
        else if (type == typeof(double))
        {
            double v;
            if (FParse.TryDouble(str, out v)) result = v;
        }
        else if (type == typeof(DateTime))
        {
            try
            {
                result = XmlConvert.ToDateTime(str, XmlDateTimeSerializationMode.RoundtripKind);
            }
            catch (FormatException)
            {
            }
        }
        else if (type.IsEnum)
        {
            try
            {
                result = Enum.Parse(type, str, true);
            }
            catch (ArgumentException)
            {
            }
        }

        if (result == null)
        {
            return false;
        }

        value = (T)result;
        return true;
    }

    #endregion
}
