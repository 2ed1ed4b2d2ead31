/*
 * Keeps a list of news items read from a server XML file, and from the same file applies ad
 * placements, experiments and config strings. Init records the file's URL and follows later URL
 * changes. Each DidBecomeActive loads any cached copy, and when there is no cache or it is at
 * least five minutes old, it starts a download whose success handler parses the new bytes. Every
 * section and entry passes through ShouldLoad, which filters by platform, build number range,
 * language and build variant. The item list stays sorted from highest to lowest ID, and the
 * unseen-item queries compare IDs with the last one the caller has seen.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;

public class FNewsManager
{
    /// <summary>
    /// DidBecomeActive does nothing until Init has set this.
    /// </summary>
    protected static bool mInitialized = false;
    /// <summary>
    /// Null until the first parse; after that it is cleared and refilled on each parse, highest ID
    /// first.
    /// </summary>
    protected static List<FNewsItem> mNewsItems = null;
    /// <summary>
    /// Full URL of the news file, also used as the download cache key.
    /// </summary>
    protected static string mServerNewsFileName = null;
    /// <summary>
    /// The download in flight, if any; while it is set no new download starts.
    /// </summary>
    protected static FDownloadEntry mDownloadEntry = null;
    /// <summary>
    /// Minimum age in seconds (five minutes) that a cached copy must reach before another download
    /// starts.
    /// </summary>
    protected static float SecondsBetweenDownloads = 300.0f;

    /// <summary>
    /// Must run before DidBecomeActive; the subscription keeps mServerNewsFileName in step with
    /// server URL changes.
    /// </summary>
    public static void Init()
    {
        mInitialized = true;
        ServerURLUpdated();
        FComboServer.ServerURLUpdatedEvent += ServerURLUpdated;
    }

    public static void ServerURLUpdated()
    {
        mServerNewsFileName = FComboServer.GetURL("static/CavemaniaNews.xml");
    }

    public static int GetNumNewsItems()
    {
        return (mNewsItems != null) ? mNewsItems.Count : 0;
    }

    /// <summary>
    /// Index 0 is the item with the highest ID; an out-of-range index or no list gives null.
    /// </summary>
    public static FNewsItem GetNewsItem(int itemIndex)
    {
        if (mNewsItems != null &&
            itemIndex >= 0 && itemIndex < mNewsItems.Count)
        {
            return mNewsItems[itemIndex];
        }
        return null;
    }

    /// <summary>
    /// Counts items with ID above lastNewsItemIDSeen and sets haveUnseenPopupItem if any of them is
    /// a popup; e.g. with IDs 7, 5, 2 and last seen 4, the count is 2.
    /// </summary>
    public static void GetUnseenNewsItemData(int lastNewsItemIDSeen, out int numUnseenItems, out bool haveUnseenPopupItem)
    {
        numUnseenItems = 0;
        haveUnseenPopupItem = false;

        if (mNewsItems != null)
        {
            for (int i = 0; i < mNewsItems.Count; i++)
            {
                if (mNewsItems[i].ID > lastNewsItemIDSeen)
                {
                    numUnseenItems++;

                    if (mNewsItems[i].Popup)
                    {
                        haveUnseenPopupItem = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 when the list is null or empty.
    /// </summary>
    public static int GetMaxNewsItemID()
    {
        int maxNewsItemID = -1;

        if (mNewsItems != null)
        {
            for (int i = 0; i < mNewsItems.Count; i++)
            {
                if (mNewsItems[i].ID > maxNewsItemID)
                {
                    maxNewsItemID = mNewsItems[i].ID;
                }
            }
        }
        return maxNewsItemID;
    }

    /// <summary>
    /// Detaching before dropping the reference keeps a late result out of this class and lets the
    /// next DidBecomeActive start a fresh download.
    /// </summary>
    protected static void ClearHandlers()
    {
        if (mDownloadEntry != null)
        {
            mDownloadEntry.Succeeded -= DownloadSucceeded;
            mDownloadEntry.Failed -= DownloadFailed;
            mDownloadEntry = null;
        }
    }

    public static void DidBecomeActive()
    {
        if (!mInitialized)
        {
            return;
        }

        bool wantToDoDownload = true;

        if (FDownloadManager.IsInCache(mServerNewsFileName))
        {
            FDownloadCacheEntry cacheEntry = FDownloadManager.GetCacheEntry(mServerNewsFileName);
            if (cacheEntry != null)
            {
                // A cached file that is not valid XML is removed from the cache; other load errors
                // are swallowed inside LoadNewsXMLFromFile.
                try
                {
                    LoadNewsXMLFromFile(cacheEntry.FullFilename);
                }
                catch (XmlException)
                {
                    FDownloadManager.RemoveCacheEntry(mServerNewsFileName);
                }

                // A copy made 120 seconds ago skips the download; one made 400 seconds ago does
                // not.
                if ((DateTime.UtcNow - cacheEntry.Created).TotalSeconds < SecondsBetweenDownloads)
                {
                    wantToDoDownload = false;
                }
            }
        }

        if (wantToDoDownload && mDownloadEntry == null)
        {
            mDownloadEntry = FDownloadManager.DownloadURL(mServerNewsFileName, true, false, -1.0f);
            if (mDownloadEntry != null)
            {
                mDownloadEntry.Succeeded += DownloadSucceeded;
                mDownloadEntry.Failed += DownloadFailed;
            }
        }
    }

    public static void WillResignActive()
    {
        ClearHandlers();
    }

    /// <summary>
    /// Returns false only when the downloaded bytes fail to parse as XML; a null entry or a good
    /// parse returns true. The handlers are cleared either way.
    /// </summary>
    protected static bool DownloadSucceeded(FDownloadEntry entry)
    {
        bool deleteFile = true;

        if (entry != null)
        {
            try
            {
                LoadNewsXMLFromDownloadEntry(entry);
            }
            catch (XmlException)
            {
                deleteFile = false;
            }
        }

        ClearHandlers();
        return deleteFile;
    }

    protected static void DownloadFailed(FDownloadEntry entry, string errorMessage)
    {
        ClearHandlers();
    }

    /// <summary>
    /// An XmlException from parsing reaches the caller; a null entry or null bytes leave the
    /// current list untouched.
    /// </summary>
    public static void LoadNewsXMLFromDownloadEntry(FDownloadEntry entry)
    {
        if (entry != null)
        {
            byte[] bytes = entry.Bytes;
            if (bytes != null)
            {
                string unicodeString = Encoding.UTF8.GetString(bytes);
                if (unicodeString != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(unicodeString);
                    XmlElement root = doc.DocumentElement;
                    if (root != null)
                    {
                        LoadNewsXML(root);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only XmlException escapes, so callers can react to a bad file; a missing file or any other
    /// error is ignored. The XmlException clause has to stay before the general one for this to
    /// hold.
    /// </summary>
    public static void LoadNewsXMLFromFile(string fileName)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            doc.Load(fileName);

            XmlElement root = doc.DocumentElement;
            if (root != null)
            {
                LoadNewsXML(root);
            }
        }
        catch (FileNotFoundException)
        {
        }
        catch (XmlException)
        {
            throw;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The list is emptied before anything is read, so a null root or a root with no News section
    /// leaves no items.
    /// </summary>
    public static void LoadNewsXML(XmlElement root)
    {
        if (mNewsItems != null)
        {
            mNewsItems.Clear();
        }
        else
        {
            mNewsItems = new List<FNewsItem>();
        }

        if (root != null)
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement element = node as XmlElement;
                if (!ShouldLoad(element))
                {
                    continue;
                }

                // Section names match regardless of case.
                if (String.Compare(element.Name, "News", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (XmlNode childNode in element.ChildNodes)
                    {
                        if (childNode.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        XmlElement childElement = childNode as XmlElement;
                        if (!ShouldLoad(childElement))
                        {
                            continue;
                        }

                        FNewsItem newsItem = new FNewsItem();

                        // ID defaults to -1 and Popup to false; GetAttribute gives an empty string
                        // for a missing Title, Description or URL.
                        newsItem.ID = childElement.GetAttrib("ID", -1);
                        newsItem.Title = childElement.GetAttribute("Title");
                        newsItem.Description = childElement.GetAttribute("Description");
                        newsItem.URL = childElement.GetAttribute("URL");
                        newsItem.Popup = childElement.GetAttrib("Popup", false);

                        // The first child element whose Language equals the desired, UI or short
                        // UI language replaces Title and Description, even with empty values; URL
                        // is kept unless that child sets one.
                        foreach (XmlNode langNode in childElement.ChildNodes)
                        {
                            if (langNode.NodeType != XmlNodeType.Element)
                            {
                                continue;
                            }

                            XmlElement langElement = langNode as XmlElement;
                            string attLang = langElement.GetAttrib("Language");
                            if (attLang == FLoc.DesiredLanguage ||
                                attLang == FLoc.UILanguage ||
                                attLang == FLoc.UILanguageShort)
                            {
                                newsItem.Title = langElement.GetAttribute("Title");
                                newsItem.Description = langElement.GetAttribute("Description");
                                newsItem.URL = langElement.GetAttrib("URL", newsItem.URL);
                                break;
                            }
                        }

                        // Items left without a title are dropped.
                        if (!String.IsNullOrEmpty(newsItem.Title))
                        {
                            // The item goes after every item with an equal or higher ID, which
                            // keeps the list descending and equal IDs in document order; e.g. IDs
                            // 5, 3 and a new 4 give position 1 and the list 5, 4, 3.
                            int insertPosition = 0;
                            for (int i = 0; i < mNewsItems.Count; i++)
                            {
                                if (newsItem.ID > mNewsItems[i].ID)
                                {
                                    break;
                                }
                                insertPosition++;
                            }
                            mNewsItems.Insert(insertPosition, newsItem);
                        }
                    }
                }
                else if (String.Compare(element.Name, "AdPlacements", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FAdManager.LoadXml(element);
                }
                else if (String.Compare(element.Name, "Experiments", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FExperimentManager.LoadXml(element, true);
                }
                else if (String.Compare(element.Name, "Configs", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (XmlNode childNode in element.ChildNodes)
                    {
                        if (childNode.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        XmlElement childElement = childNode as XmlElement;
                        if (!ShouldLoad(childElement))
                        {
                            continue;
                        }

                        string attName = childElement.GetAttrib("Name");
                        if (String.IsNullOrEmpty(attName))
                        {
                            continue;
                        }

                        string attValue = childElement.GetAttrib("Value");

                        // Name a with Value 3 becomes "a=3"; with no Value the bare name is
                        // passed.
                        string toProcess = attName;
                        if (!String.IsNullOrEmpty(attValue))
                        {
                            toProcess += '=';
                            toProcess += attValue;
                        }
                        FConfigCore.ProcessString(toProcess);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With no Platform attribute the element loads on any platform; otherwise the comma- or
    /// semicolon-separated list, trimmed and lowercased, must hold android or play. E.g. "iOS;
    /// Android" passes, while an attribute holding only separators gives no entries and fails.
    /// </summary>
    public static bool IsPlatformOk(XmlElement root)
    {
        string attPlatform = root.GetAttrib("Platform");
        if (String.IsNullOrEmpty(attPlatform))
        {
            return true;
        }

        const string separator = ",;";
        char[] sep = separator.ToCharArray();
        string[] platStrings = attPlatform.Split(sep, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < platStrings.Length; i++)
        {
            string item = platStrings[i].Trim();

            item = item.ToLower();

            if (item == "android")
            {
                return true;
            }
            else if (item == "play")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A missing MinVersion, or one that parses to a negative value with -1 as fallback, admits the
    /// element; otherwise CoreBuildNumber must be at least that value, so MinVersion 120 rejects
    /// build 118.
    /// </summary>
    public static bool IsMinVersionOk(XmlElement root)
    {
        string attVersion = root.GetAttrib("MinVersion");
        if (String.IsNullOrEmpty(attVersion))
        {
            return true;
        }

        int version = FParse.Int(attVersion, -1);
        if (version < 0)
        {
            return true;
        }

        if (FVersionInfo.CoreBuildNumber >= version)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rules as IsMinVersionOk, except CoreBuildNumber must be at most MaxVersion.
    /// </summary>
    public static bool IsMaxVersionOk(XmlElement root)
    {
        string attVersion = root.GetAttrib("MaxVersion");
        if (String.IsNullOrEmpty(attVersion))
        {
            return true;
        }

        int version = FParse.Int(attVersion, -1);
        if (version < 0)
        {
            return true;
        }

        if (FVersionInfo.CoreBuildNumber <= version)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares case-sensitively with the UI culture's two-letter ISO code, unlike the per-item
    /// language override in LoadNewsXML, which checks the FLoc language strings.
    /// </summary>
    public static bool IsLanguageOk(XmlElement root)
    {
        string attLang = root.GetAttrib("Language");
        if (String.IsNullOrEmpty(attLang))
        {
            return true;
        }

        if (FLoc.UICulture.TwoLetterISOLanguageName == attLang)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Exact, case-sensitive match with the build variant; no attribute means any variant.
    /// </summary>
    public static bool IsBuildVariantOk(XmlElement root)
    {
        string attBuildVariant = root.GetAttrib("BuildVariant");
        if (String.IsNullOrEmpty(attBuildVariant))
        {
            return true;
        }

        if (FVersionInfo.BuildVariant == attBuildVariant)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applied to each top-level section and to each entry inside News and Configs; the element
    /// loads only if all five checks pass, and the first failing check stops the rest.
    /// </summary>
    public static bool ShouldLoad(XmlElement root)
    {
        if (!IsPlatformOk(root))
        {
            return false;
        }

        if (!IsMinVersionOk(root))
        {
            return false;
        }

        if (!IsMaxVersionOk(root))
        {
            return false;
        }

        if (!IsLanguageOk(root))
        {
            return false;
        }

        if (!IsBuildVariantOk(root))
        {
            return false;
        }

        return true;
    }
}
