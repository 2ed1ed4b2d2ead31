using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The meta map as a player finds it: the first-play tap on level one, the second episode's totem and its unlock
// page, the level star summary in a level and after a win, the unit models and their info page.
public class MetaMapJobTests
{
	// A player who won levels one and two with that many stars each: level three is next, in the second episode.
	static string WonTwoLevels (int stars)
	{
		// Total stars is twice the per-level stars: 1 star each saves 2, and 2 stars each saves 4.
		// Map003 is saved unlocked with no score.
		return StoreJobTests.SavedPlayer ("<CurrentLevel>2</CurrentLevel><Stars>" + 2 * stars + "</Stars><LevelInfo>"
		                                  + "<Level Name=\"Map001\" Unlocked=\"true\" Score=\"500\" Stars=\"" + stars + "\"/>"
		                                  + "<Level Name=\"Map002\" Unlocked=\"true\" Score=\"500\" Stars=\"" + stars + "\"/>"
		                                  + "<Level Name=\"Map003\" Unlocked=\"true\"/></LevelInfo>");
	}

	// The stage position printed on the line that matches: "tap X Y" for it.
	static string TapAt (string screen, string line)
	{
		// The line is taken as a pattern. Its parentheses are escaped, and "@" becomes the two
		// signed numbers captured. Every other character keeps its regex meaning, so a "." in a
		// file name matches any character.
		Match m = Regex.Match (screen, line.Replace ("(", "\\(").Replace (")", "\\)").Replace ("@", "(-?\\d+), (-?\\d+)"));
		Assert.True (m.Success, line + " not on\n" + screen);
		return "tap " + m.Groups[1].Value + " " + m.Groups[2].Value;
	}

	static int[] Position (string screen, string line)
	{
		// Turns "tap X Y" back into {X, Y} by skipping the word "tap".
		return TapAt (screen, line).Split (' ').Skip (1).Select (int.Parse).ToArray ();
	}

