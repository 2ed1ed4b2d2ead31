using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

// The meta map's shop, played as a player does: the store, the upgrades, the lives, the consumables. A returning
// player (gold, lives, consumables saved by earlier play) is the save the game itself writes, put in the data folder.
public class StoreJobTests
{
	const string cSaveName = "PlayerData.xml";

	// A data folder holding a saved player: the children given of the game's ComboSave, written as FSaveFile writes them.
	internal static string SavedPlayer (string children)
	{
		string dataDir = HostRun.NewDataDir ();
		Directory.CreateDirectory (dataDir);
		FSaveFile save = new FSaveFile (Path.Combine (dataDir, cSaveName), true, true, false, true, cSaveName, cSaveName);
		save.Save ("<ComboSave Version=\"1\"><LifeRegenTime>" + DateTime.UtcNow.ToString ("o") + "</LifeRegenTime>" + children + "</ComboSave>");
		while (save.SaveInProgess) Thread.Sleep (5);
		return dataDir;
	}

	// What the game saved last in that folder.
	static string Saved (string dataDir)
	{
		FSaveFile save = new FSaveFile (Path.Combine (dataDir, cSaveName), true, true, false, true, cSaveName, cSaveName);
		Assert.True (save.Load ());
		return save.DataAsUTF8String;
	}

	[Fact]
	public void TheStoreListsItsPacksAndAMoneyPackCannotBeBoughtOffline ()
	{
		string dataDir = SavedPlayer ("<Gold>2000</Gold>");
		string output = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "tap StoreButton", "screen", "tap Pouch of Gold", "screen",
		                                "tap StoreItemButton", "screen", "back", "tap Starter Pack", "screen", "tap BackButton", "tap BackButton", "screen");
		List<string> screens = HostRun.Screens (output);
		string store = HostRun.Node (screens[0], "Store");
		Assert.Contains ("'2,000'", store);
		foreach (string pack in new[] { "'Bone Club'", "'Starter Pack'", "'Pouch of Gold'", "'Sack of Gold'", "'Chest of Gold'", "'Perks'" }) Assert.Contains (pack, store);
		Assert.DoesNotContain ("'Wildcards'", store);

		// A money pack: the store's prices never came (offline), so the buy button is off and says why; tapping it does nothing.
		foreach (int i in new[] { 1, 2 }) {
			string pack = HostRun.Node (screens[i], "PurchaseItem");
			Assert.Contains ("'Pouch of Gold'", pack);
			Assert.Contains ("'1,000 gold'", pack);
			Assert.Contains ("'The store cannot be reached.'", pack);
			Assert.Contains ("'No connection'", pack);
		}
		Assert.Contains ("'A bone club and 2,500 gold'", HostRun.Node (screens[3], "PurchaseItem"));

		// Closed: back on the map, nothing granted, nothing spent.
		Assert.DoesNotContain ("FPageStore", screens[4]);
		Assert.Contains ("'2,000'", HostRun.Node (screens[4], "MetamapLifePanel"));
		Assert.Contains ("<Gold>2000</Gold>", Saved (dataDir));
		Assert.Contains ("<NonConsumableIAPs />", Saved (dataDir));
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void AnUpgradeBoughtWithGoldAppliesAndLockedTooDearAndMoneyUpgradesAreRefused ()
	{
		string dataDir = SavedPlayer ("<Gold>700</Gold>");
		string output = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "tap UpgradesButton", "screen",
		                                "tap UpgradeStartPower1", "tap UpgradeBuyButton", "screen",
		                                "tap UpgradeExtraTurns1", "tap UpgradeBuyButton", "screen", "tap Yes", "screen",
		                                "tap CategoryVillagerUpgrades", "tap UpgradeVillagerHealth1", "tap UpgradeBuyButton", "screen", "back",
		                                "tap CategoryChieftainUpgrades", "tap UpgradeListTab1", "tap UpgradeWeapon01", "tap IAPUpgradeBuyButton", "screen",
		                                "tap OK", "screen");
		List<string> screens = HostRun.Screens (output);
		Assert.Contains ("FPageUpgrades2 \"PageUpgrades\"", screens[0]);
		Assert.Contains ("'700'", screens[0]);
		Assert.Contains ("'Chieftain'", screens[0]);
		Assert.Contains ("\"UpgradeExtraTurns1\"", screens[0]);
		Assert.DoesNotContain ("\"UpgradeExtraTurns2\"", screens[0]);

