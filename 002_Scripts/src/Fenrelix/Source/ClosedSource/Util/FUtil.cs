/*
 * Collects stateless helpers for a Unity game: physics queries that skip trigger colliders,
 * interpolation and easing, list shuffling, text and time formatting, loading prefabs, textures
 * and XML from Resources, SHA-1 hashing, colour conversion, bone lookup and JSON wrappers. Most
 * helpers are independent static or extension methods. The shared state is the static SHA-1
 * provider and UTF-8 encoder behind the hash overloads, and the lerp table that the static
 * constructor fills before any member is used. Each Resources loader returns null when its asset
 * is missing, so callers must check results.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using fastJSON;

public static class FUtil
{
    #region Constants

    /// <summary>
    /// Multiplying a byte value by this maps 0..255 onto 0..1, as the DWORD colour decoders do.
    /// </summary>
    public const float cRecip255 = 1.0f / 255.0f;
    public const int cSecondsPerMinute = 60;
    public const int cSecondsPerHour = cSecondsPerMinute * 60;
    /// <summary>
    /// Builds on the two constants above, so 60 * 60 * 24 gives 86400; TimeIntervalToString splits
    /// intervals with these three values.
    /// </summary>
    public const int cSecondsPerDay = cSecondsPerHour * 24;

    #endregion

    #region General Purpose?

    public static float Epsilon = 0.0001f;

    /// <summary>
    /// Clamps t to 0..1, then casts, which truncates toward zero: LerpInt(0, 10, 0.57) computes 5.7
    /// and returns 5, and LerpInt(0, -10, 0.57) returns -5. This is the int entry in the lerp
    /// table.
    /// </summary>
    public static int LerpInt(int a, int b, float t)
    {
        t = Mathf.Clamp01(t);
        return (int)(a + (b - a) * t);
    }

    /// <summary>
    /// Same clamp as LerpInt but rounds to the nearest value before the cast, so (0, 10, 0.57)
    /// returns 6 instead of 5.
    /// </summary>
    public static int LerpIntRound(int a, int b, float t)
    {
        t = Mathf.Clamp01(t);
        return (int)Mathf.Round(a + (b - a) * t);
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }

    /// <summary>
    /// RaycastAll returns hits in no guaranteed order, so the loop keeps the smallest distance
    /// among non-trigger colliders. The default mask clears bit 2, Unity's built-in Ignore Raycast
    /// layer. On a miss, hitInfo is a default RaycastHit whose collider is null, and false is
    /// returned.
    /// </summary>
    public static bool RaycastWithoutTriggers(
        Vector3 origin,
        Vector3 direction,
        out RaycastHit hitInfo,
        float distance = Mathf.Infinity,
        int layerMask = ~(1 << 2))
    {
        // NOTE: Except for pathological cases, an asset that raycasts should only be colliding against maybe 3 colliders max so this GC garbage is pretty low
        // but we should still consider this a high priority to remedy
        RaycastHit[] raycastHits = Physics.RaycastAll(origin, direction, distance, layerMask);
        int closestHit = -1;
        float minHitDist = float.MaxValue;
        for (int i = 0; i < raycastHits.Length; ++i)
        {
            if (raycastHits[i].collider.isTrigger)
            {
                continue;
            }

            if (raycastHits[i].distance < minHitDist)
            {
                closestHit = i;
                minHitDist = raycastHits[i].distance;
            }
        }

        if (closestHit < 0)
        {
            hitInfo = new RaycastHit();
            return false;
        }
        else
        {
            hitInfo = raycastHits[closestHit];
            return true;
        }
    }

    /// <summary>
    /// Same closest-non-trigger selection as RaycastWithoutTriggers, applied to the hits of a
    /// sphere of the given radius swept along direction.
    /// </summary>
    public static bool SphereCastWithoutTriggers(
        Vector3 origin,
        Vector3 direction,
        float radius,
        out RaycastHit hitInfo,
        float distance = Mathf.Infinity,
        int layerMask = ~(1 << 2))
    {
        RaycastHit[] raycastHits = Physics.SphereCastAll(origin, radius, direction, distance, layerMask);
        int closestHit = -1;
        float minHitDist = float.MaxValue;
        for (int i = 0; i < raycastHits.Length; ++i)
        {
            if (raycastHits[i].collider.isTrigger)
            {
                continue;
            }

            if (raycastHits[i].distance < minHitDist)
            {
                closestHit = i;
                minHitDist = raycastHits[i].distance;
            }
        }

        if (closestHit < 0)
        {
            hitInfo = new RaycastHit();
            return false;
        }
        else
        {
            hitInfo = raycastHits[closestHit];
            return true;
        }
    }

    /// <summary>
    /// Uses Camera.main; see the overload below.
    /// </summary>
    public static Vector3 ConvertTouchToWorldPoint(Vector2 p, float worldZ)
    {
        return ConvertTouchToWorldPoint(Camera.main, p, worldZ);
    }

    /// <summary>
    /// The screen point is unprojected at depth 0, and only its z is then overwritten with worldZ,
    /// so x and y come from the camera's mapping at that depth.
    /// </summary>
    public static Vector3 ConvertTouchToWorldPoint(Camera camera, Vector2 p, float worldZ)
    {
        Vector3 worldPoint = camera.ScreenToWorldPoint(new Vector3(p.x, p.y, 0.0f));
        worldPoint.z = worldZ;
        return worldPoint;
    }

    /// <summary>
    /// Cubic ease 3x² − 2x³ with no clamping: x = 0.5 gives 0.5 and x = 0.25 gives 0.15625; inputs
    /// outside 0..1 produce results outside that range.
    /// </summary>
    public static float smoothstep(float x)
    {
        return x * x * (3 - 2 * x);
    }

    /// <summary>
    /// Rescales x so minVal maps to 0 and maxVal to 1, clamps, then eases. With 10 and 20, x = 12.5
    /// becomes 0.25 and returns 0.15625, and any x at or past 20 returns 1.
    /// </summary>
    public static float smoothstep(float minVal, float maxVal, float x)
    {
        x = Mathf.Clamp01((x - minVal) / (maxVal - minVal));
        return smoothstep(x);
    }

    /// <summary>
    /// Walks every descendant depth-first, but not the parent itself, and sets the active state on
    /// those whose name is exactly in names. It recurses below each child whatever that child's
    /// active state, so matches under inactive objects are changed too.
    /// </summary>
    public static void EnableChildrenRecursive(GameObject parent, List<string> names, bool enable)
    {
        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            GameObject childGO = parent.transform.GetChild(i).gameObject;
            if (names.Contains(childGO.name))
            {
                childGO.SetActive(enable);
            }

            EnableChildrenRecursive(childGO, names, enable);
        }
    }

    #endregion


    #region Shuffling

    /// <summary>
    /// endIndex is exclusive in the loop. A negative value, or one past the last index, becomes
    /// list.Count, so the default shuffles from startIndex to the end, while an explicit Count - 1
    /// is kept as is. Each position i swaps with an index drawn from FRandom.Generic.RangeUInt(i,
    /// endIndex). Example: with five items and endIndex -1, i runs over 0..4.
    /// </summary>
    public static void Shuffle<T>(IList<T> list, int startIndex = 0, int endIndex = -1)
    {
        if (endIndex < 0 || endIndex > list.Count - 1)
        {
            endIndex = list.Count;
        }

        for (int i = startIndex; i < endIndex; ++i)
        {
            int randomIndex = (int)FRandom.Generic.RangeUInt((uint)i, (uint)endIndex);
            T temp = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }

    #endregion


    #region String stuff

    /// <summary>
    /// Being an extension method, it can be called on a null string; it returns false for null or
    /// "".
    /// </summary>
    public static bool Valid(this string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Enum.IsDefined with a string matches declared names only, case-sensitively, so numeric text
    /// or comma-joined flag names return false. result is left unchanged whenever false is
    /// returned.
    /// </summary>
    public static bool EnumTryParse<T>(string name, ref T result)
    {
        if (name == null)
        {
            return false;
        }

        if (!Enum.IsDefined(typeof(T), name))
        {
            return false;
        }

        result = (T)Enum.Parse(typeof(T), name);
        return true;
    }

    // This is a bit of a hack to make centering multi-line text work properly
    // Takes the input text, and inserts new lines at a few points everywhere
    // to try to make each line the same length of text.
    public static string BalancedWordWrap(string input, int lines)
    {
        // One line or fewer returns the input unchanged.
        if (lines <= 1)
        {
            return input;
        }

        int inputLen = input.Length;
        // Target width per line, rounded up: 19 characters over 2 lines gives 10.
        int desiredLineLength = Mathf.CeilToInt((float)inputLen / lines);
        String output = String.Empty;
        int lineLength = 0;
        for (int i = 0; i < inputLen; )
        {
            // A break happens only on a space once the current line has reached the target, and
            // the space itself is replaced by the newline. For "the quick brown fox" with target
            // 10, the space at index 9 is kept (9 characters so far) and the one at index 15
            // becomes a break, giving "the quick brown\nfox". Words longer than the target are
            // never split.
            if (lineLength >= desiredLineLength && input[i] == ' ')
            {
                output += '\n';
                // Set to -1 so the increment below starts the new line at 0 characters.
                lineLength = -1;
            }
            else
            {
                output += input[i];
            }

            i += 1;
            lineLength += 1;
        }

        return output;
    }

    #endregion

    #region Time stuff

    /// <summary>
    /// Peels off whole days, hours and minutes in turn, choosing singular or plural words, then
    /// rounds what is left to seconds; units with a zero count are omitted. For 3725 seconds this
    /// yields "1 hour 2 minutes 5 seconds", and an input under half a second yields an empty
    /// string. Because rounding comes last, a remainder of 59.6 prints as "60 seconds".
    /// </summary>
    public static string TimeIntervalToString(float timeInSeconds)
    {
        String output = String.Empty;

        int days = Mathf.FloorToInt(timeInSeconds / cSecondsPerDay);
        timeInSeconds -= days * cSecondsPerDay;
        if (days > 1)
        {
            output += days.ToString() + " days ";
        }
        else if (days == 1)
        {
            output += days.ToString() + " day ";
        }

        int hours = Mathf.FloorToInt(timeInSeconds / cSecondsPerHour);
        timeInSeconds -= hours * cSecondsPerHour;
        if (hours > 1)
        {
            output += hours.ToString() + " hours ";
        }
        else if (hours > 0)
        {
            output += hours.ToString() + " hour ";
        }

        int minutes = Mathf.FloorToInt(timeInSeconds / cSecondsPerMinute);
        timeInSeconds -= minutes * cSecondsPerMinute;
        if (minutes > 1)
        {
            output += minutes.ToString() + " minutes ";
        }
        else if (minutes == 1)
        {
            output += minutes.ToString() + " minute ";
        }

        int seconds = Mathf.RoundToInt(timeInSeconds);
        if (seconds > 1)
        {
            output += seconds.ToString() + " seconds";
        }
        else if (seconds == 1)
        {
            output += seconds.ToString() + " second";
        }

        // Removes the space left after the last unit when no seconds part is printed.
        output = output.TrimEnd(' ');

        return output;
    }

    #endregion

    #region Prefabs

    /// <summary>
    /// name is a path under a Resources folder, without extension; anything that is not a
    /// GameObject comes back as null.
    /// </summary>
    public static GameObject LoadPrefab(string name)
    {
        return Resources.Load(name) as GameObject;
    }

    /// <summary>
    /// Instantiation is delegated to FGameObjectExtensions.Clone; a missing prefab returns null
    /// without calling it.
    /// </summary>
    public static GameObject ClonePrefab(string name)
    {
        GameObject prefab = LoadPrefab(name);
        if (prefab == null)
        {
            return null;
        }

        return FGameObjectExtensions.Clone(prefab);
    }

    #region Asset Loading

    /// <summary>
    /// Tries seven fixed folders under Prefabs in order and returns the first match, so a name
    /// present in several folders resolves to the earliest one listed.
    /// </summary>
    public static GameObject SearchForPrefab(string prefabName)
    {
        GameObject obj = Resources.Load("Prefabs/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Collectables/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Misc/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Platforms/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Hazards/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Mobs/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        obj = Resources.Load("Prefabs/Gibs/" + prefabName) as GameObject;
        if (obj != null)
        {
            return obj;
        }

        return null;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with the shared SHA1Provider; the result is the 20-byte digest.
    /// </summary>
    public static byte[] SHA1Hash(string str)
    {
        byte[] bytes = StringEncodingUTF8.GetBytes(str);
        return SHA1Provider.ComputeHash(bytes);
    }

    public static byte[] SHA1Hash(byte[] bytes)
    {
        return SHA1Provider.ComputeHash(bytes);
    }

    public static string SHA1HashToString(string str)
    {
        return SHA1HashToString(StringEncodingUTF8.GetBytes(str));
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, for example 0x0A gives "0a", so the 20-byte
    /// digest yields 40 characters.
    /// </summary>
    public static string SHA1HashToString(byte[] bytes)
    {
        byte[] hash = SHA1Hash(bytes);
        StringBuilder formatted = new StringBuilder();
        for (int i = 0; i < hash.Length; ++i)
        {
            formatted.Append(Convert.ToString(hash[i], 16).PadLeft(2, '0'));
        }

        return formatted.ToString().PadLeft(32, '0');
    }

    /// <summary>
    /// Reads bytes up to the first zero byte to find the length, then decodes them as UTF-8. A null
    /// pointer returns null, and a pointer to a zero byte returns "". The memory must be
    /// zero-terminated.
    /// </summary>
    public static string MarshalIntPtrToUTF8(IntPtr stringPtr)
    {
        if (stringPtr == IntPtr.Zero)
        {
            return null;
        }

        int len = 0;
        while (Marshal.ReadByte(stringPtr, len) > 0)
        {
            len++;
        }

        byte[] strBytes = new byte[len];
        Marshal.Copy(stringPtr, strBytes, 0, len);
        return Encoding.UTF8.GetString(strBytes);
    }

    /// <summary>
    /// Loads the asset's raw bytes and hands them to DecodeFromData for the result and the three
    /// sizes; a missing asset reports zeros and null. The TextAsset is unloaded after decoding.
    /// </summary>
    public static byte[] PlatformDecodeAssetAsImage(string assetName, out int width, out int height, out int bpp, bool quietOnMissing = false)
    {
        TextAsset asset = Resources.Load(assetName) as TextAsset;
        if (asset == null)
        {
            width = height = bpp = 0;
            return null;
        }

        byte[] resultBytes = DecodeFromData(asset.bytes, out width, out height, out bpp);

        Resources.UnloadAsset(asset);

        return resultBytes;
    }

    /// <summary>
    /// The asset's bytes are an encoded image read through Texture2D.LoadImage, which resizes the
    /// 4x4 placeholder to the real size. Pixels are copied out and the temporary texture is
    /// destroyed, so the caller gets only the pixel array, in the order GetPixels32 returns.
    /// </summary>
    public static Color32[] DecodeAssetAsImage(string assetName, out int width, out int height, bool quietOnMissing = false)
    {
        TextAsset asset = Resources.Load(assetName) as TextAsset;
        if (asset == null)
        {
            width = height = 0;
            return null;
        }

        Texture2D decodedTexture = new Texture2D(4, 4, TextureFormat.ARGB32, true);
        decodedTexture.LoadImage(asset.bytes);

        Resources.UnloadAsset(asset);

        width = decodedTexture.width;
        height = decodedTexture.height;
        Color32[] pixels = decodedTexture.GetPixels32();
        UnityEngine.Object.DestroyImmediate(decodedTexture);

        return pixels;
    }

    /// <summary>
    /// Builds an ARGB texture from two encoded images of equal size, taking RGB from the first and
    /// alpha from the green channel of the second. A missing image or a size mismatch returns null.
    /// </summary>
    public static Texture2D LoadSplitTexture(string colorAssetName, string alphaAssetName, bool quietOnMissing = false)
    {
        int colorWidth;
        int colorHeight;
        Color32[] colorData = DecodeAssetAsImage(colorAssetName, out colorWidth, out colorHeight, quietOnMissing);
        if (colorData == null)
        {
            return null;
        }

        int alphaWidth;
        int alphaHeight;
        Color32[] alphaData = DecodeAssetAsImage(alphaAssetName, out alphaWidth, out alphaHeight, quietOnMissing);
        if (alphaData == null)
        {
            return null;
        }

        if (alphaWidth != colorWidth || alphaHeight != colorHeight)
        {
            return null;
        }

        for (int i = 0; i < colorData.Length; ++i)
        {
            // Example: a colour pixel (200, 100, 50, 255) with a mask pixel whose green is 128
            // becomes (200, 100, 50, 128).
            colorData[i].a = alphaData[i].g;
        }

        Texture2D loadedTexture = new Texture2D(colorWidth, colorHeight, TextureFormat.ARGB32, false);
        loadedTexture.SetPixels32(colorData);
        // No mipmaps are rebuilt, and the second argument makes the texture non-readable,
        // releasing its CPU-side copy, so GetPixels on the result will fail.
        loadedTexture.Apply(false, true);
        return loadedTexture;
    }

    /// <summary>
    /// Decodes into a temporary mipmapped texture, then copies its pixels into a new texture
    /// without mipmaps that is uploaded and made non-readable. The temporary texture and the
    /// TextAsset are released before returning.
    /// </summary>
    public static Texture LoadAssetAsTexture(string assetName, bool quietOnMissing = false)
    {
        TextAsset asset = Resources.Load(assetName) as TextAsset;
        if (asset == null)
        {
            return null;
        }

        Texture2D decodedTexture = new Texture2D(4, 4, TextureFormat.ARGB32, true);
        decodedTexture.LoadImage(asset.bytes);

        Texture2D loadedTexture = new Texture2D(decodedTexture.width, decodedTexture.height, TextureFormat.ARGB32, false);
        loadedTexture.SetPixels32(decodedTexture.GetPixels32());
        loadedTexture.Apply(false, true);
        UnityEngine.Object.DestroyImmediate(decodedTexture);
        Resources.UnloadAsset(asset);

        return loadedTexture;
    }

    /// <summary>
    /// Starts the command through the shell without a window and blocks the caller until the
    /// process exits.
    /// </summary>
    public static void Execute(string command, string arguments)
    {
        System.Diagnostics.Process p = new System.Diagnostics.Process();
        p.StartInfo.FileName = command;
        p.StartInfo.Arguments = arguments;
        p.StartInfo.RedirectStandardError = false;
        p.StartInfo.RedirectStandardOutput = false;
        p.StartInfo.CreateNoWindow = true;
        p.StartInfo.UseShellExecute = true;
        p.Start();
        p.WaitForExit();
    }

    #endregion

    #endregion

    #region Misc Containers

    /// <summary>
    /// Array.Resize allocates a new array and rebinds only the local x, so the caller's array is
    /// unchanged and the combined array exists only as the return value.
    /// </summary>
    public static T[] Concat<T>(this T[] x, T[] y)
    {
        int index = x.Length;
        Array.Resize(ref x, x.Length + y.Length);
        Array.Copy(y, 0, x, index, y.Length);
        return x;
    }

    /// <summary>
    /// Looks for prefix anywhere, not just at the start, and returns what follows its first
    /// occurrence: ("abc_def", "c_") gives "def". If the prefix is not found, or ends at the last
    /// character as in ("abc", "bc"), the result is "".
    /// </summary>
    public static String TrimPrefix(String sourceString, String prefix)
    {
        int prefixLen = prefix.Length;
        int prefixIndex = sourceString.IndexOf(prefix);
        int prefixStringIndex = prefixIndex + prefixLen;
        if (prefixIndex >= 0 && prefixStringIndex < sourceString.Length)
        {
            return sourceString.Substring(prefixStringIndex);
        }

        return String.Empty;
    }

    #endregion

    #region Lerping

    /// <summary>
    /// Maps a type to a boxed Func&lt;T, T, float, T&gt;; the static constructor registers six
    /// types, and callers may add more.
    /// </summary>
    public static Dictionary<Type, object> mLerpFuncDictionary = new Dictionary<Type, object>();

    /// <summary>
    /// Throws KeyNotFoundException for an unregistered type, and InvalidCastException if the stored
    /// delegate has a different signature.
    /// </summary>
    public static Func<T, T, float, T> GetLerpFunc<T>()
    {
        return (Func<T, T, float, T>)mLerpFuncDictionary[typeof(T)];
    }

    #endregion

    #region Reflection stuff

    /// <summary>
    /// Only parameter-count, argument and target errors are swallowed and give null. Exceptions
    /// thrown inside the invoked method arrive wrapped in TargetInvocationException and still
    /// propagate. A null return can also mean a void method or a genuine null result.
    /// </summary>
    public static object SafeInvoke(this System.Reflection.MethodInfo methodInfo, object target, object[] parameters)
    {
        try
        {
            return methodInfo.Invoke(target, parameters);
        }
        catch (System.Reflection.TargetParameterCountException)
        {
        }
        catch (System.ArgumentException)
        {
        }
        catch (System.Reflection.TargetException)
        {
        }

        return null;
    }

    #endregion

    #region Dictionary

    /// <summary>
    /// Returns default(V) for a null key, where TryGetValue would throw, and for an absent key, so
    /// a stored default value cannot be told apart from a missing one.
    /// </summary>
    public static V Get<K, V>(this Dictionary<K, V> dictionary, K key)
    {
        if (key == null)
        {
            return default(V);
        }

        V outVal;
        if (dictionary.TryGetValue(key, out outVal))
        {
            return outVal;
        }
        else
        {
            return default(V);
        }
    }

    #endregion

    #region JSON

    public static Dictionary<String, object> ParseJSON(this String json)
    {
        try
        {
            // Any parse error gives null. Valid JSON whose top level is not an object, such as an
            // array, also gives null because of the as cast.
            Dictionary<string, object> outJson = (JSON.Instance.Parse(json) as Dictionary<string, object>);
            return outJson;
        }
        catch
        {
            return null;
        }
    }

    #endregion

    #region XML

    #region Loading

    /// <summary>
    /// Returns the root element, or null when the asset is missing, has no root or fails to parse;
    /// any exception inside the load becomes null.
    /// </summary>
    public static XmlElement LoadXmlAsset(string filename)
    {
        XmlDocument asset = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the text are not fetched.
        asset.XmlResolver = null;

        try
        {
            TextAsset ta = (TextAsset)Resources.Load(filename, typeof(TextAsset));
            if (ta == null)
            {
                return null;
            }

            asset.LoadXml(ta.text);
            XmlElement testElement = asset.DocumentElement;
            if (testElement == null)
            {
                return null;
            }

            Resources.UnloadAsset(ta);
        }
        catch (Exception)
        {
            return null;
        }

        return asset.DocumentElement;
    }

    /// <summary>
    /// Same load as LoadXmlAsset, but returns the whole XmlDocument and keeps whitespace nodes when
    /// preserveWhitespace is true.
    /// </summary>
    public static XmlDocument LoadXmlAssetDoc(string filename, bool preserveWhitespace = false)
    {
        XmlDocument asset = new XmlDocument();
        asset.XmlResolver = null;
        asset.PreserveWhitespace = preserveWhitespace;

        try
        {
            TextAsset ta = (TextAsset)Resources.Load(filename, typeof(TextAsset));
            if (ta == null)
            {
                return null;
            }

            asset.LoadXml(ta.text);
            XmlElement testElement = asset.DocumentElement;
            if (testElement == null)
            {
                return null;
            }

            Resources.UnloadAsset(ta);
        }
        catch (Exception)
        {
            return null;
        }

        return asset;
    }

    #endregion

    /// <summary>
    /// Creates a fresh document whose single root is rootName, passes the params array to
    /// AddAttributes on it, and returns the root element; the document itself is reachable through
    /// OwnerDocument.
    /// </summary>
    public static XmlElement CreateXmlDoc(string rootName, params object[] rootAttributePairs)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement newEl = doc.CreateElement(rootName);
        newEl.AddAttributes(rootAttributePairs);
        doc.AppendChild(newEl);
        return newEl;
    }

    #endregion

    #region Color Parsing

    // This is kind of strange function to split off, but this is the most common
    // logic in pretty much all the color parsing functions.
    public static Color ParseXMLColorNode(XmlElement root)
    {
        // Each channel is read from an attribute named R, G, B or A, with 1.0f passed as the
        // second argument to GetAttrib.
        var colorR = root.GetAttrib("R", 1.0f);
        var colorG = root.GetAttrib("G", 1.0f);
        var colorB = root.GetAttrib("B", 1.0f);
        var colorA = root.GetAttrib("A", 1.0f);

        var resultColor = new Color(colorR, colorG, colorB, colorA);

        return resultColor;
    }

    /// <summary>
    /// Parses through the FromHex extension on a new Color, whose own value is ignored.
    /// </summary>
    public static Color ColorFromHex(string hex)
    {
        return new Color().FromHex(hex);
    }
    /// <summary>
    /// Accepts exactly 6 (RRGGBB, alpha 1) or 8 (RRGGBBAA) hex digits with no leading '#'; any
    /// other length, or null, gives black. "FF8000" gives (1, 0.502, 0, 1). Non-hex characters make
    /// int.Parse throw FormatException. The receiver color is not read.
    /// </summary>
    public static Color FromHex(this Color color, string hex)
    {
        if (hex == null || (hex.Length != 6 && hex.Length != 8))
        {
            return Color.black;
        }

        float r = int.Parse(hex.Substring(0, 2), NumberStyles.AllowHexSpecifier);
        float g = int.Parse(hex.Substring(2, 2), NumberStyles.AllowHexSpecifier);
        float b = int.Parse(hex.Substring(4, 2), NumberStyles.AllowHexSpecifier);

        if (hex.Length == 6)
        {
            return new Color(r / 255.0f, g / 255.0f, b / 255.0f, 1.0f);
        }

        float a = int.Parse(hex.Substring(6, 2), NumberStyles.AllowHexSpecifier);
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }

    /// <summary>
    /// Reads the uint as 0xAARRGGBB: 0x80FF0000 gives alpha 128/255 ≈ 0.502, red 1, and green and
    /// blue 0. The receiver is not read.
    /// </summary>
    public static Color FromDWORD(this Color color, uint dwordColor)
    {
        float a = cRecip255 * ((dwordColor & 0xff000000) >> 24);
        float r = cRecip255 * ((dwordColor & 0x00ff0000) >> 16);
        float g = cRecip255 * ((dwordColor & 0x0000ff00) >> 8);
        float b = cRecip255 * (dwordColor & 0xff);

        return new Color(r, g, b, a);
    }

    /// <summary>
    /// Same RRGGBB layout in the low three bytes as FromDWORD, but the top byte is ignored and
    /// alpha is always 1.
    /// </summary>
    public static Color FromDWORDNA(this Color color, uint dwordColor)
    {
        float r = cRecip255 * ((dwordColor & 0x00ff0000) >> 16);
        float g = cRecip255 * ((dwordColor & 0x0000ff00) >> 8);
        float b = cRecip255 * (dwordColor & 0xff);

        return new Color(r, g, b, 1.0f);
    }

    #endregion

    #region MiscTransformStuff

    /// <summary>
    /// Pre-order depth-first search that checks root itself first, then each child subtree in index
    /// order. It returns the first transform whose name matches exactly, or null.
    /// </summary>
    public static Transform FindBoneRecursive(String name, Transform root)
    {
        if (root.name == name)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; ++i)
        {
            Transform childResult = FindBoneRecursive(name, root.GetChild(i));
            if (childResult != null)
            {
                return childResult;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches each root in array order with FindBoneRecursive, so the first root whose subtree
    /// holds a match wins.
    /// </summary>
    public static Transform FindBone(String name, Transform[] skeleton)
    {
        for (int i = 0; i < skeleton.Length; ++i)
        {
            Transform boneTransform = FindBoneRecursive(name, skeleton[i]);
            if (boneTransform != null)
            {
                return boneTransform;
            }
        }

        return null;
    }

    #endregion

    #region PlatformAssetDecoding

    public static byte[] DecodeFromData(byte[] data, out int width, out int height, out int bpp)
    {
        width = 0;
        height = 0;
        bpp = 0;
        return null;
    }

    #endregion

    #region Mixpanel

    /// <summary>
    /// Formats with no time zone or fractional seconds; the DateTime's Kind is not considered.
    /// </summary>
    public static string ToMixpanelString(this DateTime dateTime)
    {
        return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    /// <summary>
    /// Packs the date as the digits YYYYMMDD (year × 10000 + month × 100 + day), so comparing the
    /// integers orders dates; the time of day is dropped.
    /// </summary>
    public static int ToMixpanelInt(this DateTime dateTime)
    {
        return 10000 * dateTime.Year + 100 * dateTime.Month + dateTime.Day;
    }
    #endregion


    /// <summary>
    /// Parses with currency rules in FLoc.SystemCulture; a parse failure returns 0, which looks the
    /// same as an actual zero amount.
    /// </summary>
    public static float HackyGetFloatFromCurrency(string str)
    {
        float outFloat = 0.0f;
        if (!float.TryParse(str, NumberStyles.Currency, FLoc.SystemCulture, out outFloat))
        {
            return 0.0f;
        }
        return outFloat;
    }

    /// <summary>
    /// File.Delete does not throw when dest is absent, so this also works when no file is there
    /// yet; any exception from either step returns false.
    /// </summary>
    public static bool MoveFileWithOverwrite(string source, string dest)
    {
        try
        {
            File.Delete(dest);
            File.Move(source, dest);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A null object yields null rather than the JSON text "null".
    /// </summary>
    public static string ToJson(this object obj)
    {
        if (obj == null)
            return null;

        return JSON.Instance.ToJSON(obj);
    }

    /// <summary>
    /// Compares all four bytes channel by channel and returns false at the first difference.
    /// </summary>
    public static bool Equal(Color32 color1, Color32 color2)
    {
        if (color1.r != color2.r)
            return false;
        if (color1.g != color2.g)
            return false;
        if (color1.b != color2.b)
            return false;
        if (color1.a != color2.a)
            return false;
        return true;
    }

    #region Members

    /// <summary>
    /// One SHA-1 instance is shared by every SHA1Hash call rather than one per call.
    /// </summary>
    public static SHA1 SHA1Provider = new SHA1CryptoServiceProvider();
    public static UTF8Encoding StringEncodingUTF8 = new UTF8Encoding();
    public static Color TransparentBlack = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    public static Vector2 InvalidScrollPosition = new Vector2(-100000.0f, -100000.0f);

    /// <summary>
    /// Runs before any static member is first used, so GetLerpFunc finds float, int, Vector2,
    /// Vector3, Vector4 and Color; int maps to the truncating LerpInt, not LerpIntRound.
    /// </summary>
    static FUtil()
    {
        mLerpFuncDictionary[typeof(float)] = new Func<float, float, float, float>(Mathf.Lerp);
        mLerpFuncDictionary[typeof(int)] = new Func<int, int, float, int>(LerpInt);
        mLerpFuncDictionary[typeof(Vector2)] = new Func<Vector2, Vector2, float, Vector2>(Vector2.Lerp);
        mLerpFuncDictionary[typeof(Vector3)] = new Func<Vector3, Vector3, float, Vector3>(Vector3.Lerp);
        mLerpFuncDictionary[typeof(Vector4)] = new Func<Vector4, Vector4, float, Vector4>(Vector4.Lerp);
        mLerpFuncDictionary[typeof(Color)] = new Func<Color, Color, float, Color>(Color.Lerp);
    }

    #endregion
}
