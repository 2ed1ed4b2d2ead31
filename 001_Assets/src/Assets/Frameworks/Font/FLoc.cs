using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The string table, the UI language and the fonts and atlases that go with it.
///
/// One file per language: Resources/Strings/&lt;language&gt;.xml (e.g. Strings/en.xml, Strings/de.xml, Strings/zh-Hans.xml).
/// SetLocaleAndLanguage picks the file for the language asked ("pt-BR"), else its parent language ("pt"), else "en".
///
///   &lt;Strings&gt;
///     &lt;Font Name="DimboBody" Image="Fonts/DimboBody" Config="Fonts/DimboBody" PointSize="40" LineHeightOffset="0"/&gt;
///     &lt;Atlas Name="Atlases/LocAtlas"/&gt;                      (extra atlases this language needs, loaded by FApp.Init)
///     &lt;Color Name="DialogBG01.DefaultTitle" Value="4C260C"/&gt;  (font colours by key: RRGGBB or RRGGBBAA)
///     &lt;String Name="OkButton"&gt;OK&lt;/String&gt;                   (the text; a literal \n becomes a line break)
///     &lt;String Name="Misc.LevelName"&gt;Level: {0}&lt;/String&gt;      (Format's arguments go in {0}, {1}, ...)
///   &lt;/Strings&gt;
///
/// A missing key shows the key itself (GetString(key), Format); GetString(key, bool), GetStringOrNull and FormatOrNull
/// give null, and their callers put their own text in its place (an episode's number, an item type's plain name).
/// </summary>
public static class FLoc
{
  public const string cDefaultLanguage = "en";
  public const string cStringsPath = "Strings/";

  static Dictionary<string, string> mStrings = new Dictionary<string, string>();
  static Dictionary<string, Color> mFontColors = new Dictionary<string, Color>();
  static List<FLocFontEntry> mFontEntries = new List<FLocFontEntry>();
  static List<string> mAdditionalAtlases = new List<string>();
  static CultureInfo mSystemCulture = CultureInfo.CurrentCulture;
  static CultureInfo mUICulture = CultureInfo.InvariantCulture;
  static string mUILanguage = string.Empty;
  static string mDesiredLanguage = string.Empty;

  #region Locale and language

  // The device's locale and language, e.g. "en-US".
  public static string SystemLocale
  {
    get { return OrDefault(CultureInfo.CurrentCulture.Name); }
  }

  public static string SystemLanguage
  {
    get { return OrDefault(CultureInfo.CurrentUICulture.Name); }
  }

  // The culture of the locale in use: numbers and prices as the store shows them.
  public static CultureInfo SystemCulture
  {
    get { return mSystemCulture; }
  }

  // The language asked for, and the one whose strings are shown ("en", "pt-BR", ...).
  public static string DesiredLanguage
  {
    get { return mDesiredLanguage; }
  }

  public static string UILanguage
  {
    get { return mUILanguage; }
  }

  public static string UILanguageShort
  {
    get { return mUICulture.TwoLetterISOLanguageName; }
  }

  public static CultureInfo UICulture
  {
    get { return mUICulture; }
  }

  public static List<FLocFontEntry> FontEntries
  {
    get { return mFontEntries; }
  }

  public static List<string> AdditionalAtlases
  {
    get { return mAdditionalAtlases; }
  }

  public static void SetLocaleAndLanguage(string locale, string language)
  {
    mSystemCulture = GetCulture(locale);
    mDesiredLanguage = language;

    CultureInfo desired = GetCulture(language);
    List<string> candidates = new List<string> { language.Replace('_', '-'), desired.Name, desired.TwoLetterISOLanguageName, cDefaultLanguage };
    foreach (string candidate in candidates)
    {
      XmlElement root = string.IsNullOrEmpty(candidate) ? null : FUtil.LoadXmlAsset(cStringsPath + candidate);
      if (root != null)
      {
        mUILanguage = candidate;
        mUICulture = GetCulture(candidate);
        Load(root);
        return;
      }
    }
    Debug.LogError("FLoc: no strings file for " + language);
  }

  static string OrDefault(string cultureName)
  {
    return string.IsNullOrEmpty(cultureName) ? "en-US" : cultureName;
  }

  static CultureInfo GetCulture(string name)
  {
    try
    {
      return CultureInfo.GetCultureInfo(name.Replace('_', '-'));
    }
    catch (CultureNotFoundException)
    {
      return CultureInfo.InvariantCulture;
    }
  }

  static void Load(XmlElement root)
  {
    mStrings.Clear();
    mFontColors.Clear();
    mFontEntries.Clear();
    mAdditionalAtlases.Clear();

    foreach (XmlNode node in root.ChildNodes)
    {
      XmlElement element = node as XmlElement;
      if (element == null)
      {
        continue;
      }

      string name = element.GetAttrib("Name");
      if (name == null)
      {
        continue;
      }

      switch (element.Name)
      {
        case "String":
          mStrings[name] = element.InnerText.Replace("\\n", "\n");
          break;
        case "Color":
          mFontColors[name] = FUtil.ColorFromHex(element.GetAttrib("Value"));
          break;
        case "Atlas":
          mAdditionalAtlases.Add(name);
          break;
        case "Font":
          FLocFontEntry entry = new FLocFontEntry();
          entry.Name = name;
          entry.Image = element.GetAttrib("Image", name);
          entry.Config = element.GetAttrib("Config", name);
          entry.PointSize = element.GetAttrib("PointSize", entry.PointSize);
          entry.LineHeightOffset = element.GetAttrib("LineHeightOffset", entry.LineHeightOffset);
          mFontEntries.Add(entry);
          break;
      }
    }
  }

  #endregion

  #region Strings

  // The string for the key, or the key itself when it is missing.
  public static string GetString(string key)
  {
    return GetStringOrNull(key) ?? key;
  }

  // The string for the key, or null when it is missing: FPageSpecialOffer (true) and the loaders of episodes, item
  // types, perks, ages and consumables (false) put their own text in its place. Only one language's strings are
  // loaded (SetLocaleAndLanguage falls back to the default language's file as a whole), so either way there is no
  // other table to fall back on.
  public static string GetString(string key, bool fallback)
  {
    return GetStringOrNull(key);
  }

  public static string GetStringOrNull(string key)
  {
    string value;
    return (key != null && mStrings.TryGetValue(key, out value)) ? value : null;
  }

  public static string Format(string key, params object[] args)
  {
    return FormatRaw(GetString(key), args);
  }

  public static string FormatOrNull(string key, params object[] args)
  {
    string format = GetStringOrNull(key);
    return (format != null) ? FormatRaw(format, args) : null;
  }

  // Formats with the UI language's culture; a format the arguments do not fit comes back as it is.
  public static string FormatRaw(string format, params object[] args)
  {
    try
    {
      return string.Format(mUICulture, format, args);
    }
    catch (FormatException)
    {
      return format;
    }
  }

  public static Color GetFontColor(string key, Color defaultColor)
  {
    Color color;
    return mFontColors.TryGetValue(key, out color) ? color : defaultColor;
  }

  #endregion
}
