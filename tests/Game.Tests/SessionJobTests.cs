using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// A session's edges as a player meets them, through the Host: entering the map from the main menu starts the
// starter-pack offer; closing the app (the Host's quit pauses it first, as a phone does) keeps what the game saves then.
public class SessionJobTests
{
	/// <summary>
	/// Reads the text of the element with this name. It is parsed invariant and adjusted to UTC, so
	/// the comparisons with DateTime.UtcNow hold on any culture and time zone.
	/// </summary>
	static DateTime SavedTime (string saved, string name)
	{
		return DateTime.Parse (Regex.Match (saved, "<" + name + ">([^<]*)<").Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
	}

	[Fact]
	public void EnteringTheMapFromTheMenuAtLevelSixteenStartsTheStarterPackOffer ()
	{
		// A save at level 16. The offer must begin when the map is entered from the menu.
		string dataDir = StoreJobTests.SavedPlayer ("<CurrentLevel>16</CurrentLevel>");
		string output = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign");
		string saved = StoreJobTests.Saved (dataDir);
		Assert.Contains ("<SpecialOfferName>StarterPack</SpecialOfferName>", saved);
		// Offered for two days from now, first shown at once (the page itself needs the store's price, which never comes here).
		Assert.InRange (SavedTime (saved, "SpecialOfferTimeRemaining") - DateTime.UtcNow, TimeSpan.FromHours (47), TimeSpan.FromHours (48));
		Assert.True (SavedTime (saved, "StarterPackNextViewTime") <= DateTime.UtcNow);
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void QuitPausesFirstSoTheUpgradeChoicesAndTheNotifyToggleAreKept ()
	{
		// Two lives, so RefillLives opens GetLives, where NotifyButton is. Weapon01 is already
		// owned, so it can be equipped.
		string dataDir = StoreJobTests.SavedPlayer ("<Lives>2</Lives><UpgradesOwnedOrder><Entry Upgrade=\"Weapon01\" Order=\"1\" /></UpgradesOwnedOrder>");
		string first = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "tap UpgradesButton", "tap CategoryFemaleButton", "tap UpgradeListTab1",
		                               "tap UpgradeWeapon01", "tap Equip", "tap UpgradesCancelButton", "tap RefillLives", "tap NotifyButton");

		// Restarted: still female (no male head among the new items), the club equipped (no Equip button), the toggle on.
		string second = HostRun.PlayIn (dataDir, "MainMenu", "tap Campaign", "tap UpgradesButton", "tap UpgradeListTab1", "tap UpgradeWeapon01",
		                                "screen", "tap UpgradesCancelButton", "tap RefillLives", "screen");
		// screens[0] is the upgrade list after tapping Weapon01, and screens[1] is the lives page.
		List<string> screens = HostRun.Screens (second);
		Assert.Contains ("'Bone Club'", screens[0]);
		Assert.DoesNotContain ("'Equip'", screens[0]);
		Assert.DoesNotContain ("\"UpgradeHeadMale02\"", screens[0]);
		Assert.Contains ("ButtonOn.png", HostRun.Node (screens[1], "NotifyButton"));
		Assert.DoesNotContain ("Exception", first + second);
	}

	[Fact]
	public void AnOldSavesBoostersBecomePerksOnceAcrossRestarts ()
	{
		// Boosters were consumables before they became perks: a save from then turns them into perks when loaded.
		string dataDir = StoreJobTests.SavedPlayer ("<Perks>1</Perks><Consumables><Entry Consumable=\"FoodBoost\" Amount=\"2\" /></Consumables>");
		// Two runs on one folder: 1 perk plus 2 boosters gives 3. Running the conversion again
		// would give more.
		string output = HostRun.PlayIn (dataDir, "MainMenu") + HostRun.PlayIn (dataDir, "MainMenu");
		Assert.Contains ("<Perks>3</Perks>", StoreJobTests.Saved (dataDir));
		Assert.DoesNotContain ("Exception", output);
	}
}

// The rule the offer rests on: the starter pack holds the three items its page shows, and buying it grants all three.
[Collection("GameRules")]
public class SessionRulesTests
{
	[Fact]
	public void TheStarterPackGrantsItsThreeItems ()
	{
		FApp.Init ();
		UnityEngine.EngineLoop.Step ();
		// Gold and perks are read before Apply, so the balances left by other tests in the
		// collection don't matter.
		int gold = FApp.PlayerData.Gold;
		int perks = FApp.PlayerData.Perks;
		FIAPPack pack = FIAPManager.GetPack ("StarterPack");
		Assert.Equal (new[] { "Weapon01", "gold2", "perks1" }, pack.SpecialOfferItems);
		Assert.True (pack.Apply (false));
		Assert.Equal (gold + 2500, FApp.PlayerData.Gold);
		Assert.Equal (perks + 5, FApp.PlayerData.Perks);
		Assert.True (FUpgradeManager.GetUpgrade ("Weapon01").IsOwned ());
		Assert.True (FApp.PlayerData.HasPurchasedNonConsumableIAP ("StarterPack"));
	}
}
