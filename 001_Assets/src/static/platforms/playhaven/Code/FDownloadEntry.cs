using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Represents one in-flight download. Handlers are read only once the download completes, so
/// subscribing right after Create is in time.
/// </summary>
public class FDownloadEntry : MonoBehaviour
{
    /// <summary>
    /// The return value decides whether a successful network download may be cached; returning
    /// false skips SaveToCache.
    /// </summary>
    public delegate bool SuccessHandler(FDownloadEntry downloadEntry);
    public delegate void FailedHandler(FDownloadEntry downloadEntry, string errorMessage);
    
    public event SuccessHandler Succeeded;
    public event FailedHandler Failed;
    
    /// <summary>
    /// Which of mDownloader and mHTTPRequest gets set depends on FromCache: WWW for cache reads,
    /// HTTP.Request for network fetches.
    /// </summary>
    protected WWW mDownloader;
    protected HTTP.Request mHTTPRequest;
    protected string mOriginalURL;
    
    public string OriginalURL { get { return mOriginalURL; } }
    public string URL { get { return mDownloader != null ? mDownloader.url : mOriginalURL; } }
    public float CacheTTL { get; set; }
    public bool FromCache { get; set; }
    
    /// <summary>
    /// Cache reads return the WWW bytes; network reads return the response body, or null while
    /// there is no response.
    /// </summary>
    public byte[] Bytes
    {
    	get
    	{
			if (FromCache == true)
			{
				return mDownloader.bytes;
			}
			
			if (mHTTPRequest.response == null)
			{
			    return null;
			}
			
			return mHTTPRequest.response.Bytes;
		}
    }
    
    /// <summary>
    /// Cached files return the WWW texture directly. Otherwise a 4x4 ARGB32 texture is created and
    /// LoadImage replaces its size and contents with the decoded image. Returns null when there is
    /// no HTTP response.
    /// </summary>
    public Texture2D MakeTexture2D()
    {
		if (FromCache == true)
		{
			return mDownloader.textureNonReadable;
		}

		if (mHTTPRequest.response == null)
		{
		    return null;
		}

		Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        texture.LoadImage(Bytes);
        return texture;
    }
    
    public static FDownloadEntry Create(string url, string originalURL, bool saveToCache, float cacheTTL, bool fromCache)
    {
        GameObject gameObject = new GameObject("zDownloadEntry(" + url + ")");
        // DontDestroyOnLoad keeps the download alive across scene loads; the entry destroys its
        // own GameObject when it finishes or is cancelled.
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
        FDownloadEntry entry = gameObject.AddComponent<FDownloadEntry>();
        if (fromCache == true)
        {
		    entry.mDownloader = new WWW(url);
		}
		else
		{
	        // The network request starts here; InternalWait only polls isDone.
	        entry.mHTTPRequest = new HTTP.Request("GET", url);
	        entry.mHTTPRequest.Send();
		}
        
        entry.mOriginalURL = originalURL;
        entry.CacheTTL = cacheTTL;
        entry.FromCache = fromCache;

        // The fields are assigned before the coroutine starts because StartCoroutine runs
        // InternalWait up to its first yield straight away, and that code reads FromCache.
        entry.StartCoroutine(entry.InternalWait(saveToCache));
        return entry;
    }
    
    protected IEnumerator InternalWait(bool saveToCache)
    {
    	string error = null;
		if (FromCache == true)
		{
		    yield return mDownloader;
		    error = mDownloader.error;
		}
		else
		{
	        // Checks once per frame until the request is done.
	        while (mHTTPRequest.isDone == false)
	        {
	            yield return null;
	        }

		    if (mHTTPRequest.exception != null)
		    {
		    	error = mHTTPRequest.exception.ToString();
		    }
		    else if (mHTTPRequest.response.status != 200)
		    {
		        error = mHTTPRequest.response.status.ToString();
			}
		}
        
        if (error != null)
        {
            if (Failed != null)
            {
                Failed(this, error);
            }
        }
        else
        {
            // With no Succeeded subscriber, the result is cached whenever saveToCache is true.
            bool allowCache = true;
            if (Succeeded != null)
            {
                allowCache = Succeeded(this);
            }

            if (saveToCache && allowCache)
            {
                // Stored under mOriginalURL so later lookups by the remote URL find it.
                FDownloadManager.SaveToCache(mOriginalURL, Bytes, (float)CacheTTL);
            }
        }

        // Runs on both success and failure, after the events, so handlers must take what they need
        // (Bytes, textures) during the callback.
        UnityEngine.Object.Destroy(this.gameObject);        
    }
    
    /// <summary>
    /// Stopping the coroutine means no event fires and nothing is cached.
    /// </summary>
    public void Cancel()
    {
        this.StopAllCoroutines();
        UnityEngine.Object.Destroy(this.gameObject);
    }
}