		// Not unlocked yet: refused with the reason.
		Assert.Contains ("'This item is locked.'", HostRun.Node (screens[1], "Popup"));

		// Affordable: asked, bought, paid; the next rank takes its place in the list.
		Assert.Contains ("'Buy Extra Turn for 500 gold?'", screens[2]);
		Assert.Contains ("'200'", screens[3]);
		Assert.Contains ("\"UpgradeExtraTurns2\"", screens[3]);
		Assert.DoesNotContain ("\"UpgradeExtraTurns1\"", screens[3]);

		// The next category; too dear: the game offers gold instead, which cannot be bought offline.
		Assert.Contains ("'Villagers'", screens[4]);
		Assert.Contains ("'You have 200 gold; Tough Villagers costs 800.'", HostRun.Node (screens[4], "PurchaseItem"));
		Assert.Contains ("'No connection'", HostRun.Node (screens[4], "PurchaseItem"));

		// A money upgrade: the purchase goes to the store, which answers unpaid; the game says so and grants nothing.
		Assert.Contains ("'Bone Club'", screens[5]);
		Assert.Contains ("'The purchase did not go through.'", HostRun.Node (screens[5], "WaitDialog"));
		Assert.DoesNotContain ("WaitDialog", screens[6]);
		Assert.Contains ("\"IAPUpgradeBuyButton\"", screens[6]);