	[Fact]
	public void OnAFreshSaveTheMapShowsATapOnLevelOne ()
	{
		// The tap comes back every three seconds: one of these screens shows it.
		string output = HostRun.Play ("MainMenu", "tap Campaign", "screen", "frames 45", "screen", "frames 45", "screen", "frames 45", "screen");
		// The hand shows only part of the time, so the first screen that has it is used. If none
		// has it, the null fails the next line.
		string shown = HostRun.Screens (output).FirstOrDefault (s => s.Contains ("HandTap.png"));
		Assert.NotNull (shown);
		int[] hand = Position (shown, "FSprite \"\" (@) HandTap.png");
		int[] level = Position (shown, "FMapLevelGridButton \"MapLevelButtonMap001\" (@)");
		// The hand must lie within 40 stage units of the level button on each axis.
		Assert.InRange (hand[0] - level[0], -40, 40);
		Assert.InRange (hand[1] - level[1], -40, 40);
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void TheSecondEpisodeOpensWithEnoughStarsOnlyAndStaysOpenAfterARestart ()
	{
		// Too few stars: the totem before level three counts them; the page offers a purchase (unpaid here) and friends (signed out).
		string dataDir = WonTwoLevels (1);
		// Screens in order: [0] map, [1] unlock page, [2] after Unlock now, [3] after OK and Ask
		// friends, [4] after back, [5] the page reopened.
		string shortOutput = HostRun.PlayIn (dataDir, "MetaMap", "screen", "tap MapLevelButtonEpisode2", "screen", "tap Unlock now", "screen",
		                                     "tap OK", "tap Ask friends", "screen", "back", "screen",
		                                     "tap MapLevelButtonEpisode2", "screen");
		List<string> screens = HostRun.Screens (shortOutput);
		Assert.Contains ("'2/4'", HostRun.Node (screens[0], "MapLevelButtonEpisode2"));
		// With 2 of 4 stars, level three stays locked and its button shows no '3'.
		Assert.DoesNotContain ("'3'", HostRun.Node (screens[0], "MapLevelButtonMap003"));
		string page = HostRun.Node (screens[1], "EpisodeUnlock");
		foreach (string text in new[] { "'Stars: 2/4'", "'Stars to earn: 2'", "'Unlock now'", "'Ask friends'" }) Assert.Contains (text, page);
		Assert.Contains ("'The purchase did not go through.'", HostRun.Node (screens[2], "WaitDialog"));
		Assert.DoesNotContain ("WaitDialog", screens[3]);
		Assert.Contains ("'Stars to earn: 2'", HostRun.Node (screens[3], "EpisodeUnlock"));
		Assert.DoesNotContain ("FPageEpisodeUnlock", screens[4]);
		Assert.DoesNotContain ("'3'", HostRun.Node (screens[4], "MapLevelButtonMap003"));
		// opened again, its request button still has one label
		Assert.Single (Regex.Matches (HostRun.Node (screens[5], "EpisodeUnlock"), "'Ask friends'"));

		// Enough stars: unlocked with them, level three opens, and after a restart it is still open.
		dataDir = WonTwoLevels (2);
		// The unlock screen [0] is read before the tap. The map [1] is read 300 frames after it.
		string enough = HostRun.PlayIn (dataDir, "MetaMap", "tap MapLevelButtonEpisode2", "screen", "tap Unlock with stars", "frames 300", "screen");
		// A second run on the same data dir is the restart. Level three must still show its number
		// and open.
		string again = HostRun.PlayIn (dataDir, "MetaMap", "screen", "tap MapLevelButtonMap003", "screen");
		// Both runs' screens are joined: 0–1 come from the first run and 2–3 from the second.
		screens = HostRun.Screens (enough).Concat (HostRun.Screens (again)).ToList ();
		Assert.Contains ("'You have enough stars!'", HostRun.Node (screens[0], "EpisodeUnlock"));
		Assert.Contains ("'3'", HostRun.Node (screens[1], "MapLevelButtonMap003"));
		Assert.Contains ("'3'", HostRun.Node (screens[2], "MapLevelButtonMap003"));
		Assert.Contains ("'Level 3: Gold Creek'", screens[3]);

		// A saved score now worth more stars than were saved for it (the marks moved since): its stars count once.
		dataDir = StoreJobTests.SavedPlayer ("<Stars>1</Stars><LevelInfo><Level Name=\"Map001\" Unlocked=\"true\" Score=\"9000\" Stars=\"1\"/></LevelInfo>");
		string rescored = HostRun.PlayIn (dataDir, "MetaMap", "screen");
		Assert.Contains ("'3/4'", HostRun.Node (HostRun.Screens (rescored)[0], "MapLevelButtonEpisode2"));
		Assert.DoesNotContain ("Exception", shortOutput + enough + again + rescored);
	}

	[Fact]
	public void TheStarSummaryExplainsTheStarsInALevelAndAfterAWin ()
	{
		// Starts straight in the level, where ScoreStarCollider opens the summary.
		string inGame = HostRun.Play ("Game Map001", "tap ScoreStarCollider", "screen");
		string summary = HostRun.Node (HostRun.Screens (inGame)[0], "PageLevelStarSummary");
		Assert.Contains ("'Earn stars'", summary);
		Assert.Contains ("'Score points to fill the star bar: each mark you pass is a star.'", summary);

		// After a win, from the level's star bar on the map: more stars to win, or all of them.
		string dataDir = StoreJobTests.SavedPlayer ("<Stars>4</Stars><LevelInfo>"
		                                            + "<Level Name=\"Map001\" Unlocked=\"true\" Score=\"9000\" Stars=\"3\"/>"
		                                            + "<Level Name=\"Map002\" Unlocked=\"true\" Score=\"500\" Stars=\"1\"/></LevelInfo>");
		// One session keeps the game running, so the unnamed star bar can be found on a screen and
		// tapped in the same run.
		using (HostSession game = new HostSession ("MetaMap", dataDir)) {
			string log = game.Do ("tap MapLevelButtonMap002");
			log += game.Do (TapAt (game.Do ("screen"), "FStarBar \"\" (@)"));
			string moreToWin = HostRun.Node (game.Do ("screen"), "PageLevelStarSummary");
			// OK closes the summary and back leaves the level page, so the map can open Map001 (3
			// of its stars saved, against 1 on Map002).
			log += game.Do ("tap PageLevelStarSummaryOkButton") + game.Do ("back") + game.Do ("tap MapLevelButtonMap001");
			log += game.Do (TapAt (game.Do ("screen"), "FStarBar \"\" (@)"));
			string allStars = HostRun.Node (game.Do ("screen"), "PageLevelStarSummary");
			Assert.Contains ("'More stars to win'", moreToWin);
			Assert.Contains ("'Play the level again and score higher to earn more stars.'", moreToWin);
			Assert.Contains ("'All the stars!'", allStars);
			Assert.Contains ("'You earned every star in this level.'", allStars);
			Assert.DoesNotContain ("Exception", inGame + log);
		}
	}

	[Fact]
	public void TappingAUnitOnTheMapOpensItsInfoAndTheVillagersUpgradesOpenOnTheirCategory ()
	{
		// Screens: [0] the warrior's info, [1] the villager's info, [2] the upgrades page it
		// opens.
		string output = HostRun.Play ("MainMenu", "tap Campaign", "tap WarriorModel", "screen", "tap UnitInfoOk", "tap VillagerModel", "screen",
		                              "tap UnitInfoUpgrades", "screen");
		List<string> screens = HostRun.Screens (output);
		string warrior = HostRun.Node (screens[0], "PageUnitInfo");
		Assert.Contains ("'Warriors fight off wild beasts.'", warrior);
		// Only the villager page offers upgrades, and they open on the Villagers category alone.
		Assert.DoesNotContain ("UnitInfoUpgrades", warrior);
		Assert.Contains ("'Villagers gather and build.'", HostRun.Node (screens[1], "PageUnitInfo"));
		string upgrades = HostRun.Node (screens[2], "PageUpgrades");
		Assert.Contains ("'Villagers'", upgrades);
		Assert.Contains ("\"UpgradeVillagerHealth1\"", upgrades);
		Assert.DoesNotContain ("\"UpgradeExtraTurns1\"", upgrades);
		Assert.DoesNotContain ("Exception", output);
	}
}
