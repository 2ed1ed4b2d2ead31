using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Prime31;
using UnityEngine;

public class FPluginRelay : MonoBehaviour
{
	public static FPluginRelay Instance;
	
	protected bool mReadyForURLs = false;

	protected List<string> mPendingURLs = new List<string>();

	public bool BadHashHackFlag = false;

#if !UNITY_BAKINGCONSOLE
	public static void Init()
	{
		if (Application.isPlaying)
		{
			GameObject pluginRelay = new GameObject("zPluginRelay");
			DontDestroyOnLoad(pluginRelay);
			Instance = pluginRelay.AddComponent<FPluginRelay>();
			FSaveFile.BadHashEvent += Instance.BadHashEvent;
		}
	}

	public void BadHashEvent()
	{
		BadHashHackFlag = true;
		FMixpanel.LogEvent("badhash");
	}

	protected static bool mNeedsLandscapeReverseHack = false;

	public void Update()
	{
		if (FApp.Instance != null && FApp.PlayerData != null)
		{
			if (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave)
			{
				FApp.PlayerData.RealSave();
			}
		}

		if (mNeedsLandscapeReverseHack)
		{
		}
	}

	public void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			FApp.WillResignActive();
		}
		else
		{
			FApp.DidBecomeActive();
		}
	}

	public void OnApplicationFocus(bool focus)
	{
	}

	public void NewsUpdated(string newsJSON)
	{
	}

	public void SetVersionString(string versionStr)
	{
		FVersionInfo.SetVersionString(versionStr);
	}
	
	public void FAppConfigSaved(string unused)
	{
		FApp.ConfigSaved();
	}
	
	public void SetBuildNumber(string buildNumberStr)
	{
		FVersionInfo.SetBuildNumber(buildNumberStr);
	}

	public void HandleCustomURL(string url)
	{
		if (!mReadyForURLs)
		{
			mPendingURLs.Add(url);
			return;
		}

		string appKeyPrefix = FFacebook.GetURLScheme();

		string path = null;
		if (url.StartsWith("cavemania://"))
		{
			path = FUtil.TrimPrefix(url, "cavemania://");
		}
		else if (url.StartsWith("http://app.example/"))
		{
			path = FUtil.TrimPrefix(url, "http://app.example/");
		}

		Uri uri = new Uri(url);
		
		if (path != null)
		{
			if (path == "AskToRate")
			{
				FAdManager.ShowUserRateDialog();
			}
			else if (path.StartsWith("Items/"))
			{
				string id = FUtil.TrimPrefix(path, "Items/");
				FApp.TrackEvent("ItemsURL");
				string r = FUtil.SHA1HashToString(FRandom.Generic.RangeInt(0, int.MaxValue - 1).ToString() + FApp.PlayerData.PlayerGuid);
				string uri2 = string.Format("https://items.example/grant/?id={0}&app=Cavemania&r={1}", id, r);
				try
				{
					HTTP.Request request = new HTTP.Request("GET", uri2);
					request.Send((response) =>
					{
						ParseItemResponse(response.Text, id, r);
					});
				}
				catch (Exception)
				{
				}
			}
		}
		else if (url.StartsWith(appKeyPrefix))
		{
			var parameters = url.parseQueryString();
			if (parameters == null)
			{
				return;
			}
			string target_url;
			parameters.TryGetValue("target_url", out target_url);
			if (target_url == null)
			{
				return;
			}
			HandleGameUri(new Uri(Uri.UnescapeDataString(target_url)));
		}
		else if (System.Text.RegularExpressions.Regex.Match(uri.Host, "^*\\.facebook.com$").Success
			&& System.Text.RegularExpressions.Regex.Match(uri.AbsolutePath, "^/[^/]+/cavemaniagame[/?]?").Success)
		{
			HandleGameUri(uri);
		}
		else
		{
			Application.OpenURL(url);
		}
	}
	
	protected static void HandleGameUri(Uri uri)
	{
		FFacebook.RefreshLocalPlayerInfo();
		
		var parameters = uri.Query.parseQueryString();
		string requestIds;
		parameters.TryGetValue("request_ids", out requestIds);
		if (requestIds != null)
		{
			if (FApp.HUD != null)
			{
				FApp.HUD.ShowRequests();
			}
			return;
		}
	}
	
	public static void ReportBug()
	{
		Instance.StartCoroutine(Instance.DoReportBug());
	}
	
	public IEnumerator DoReportBug()
	{	
		// need to disable antiAliasing (FSAA). Seems Unity doesn't properly resolve an anti-aliased render,
		//  when used as the src of a blit.
		int antiAliasing = QualitySettings.antiAliasing;
		if (antiAliasing != 0)
		{
			QualitySettings.antiAliasing = 0;
			// Yes, we need this yield here or it won't take effect (even waiting for end of frame).
			yield return new WaitForEndOfFrame();
		}

		// wait until all frame rendering is done
		yield return new WaitForEndOfFrame();
		
		// create a path to save the screenshot
		string path = Application.persistentDataPath + "/temp.png";
		File.Delete(path);

		// get the screenshot  
		Texture2D tempTex = new Texture2D((int) Screen.width, (int) Screen.height, TextureFormat.RGB24, false);
		tempTex.ReadPixels(new Rect(0.0f, 0.0f, (float) Screen.width, (float) Screen.height), 0, 0);
		tempTex.Apply();
		byte[] pngBytes = tempTex.EncodeToPNG();
		Destroy(tempTex);
		
		// save the screenshot to disk
		File.WriteAllBytes(path, pngBytes);
		
		// set the antiAliasing value back, if we changed it.
		QualitySettings.antiAliasing = antiAliasing;

		string body = "Comments: \n\n\n";
		body += "-------------------------------------------------------\n";

		if (FApp.World != null)
		{
			body += "Level: " + FApp.World.VisibleName + "(" + FApp.World.Name + ")\n";
		}

		body += "-------------------------------------------------------\n\n";
		
		foreach (KeyValuePair<string, FLevelInfo> kvp in FApp.PlayerData.LevelInfo)
		{
		}

		string subject;
		if (FApp.World != null)
		{
			subject = "Combo Bug Report -- Map: " + FApp.World.Name + ", Version: " + FVersionInfo.GetVersionString() + " (" + DateTime.Now.ToString() + ")";
		}
		else
		{
			subject = "Combo Bug Report -- Version: " + FVersionInfo.GetVersionString() + " (" + DateTime.Now.ToString() + ")";
		}

		List<string> filenameList = new List<string>();
		
		FLog.AddFilenameList(filenameList);

		// add player save file
		
		string playerDataExportFile = Application.persistentDataPath + "/PlayerData_export.xml";
		FApp.PlayerData.RealSave(playerDataExportFile, false);
		filenameList.Add(playerDataExportFile);
		
		FEmail.SendWithImageAndFiles("support@company.example", subject, body, path, 0.9f, filenameList.ToArray(), null, null);
	}
	
	public void AppInitComplete()
	{
		mReadyForURLs = true;
		foreach (string url in mPendingURLs)
		{
			HandleCustomURL(url);
		}
		mPendingURLs.Clear();
	}
	
	public void ChartboostDidShowInterstitial(string param)
	{
		FChartboost.didShowInterstitialEvent(param);
	}

	public void ChartboostDidFailToLoadInterstitial(string param)
	{
		FChartboost.didFailToLoadInterstitialEvent(param);
	}
	
	public static bool ParseItemResponse(string text, string id, string random)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try
		{
			doc.LoadXml(text);
			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				return false;
			}
			if (root.Name != "grant")
			{
				return false;
			}
			string sig = root.GetAttrib("sig");
			if (string.IsNullOrEmpty(sig))
			{
				return false;
			}
			string returnId = root.GetAttrib("id");
			if (string.IsNullOrEmpty(returnId))
			{
				return false;
			}
			if (id != returnId)
			{
				return false;
			}

			byte[] obfuscatedSaltBytes = System.Text.Encoding.UTF8.GetBytes(cSlightlyObfuscatedSalt);
			for (int i = 0; i < obfuscatedSaltBytes.Length; ++i)
			{
				obfuscatedSaltBytes[i] = (byte) (((int) obfuscatedSaltBytes[i]) - ((int) cObfuscator[i % cObfuscator.Length]));
			}
			string realSalt = System.Text.Encoding.UTF8.GetString(obfuscatedSaltBytes);

			string digestStr = realSalt + id + random;
			string msgStr = string.Empty;
			bool first = true;
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				XmlElement elem = node as XmlElement;
				string n = elem.GetAttrib("name");
				if (n == null)
				{
					continue;
				}
				int a = elem.GetAttrib("amount", 0);
				if (a <= 0)
				{
					continue;
				}
				digestStr += n;
				digestStr += a.ToString();
			}
			string genSig = FUtil.SHA1HashToString(digestStr);
			if (genSig != sig)
			{
				return false;
			}
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				XmlElement elem = node as XmlElement;
				string n = elem.GetAttrib("name");
				if (n == null)
				{
					continue;
				}
				int a = elem.GetAttrib("amount", 0);
				if (a <= 0)
				{
					continue;
				}
				for (int i = 0; i < a; ++i)
				{
					FIAPPack pack = FIAPManager.GetPack(n);
					if (pack == null)
					{
						continue;
					}
					pack.Apply(true);
					if (!first)
					{
						msgStr += "\n";
					}
					msgStr += pack.VisibleName;
					first = false;
				}
			}
			if (FApp.HUD != null)
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("ItemLink.Title"), msgStr);
				return true;
			}
		}
		catch (Exception)
		{
		}
		return false;
	}
	
	public void VungleCallBack()
	{
		FApp.PlayerData.EarnGold(FApp.VungleReward());
		FApp.PlayerData.Save();
	}

	public void OnGooglePlayGamesInit(string status)
	{
		switch (status)
		{
			case "Succeeded":
				Debug.Log("Google play games init succeeded");
				FGooglePlayGames.IsAvailable = true;
				break;
			case "Failed":
				Debug.Log("Google play games init failed");
				FGooglePlayGames.IsAvailable = false;
				break;
			default:
				Debug.Log("Google play games init failed (Unknown status string '" + status + "'");
				FGooglePlayGames.IsAvailable = false;
				break;
		}
	}

	public void OnGooglePlayGamesAuth(String status)
	{
		switch (status)
		{
			case "Succeeded":
				Debug.Log("Google play games auth succeeded");
				FGooglePlayGames.IsAuthenticated = true;
				break;
			case "Failed":
				Debug.Log("Google play games auth failed");
				FGooglePlayGames.IsAuthenticated = false;
				break;
			default:
				Debug.Log("Google play games auth failed (Unknown status string '" + status + "'");
				FGooglePlayGames.IsAuthenticated = false;
				break;
		}
	}

	protected static byte[] cObfuscator = { 0, 0, 0 };
	protected static string cSlightlyObfuscatedSalt = "ITEM_GRANT_SALT_PLACEHOLDER";

#endif
}