		// Saved, and its effect applies: one more turn in every level.
		string saved = Saved (dataDir);
		Assert.Contains ("<Gold>200</Gold>", saved);
		Assert.Contains ("Upgrade=\"ExtraTurns1\"", saved.Substring (saved.IndexOf ("<UpgradesOwnedOrder")));
		Assert.DoesNotContain ("Weapon01", saved.Substring (saved.IndexOf ("<UpgradesOwnedOrder")));
		string level = HostRun.PlayIn (dataDir, "Game Map001", "screen");
		Assert.Contains ("'16'", HostRun.Node (HostRun.Screens (level)[0], "TurnPanel"));
		Assert.DoesNotContain ("Exception", output + level);
	}

	// The perk toggles' images in page order (Fast Start, Resource Boost, Pet, Damage Bonus): ButtonOn or ButtonOff.
	static string Toggles (string screen)
	{
		List<string> images = new List<string> ();
		foreach (Match m in Regex.Matches (screen, "FUIToggleButton \"TogglePerk\"[^\n]*\n[^\n]*\n[^\n]*(ButtonOn|ButtonOff)\\.png")) images.Add (m.Groups[1].Value);
		return string.Join (" ", images);
	}

	[Fact]
	public void ThePerksPageBeforeALevelGivesTheFirstPerkFreeSpendsOneForTheNextAndOffersMoreFromTheStore ()
	{
		string dataDir = SavedPlayer ("<Perks>1</Perks><PerksUnlocked><Entry Perk=\"FastStart\" Unlocked=\"True\" /><Entry Perk=\"Pet\" Unlocked=\"True\" /></PerksUnlocked>");
		string output = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "tap MapLevelButtonMap001", "tap Play", "tap PageObjectivesNextButton", "screen",
		                                "tap Fast Start", "tap Resource Boost", "tap Pet", "screen", "tap PagePerksNextButton", "screen",
		                                "tap ButtonPause", "tap Restart", "tap Yes", "tap PageObjectivesNextButton", "tap Fast Start", "tap Pet", "screen",
		                                "tap BackButton", "screen");
		List<string> screens = HostRun.Screens (output);
		string perks = HostRun.Node (screens[0], "PagePerks");
		foreach (string text in new[] { "'Fast Start'", "'Resource Boost'", "'Pet'", "'Damage Bonus'", "'Your first perk is free.'" }) Assert.Contains (text, perks);
		Assert.Equal ("ButtonOff ButtonOff ButtonOff ButtonOff", Toggles (screens[0]));
		Assert.Equal (2, Regex.Matches (perks, "MetaMapLock.png").Count);

		// The first pick is free, a locked perk stays off, the next pick takes one of the player's perks.
		Assert.Equal ("ButtonOn ButtonOff ButtonOn ButtonOff", Toggles (screens[1]));
		Assert.Contains ("'Each perk lasts one level.", HostRun.Node (screens[1], "ExplainBox"));

		// Played: the villager and the dog are on the board.
		Assert.DoesNotContain ("FPagePerks", screens[2]);
		Assert.Contains (" item Villager at ", screens[2]);
		Assert.Contains (" item Dog at ", screens[2]);

		// Restarted with no perks left: a second pick offers the perks pack, which cannot be bought offline.
		string pack = HostRun.Node (screens[3], "PurchaseItem");
		Assert.Contains ("'5 perks'", pack);
		Assert.Contains ("'The store cannot be reached.'", pack);
		Assert.DoesNotContain ("FPagePurchaseItem", screens[4]);
		Assert.Equal ("ButtonOn ButtonOff ButtonOff ButtonOff", Toggles (screens[4]));
		Assert.Contains ("<Perks>0</Perks>", Saved (dataDir));
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void TheLivesPanelOpensGetLivesWhenShortAndNeitherRefillNorFriendsGiveLivesHere ()
	{
		string full = HostRun.Play ("MainMenu", "tap Campaign", "tap RefillLives", "screen");
		Assert.DoesNotContain ("FPageGetLives", HostRun.Screens (full)[0]);

		string dataDir = SavedPlayer ("<Gold>2000</Gold><Lives>2</Lives>");
		string output = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "screen", "tap RefillLives", "screen", "tap Refill", "screen", "back",
		                                "tap Ask friends", "screen", "tap OKButton", "screen");
		List<string> screens = HostRun.Screens (output);
		Assert.Contains ("'2'", HostRun.Node (screens[0], "RefillLives"));
		Assert.Contains ("'Next life in ", HostRun.Node (screens[0], "MetamapLifePanel"));

		string getLives = HostRun.Node (screens[1], "GetLives");
		foreach (string text in new[] { "'Lives: 2'", "'Tell me when lives are full'", "'Refill'", "'Ask friends'", "'OK'" }) Assert.Contains (text, getLives);

		// The refill is a store pack: offline it cannot be bought.
		Assert.Contains ("'Refill Lives'", HostRun.Node (screens[2], "PurchaseItem"));
		Assert.Contains ("'The store cannot be reached.'", HostRun.Node (screens[2], "PurchaseItem"));

		// Asking friends needs a Facebook session, which cannot be opened here: still signed out, still two lives.
		Assert.Contains ("'Lives: 2'", HostRun.Node (screens[3], "GetLives"));
		Assert.DoesNotContain ("FPageGetLives", screens[4]);
		Assert.Contains ("'2'", HostRun.Node (screens[4], "RefillLives"));
		Assert.Contains ("'2,000'", HostRun.Node (screens[4], "MetamapLifePanel"));
		Assert.Contains ("<Lives>2</Lives>", Saved (dataDir));
		Assert.DoesNotContain ("Exception", full + output);
	}

	[Fact]
	public void ConsumablesOwnedShowTheirCountInTheLevel ()
	{
		string dataDir = SavedPlayer ("<Consumables><Entry Consumable=\"Wildcard\" Amount=\"2\" /></Consumables>");
		string output = HostRun.PlayIn (dataDir, "Game Map001", "screen", "tap ConsumableActivator", "screen");
		List<string> screens = HostRun.Screens (output);
		Assert.Contains ("'2'", HostRun.Node (screens[0], "ConsumableActivator"));
		Assert.Contains ("'2'", HostRun.Node (screens[1], "ConsumableButton0"));
		Assert.Contains ("''", HostRun.Node (screens[1], "ConsumableButton1"));
		Assert.DoesNotContain ("Exception", output);
	}
}

