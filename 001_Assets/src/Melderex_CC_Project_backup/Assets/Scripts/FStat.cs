/*
 * Tracks named integer game statistics at three scopes (the current level, the current session and
 * the player's lifetime) and saves them to XML. FStat keeps a static registry keyed by name. Init
 * registers its public static counter fields through reflection, and GetOrCreateStat adds further
 * counters on demand. LevelStart and SessionStart fan out to every registered item. SessionStart
 * also sends a summary of the session that just ended through FMixpanel.LogEvent before the
 * per-session values are reset. SavePlayerData writes one Stat element per registry entry, and
 * LoadPlayerData matches them back by name, so Init must run first for the static fields to
 * receive loaded values.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Integer counter whose Add updates all three scopes at once and raises the running maxima as it
/// goes; the level and session counts are saved and loaded here but not incremented in this class.
/// </summary>
public class FStatItemCounterInt : FStatItemCounter<int>
{
	//--------------------------------------------
	//--------------------------------------------
	public override void Add(int amount)
	{
		// Example: with mCurrent 3 and mLifetimeLevelMax 4, Add(2) makes mCurrent 5 and raises the
		// lifetime level maximum to 5; a negative amount lowers the totals but never lowers a
		// maximum.
		mCurrent += amount;
		if (mCurrent > mLifetimeLevelMax) mLifetimeLevelMax = mCurrent;
		mSessionTotal += amount;
		// The lifetime session maximum is compared after every Add rather than only at session
		// end, so it already holds the running session total if the session is never closed.
		if (mSessionTotal > mLifetimeSessionMax) mLifetimeSessionMax = mSessionTotal;
		mLifetimeTotal += amount;
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void InternalLevelStart()
	{
		// Only the per-level value resets; session and lifetime totals carry across levels.
		mCurrent = 0;
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void InternalSessionStart()
	{
		// Lifetime values are left untouched so they keep accumulating across sessions.
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		mSessionLevelCount = 0;
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void Clear()
	{
		// Unlike the start hooks, this resets every scope, including lifetime totals, maxima and
		// counts.
		mCurrent = 0;
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		mSessionLevelCount = 0;
		mLifetimeTotal = 0;
		mLifetimeLevelMax = 0;
		mLifetimeSessionMax = 0;
		mLifetimeLevelCount = 0;
		mLifetimeSessionCount = 0;
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void SavePlayerData(XmlElement root)
	{
        // Attribute names must match the ones read in LoadPlayerData, since each value is looked
        // up by name there.
        root.AddAttribute("Current", Current);
		root.AddAttribute("SessionTotal", SessionTotal);
		root.AddAttribute("SessionLevelMax", SessionLevelMax);
		root.AddAttribute("SessionLevelCount", SessionLevelCount);
		root.AddAttribute("LifetimeTotal", LifetimeTotal);
		root.AddAttribute("LifetimeLevelMax", LifetimeLevelMax);
		root.AddAttribute("LifetimeSessionMax", LifetimeSessionMax);
		root.AddAttribute("LifetimeLevelCount", LifetimeLevelCount);
		root.AddAttribute("LifetimeSessionCount", LifetimeSessionCount);
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void LoadPlayerData(XmlElement root)
	{
        // Each GetAttrib call receives the value already held as its fallback argument.
        mCurrent = root.GetAttrib("Current", Current);
		mSessionTotal = root.GetAttrib("SessionTotal", SessionTotal);
		mSessionLevelMax = root.GetAttrib("SessionLevelMax", SessionLevelMax);
		mSessionLevelCount = root.GetAttrib("SessionLevelCount", mSessionLevelCount);
		mLifetimeTotal = root.GetAttrib("LifetimeTotal", LifetimeTotal);
		mLifetimeLevelMax = root.GetAttrib("LifetimeLevelMax", LifetimeLevelMax);
		mLifetimeSessionMax = root.GetAttrib("LifetimeSessionMax", LifetimeSessionMax);
		mLifetimeLevelCount = root.GetAttrib("LifetimeLevelCount", mLifetimeLevelCount);
		mLifetimeSessionCount = root.GetAttrib("LifetimeSessionCount", mLifetimeSessionCount);
	}
	//--------------------------------------------
	//--------------------------------------------
	public override void Log()
	{
	}
}

//=============================================================
//=============================================================
public class FStat
{
	/// <summary>
	/// Built-in counters; Init finds these through reflection and registers each under its field
	/// name, for example "Match4".
	/// </summary>
	public static FStatItemCounterInt Match4 = new FStatItemCounterInt();
	public static FStatItemCounterInt Match5 = new FStatItemCounterInt();
	public static FStatItemCounterInt MatchSpecial = new FStatItemCounterInt();
	public static FStatItemCounterInt PowersUsed = new FStatItemCounterInt();
	public static FStatItemCounterInt GoldEarned = new FStatItemCounterInt();
	public static FStatItemCounterInt GoldSpent = new FStatItemCounterInt();
	public static FStatItemCounterInt LivesSent = new FStatItemCounterInt();
	public static FStatItemCounterInt LivesReceived = new FStatItemCounterInt();
	public static FStatItemCounterInt EpisodeTokensSent = new FStatItemCounterInt(); // good way to track sweet spot for tuning.
	public static FStatItemCounterInt EpisodeTokensReceived = new FStatItemCounterInt();
	public static FStatItemCounterInt ServerRequests = new FStatItemCounterInt();
	public static FStatItemCounterInt ForcedShuffles = new FStatItemCounterInt();
	public static FStatItemCounterInt OutOfLivesFlowShown = new FStatItemCounterInt();

	/// <summary>
	/// Registry of every stat by name, shared by all static methods and iterated by LevelStart,
	/// SessionStart, Log and SavePlayerData.
	/// </summary>
	protected static Dictionary<string, FStatItem> mItems = new Dictionary<string, FStatItem>();

	/// <summary>
	/// Number of SessionStart calls, saved with the stats; zero marks the first session, for which
	/// no summary is sent.
	/// </summary>
	protected static int mSessionCount = 0;
	public static int SessionCount { get { return mSessionCount; } }

	/// <summary>
	/// Sum of finished session lengths in seconds, built from the saved and start timestamps in
	/// PlayerData.
	/// </summary>
	protected static int mLifetimeSessionTime = 0;
	public static int LifetimeSessionTime { get { return mLifetimeSessionTime; } }

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void Init()
	{
		//we scan for the public FStatItems in this class and populate them into this associative array. we do this so we can name them
		FieldInfo[] fields = typeof(FStat).GetFields(BindingFlags.Public | BindingFlags.Static);
		// Only public static fields are scanned, and any assignable to FStatItem is registered, so
		// a new counter field is picked up without further code.
		foreach (FieldInfo item in fields)
		{
			if (typeof(FStatItem).IsAssignableFrom(item.FieldType))
			{
				// Indexer assignment replaces any entry already stored under this name, including
				// one created earlier by GetOrCreateStat or LoadPlayerData, whose values then
				// leave the registry.
				mItems[item.Name] = item.GetValue(null) as FStatItem;
				mItems[item.Name].Name = item.Name;
			}
		}
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static T GetOrCreateStat<T>(string name) where T : FStatItem, new()
	{
		// If the name exists with a different item type, the cast yields null and a new T replaces
		// that entry.
		T result = GetStat(name) as T;
		if (result != null) return result;

		result = new T();
		mItems[name] = result;
		result.Name = name;

		return result;
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static FStatItem GetStat(string name)
	{
		FStatItem result = null;
		// TryGetValue leaves result null for an unknown name, so callers must handle null.
		mItems.TryGetValue(name, out result);
		return result;
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void LevelStart()
	{
		foreach (KeyValuePair<string, FStatItem> pair in mItems)
		{
			pair.Value.LevelStart();
		}
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void SessionStart()
	{
		// Measured before SessionStartDateTime is overwritten below, so it covers the previous
		// session. Example: started 10:00:00 and last saved 10:05:00 gives 300 seconds.
		TimeSpan t = FApp.PlayerData.SessionSavedDateTime - FApp.PlayerData.SessionStartDateTime;
		int session_duration = (int)t.TotalSeconds;
		// A saved time earlier than the start would give a negative span; it is clamped to zero so
		// the lifetime total never shrinks.
		if (session_duration < 0) session_duration = 0;
		mLifetimeSessionTime += session_duration;

		//NEVER send an event on the first session. Most of these stats will be zero
		if (mSessionCount > 0)
		{
			// Values are read before the per-item SessionStart loop below resets session totals,
			// so they describe the session that just ended.
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["match4"] = Match4.SessionTotal;
			dictionary["match5"] = Match5.SessionTotal;
			dictionary["match_special"] = MatchSpecial.SessionTotal;
			dictionary["crystals_used"] = PowersUsed.SessionTotal;
			// Reports 1 when ManualHints is false and 0 when it is true.
			dictionary["config_hints_on"] = FApp.PlayerData.ManualHints ? 0 : 1;
			dictionary["config_healthbars_on"] = FApp.PlayerData.HitpointBarsAlwaysOn ? 1 : 0;
			dictionary["config_sound_on"] = FApp.SoundManager.EffectVolume > 0.0f ? 1 : 0;
			dictionary["config_music_on"] = FApp.SoundManager.MusicVolume > 0.0f ? 1 : 0;
			dictionary["lives_sent"] = LivesSent.SessionTotal;
			dictionary["lives_collected"] = LivesReceived.SessionTotal;
			dictionary["lives_sent_total"] = LivesSent.LifetimeTotal;
			dictionary["lives_collected_total"] = LivesReceived.LifetimeTotal;
			dictionary["episode_tokens_sent"] = EpisodeTokensSent.SessionTotal;
			dictionary["episode_tokens_collected"] = EpisodeTokensReceived.SessionTotal;
			dictionary["episode_tokens_sent_total"] = EpisodeTokensSent.LifetimeTotal;
			dictionary["episode_tokens_collected_total"] = EpisodeTokensReceived.LifetimeTotal;
			dictionary["server_requests"] = ServerRequests.SessionTotal;
			dictionary["session_duration"] = session_duration;
			dictionary["lives_out_flow_shown"] = OutOfLivesFlowShown.SessionTotal;

			// Adds one key per entry in UpgradesOwnedOrder, named with the upgrade_ prefix.
			foreach (KeyValuePair<string, int> pair in FApp.PlayerData.UpgradesOwnedOrder)
			{
				dictionary["upgrade_" + pair.Key] = pair.Value;
			}

			// Other managers append their own keys to the same dictionary before it is sent.
			FApp.ConsumableManager.AddSessionStats(dictionary);

			FPerkManager.AddSessionStats(dictionary);

            FMixpanel.LogEvent("session_summary", dictionary);
		}
		// Incremented after the check, so the first call ever sends nothing and each later call
		// sends one summary.
		mSessionCount++;

		// Starts timing the new session and clears SessionSavedDateTimeLocked.
		FApp.PlayerData.SessionStartDateTime = DateTime.UtcNow;
		FApp.PlayerData.SessionSavedDateTimeLocked = false;

		foreach (KeyValuePair<string, FStatItem> pair in mItems)
		{
			pair.Value.SessionStart();
		}
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void Log()
	{
		foreach (KeyValuePair<string, FStatItem> pair in mItems)
		{
			pair.Value.Log();
		}
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void SavePlayerData(XmlElement root)
	{
        // root is rebound to a new Stats child, so everything below is written inside it.
        root = root.AddChild("Stats");
		root.AddAttribute("SessionCount", mSessionCount);
		root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime);

		foreach (KeyValuePair<string, FStatItem> pair in mItems)
		{
			XmlElement pair_node = root.AddChild("Stat", null, "Name", pair.Key);
			// The type name is stored so LoadPlayerData can recreate counters that are not static
			// fields; GetTypeFromName must recognise it.
			pair_node.AddAttribute("Type", pair.Value.GetType().ToString());
			pair.Value.SavePlayerData(pair_node);
		}
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static Type GetTypeFromName(string typeName)
	{
		// Only FStatItemCounterInt is recognised; any other stored type name yields null and its
		// Stat element is skipped on load.
		if (typeName == "FStatItemCounterInt") return typeof(FStatItemCounterInt);
		return null;
	}

	//---------------------------------------------------------
	//---------------------------------------------------------
	public static void LoadPlayerData(XmlElement root)
	{
		// A missing Stats element leaves all values as they are.
		root = root.GetChild("Stats");
		if (root == null) return;// we're okay if this XmlElement doesn't exist, just start fresh
		mSessionCount = root.GetAttrib("SessionCount", mSessionCount);
		mLifetimeSessionTime = root.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime);

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element) continue;
			XmlElement element = node as XmlElement;

			string name = element.GetAttrib("Name");
			if (name == null) continue;

			string type = element.GetAttrib("Type");
			if (type == null) continue;

			Type stat_type = GetTypeFromName(type);
			if (stat_type == null) continue;

			// A known name with a different type is skipped, so a saved record cannot load into a
			// registered item of another class.
			FStatItem item = GetStat(name);
			if (item != null)
			{
				// lets make sure the stored type is the same as the type in FStatManager
				if (stat_type != item.GetType()) continue;
			}
			else
			{
				// Unknown names, such as stats made by GetOrCreateStat in an earlier run, are
				// recreated and registered here.
				item = Activator.CreateInstance(stat_type) as FStatItem;
				mItems[name] = item;
				item.Name = name;
			}

			item.LoadPlayerData(element);
		}
	}
}