/// <summary>
/// One record of the cache index. TTL is in seconds, and a negative TTL (default -1) means the
/// record never expires.
/// </summary>
public class FDownloadCacheEntry
{
    public string OriginalURL;
    public string Filename;
    public DateTime LastAccess;
    public DateTime Created;
    public float TTL = -1.0f;

    /// <summary>
    /// Filename is relative to the cache directory, so FDownloadManager.Init must have set
    /// CacheDirectory before this is used.
    /// </summary>
    public string FullFilename { get { return FDownloadManager.CacheDirectory + Filename;}}

    /// <summary>
    /// Returns null when LoadFromXml rejects the element, and LoadCacheDBXml then drops the record.
    /// </summary>
    public static FDownloadCacheEntry CreateFromXml(System.Xml.XmlElement root)
    {
        FDownloadCacheEntry self = new FDownloadCacheEntry();
        bool success = self.LoadFromXml(root);
        if (success == false)
        {
            return null;
        }

        return self;
    }

    /// <summary>
    /// Rejects the record when Filename is missing, the cached file is gone, OriginalURL is
    /// missing, or either timestamp fails to parse. A rejected record vanishes from the index on
    /// the next WriteCacheDB.
    /// </summary>
    public bool LoadFromXml(System.Xml.XmlElement root)
    {
        Filename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(Filename))
        {
            return false;
        }

        OriginalURL = root.GetAttribute("OriginalURL");

        if (File.Exists(FullFilename) == false)
        {
            Debug.LogError("File '" + Filename + "' in download cache db for '" + OriginalURL + "' but was not found, purging from db");
            return false;
        }

        if (string.IsNullOrEmpty(OriginalURL))
        {
            return false;
        }

        long dateTime;
        if (long.TryParse(root.GetAttribute("LastAccess"), out dateTime) == false)
        {
            return false;
        }
        // Timestamps are stored as UTC file-time ticks, matching what WriteToXml writes.
        LastAccess = DateTime.FromFileTimeUtc(dateTime);

        if (long.TryParse(root.GetAttribute("Created"), out dateTime) == false)
        {
            return false;
        }
        Created = DateTime.FromFileTimeUtc(dateTime);

        // A missing or unparsable TTL falls back to -1, which means the record never expires.
        TTL = FParse.Long(root.GetAttribute("TTL"), -1);

        return true;
    }
    
    public void WriteToXml(System.Xml.XmlElement node)
    {
        node.SetAttribute("OriginalURL", OriginalURL);
        node.SetAttribute("Filename", Filename);
        node.SetAttribute("LastAccess", LastAccess.ToFileTimeUtc().ToString());
        node.SetAttribute("Created", Created.ToFileTimeUtc().ToString());
        node.SetAttribute("TTL", TTL.ToString("R"));
    }

    public bool IsExpired
    {
        get
        {
            if (TTL < 0.0f)
            {
                return false;
            }

            // Example: created 100 seconds ago with a TTL of 60 gives an age of 100 > 60, so
            // expired; an age equal to TTL is not yet expired.
            double age = (DateTime.UtcNow - Created).TotalSeconds;
            if (age > TTL)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// DownloadURL serves a cache hit only when the record is not expired and its file is still on
    /// disk.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (IsExpired == true)
            {
                return false;
            }

            if (File.Exists(FullFilename) == false)
            {
                return false;
            }

            return true;
        }
    }
}

/// <summary>
/// Static state shared by all downloads: the index keyed by URL, the XML index path and the cache
/// directory, all set by Init.
/// </summary>
public class FDownloadManager
{
    protected static Dictionary<string, FDownloadCacheEntry> mCacheEntries = new Dictionary<string, FDownloadCacheEntry>();
    protected static string mFilename;
    protected static string mCacheDirectory;
    
    public static string CacheDirectory { get { return mCacheDirectory; } }

    public static void Init()
    {
        // The trailing slash matters because FullFilename and SaveToCache append filenames
        // directly.
        mCacheDirectory = Application.persistentDataPath + "/DownloadCache/";
        try
        {
            Directory.CreateDirectory(mCacheDirectory);
        }
        catch (Exception ex)
        {
            Debug.LogError("could not create cache directory: " + ex);
        }
        
        mFilename = Application.persistentDataPath + "/DownloadCache.xml";
        // Writing right after reading rewrites the index without the records that were rejected or
        // expired while loading.
        ReadCacheDB();
        WriteCacheDB();
    }

    public static void ReadCacheDB()
    {
        // Cleared first so a reload replaces the index instead of merging, and a missing or
        // unreadable index file leaves the cache empty.
        mCacheEntries.Clear();
        
        System.Xml.XmlDocument document = new System.Xml.XmlDocument();

        try
        {
            document.Load(mFilename);
            System.Xml.XmlElement rootElement = document.DocumentElement;
            if (rootElement != null)
            {
                LoadCacheDBXml(rootElement);
            }
        }
        catch (System.IO.FileNotFoundException)
        {
            // ignore, expected on first time run
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Failed to load/parse download cache db: " + ex.ToString());
        }
    }

