/*
 * Plays levels in the Host in two ways: HostRun.Play for fixed command lists whose outcome does
 * not depend on the board, and HostSession where each move is chosen from the last screen. Board
 * parses the screen's item lines into a grid, FindSwap tries each pair of neighbours on a copy of
 * it and keeps a swap that lines up three, and PlayUntil loops over screens, answering pages and
 * dialogs or else making one swap. PlayUntilSettled repeats PlayUntil until the board has settled
 * in the wanted state. Saves from StoreJobTests.SavedPlayer give a test its gold, levels, units or
 * consumables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Playing the match-3 game as a player does, through the Host: the map, a level's start, swaps, winning,
// losing, the pause page, an age-up, the in-game consumables and the lives. The board is random, so the
// moves are chosen from what `screen` shows, one at a time (HostSession).
public class PlayJobTests
{
	/// <summary>
	/// The food types, passed as the wanted types when a test needs food.
	/// </summary>
	static readonly string[] sFood = { "Berries", "Meat" };
	/// <summary>
	/// Only these types are ever swapped by FindSwap; a Hut, Wolf, Villager or building on the
	/// board is left where it is.
	/// </summary>
	static readonly string[] sMatchable = { "Berries", "Meat", "Log", "Rock", "Nugget" };

	#region Reading the screen

	/// <summary>
	/// Takes the first "(x, y)" in the text, which for a HostRun.Node result is the node's own
	/// line; with no match the command reads "tap" with two empty numbers.
	/// </summary>
	static string TapAt (string node)
	{
		Match m = Regex.Match (node, "\\((-?\\d+), (-?\\d+)\\)");
		return "tap " + m.Groups[1].Value + " " + m.Groups[2].Value;
	}

	// The first number a label shows under the named node.
	static int Number (string screen, string name)
	{
		// Node returns an empty string for a missing node, so a missing node or one with no number
		// label makes int.Parse throw; signs are not matched, only digits.
		return int.Parse (Regex.Match (HostRun.Node (screen, name), "'(\\d+)'").Groups[1].Value);
	}

	// Asserts the screen shows the text; a failure prints the UI stage (the board is random: what was there matters).
	static void Shows (string text, string screen)
	{
		// IndexOf is -1 when there is no UI stage, and Math.Max turns that into 0, printing the
		// whole screen.
		Assert.True (screen.Contains (text), "no " + text + " on\n" + screen.Substring (Math.Max (0, screen.IndexOf ("FStage \"UI\""))));
	}

	static Dictionary<(int, int), (string type, int x, int y)> Board (string screen)
	{
		Dictionary<(int, int), (string, int, int)> board = new Dictionary<(int, int), (string, int, int)> ();
		// A line "item Meat at 2,3 (10, -40)" gives board[(2, 3)] = ("Meat", 10, -40): the key is
		// the cell, the value the type and the stage position a tap or drag uses; a later line for
		// the same cell overwrites an earlier one.
		foreach (Match m in Regex.Matches (screen, "item (\\S+) at (\\d+),(\\d+) \\((-?\\d+), (-?\\d+)\\)"))
			board[(int.Parse (m.Groups[2].Value), int.Parse (m.Groups[3].Value))] =
				(m.Groups[1].Value, int.Parse (m.Groups[4].Value), int.Parse (m.Groups[5].Value));
		return board;
	}

	#endregion

	#region Choosing a move

	/// <summary>
	/// The length of the line of p's type through p along (dx, dy), counting p and both directions
	/// until a different type or an empty cell; for Logs at (0,0), (1,0) and (2,0), p = (1,0) with
	/// dx = 1 gives 1 + 1 + 1 = 3.
	/// </summary>
	static int Run (Dictionary<(int, int), (string type, int x, int y)> board, (int x, int y) p, int dx, int dy)
	{
		string type = board[p].type;
		int n = 1;
		foreach (int sign in new[] { 1, -1 })
			for (int i = 1; board.TryGetValue ((p.x + sign * dx * i, p.y + sign * dy * i), out var o) && o.type == type; i++) n++;
		return n;
	}

	// A swap of two neighbours that lines up three or more, as the drag command for it, and the types it matches:
	// the first found scanning from the top row or from the bottom one; one that matches a wanted type, none to avoid.
	static (string drag, string[] matched) FindSwap (string screen, string[] want, string[] avoid, bool fromTop)
	{
		var board = Board (screen);
		// fromTop takes the highest row number first, otherwise the lowest, then columns left to
		// right; only the neighbours at +1 column and +1 row are tried, so each pair is looked at
		// once.
		foreach (var p in board.Keys.OrderBy (k => fromTop ? -k.Item2 : k.Item2).ThenBy (k => k.Item1)) {
			foreach (var q in new[] { (p.Item1 + 1, p.Item2), (p.Item1, p.Item2 + 1) }) {
				if (!board.ContainsKey (q) || !sMatchable.Contains (board[p].type) || !sMatchable.Contains (board[q].type)) continue;
				// A copy, so the board stays as shown for the next pair tried.
				var swapped = new Dictionary<(int, int), (string type, int x, int y)> (board);
				swapped[p] = board[q];
				swapped[q] = board[p];
				// Only the two moved cells are checked for a run of three across or down; matches
				// that would follow from falling items are not simulated.
				string[] matched = new[] { p, q }.Where (t => Run (swapped, t, 1, 0) >= 3 || Run (swapped, t, 0, 1) >= 3)
					.Select (t => swapped[t].type).Distinct ().ToArray ();
				// A null want or avoid filters nothing; otherwise at least one matched type must
				// be wanted and none avoided.
				if (matched.Length == 0 || (want != null && !matched.Intersect (want).Any ()) || (avoid != null && matched.Intersect (avoid).Any ())) continue;
				// A drag from p's stage position to q's.
				return ("drag " + board[p].x + " " + board[p].y + " " + board[q].x + " " + board[q].y, matched);
			}
		}
		// Nothing fits: callers fall back to another search or to waiting.
		return (null, null);
	}

	// Moves until the screen shows what is waited for, and returns that screen. On the way it answers the
	// shuffle dialog, popups and the level's intro (picking an unlocked perk); a player out to lose or to reach an age retries a level won by chance (and one lost, if out of turns is not waited for).
	static string PlayUntil (HostSession game, Func<string, bool> done, string[] want, string[] avoid, bool fromTop, bool retryWins = false)
	{
		// Each round handles one page or makes one move; after 120 rounds the last screen is
		// returned without done, and the caller's assert on it fails.
		for (int move = 0; move < 120; move++) {
			string screen = game.Do ("screen");
			if (done (screen)) return screen;
			// Dialogs and popups over the board are answered before any page under them.
			if (screen.Contains ("FPageOkDialog")) {
				game.Do ("tap OK");
			} else if (screen.Contains ("FUIPopup \"Popup\"")) {
				game.Do ("tap Popup");
			} else if (screen.Contains ("FPagePerks")) {
				game.Do ("frames 60");
				// Taps the first TogglePerk node that is a toggle button and has no FSprite
				// anywhere under it.
				game.Do (TapAt (HostRun.Nodes (screen, "TogglePerk").First (n => n.Contains ("FUIToggleButton") && !n.Contains ("FSprite"))));
				game.Do ("tap PagePerksNextButton");
			} else if (screen.Contains ("FPageObjectives")) {
				game.Do (screen.Contains ("\"PageObjectivesOkButton\"") ? "tap PageObjectivesOkButton" : "tap PageObjectivesNextButton");
			} else if (screen.Contains ("FPageAgeUp2")) {
				game.Do ("tap PageAgeUpCloseButton");
			} else if (retryWins && screen.Contains ("FPageGameOutOfTurns")) {
				game.Do ("frames 60");
				game.Do ("tap Finish");
			} else if (retryWins && Regex.IsMatch (screen, "'Level (Complete!|Failed)'")) {
				game.Do ("frames 60");
				// Retry starts the level over, so a level won by chance is played again.
				game.Do ("tap Retry");
			} else {
				// A swap of the wanted kind, then any swap, and with none at all 60 frames of
				// waiting; the 60 frames after let the move play out before the next screen.
				game.Do (FindSwap (screen, want, avoid, fromTop).drag ?? FindSwap (screen, null, null, fromTop).drag ?? "frames 60");
				game.Do ("frames 60");
			}
		}
		return game.Do ("screen");
	}

	#endregion

	[Fact]
	public void TheCampaignMapShowsTheCurrentLevelAndLevelOneStarts ()
	{
		List<string> screens = HostRun.Screens (HostRun.Play ("MainMenu", "tap Campaign", "screen", "tap MapLevelButtonMap001", "screen",
		                                              "tap Play", "screen", "tap Play!", "screen"));
		Match button = Regex.Match (screens[0], "FMapLevelGridButton \"MapLevelButtonMap001\" \\((-?\\d+), (-?\\d+)\\)");
		Assert.Contains ("FPageMetaMap \"MetaMap\"", screens[0]);
		// Level one's button lies within these stage bounds on the map as opened.
		Assert.InRange (int.Parse (button.Groups[1].Value), -384, 384);
		Assert.InRange (int.Parse (button.Groups[2].Value), -512, 512);
		Assert.Contains ("'Level 1: Berry Bushes'", screens[1]);
		Assert.Contains ("FPageObjectives \"PageObjectives\"", screens[2]);
		Assert.Contains ("FPageGame \"PageGame\"", screens[3]);
		Assert.DoesNotContain ("FPageObjectives", screens[3]);
		// A full board parses to 36 items.
		Assert.Equal (36, Board (screens[3]).Count);
	}

	[Fact]
	public void TheGameStartModeOpensTheNamedMap ()
	{
		string screen = HostRun.Screens (HostRun.Play ("Game Map002", "screen"))[0];
		Assert.Contains ("FPageGame \"PageGame\"", screen);
		// Level two starts with 12 turns and the Hut in cell (0, 0).
		Assert.Equal (12, Number (screen, "TurnPanel"));
		Assert.Equal ("Hut", Board (screen)[(0, 0)].type);
	}

	[Fact]
	public void ASwapThatLinesUpThreeClearsThemAndCounts ()
	{
		using (HostSession game = new HostSession ("Game Map001")) {
			string before = game.Do ("screen");
			// A food swap first, so the objective can be checked below; otherwise any swap.
			var swap = FindSwap (before, sFood, null, true);
			if (swap.drag == null) swap = FindSwap (before, null, null, true);
			string output = game.Do (swap.drag) + game.Do ("frames 180");
			string after = game.Do ("screen");

			Assert.DoesNotContain ("Exception", output);
			Assert.NotEqual (Number (before, "TurnPanel"), Number (after, "TurnPanel"));
			Assert.True (Number (after, "ScorePanel") > 0);
			// The three items matched are counted in one of the four holders.
			Assert.True (new[] { "FoodHolder", "WoodHolder", "StoneHolder", "GoldHolder" }.Sum (n => Number (after, n)) >= 3);
			Assert.Equal (36, Board (after).Count);
			// The objective is checked only when the swap matched food.
			if (swap.matched.Intersect (sFood).Any ()) Assert.True (Number (after, "ObjectiveIcon0Text") <= 12);
		}
	}

	[Fact]
	public void WinningLevelOneUnlocksLevelTwoAndSavesIt ()
	{
		string data;
		using (HostSession game = new HostSession ("MainMenu")) {
			foreach (string tap in new[] { "tap Campaign", "tap MapLevelButtonMap001", "tap Play", "tap Play!" }) game.Do (tap);
			// Scans from the bottom and stops on either end page; Shows then requires it to be a
			// win.
			string end = PlayUntil (game, s => s.Contains ("FPageGameOver") || s.Contains ("FPageGameOutOfTurns"), sFood, null, false);
			Shows ("'Level Complete!'", end);

			game.Do ("frames 60");
			Assert.DoesNotContain ("Exception", game.Do ("tap Continue"));
			string map = game.Do ("screen");
			Assert.Contains ("FPageMetaMap", map);
			Assert.Contains ("'2'", HostRun.Node (map, "MapLevelButtonMap002"));
			Assert.DoesNotContain ("'3'", HostRun.Node (map, "MapLevelButtonMap003"));
			Assert.InRange (Number (map, "MetaMapStarCountText"), 1, 3);
			// The folder is kept so a second process can start on this save after Dispose has quit
			// the first.
			data = game.DataDir;
		}
		using (HostSession again = new HostSession ("MetaMap", data)) {
			string map = again.Do ("screen");
			Assert.Contains ("'2'", HostRun.Node (map, "MapLevelButtonMap002"));
			Assert.Contains ("'Level 2: The Woods'", again.Do ("tap MapLevelButtonMap002") + again.Do ("screen"));
		}
	}

	[Fact]
	public void RunningOutOfTurnsOffersMoreForGoldThenEndsOnTheLosePage ()
	{
		using (HostSession game = new HostSession ("Game Map002", StoreJobTests.SavedPlayer ("<Gold>400</Gold>"))) {
			// Logs and Rocks are avoided and wins by chance are retried, so play goes on until the
			// turns run out.
			string end = PlayUntil (game, s => s.Contains ("FPageGameOutOfTurns"), null, new[] { "Log", "Rock" }, true, true);
			Shows ("'Out of turns'", end);
			Assert.Equal (0, Number (end, "TurnPanel"));

			// 400 gold buys five more turns, and the board takes a move again.
			game.Do ("frames 60");
			game.Do ("tap Continue");
			string more = game.Do ("screen");
			Assert.DoesNotContain ("FPageGameOutOfTurns", more);
			// 400 gold buys five turns.
			Assert.Equal (5, Number (more, "TurnPanel"));
			game.Do (FindSwap (more, null, null, true).drag);
			// Waits up to ten times 60 frames for the move to count.
			for (int i = 0; i < 10 && Number (game.Do ("screen"), "TurnPanel") == 5; i++) game.Do ("frames 60");
			Assert.Equal (4, Number (game.Do ("screen"), "TurnPanel"));

			// Out again with no gold left: Continue takes nothing and the page stays.
			PlayUntil (game, s => s.Contains ("FPageGameOutOfTurns"), null, new[] { "Log", "Rock" }, true, true);
			game.Do ("frames 60");
			game.Do ("tap Continue");
			Shows ("FPageGameOutOfTurns", game.Do ("screen"));
			game.Do ("tap Finish");
			// Finish gives up the level: the lose page.
			Shows ("'Level Failed'", game.Do ("screen"));
			Assert.DoesNotContain ("Exception", game.Do ("tap Continue"));
			Shows ("FPageMetaMap", game.Do ("screen"));
		}
	}

	[Fact]
	public void PauseResumesAndQuittingAfterAMoveCostsTheLifeTheLevelTook ()
	{
		using (HostSession game = new HostSession ("MainMenu")) {
			game.Do ("tap Campaign");
			// A fresh save starts with 5 lives.
			Assert.Contains ("'5'", HostRun.Node (game.Do ("screen"), "RefillLives"));
			foreach (string tap in new[] { "tap MapLevelButtonMap001", "tap Play", "tap Play!" }) game.Do (tap);
			game.Do (FindSwap (game.Do ("screen"), null, null, true).drag);
			// the move counts once its round is over (the turn counter goes down); quitting before that refunds the life
			for (int i = 0; i < 10 && Number (game.Do ("screen"), "TurnPanel") == 15; i++) game.Do ("frames 60");

			game.Do ("tap ButtonPause");
			string paused = game.Do ("screen");
			Assert.Contains ("FPagePause \"Pause\"", paused);
			// The pause page names the level as number and name.
			Assert.Contains ("'1. Berry Bushes'", paused);
			game.Do ("tap Resume");
			string resumed = game.Do ("screen");
			Assert.DoesNotContain ("FPagePause", resumed);
			Assert.Contains ("FPageGame \"PageGame\"", resumed);

			game.Do ("tap ButtonPause");
			game.Do ("tap MainMenu");
			Assert.Contains ("'Quit level?'", game.Do ("screen"));
			Assert.DoesNotContain ("Exception", game.Do ("tap Yes"));
			string map = game.Do ("screen");
			Assert.Contains ("FPageMetaMap", map);
			Assert.DoesNotContain ("FPageGame", map);
			// The move had counted, so quitting keeps the life spent: 5 - 1 = 4.
			Assert.Contains ("'4'", HostRun.Node (map, "RefillLives"));
			// The pattern allows the refill timer to have run up to a minute while the test
			// played.
			Assert.Matches ("'Next life in (30:00|29:[0-5][0-9])'", HostRun.Node (map, "MetamapLifePanel"));
		}
	}

	[Fact]
	public void LevelThreeStartsWithAPerkPickAndAgesUpToOfferTheUnitsOfTheNewAge ()
	{
		using (HostSession game = new HostSession ("Game Map003")) {
			// Restarts the level from the pause page and goes past the objectives to the perk
			// page.
			foreach (string tap in new[] { "tap ButtonPause", "tap Restart", "tap Yes", "tap PageObjectivesNextButton" }) game.Do (tap);
			string perks = game.Do ("screen");
			Assert.Contains ("'Your first perk is free.'", perks);
			game.Do ("tap PagePerksNextButton");
			// Next without a perk stays on the page with this message.
			Assert.Contains ("'Pick a perk first.'", game.Do ("screen"));
			game.Do ("tap Resource Boost");
			game.Do ("tap Resource Boost");
			game.Do ("tap PagePerksNextButton");
			Assert.DoesNotContain ("FPagePerks", game.Do ("screen"));

			// Nuggets are avoided, play is from the bottom and wins are retried; Shows then
			// requires the age-up page, not the out of turns one.
			string ageUp = PlayUntil (game, s => s.Contains ("FPageAgeUp2") || s.Contains ("FPageGameOutOfTurns"), null, new[] { "Nugget" }, false, true);
			Shows ("'New Age!'", ageUp);
			Assert.Contains ("\"AgeUpEntryWarrior\"", ageUp);

			game.Do ("tap AgeUpEntryVillager");
			Assert.Contains ("'Already in your tribe.'", game.Do ("screen"));
			game.Do ("tap AgeUpEntryWarrior");
			Assert.Contains ("'Unlocked by level 3.'", game.Do ("screen"));
			game.Do ("tap PageAgeUpCloseButton");
			string screen = game.Do ("screen");
			Assert.DoesNotContain ("FPageAgeUp2", screen);
			// The board takes a move again once the page is closed.
			Assert.NotNull (FindSwap (screen, null, null, true).drag);
		}
	}

	[Fact]
	public void TheConsumablesPanelOffersAPackThatTooLittleGoldDoesNotBuy ()
	{
		List<string> screens = HostRun.Screens (HostRun.Play ("Game Map001", "tap ConsumableActivator", "screen", "tap ConsumableButton0",
		                                              "tap StoreItemButton", "screen", "tap BackButton", "screen"));
		// The panel holds at least three consumable buttons.
		Assert.Contains ("\"ConsumableButton2\"", HostRun.Node (screens[0], "DialogConsumables"));
		Assert.Contains ("FPagePurchaseItem \"PurchaseItem\"", screens[1]);
		Assert.Contains ("'Wildcards'", screens[1]);
		Assert.Contains ("'Buy Wildcards for 500 gold?'", screens[1]);
		Assert.DoesNotContain ("PurchaseItemSpinnerCollider", screens[1]);
		Assert.Contains ("''", HostRun.Node (screens[1], "ConsumableButton0"));
		Assert.DoesNotContain ("FPagePurchaseItem", screens[2]);
		// Still 15 turns: opening the panel and the purchase page spent none.
		Assert.Equal (15, Number (screens[2], "TurnPanel"));
	}

	#region The units, the consumables, the powers and the Hut (a returning player's save)

	/// <summary>
	/// A tap at the item's stage position.
	/// </summary>
	static string Tap ((string type, int x, int y) item)
	{
		return "tap " + item.x + " " + item.y;
	}

	/// <summary>
	/// Wraps the entries for StoreJobTests.SavedPlayer.
	/// </summary>
	static string Consumables (string entries)
	{
		return "<Consumables>" + entries + "</Consumables>";
	}

	// Uses the consumable of that button (the panel's order: Wildcard, CollectAll, Power, Heal, Meteor); returns what it printed.
	static string Use (HostSession game, int button)
	{
		// Opens the panel, picks the button and uses it; for a consumable with a target the caller
		// then taps that target.
		return game.Do ("tap ConsumableActivator") + game.Do ("tap ConsumableButton" + button) + game.Do ("tap Use") + game.Do ("frames 120");
	}

	// The board waits for the player's move: no page, dialog or popup over it, the level not over.
	static bool Ready (string screen)
	{
		// The lookahead lets the line "FPageGame \"PageGame\"" pass while any other page fails,
		// for example "FPageGameOver" or "FPagePause".
		return screen.Contains ("FPageGame \"PageGame\"") && !Regex.IsMatch (screen, "FPage(?!Game \"PageGame\")|FUIPopup");
	}

	// Plays until the board has settled (the last move's matches over) waiting for a move, with what is asked for.
	static string PlayUntilSettled (HostSession game, Func<string, bool> done, string[] want, string[] avoid, bool retryWins = false)
	{
		string screen = null;
		// At most three tries; the loop stops once the screen read after 120 more frames is still
		// ready and still done, and otherwise returns the last screen as it is.
		for (int i = 0; i < 3 && (screen == null || !Ready (screen) || !done (screen)); i++) {
			PlayUntil (game, s => Ready (s) && done (s), want, avoid, true, retryWins);
			game.Do ("frames 120");
			screen = game.Do ("screen");
		}
		return screen;
	}

	static int Owned (string screen)
	{
		// The first number under the activator, read as the consumables owned.
		return Number (screen, "ConsumableActivator");
	}

	[Fact]
	public void LevelOnesUnitPanelTrainsAVillagerWithItsFoodOntoTheTileItIsDraggedTo ()
	{
		using (HostSession game = new HostSession ("MainMenu")) {
			foreach (string tap in new[] { "tap Campaign", "tap MapLevelButtonMap001", "tap Play", "tap Play!" }) game.Do (tap);
			// 15 food wins the level (its fireworks start before its page): a win by chance is played again
			string screen = PlayUntilSettled (game, s => Number (s, "FoodHolder") is >= 10 and < 15, sFood, null, true);
			string entry = HostRun.Node (HostRun.Node (screen, "UIUnitPanel"), "PanelEntryVillager");
			Assert.Contains ("UnitVillager.png", entry);
			// The first Log, Rock or Nugget in the dictionary's order, not in board order.
			var tile = Board (screen).First (t => new[] { "Log", "Rock", "Nugget" }.Contains (t.Value.type));

			// Substring(4) drops "tap " and leaves the entry's "x y" as the drag's start.
			string output = game.Do ("drag " + TapAt (entry).Substring (4) + " " + tile.Value.x + " " + tile.Value.y) + game.Do ("frames 120");
			string after = game.Do ("screen");
			Assert.Equal ("Villager", Board (after)[tile.Key].type);
			Assert.Equal (Number (screen, "FoodHolder") - 10, Number (after, "FoodHolder"));
			Assert.DoesNotContain ("Exception", output);
		}
	}

	[Fact]
	public void AWarriorPickedAtLevelThreesAgeUpShowsInTheUnitPanel ()
	{
		// A save with level three, the second episode and the Warrior unlocked.
		string data = StoreJobTests.SavedPlayer ("<CurrentLevel>2</CurrentLevel><LevelsUnlocked><Entry Level=\"Map003\" Unlocked=\"true\" /></LevelsUnlocked>" +
		                                         "<EpisodesUnlocked><Episode Name=\"Episode2\" Unlocked=\"true\" /></EpisodesUnlocked>" +
		                                         "<UnitsUnlocked><Entry Unit=\"Warrior\" Unlocked=\"true\" /></UnitsUnlocked>");
		using (HostSession game = new HostSession ("MainMenu", data)) {
			foreach (string tap in new[] { "tap Campaign", "tap MapLevelButtonMap003", "tap Play" }) game.Do (tap);
			Shows ("'New Age!'", PlayUntil (game, s => s.Contains ("FPageAgeUp2") || s.Contains ("FPageGameOutOfTurns"), null, new[] { "Nugget" }, false, true));
			game.Do ("tap AgeUpEntryWarrior");
			// The select button confirms the unit picked.
			game.Do ("tap AgeUpPanelSelectedItemSelectButton");
			string screen = game.Do ("screen");
			Assert.DoesNotContain ("FPageAgeUp2", screen);
			Assert.Contains ("UnitWarrior.png", HostRun.Node (screen, "PanelEntryWarrior"));
		}
	}

	[Fact]
	public void AWildcardPlacedOnAnItemMakesAMatchAndCollectAllCollectsEveryItemOfAKind ()
	{
		string data = StoreJobTests.SavedPlayer (Consumables ("<Entry Consumable=\"Wildcard\" Amount=\"1\" /><Entry Consumable=\"CollectAll\" Amount=\"1\" />"));
		using (HostSession game = new HostSession ("Game Map001", data)) {
			var board = Board (game.Do ("screen"));
			// a wildcard beside two of a kind lines up three
			var spot = board.Keys.First (p => new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }.Any (d => board.TryGetValue ((p.Item1 + d.Item1, p.Item2 + d.Item2), out var a)
				&& board.TryGetValue ((p.Item1 + 2 * d.Item1, p.Item2 + 2 * d.Item2), out var b) && a.type == b.type && sMatchable.Contains (a.type)));
			// Button 0 is the Wildcard, tapped onto the spot found above.
			string output = Use (game, 0) + game.Do (Tap (board[spot])) + game.Do ("frames 180");
			string matched = game.Do ("screen");
			Assert.True (Number (matched, "ScorePanel") > 0);
			// One left: the CollectAll.
			Assert.Equal (1, Owned (matched));

			board = Board (matched);
			// The first matchable item in the dictionary's order sets the kind collected.
			var kind = board.Values.First (v => sMatchable.Contains (v.type));
			string holder = new Dictionary<string, string> { { "Berries", "FoodHolder" }, { "Meat", "FoodHolder" }, { "Log", "WoodHolder" },
			                                                 { "Rock", "StoneHolder" }, { "Nugget", "GoldHolder" } }[kind.type];
			output += Use (game, 1) + game.Do (Tap (kind)) + game.Do ("frames 240");
			string collected = game.Do ("screen");
			// The holder grew by at least the number of items of that kind on the board before.
			Assert.True (Number (collected, holder) - Number (matched, holder) >= board.Values.Count (v => v.type == kind.type));
			Assert.Equal (0, Owned (collected));
			Assert.DoesNotContain ("Exception", output);
		}
	}

	[Fact]
	public void ThePowerConsumableFillsThePowerAndTheChieftainsPowerThenGathersTheNuggets ()
	{
		// Level three with one Power consumable.
		using (HostSession game = new HostSession ("Game Map003", StoreJobTests.SavedPlayer (Consumables ("<Entry Consumable=\"Power\" Amount=\"1\" />")))) {
			var board = Board (game.Do ("screen"));
			// Counted before the power is used, for the gold check below.
			int nuggets = board.Values.Count (v => v.type == "Nugget");
			string output = Use (game, 2);
			// Three crystals: the power panel is full.
			Assert.Equal (3, Regex.Matches (HostRun.Node (game.Do ("screen"), "PowerPanel"), "Crystal\\.png").Count);

			// Taps the item in cell (3, 0) and waits 240 frames.
			output += game.Do (Tap (board[(3, 0)])) + game.Do ("frames 240");
			string after = game.Do ("screen");
			Assert.InRange (Regex.Matches (HostRun.Node (after, "PowerPanel"), "Crystal\\.png").Count, 0, 2);	// spent: a match of four it sets off may give some back
			// At least one nugget's worth of gold, and at least as many as there were nuggets.
			Assert.InRange (Number (after, "GoldHolder"), Math.Max (1, nuggets), 99);
			Assert.DoesNotContain ("Exception", output);
		}
	}

	[Fact]
	public void HealMendsAUnitTheWolfBitAndAMeteorStrikesTheWolf ()
	{
		string data = StoreJobTests.SavedPlayer ("<CurrentLevel>2</CurrentLevel><LevelsUnlocked><Entry Level=\"Map003\" Unlocked=\"true\" /></LevelsUnlocked>" +
		                                         "<EpisodesUnlocked><Episode Name=\"Episode2\" Unlocked=\"true\" /></EpisodesUnlocked>" +
		                                         Consumables ("<Entry Consumable=\"Heal\" Amount=\"2\" /><Entry Consumable=\"Meteor\" Amount=\"1\" />"));
		using (HostSession game = new HostSession ("MainMenu", data)) {
			foreach (string tap in new[] { "tap Campaign", "tap MapLevelButtonMap003", "tap Play" }) game.Do (tap);
			// At least 10 food to train the villager, with Nuggets avoided.
			string screen = PlayUntilSettled (game, s => Number (s, "FoodHolder") >= 10, sFood, new[] { "Nugget" }, true);
			var board = Board (screen);
			// On level three the wolf stands in cell (6, 0).
			Assert.Equal ("Wolf", board[(6, 0)].type);
			// a villager trained beside the wolf is bitten in the beasts' turn after the next move
			var beside = new[] { (5, 0), (5, 1), (6, 1) }.First (p => sMatchable.Contains (board[p].type));
			string output = game.Do ("drag " + TapAt (HostRun.Node (screen, "PanelEntryVillager")).Substring (4) + " " + board[beside].x + " " + board[beside].y) + game.Do ("frames 120");
			screen = game.Do ("screen");
			Assert.Equal ("Villager", Board (screen)[beside].type);
			// One move so that the beasts' turn follows; a Nugget-free swap first, else any.
			output += game.Do (FindSwap (screen, null, new[] { "Nugget" }, true).drag ?? FindSwap (screen, null, null, true).drag);
			// A done that always holds: waits only for a settled, ready board.
			PlayUntilSettled (game, s => true, null, null);

			output += Use (game, 3);
			// 3 - 1 = 2 owned after the first Heal.
			Assert.Equal (2, Owned (game.Do ("screen")));
			output += Use (game, 3) + game.Do ("tap ConsumableActivator");
			// The second Heal is not spent: still 2.
			Assert.Equal (2, Owned (game.Do ("screen")));

			output += Use (game, 4) + game.Do ("frames 120");
			string after = game.Do ("screen");
			// The Meteor is spent: 2 - 1 = 1 owned.
			Assert.Equal (1, Owned (after));
			Assert.DoesNotContain ("item Wolf", after);
			Assert.DoesNotContain ("Exception", output);
		}
	}

	[Fact]
	public void TappingLevelTwosHutOpensTheBuildingPickerAndPickingOneBuildsIt ()
	{
		// A save with level two unlocked.
		string data = StoreJobTests.SavedPlayer ("<LevelsUnlocked><Entry Level=\"Map002\" Unlocked=\"true\" /></LevelsUnlocked>");
		using (HostSession game = new HostSession ("MainMenu", data)) {
			foreach (string tap in new[] { "tap Campaign", "tap MapLevelButtonMap002", "tap Play" }) game.Do (tap);
			// the Granary costs 5 wood, the Lumber Camp 5 stone
			string screen = PlayUntilSettled (game, s => Number (s, "WoodHolder") >= 5 || Number (s, "StoneHolder") >= 5, new[] { "Log", "Rock" }, null);
			// Cell (0, 0) holds the Hut on level two.
			string output = game.Do (Tap (Board (screen)[(0, 0)]));
			string picker = game.Do ("screen");
			Assert.Contains ("'Build'", picker);
			foreach (string choice in new[] { "Granary", "LumberCamp", "Quarry" }) Assert.Contains ("\"AgeUpEntry" + choice + "\"", picker);

			// The building the gathered resources pay for, wood first.
			var (building, holder) = Number (screen, "WoodHolder") >= 5 ? ("Granary", "WoodHolder") : ("LumberCamp", "StoneHolder");
			output += game.Do ("tap AgeUpEntry" + building) + game.Do ("tap AgeUpPanelSelectedItemSelectButton") + game.Do ("frames 60");
			string after = game.Do ("screen");
			Assert.DoesNotContain ("FPageAgeUp2", after);
			Assert.Equal (building, Board (after)[(0, 0)].type);
			// The building took its cost of 5 from that holder.
			Assert.Equal (Number (screen, holder) - 5, Number (after, holder));
			Assert.DoesNotContain ("Exception", output);
		}
	}

	#endregion
}