// The rules the shop rests on, through the game's own calls after the start FApp.Init does: paying with gold and
// an upgrade's availability. The game's statics are shared, so these run with the other game rules, alone.
[Collection("GameRules")]
public class StoreRulesTests
{
	static void SetGold (int gold)
	{
		FApp.PlayerData.SpendGold (FApp.PlayerData.Gold);
		FApp.PlayerData.EarnGold (gold);
	}

	[Fact]
	public void GoldBuysAConsumableOrAGoldPackAndTooLittleIsRefusedWithNothingTaken ()
	{
		FApp.Init ();
		FConsumableProto wildcard = FApp.ConsumableManager.GetConsumableProto ("Wildcard");
		int owned = FApp.PlayerData.GetConsumableAmount ("Wildcard");
		SetGold (wildcard.BuyCost + 100);
		Assert.True (wildcard.Purchase ());
		Assert.Equal (100, FApp.PlayerData.Gold);
		Assert.Equal (owned + wildcard.BuyAmount, FApp.PlayerData.GetConsumableAmount ("Wildcard"));
		Assert.False (wildcard.CanAfford ());
		Assert.False (wildcard.Purchase ());
		Assert.Equal (100, FApp.PlayerData.Gold);
		Assert.Equal (owned + wildcard.BuyAmount, FApp.PlayerData.GetConsumableAmount ("Wildcard"));

		// A pack priced in gold pays and applies at once; a money pack goes to the store, which answers unpaid.
		FIAPPack lives = FIAPManager.GetPack ("lives");
		FApp.PlayerData.Lives = 1;
		SetGold ((int)lives.Cost);
		Assert.True (lives.Buy ());
		Assert.Equal (0, FApp.PlayerData.Gold);
		Assert.Equal (FApp.PlayerData.MaximumLives, FApp.PlayerData.Lives);
		FApp.PlayerData.Lives = 1;
		Assert.False (lives.Buy ());
		Assert.Equal (1, FApp.PlayerData.Lives);
		Assert.False (FIAPManager.GetPack ("gold1").Buy ());
		Assert.Equal (0, FApp.PlayerData.Gold);
	}

	[Fact]
	public void AnUpgradeIsForSaleOnceUnlockedAndItsPrerequisiteOwnedAndSellsOnlyToWhoCanPay ()
	{
		FApp.Init ();
		XmlDocument doc = new XmlDocument ();
		doc.LoadXml ("<Upgrades><Upgrade Name='StoreRuleRank1' Cost='300'/><Upgrade Name='StoreRuleRank2' Cost='600' Prereq='StoreRuleRank1'/></Upgrades>");
		FUpgradeManager.LoadXml (doc.DocumentElement);
		FUpgrade rank1 = FUpgradeManager.GetUpgrade ("StoreRuleRank1");
		FUpgrade rank2 = FUpgradeManager.GetUpgrade ("StoreRuleRank2");
		SetGold (1000);

		Assert.True (rank1.IsLocked ());
		Assert.False (rank1.AvailableForPurchase ());
		Assert.False (rank1.Purchase ());
		rank1.Unlock ();
		rank2.Unlock ();
		Assert.True (rank1.AvailableForPurchase ());
		Assert.False (rank2.AvailableForPurchase ());

		SetGold (299);
		Assert.False (rank1.CanAfford ());
		Assert.False (rank1.Purchase ());
		Assert.Equal (299, FApp.PlayerData.Gold);
		Assert.False (rank1.IsOwned ());

		SetGold (300);
		Assert.True (rank1.Purchase ());
		Assert.Equal (0, FApp.PlayerData.Gold);
		Assert.True (rank1.IsOwned ());
		Assert.False (rank1.AvailableForPurchase ());
		Assert.True (rank2.AvailableForPurchase ());
		Assert.False (rank2.CanAfford ());
	}
}
