/*
 * Keeps a static set of named player profiles in one XML save file and tracks which one is active.
 * Init must run first: it loads the file, or creates a single Default profile when there is no
 * data or parsing fails. Adding, deleting or switching profiles rewrites the whole file through
 * Save and then raises the matching event. Each Profile caches summary stats copied from the live
 * player data, plus the name of that profile's own data file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FProfileManager
{
	protected const string sProfilesFilename = "PlayerProfiles.xml";
	protected const string sDefaultProfileName = "Default";

	private FProfileManager()
	{}

	public static event Action ActiveChanged;
	public static event Action ProfileListChanged;

	protected static FSaveFile sSaveFile = null;
	/// <summary>
	/// Keyed by Profile.Name, so each key must equal its profile's Name.
	/// </summary>
	protected static Dictionary<string, Profile> sProfiles = new Dictionary<string, Profile>();
	/// <summary>
	/// Stays null until Init or PopulateDefault sets it, and the ActiveProfile getter looks it up
	/// directly.
	/// </summary>
	protected static string sActiveProfileName = null;

	public static Dictionary<string, Profile> Profiles
	{
		get { return sProfiles; }
	}

	public static List<Profile> ProfilesSorted
	{
		get
		{
			List<string> keylist = new List<string>(sProfiles.Keys);
			// Puts Default first and orders the rest with string.CompareTo, so keys {"B",
			// "Default", "A"} come out as Default, A, B.
			keylist.Sort((string a, string b) =>
			{
				if (a == b)
				{
					return 0;
				}
				if (a == sDefaultProfileName)
				{
					return -1;
				}
				if (b == sDefaultProfileName)
				{
					return 1;
				}
				return a.CompareTo(b);
			});

			List<Profile> v = new List<Profile>(sProfiles.Count);
			foreach (string key in keylist)
			{
				v.Add(sProfiles[key]);
			}
			return v;
		}
	}
	
	public static Profile ActiveProfile
	{
		get { return sProfiles[sActiveProfileName]; }
		set
		{
			// Choosing an unknown profile or the one already active does nothing.
			if (sProfiles.ContainsKey(value.Name) && value.Name != sActiveProfileName)
			{
				// Snapshots the outgoing profile's stats while its player data is still loaded,
				// before the reload below replaces it.
				sProfiles[sActiveProfileName].Update();
				sActiveProfileName = value.Name;
				Save();
				FApp.ResetUpgradeableData();
				FApp.ReloadPlayerData();
				FUpgradeManager.ApplyOwnedUpgrades();
				if (ActiveChanged != null)
				{
					ActiveChanged();
				}
			}
		}
	}
	
	public static void Init()
	{
		sSaveFile = new FSaveFile(sProfilesFilename, true, true, true, true, null, null);
		sSaveFile.Load();
		string xmlData = sSaveFile.DataAsUTF8String;
		// No stored data yet, so start with only the Default profile.
		if (xmlData == null)
		{
			PopulateDefault();
			return;
		}
		XmlDocument doc = new XmlDocument();
		try
		{
			doc.LoadXml(xmlData);
			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				return;
			}
			Load(root);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			// Load may have added some profiles before the exception, so drop them before
			// rebuilding the default.
			sProfiles.Clear();
			PopulateDefault();
		}
	}
	
	public static void AddProfile(string name = null)
	{
			if (name == null)
			{
				// With no name given, picks the first unused single character from 'A' upward;
				// with A and B taken it picks "C".
				int n = 'A';
				do
				{
					name = ((char)n++).ToString();
				} while (sProfiles.ContainsKey(name));
			}
			// An explicit name that already exists is ignored without saving or raising an event.
			if (sProfiles.ContainsKey(name))
			{
				return;
			}
			Profile p = new Profile(name);
			sProfiles.Add(name, p);
			Save();
			if (ProfileListChanged != null)
			{
				ProfileListChanged();
			}
	}
	
	public static void DeleteProfile(string name)
	{
			Profile p;
			if (sProfiles.TryGetValue(name, out p))
			{
				sProfiles.Remove(name);
				// Removes the profile's own data file, unless it is the Default profile.
				p.CleanUp();
				Save();
				if (ProfileListChanged != null)
				{
					ProfileListChanged();
				}
			}
	}

	protected static void Save()
	{
		// Writes the active name as an attribute, then one Profile element per entry in dictionary
		// order.
		XmlElement root = FUtil.CreateXmlDoc("ComboProfiles", "Active", sActiveProfileName);
		foreach (KeyValuePair<string, Profile> kvp in sProfiles)
		{
			root.AppendChild(kvp.Value.ToXmlElement(root.OwnerDocument));
		}
		sSaveFile.Save(root);
	}
	
	protected static void Load(XmlElement root)
	{
		Profile p;
		XmlNodeList nodes = root.SelectNodes("Profile");
		foreach (XmlNode node in nodes)
		{
			p = Profile.Create((XmlElement) node);
			// A repeated Name makes Add throw, and Init's catch then resets to the default
			// profile.
			sProfiles.Add(p.Name, p);
		}
		string active = root.GetAttribute("Active");
		if (sProfiles.ContainsKey(active))
		{
			sActiveProfileName = active;
		}
		else
		{
			// An active name that matches no loaded profile falls back to the Default name.
			sActiveProfileName = sDefaultProfileName;
		}
	}
	
	protected static void PopulateDefault()
	{
		// Default uses a fixed data filename, unlike the name-based pattern used for other
		// profiles.
		Profile defaultProfile = new Profile(sDefaultProfileName, "PlayerData.xml");
		defaultProfile.Update();
		sProfiles.Add(sDefaultProfileName, defaultProfile);
		sActiveProfileName = sDefaultProfileName;
	}
	
	public class Profile
	{
		public Profile(string name, string filename = null)
		{
			if (filename == null)
			{
				// For example, a profile named "B" stores its data in "PlayerData_B.xml".
				filename = string.Format("PlayerData_{0}.xml", name);
			}
			mName = name;
			mFilename = filename;
		}

		public string Name
		{
			get { return mName; }
		}

		public int Gold
		{
			get { return mGold; }
		}

		public int Level
		{
			get { return mLevel; }
		}

		public int Upgrades
		{
			get { return mUpgrades; }
		}

		public DateTime LifeRegenTime
		{
			get { return mLifeRegenTime; }
		}

		public DateTime SaveTime
		{
			get { return mSaveTime; }
		}

		public string Filename
		{
			get { return mFilename; }
		}

		public string Status
		{
			get
			{
				// Only the active profile refreshes its stats, because Update reads the live
				// player data.
				if (Active)
				{
					Update();
				}

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Level: ");
				sb.Append(mLevel);
				sb.Append("\nGold: ");
				sb.Append(mGold);
				sb.Append("\nUpgrades: ");
				sb.Append(mUpgrades);
				sb.Append("\nSave Time: ");
				sb.Append(mSaveTime.ToLongDateString());
				return sb.ToString();
			}
		}

		public bool Active
		{
			// Compares references with the instance stored under the active name.
			get { return this == FProfileManager.ActiveProfile; }
		}

		public bool IsDefault
		{
			get { return mName == sDefaultProfileName; }
		}

		public bool IsDeletable
		{
			get { return !Active && !IsDefault; }
		}

		public bool Empty
		{
			// True until Update runs with player data loaded or a saved SaveTime is read back.
			get { return mSaveTime == DateTime.MinValue; }
		}

		public override string ToString()
		{
			return string.Format("Profile '{0}': Filename='{1}', SaveTime={2}", mName, mFilename, mSaveTime);
		}

		public void Update()
		{
			// Leaves the cached stats unchanged when no player data is loaded.
			if (FApp.PlayerData != null)
			{
				mLevel = FApp.PlayerData.CurrentLevel;
				mGold = FApp.PlayerData.Gold;
				mUpgrades = FApp.PlayerData.GetUpgradesOwnedCount();
				mLifeRegenTime = FApp.PlayerData.LifeRegenTime;
				mSaveTime = DateTime.Now;
			}
		}

		public static Profile Create(XmlElement profileXml)
		{
			string name = profileXml.GetAttribute("Name");
			// Missing numeric children default to 0; XmlConvert.ToDateTime throws FormatException
			// on an empty string, which reaches Init's catch.
			string filename = profileXml.GetChildValue("Filename", string.Empty);
			return new Profile(name, filename)
			{
				mGold = profileXml.GetChildValue("Gold", 0),
				mLevel = profileXml.GetChildValue("Level", 0),
				mUpgrades = profileXml.GetChildValue("Upgrades", 0),
				mLifeRegenTime = XmlConvert.ToDateTime(profileXml.GetChildValue("LifeRegenTime", string.Empty), XmlDateTimeSerializationMode.Unspecified),
				mSaveTime = XmlConvert.ToDateTime(profileXml.GetChildValue("SaveTime", string.Empty), XmlDateTimeSerializationMode.Unspecified),
			};

		}

		/// <summary>
		/// Uses the same element names that Create reads back.
		/// </summary>
		public XmlElement ToXmlElement(XmlDocument doc)
		{
			XmlElement node = doc.CreateElement("Profile");
			node.AddAttribute("Name", mName);
			node.AddChild("Gold", mGold);
			node.AddChild("Level", mLevel);
			node.AddChild("Upgrades", mUpgrades);
			node.AddChild("LifeRegenTime", XmlConvert.ToString(mLifeRegenTime, XmlDateTimeSerializationMode.Unspecified));
			node.AddChild("SaveTime", XmlConvert.ToString(mSaveTime, XmlDateTimeSerializationMode.Unspecified));
			node.AddChild("Filename", mFilename);
			return node;
		}

		public void CleanUp()
		{
			if (!IsDefault)
			{
				// Builds a save-file handle for this profile's data filename only so that its file
				// can be deleted.
				FSaveFile sf = new FSaveFile(mFilename, true, true, false, true, null, null);
				sf.Delete();
			}
		}

		protected string    mName;
		protected string    mFilename;
		protected int       mGold;
		protected int       mLevel;
		protected int       mUpgrades;
		protected DateTime  mLifeRegenTime = DateTime.MinValue;
		protected DateTime  mSaveTime = DateTime.MinValue;
	}
}
