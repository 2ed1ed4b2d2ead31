/*
 * Exercises FLoc's string table, the XML helpers the save is written with, the FStat counters and
 * the anim defs, all through static calls. The save and stat tests turn their document into text
 * and parse it back, so every value is read from a fresh document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;

// The game's own services: the string table, the save file's XML, the stat counters and the anim defs.
public class GameServicesTests
{
	[Fact]
	public void StringsLookUpAndFormatWithVisibleFallback()
	{
		FLoc.SetLocaleAndLanguage("en_US", "en-GB");
		// The UI language keeps only the language, "en", and drops the region.
		Assert.Equal("en", FLoc.UILanguage);
		Assert.Contains(FLoc.FontEntries, f => f.Name == "DimboBody");
		Assert.Contains(FLoc.FontEntries, f => f.Name == "DimboBodyStroke");

		string ok = FLoc.GetString("OkButton");
		Assert.NotEqual("OkButton", ok);
		Assert.Equal(ok, FLoc.GetStringOrNull("OkButton"));
		Assert.Equal(string.Format(FLoc.GetString("MetaMap.LevelTitle"), 3, "Cave"), FLoc.Format("MetaMap.LevelTitle", 3, "Cave"));
		Assert.Contains("Cave", FLoc.Format("MetaMap.LevelTitle", 3, "Cave"));
		// FormatRaw takes a format string, not a key; n0 groups thousands with commas and shows no
		// decimals.
		Assert.Equal("1,234,567", FLoc.FormatRaw("{0:n0}", 1234567));

		// A missing key returns the key itself, also from Format; true as the second argument, or
		// the OrNull forms, return null instead.
		Assert.Equal("No.Such.Key", FLoc.GetString("No.Such.Key"));
		Assert.Equal("No.Such.Key", FLoc.Format("No.Such.Key", 1));
		Assert.Null(FLoc.GetString("No.Such.Key", true));
		Assert.Null(FLoc.GetStringOrNull("No.Such.Key"));
		Assert.Null(FLoc.FormatOrNull("No.Such.Key", 1));
		// A missing font colour returns the given default.
		Assert.Equal(UnityEngine.Color.white, FLoc.GetFontColor("No.Such.Key", UnityEngine.Color.white));
	}

	[Fact]
	public void SaveXmlRoundTripsAsThePlayerDataDoes()
	{
		DateTime regen = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
		// The object array holds attribute name and value pairs for the root.
		XmlElement root = FUtil.CreateXmlDoc("ComboSave", new object[] { "Version", 2 });
		root.AddChild("Gold", 125);
		root.AddChild("EffectVolume", 0.35f);
		root.AddChild("LifeRegenTime", regen);
		root.AddChild("NotifyLives", true);
		root.AddChild("RatedVersion", "1.4");
		// Each pair becomes an Entry element under the given key and value names, and the readers
		// below take the same names.
		root.AddChildDict("UnitsUnlocked", new Dictionary<string, bool> { { "Warrior", true }, { "Priest", false } }, "Unit", "Unlocked", "Entry");
		root.AddChildDict("UpgradesOwnedOrder", new Dictionary<string, int> { { "Club", 3 } }, "Upgrade", "Order", "Entry");
		// DateTimes in this dictionary are stored as ticks and read back with the matching Ticks
		// reader.
		root.AddChildDictDateTimeTicks("LastGiftSentTimes", new Dictionary<string, DateTime> { { "friend1", regen } }, "UserID", "Time", "Entry");
		XmlElement level = root.AddChild("LevelInfo").AddChild("Level", null, new object[] { "Name", "Map001" });
		level.AddAttribute("Stars", 3);
		level.AddAttribute("Unlocked", true);

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(root.ConvertDocToString());
		XmlElement loaded = doc.DocumentElement;

		Assert.Equal(2, loaded.GetAttrib("Version", 0));
		Assert.Equal(125, loaded.GetChildValue("Gold", 0));
		Assert.Equal(0.35f, loaded.GetChildValue("EffectVolume", 1f));
		Assert.Equal(regen, loaded.GetChildValue("LifeRegenTime", DateTime.MinValue));
		Assert.True(loaded.GetChildValue("NotifyLives", false));
		Assert.Equal("1.4", loaded.GetChildValue("RatedVersion", "NeverRated"));
		// Missing children return the given default: null for the token and 7 for TipIndex.
		Assert.Null(loaded.GetChildValue("ComboServerSessionToken", (string)null));
		Assert.Equal(7, loaded.GetChildValue("TipIndex", 7));

		Dictionary<string, bool> units = loaded.GetChildDictBool("UnitsUnlocked", "Unit", "Unlocked", false);
		Assert.True(units["Warrior"]);
		Assert.False(units["Priest"]);
		Assert.Equal(3, loaded.GetChildDictInt("UpgradesOwnedOrder", "Upgrade", "Order", false)["Club"]);
		Assert.Equal(regen, loaded.GetChildDictDateTimeTicks("LastGiftSentTimes", "UserID", "Time", false)["friend1"]);
		// For a missing dictionary, true gives null and false gives an empty dictionary.
		Assert.Null(loaded.GetChildDictBool("LevelsUnlocked", "Level", "Unlocked", true));
		Assert.Empty(loaded.GetChildDictString("ExperimentInit", "Experiment", "Init", false));

		XmlElement loadedLevel = loaded.GetChild("LevelInfo").GetChild("Level");
		Assert.Equal("Map001", loadedLevel.GetAttrib("Name"));
		Assert.Null(loadedLevel.GetAttrib("Missing"));
		int stars;
		Assert.True(loadedLevel.GetAttrib("Stars", out stars));
		Assert.Equal(3, stars);
		bool unlocked = false;
		Assert.True(loadedLevel.GetAttrib("Unlocked", ref unlocked));
		Assert.True(unlocked);
		// The ref form returns whether the attribute exists, and when it is missing it leaves the
		// variable as it was, so stars stays 3.
		Assert.False(loadedLevel.GetAttrib("Wins", ref stars));
		Assert.Equal(3, stars);
	}

	[Fact]
	public void StatCountersAreSavedAndLoaded()
	{
		FStat.Init();
		FStat.GoldEarned.Clear();
		FStat.GoldEarned.Add(40);
		// LevelStart closes the running level: its 40 becomes the level maximum with a count of 1,
		// Current restarts for the 15 that follows, and the lifetime total becomes 40 + 15 = 55.
		FStat.LevelStart();
		FStat.GoldEarned.Add(15);
		XmlElement root = FUtil.CreateXmlDoc("ComboSave");
		FStat.SavePlayerData(root);

		FStat.GoldEarned.Clear();
		// Clear zeroes the lifetime total, so the 55 below comes from the loaded XML.
		Assert.Equal(0, FStat.GoldEarned.LifetimeTotal);

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(root.ConvertDocToString());
		FStat.LoadPlayerData(doc.DocumentElement);
		Assert.Equal(55, FStat.GoldEarned.LifetimeTotal);
		Assert.Equal(15, FStat.GoldEarned.Current);
		Assert.Equal(40, FStat.GoldEarned.LifetimeLevelMax);
		Assert.Equal(1, FStat.GoldEarned.LifetimeLevelCount);
		// GetStat finds the same counter object by its name.
		Assert.Same(FStat.GoldEarned, FStat.GetStat("GoldEarned"));
	}

	[Fact]
	public void AnimDefSelectsAnEntryForAType()
	{
		FAnimDefManager.Init();
		FAnimDef villager = FAnimDefManager.GetAnimDef("Villager");
		Assert.NotNull(villager);
		Assert.Null(FAnimDefManager.GetAnimDef("NoSuchModel"));

		Assert.Equal(AnimTypes.Idle, FAnimDefManager.GetAnimTypeID("Idle"));
		Assert.True(villager.HasAnim(AnimTypes.Idle));
		Assert.False(string.IsNullOrEmpty(villager.SelectForType(AnimTypes.Idle).Name));

		int attack = FAnimDefManager.GetAnimTypeID("Attack");
		Assert.True(attack >= 0);
		FAnimEntry attackEntry = villager.SelectForType(attack);
		Assert.Contains(attackEntry.Tags, t => t.TagType == AnimTagTypes.Attack);

		// An unknown anim type name gives -1 until GetOrCreateAnimTypeID registers it; a model
		// with no entry for the new type reports no anim and selects null.
		Assert.Equal(-1, FAnimDefManager.GetAnimTypeID("NoSuchAnimType"));
		int created = FAnimDefManager.GetOrCreateAnimTypeID("NoSuchAnimType");
		Assert.True(created >= 0);
		Assert.Equal(created, FAnimDefManager.GetAnimTypeID("NoSuchAnimType"));
		Assert.False(villager.HasAnim(created));
		Assert.Null(villager.SelectForType(created));
	}
}