    /// <summary>
    /// Expired records have their file deleted and are dropped, but a record is kept if the delete
    /// fails. A duplicate OriginalURL makes Dictionary.Add throw; ReadCacheDB logs it, keeping only
    /// the records added before it.
    /// </summary>
    public static bool LoadCacheDBXml(System.Xml.XmlElement root)
    {
        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != System.Xml.XmlNodeType.Element)
            {
                continue;
            }

            System.Xml.XmlElement childElement = node as System.Xml.XmlElement;
            FDownloadCacheEntry item = FDownloadCacheEntry.CreateFromXml(childElement);
            if (item != null)
            {
                bool keep = true;
                if (item.IsExpired)
                {
                    try
                    {
                        File.Delete(item.FullFilename);
                        keep = false;
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("could not delete " + item.FullFilename + " from cache: " + ex);
                    }
                }

                if (keep)
                {
                    mCacheEntries.Add(item.OriginalURL, item);
                }
            }
        }

        return true;
    }
    
    public static void WriteCacheDB()
    {
        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        System.Xml.XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", null, null);
        document.AppendChild(xmldecl);
        
        System.Xml.XmlElement root = document.CreateElement("DownloadCache");
        document.AppendChild(root);
        
        // Entries follow dictionary order, so their order in the file carries no meaning.
        foreach (var element in mCacheEntries)
        {
            System.Xml.XmlElement child = document.CreateElement("Entry");
            element.Value.WriteToXml(child);
            root.AppendChild(child);
        }

        // There is no catch here, so a failed save throws to the caller, Init or SaveToCache.
        document.Save(mFilename);
    }

    public static FDownloadCacheEntry GetCacheEntry(string url)
    {
        FDownloadCacheEntry entry;
        if (mCacheEntries.TryGetValue(url, out entry))
        {
            return entry;
        }

        return null;
    }

    /// <summary>
    /// Removes the index record and its file but does not rewrite the XML index; the removal is
    /// saved on the next WriteCacheDB.
    /// </summary>
    public static void RemoveCacheEntry(string url)
    {
        FDownloadCacheEntry entry;
        if (mCacheEntries.TryGetValue(url, out entry))
        {
            mCacheEntries.Remove(url);
            if (File.Exists(entry.FullFilename) == true)
            {
                File.Delete(entry.FullFilename);
            }
        }
    }
    
    public static bool IsInCache(string url)
    {
        return mCacheEntries.ContainsKey(url);
    }
    
    /// <summary>
    /// Only a valid cache record leads to a local load. Expired records and records whose file is
    /// gone fall through to a network request; with saveToCache set, that request overwrites the
    /// old file, because SaveToCache reuses the record's filename.
    /// </summary>
    public static FDownloadEntry DownloadURL(string url, bool saveToCache, bool loadFromCache, float cacheTTL)
    {
        if (loadFromCache == true)
        {
            FDownloadCacheEntry cacheEntry = FDownloadManager.GetCacheEntry(url);
            
            if (cacheEntry != null && cacheEntry.IsValid)
            {
                return FDownloadEntry.Create("file://" + cacheEntry.FullFilename, url, false, 0, true);
            }
        }
        
        return FDownloadEntry.Create(url, url, saveToCache, cacheTTL, false);
    }

    /// <summary>
    /// A URL already in the index reuses its filename, so its file is overwritten in place; a new
    /// URL gets a GUID filename. A failed write is logged and returns before the index changes, so
    /// a new URL is not added.
    /// </summary>
    public static void SaveToCache(string originalURL, byte[] bytes, float cacheTTL)
    {
        FDownloadCacheEntry entry = FDownloadManager.GetCacheEntry(originalURL);

        string filename;
        if (entry != null)
        {
        	filename = entry.Filename;
        }
        else
        {
        	filename = Guid.NewGuid().ToString();
        }

        string fullFilename = CacheDirectory + filename;
        try
        {
			using (FileStream outputFile = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
			{
			    outputFile.Write(bytes, 0, bytes.Length);
			}
		}
		catch (Exception ex)
		{
            Debug.LogError("could not save cache file for: " + originalURL + " (" + ex + ")");
			return;
		}
		
        if (entry == null)
        {
            entry = new FDownloadCacheEntry();
            entry.Filename = filename;
            entry.OriginalURL = originalURL;
            mCacheEntries.Add(originalURL, entry);
        }

        // Created is reset on every save, so the TTL countdown restarts from this download.
        entry.Created = DateTime.UtcNow;
        entry.TTL = cacheTTL;
        entry.LastAccess = DateTime.Now;

        // Rewrites the whole index after every save.
        FDownloadManager.WriteCacheDB();
    }
}
