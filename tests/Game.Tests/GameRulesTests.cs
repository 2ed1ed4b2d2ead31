/*
 * Tests the game's rules end to end, with every test first initialising the app through FApp.Init.
 * Most tests then load a campaign level with a fixed seed and drive the game's own calls. The
 * checks cover the board fill, objectives, triggers, upgrades, item type inheritance, swap
 * matching, perks and saved progress. The helpers build XML elements, step the engine loop, load a
 * seeded level, and flatten the board row by row into type names, with "-" for an empty tile.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

// The game's rules as it plays them: the app is started as the bootstrap does, then a level of the
// campaign is loaded and played through the game's own calls. The game's statics are shared, so these
// run alone.
[CollectionDefinition("GameRules", DisableParallelization = true)]
public class GameRulesCollection { }

[Collection("GameRules")]
public class GameRulesTests
{
	/// <summary>
	/// Parses the text into a fresh XmlDocument and returns its root element; malformed text throws
	/// from LoadXml and fails the test.
	/// </summary>
	static XmlElement Xml(string text)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return doc.DocumentElement;
	}

	/// <summary>
	/// Steps the engine loop n times; zero or a negative n steps nothing.
	/// </summary>
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) EngineLoop.Step();
	}

	/// <summary>
	/// The app is initialised and stepped two frames before the seeds are set, and both the base
	/// seed and the level's random key come from the same seed before the level loads. Three more
	/// frames are then stepped before FApp.World is returned.
	/// </summary>
	static FWorld LoadLevel(string map, int seed)
	{
		FApp.Init();
		Frames(2);
		FWorld.SetBaseRandomSeed(seed);
		FWorld.SetRandomKeyForLevel(seed);
		FApp.HUD.LoadLevel(map);
		Frames(3);
		return FApp.World;
	}

	/// <summary>
	/// Reads the board row by row, so tile (x, y) lands at index y * width + x; on an 8-wide board,
	/// tile (2, 1) is index 10.
	/// </summary>
	static List<string> Board(FWorld world)
	{
		List<string> items = new List<string>();
		for (int y = 0; y < world.TileMap.Size.y; y++)
			for (int x = 0; x < world.TileMap.Size.x; x++)
			{
				FItem item = world.TileMap.GetTile(x, y).GetItem();
				items.Add(item == null ? "-" : item.Type.Name);
			}
		return items;
	}

	[Fact]
	public void BoardFillRollsTheLootTableFromTheLevelSeed()
	{
		// The same seed must give the same board twice, and seed 78 must give a different one.
		List<string> first = Board(LoadLevel("Map001", 77));
		List<string> again = Board(LoadLevel("Map001", 77));
		List<string> other = Board(LoadLevel("Map001", 78));

		Assert.Equal(FApp.World.TileMap.Size.x * FApp.World.TileMap.Size.y, first.Count);
		Assert.Equal(first, again);
		Assert.NotEqual(first, other);

		// every item placed is one the level's start loot table rolls
		HashSet<string> rolled = new HashSet<string>();
		// Rolls the start loot table 200 times with its own FRandom seeded 1 and collects every
		// type name rolled. Since "-" is never rolled, any empty tile on the board would fail the
		// Contains check.
		List<FItemType> roll = new List<FItemType>();
		FRandom random = new FRandom(1);
		for (int i = 0; i < 200; i++) FApp.LootTableManager.GetLootTable(FApp.World.StartLootTable).Evaluate(FApp.World.ControlPlayer, roll, random);
		roll.ForEach(t => rolled.Add(t.Name));
		Assert.All(first, name => Assert.Contains(name, rolled));
	}

	[Fact]
	public void ObjectiveProgressesWithTheCollectedResourceAndWinsWhenComplete()
	{
		FWorld world = LoadLevel("Map001", 5);
		FObjective objective = Assert.Single(world.Objectives);
		Assert.True(objective.Active);
		Assert.Equal(FObjective.Types.Resource, objective.Type);
		int goal = objective.Count;

		// With a goal of 10, 7 is added, so the progress is 0.7 to three decimals and the number
		// string is "3", the goal minus the amount collected.
		world.ControlPlayer.AdjustResourceAmount(objective.Target, goal - 3);
		world.CheckObjectives(false, false);
		Assert.Equal((goal - 3) / (float)goal, objective.Progress, 3);
		Assert.Equal("3", objective.GetNumberProgressString());
		Assert.False(objective.Completed);
		Assert.False(world.QueuedOver);

		// The last 3 reach the goal, so the objective completes and a win is queued as the finish
		// state.
		world.ControlPlayer.AdjustResourceAmount(objective.Target, 3);
		world.CheckObjectives(false, false);
		Assert.True(objective.Completed);
		Assert.Equal(1.0f, objective.Progress);
		Assert.Equal(FWorld.OverStates.Win, world.QueueFinishState);
	}

	[Fact]
	public void TriggersFireOnTheirRoundAndCompleteAtTheirLimit()
	{
		FWorld world = LoadLevel("Map001", 5);
		// Gift grants 3 Turns, and Fours raises the minimum match count to 4 once round 3 is
		// reached.
		FTriggerManager triggers = FTriggerManager.CreateFromXml(Xml(
			"<Triggers><ResourceGrant Name='Gift' Resource='Turns' Amount='3'/>" +
			"<MinimumMatchCount Name='Fours' Count='4' MinimumRound='3'/></Triggers>"));
		// Runs 120 frames so the control player is on turn before the triggers update.
		Frames(120);
		Assert.True(world.ControlPlayer.OnTurn);
		int turns = world.ControlPlayer.GetResourceAmount("Turns");

		// After two updates Turns has risen by only 3, so the grant applies once; Fours has not
		// fired because the round is still below 3.
		triggers.Update(Time.deltaTime);
		triggers.Update(Time.deltaTime);
		Assert.Equal(turns + 3, world.ControlPlayer.GetResourceAmount("Turns"));
		Assert.True(triggers.GetTrigger("Gift").Complete);
		Assert.Equal(3, world.MinimumMatchCount);

		// Setting the round count to 3 meets Fours' MinimumRound, so the next update raises the
		// count and completes it.
		world.NumberRounds = 3;
		triggers.Update(Time.deltaTime);
		Assert.Equal(4, world.MinimumMatchCount);
		Assert.True(triggers.GetTrigger("Fours").Complete);
	}

	[Fact]
	public void BoughtUpgradeRaisesItsItemTypeOnce()
	{
		FApp.Init();
		// The upgrade costs 0, starts unlocked and adds 2 to the Chieftain's MaximumHitpoints.
		FUpgradeManager.LoadXml(Xml(
			"<Upgrades><Upgrade Name='TestToughChieftain' Cost='0' StartsUnlocked='true'>" +
			"<Effect Type='ItemTypeProperty' Op='Add' Property='MaximumHitpoints' ValueInt='2' TargetType='Chieftain'/></Upgrade></Upgrades>"));
		FUpgrade upgrade = FUpgradeManager.GetUpgrade("TestToughChieftain");
		int before = FApp.ItemTypeManager.GetDefaultType("Chieftain").MaximumHitpoints;

		Assert.True(upgrade.Purchase(true));
		FUpgradeManager.ApplyOwnedUpgrades();
		Assert.True(upgrade.IsOwned());
		Assert.Equal(before + 2, FApp.ItemTypeManager.GetDefaultType("Chieftain").MaximumHitpoints);

		// After a reset and a second apply the value is still before + 2, not before + 4, so owned
		// upgrades do not stack across resets.
		FApp.ResetUpgradeableData();
		FUpgradeManager.ApplyOwnedUpgrades();
		Assert.Equal(before + 2, FApp.ItemTypeManager.GetDefaultType("Chieftain").MaximumHitpoints);
	}

	[Fact]
	public void AChildItemTypeKeepsItsParentsMaximumRangeUnlessItSetsItsOwn()
	{
		FApp.Init();
		FItemTypeManager types = new FItemTypeManager();
		// TestLongSling overrides only MinimumRange and must inherit MaximumRange 3 from
		// TestSling.
		Assert.True(types.LoadXml(Xml("<ItemTypes><ItemType Name='TestSling' Visible='false' MinimumRange='1' MaximumRange='3'/>" +
			"<ItemType Name='TestLongSling' Parent='TestSling' MinimumRange='2'/></ItemTypes>")));
		Assert.Equal(3f, types.GetDefaultType("TestLongSling").MaximumRange);
	}

	// Whether the item at (x, y) of a row-by-row board lies in a line of three or more of its type.
	static bool InLineOfThree(List<string> board, int w, int h, int x, int y)
	{
		// Counts the run of the same type through the cell both across and down, including the
		// cell itself; two matching cells to the left give across = 3. "-" counts as a type like
		// any other.
		string type = board[y * w + x];
		int across = 1, down = 1;
		for (int i = x - 1; i >= 0 && board[y * w + i] == type; i--) across++;
		for (int i = x + 1; i < w && board[y * w + i] == type; i++) across++;
		for (int j = y - 1; j >= 0 && board[j * w + x] == type; j--) down++;
		for (int j = y + 1; j < h && board[j * w + x] == type; j++) down++;
		return across >= 3 || down >= 3;
	}

	[Fact]
	public void TheFilledBoardHasNoLineOfThreeAndASwapMatchesExactlyWhereItLinesUpThree()
	{
		FWorld world = LoadLevel("Map001", 11);
		int w = world.TileMap.Size.x, h = world.TileMap.Size.y;
		List<string> board = Board(world);
		float delay;
		Assert.False(world.CheckForMatch(false, 1, out delay));
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				Assert.False(InLineOfThree(board, w, h, x, y));

		// Swaps each cell with its right and lower neighbour in a copy of the board, and
		// HasMatchOnSwap must agree with whether either swapped cell then lies in a line of three.
		int matching = 0;
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				foreach (int[] d in new[] { new[] { 1, 0 }, new[] { 0, 1 } })
				{
					int x2 = x + d[0], y2 = y + d[1];
					if (x2 >= w || y2 >= h) continue;
					List<string> swapped = new List<string>(board);
					swapped[y * w + x] = board[y2 * w + x2];
					swapped[y2 * w + x2] = board[y * w + x];
					bool lines = InLineOfThree(swapped, w, h, x, y) || InLineOfThree(swapped, w, h, x2, y2);
					FItem a = world.TileMap.GetTile(x, y).GetItem(), b = world.TileMap.GetTile(x2, y2).GetItem();
					Assert.Equal(lines, world.HasMatchOnSwap(a, b, new List<FItem>()));
					if (lines) matching++;
				}
		Assert.True(matching > 0);
		// The board must be unchanged, so HasMatchOnSwap moves no items.
		Assert.Equal(board, Board(world));
	}

	[Fact]
	public void APerkPlacesItsItemInPlaceOfAPlainItemNeverOverOnePlacedThatFrame()
	{
		FWorld world = LoadLevel("Map001", 7);
		int w = world.TileMap.Size.x, h = world.TileMap.Size.y;
		// Every tile except (0, 0) gets a Villager spawned this frame, so the Pet perk's Dog can
		// only go to (0, 0).
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				if (x + y > 0) world.SpawnItem(new FPoint2(x, y), "Villager", 0, 0, true);
		FPerkManager.Get("Pet").Start(true);
		Frames(2);
		List<string> board = Board(world);
		Assert.Equal("Dog", board[0]);
		Assert.Equal(w * h - 1, board.FindAll(t => t == "Villager").Count);
	}

	[Fact]
	public void WinningALevelUnlocksTheNextOneAndTheSaveKeepsIt()
	{
		FApp.Init();
		Frames(2);
		// Map001's win effects must unlock Map002.
		FApp.CampaignManager.GetLevel("Map001").ApplyWinEffects();
		Assert.True(FApp.PlayerData.IsLevelUnlocked("Map002"));

		// Saves the data, then a fresh FPlayerData loads it, so the unlock must survive the round
		// trip.
		FApp.PlayerData.RealSave(null, true);
		FPlayerData loaded = new FPlayerData();
		loaded.Load(false);
		Assert.True(loaded.IsLevelUnlocked("Map002"));
	}
}
