/*
 * Describes one purchasable pack read from an XML element and carries out its purchase. LoadXml
 * fills the fields from attributes and localized strings, with defaults for missing values. Buy
 * either starts a store request for real-money packs or pays from the player's in-game balance and
 * then calls Apply. Apply grants the content by category and then by item, records single-purchase
 * ownership, logs analytics for new real-money purchases and saves the player data. Special-offer
 * and promo packs apply other packs by name through FIAPManager, so those packs must be loaded
 * too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

[Serializable]
public class FIAPPack
{
	public enum Categories
	{
		None,
		All,
		Item,
		Resource,
		PlayerCiv,
		Consumable,
		UnitCustomization,
		SpecialOffer,
	};

	public enum Items
	{
		None,
		Gold,
		MaxLives,
		Lives,
		Turns,
		Episode,
		PlayerCivStartingPower1,
	    PlayerCivStartingPower2,
	    PlayerCivStartingPower3,
	    PlayerCivMaximumPower4,
	    PlayerCivMaximumPower5,
	    PlayerCivMaximumPower6,
	    PlayerCivTurnStyle1,
	    PlayerCivTurnStyle2,
	    PlayerCivTurnStyle3,
		PlayerCivMaxLives6,
		PlayerCivMaxLives7,
		PlayerCivMaxLives8,
		PlayerCivGoldDoubler,
		ConsumableHeal,
		ConsumablePower,
		ConsumableMeteor,
		ConsumableWildcard,
		ConsumableCollectAll,
		BoosterFood,
		BoosterWood,
		BoosterRock,
		BoosterTurn,
		TalnoriaPromo,
		SpecialOffer,
		Perks,
	};

	protected int mID;
	protected string mName;

	protected string mCustomization;
	protected string mVisibleName;
	protected string mPurchaseDetailName;
	protected string mDetails;
	protected string mIcon;
	protected string mBackground;

	protected FPlayerData.Currency mCurrency;
	protected float mCost;

	protected Items mItem;
	protected int mItemCount;
	protected Categories mCategory;

	protected string mSortKey;

	protected Color mBackgroundColor;

	/// <summary>
	/// Null unless the element has SpecialOfferItem1; otherwise holds one to five pack names.
	/// </summary>
	protected List<string> mSpecialOfferItems;

	/// <summary>
	/// Name of the pack that Apply grants for free when a pack with the TalnoriaPromo item is
	/// applied.
	/// </summary>
	public static string TalnoriaPromoItemName = "Weapon01";
	
	public int ID { get { return mID; } set { mID = value; } }
	
	public string Name { get { return mName; } set { mName = value; } }

	public string Customization { get { return mCustomization; } set { mCustomization = value; } }
	public string VisibleName { get { return mVisibleName; } set { mVisibleName = value; } }
	public string PurchaseDetailName { get { return mPurchaseDetailName; } set { mPurchaseDetailName = value; } }
	/// <summary>
	/// One-based label from the load-order ID, e.g. ID 0 gives "Chapter 1".
	/// </summary>
	public string ChapterName { get { return ("Chapter " + (mID + 1)); } }
	public string Details { get { return mDetails; } set { mDetails = value; } }
	public string Icon { get { return mIcon; } set { mIcon = value; } }
	public string Background { get { return mBackground; } set { mBackground = value; } }

	public FPlayerData.Currency Currency { get { return mCurrency; } set { mCurrency = value; } }
	public float Cost { get { return mCost; } set { mCost = value; } }

	public Items Item { get { return mItem; } set { mItem = value; } }
	public int ItemCount { get { return mItemCount; } set { mItemCount = value; } }
	public Categories Category { get { return mCategory; } set { mCategory = value; } }

	public string SortKey { get { return mSortKey; } set { mSortKey = value; } }

	public string StoreID { get; set; }
	public string ExternalCostString { get; set; }
	public bool ExternalCostLoaded { get; set; }

	public bool ShowInventory { get; set; }

	public bool SinglePurchase { get; set; }

	public Color BackgroundColor { get { return mBackgroundColor; } set { mBackgroundColor = value; } }

	public bool ShowInStore { get; set; }

	public string Prereq { get; set; }

	public string ISOCurrencyCode { get; set; }

	public List<string> SpecialOfferItems { get { return mSpecialOfferItems; } }

	public bool LoadXml(XmlElement root)
	{
		// GetAttribute returns an empty string when the attribute is absent, so a missing Name
		// rejects the pack; mID was set by the manager beforehand for this log.
		mName = root.GetAttribute("Name");
		if (String.IsNullOrEmpty(mName))
		{
			Debug.LogError("Invalid Name specified for IAPPackID=" + mID);
			return false;
		}

		mCustomization = root.GetAttrib("Customization", String.Empty);

		// Display texts come from localization keys built from the name, e.g. Name Gold100 looks
		// up "IAP.Gold100.VisibleName".
		mVisibleName = FLoc.GetString("IAP." + mName + ".VisibleName");
		mPurchaseDetailName = FLoc.GetString("IAP." + Name + ".PurchaseDetailName");
		mDetails = FLoc.GetString("IAP." + mName + ".Details");

		mIcon = root.GetAttribute("Icon");
		if (String.IsNullOrEmpty(mIcon))
		{
			mIcon = "PurchaseGold02.png";
		}

		mBackground = root.GetAttribute("Background");

		mSortKey = root.GetAttribute("SortKey");
		if (String.IsNullOrEmpty(mSortKey))
		{
			// Cost is parsed further down, so on a new pack mCost is still 0 here and the fallback
			// sort key is "0".
			mSortKey = mCost.ToString();
		}

		ShowInStore = root.GetAttrib("ShowInStore", false);
		// Only the presence of these attributes counts, so ShowInventory="false" still sets the
		// flag to true.
		ShowInventory = root.HasAttribute("ShowInventory") ? true : false;
		SinglePurchase = root.HasAttribute("SinglePurchase") ? true : false;

		string catString = root.GetAttribute("Category");
		if (!String.IsNullOrEmpty(catString))
		{
			// Enum.IsDefined with a string is case-sensitive, so the attribute must match a member
			// name exactly; an unknown name logs and falls back to None, while a missing attribute
			// leaves the field unchanged.
			if (Enum.IsDefined(typeof(Categories), catString))
			{
				mCategory = (Categories)Enum.Parse(typeof(Categories), catString);
			}
			else
			{
			    Debug.LogError("Invalid category specified for IAP Pack '" + mName + "'.");
				mCategory = Categories.None;
			}
		}

		string curString = root.GetAttribute("Currency");
		if (!String.IsNullOrEmpty(curString))
		{
			if (Enum.IsDefined(typeof(FPlayerData.Currency), curString))
			{
				mCurrency = (FPlayerData.Currency)Enum.Parse(typeof(FPlayerData.Currency), curString);
			}
			else
			{
				Debug.LogError("Invalid currency specified for IAP Pack '" + mName + "'.");
				mCurrency = FPlayerData.Currency.Gold;
			}
		}

		// A missing or unparseable Cost becomes 1.0; float.TryParse uses the current culture's
		// number format.
		if (!float.TryParse(root.GetAttribute("Cost"), out mCost))
		{
			mCost = 1.0f;
		}

		// Starts white and overrides only channels with a parseable attribute, e.g. only
		// BGColorR="0.5" gives (0.5, 1, 1, 1).
		mBackgroundColor = Color.white;

		float parsedValue;

		if (float.TryParse(root.GetAttribute("BGColorR"), out parsedValue))
		{
			mBackgroundColor.r = parsedValue;
		}
		if (float.TryParse(root.GetAttribute("BGColorG"), out parsedValue))
		{
			mBackgroundColor.g = parsedValue;
		}
		if (float.TryParse(root.GetAttribute("BGColorB"), out parsedValue))
		{
			mBackgroundColor.b = parsedValue;
		}

		string itemString = root.GetAttribute("Item");
		if (!String.IsNullOrEmpty(itemString))
		{
			if (Enum.IsDefined(typeof(Items), itemString))
			{
				mItem = (Items)Enum.Parse(typeof(Items), itemString);
			}
			else
			{
				Debug.LogError("Invalid item specified for IAP Pack '" + mName + "'.");
				mItem = Items.None;
			}
		}

		// A missing or unparseable ItemCount becomes 1, which is the amount Apply grants.
		if (!int.TryParse(root.GetAttribute("ItemCount"), out mItemCount))
		{
			mItemCount = 1;
		}

		// PlayID takes precedence; the StoreID attribute is read only when PlayID is absent or
		// empty.
		StoreID = root.GetAttribute("PlayID");
		if (String.IsNullOrEmpty(StoreID))
		{
			StoreID = root.GetAttribute("StoreID");
		}

		Prereq = root.GetAttribute("Prereq");

		// Placeholder until a store price arrives; IsReady reports false for Money packs until
		// ExternalCostLoaded is set.
		ExternalCostString = "Loading...";
		ExternalCostLoaded = false;

		// set up a special offer in case we find a special attribute in the XML.
		string specialOfferItem = root.GetAttrib("SpecialOfferItem1", String.Empty);
		// Items 2 to 5 are read only when item 1 is present, and empty slots are skipped, e.g.
		// items 1 and 3 give a two-entry list.
		if (!String.IsNullOrEmpty(specialOfferItem))
		{
			mSpecialOfferItems = new List<string>();
			mSpecialOfferItems.Add(specialOfferItem);

			// now try for the other 4 possible special offers. this is hardcoded. 
			// yes, that is lame.
			specialOfferItem = root.GetAttrib("SpecialOfferItem2", String.Empty);
			if (!String.IsNullOrEmpty(specialOfferItem))
			{
				mSpecialOfferItems.Add(specialOfferItem);
			}

			specialOfferItem = root.GetAttrib("SpecialOfferItem3", String.Empty);
			if (!String.IsNullOrEmpty(specialOfferItem))
			{
				mSpecialOfferItems.Add(specialOfferItem);
			}

			specialOfferItem = root.GetAttrib("SpecialOfferItem4", String.Empty);
			if (!String.IsNullOrEmpty(specialOfferItem))
			{
				mSpecialOfferItems.Add(specialOfferItem);
			}

			specialOfferItem = root.GetAttrib("SpecialOfferItem5", String.Empty);
			if (!String.IsNullOrEmpty(specialOfferItem))
			{
				mSpecialOfferItems.Add(specialOfferItem);
			}
		}

		return true;
	}

	/// <summary>
	/// mSpecialOfferItems is null for packs without SpecialOfferItem1, so Count throws for them.
	/// Returns true only when the price is loaded and every listed pack exists and none of them is
	/// recorded as bought.
	/// </summary>
	public bool ValidateSpecialOffer()
	{
		// we shouldnt even get this call unless there is a special offer. we check this elsewhere.
		int specialItemCount = mSpecialOfferItems.Count;
		if (specialItemCount <= 0)
		{
			return false;
		}

		// we cant validate if we havent loaded the cost. we check this elsewhere
		if (ExternalCostLoaded == false)
		{
			return false;
		}

		// For special offers to be offered to player, they must
		// NOT own any of the special offer items
		for (int i = 0; i < specialItemCount; i++)
		{
			FIAPPack specialPurchasePack = FIAPManager.GetPack(mSpecialOfferItems[i]);
			if (specialPurchasePack == null)
			{
				// bad xml...
				return false;
			}
		
			if (FApp.PlayerData.HasPurchasedNonConsumableIAP(specialPurchasePack.Name))
			{
				// player has already bought this non-repeatable item
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// In-game currency packs are ready at once; Money packs wait for a store price or
	/// FakeExternalPrices.
	/// </summary>
	public bool IsReady()
	{
		if (mCurrency != FPlayerData.Currency.Money)
		{
			return true;
		}

		return ExternalCostLoaded;
	}

	/// <summary>
	/// Money packs always need the store; other currencies ask the player data whether the balance
	/// covers Cost.
	/// </summary>
	public bool CanBuyWithoutIAP()
	{
		if (mCurrency == FPlayerData.Currency.Money)
		{
			return false;
		}

		return FApp.PlayerData.CanPayCost(Currency, Cost);
	}

	/// <summary>
	/// For Money packs this returns false even when the request is sent, since the outcome arrives
	/// later through the store events that FIAPManager handles. Otherwise PayCost must succeed
	/// before Apply(false) grants the pack; Apply's result is not passed on, so true means paid.
	/// </summary>
	public bool Buy()
	{
		if (Currency == FPlayerData.Currency.Money)
		{
			if (FStorekit.Available == false || String.IsNullOrEmpty(StoreID))
			{
				return false;
			}

			FStorekit.Purchase(StoreID);
			return false;
		}
		else if (FApp.PlayerData.PayCost(Currency, Cost, true) == false)
		{
			// This was not enough to buy for gold, perks.
			return false;
		}

		Apply(false);

		return true;
	}

	/// <summary>
	/// Only real-money packs flag the player as a buyer; the pack named Weapon01 is left out when
	/// the player's record already holds the promo purchase.
	/// </summary>
	public void CheckForBuyer()
	{
		if (Currency != FPlayerData.Currency.Money)
        {
            return;
        }

        if (Name == "Weapon01" && FApp.PlayerData.HasPurchasedNonConsumableIAP("TalnoriaPromo"))
		{
			// we dont want to claim this as a buyer purchase in this case.
			return;
		}
        FApp.PlayerData.IsBuyer = true;
	}

	/// <summary>
	/// Raises a player civ stat to ItemCount but never lowers it, so reapplying on load or buying a
	/// lower tier changes nothing: MaximumPower 5 with a pack of ItemCount 4 stays 5. Items outside
	/// these groups return false, which makes Apply fail for such a PlayerCiv pack.
	/// </summary>
	public bool ApplyPlayerCivIAP()
	{
		switch (Item)
		{
			case Items.PlayerCivStartingPower1:
			case Items.PlayerCivStartingPower2:
			case Items.PlayerCivStartingPower3:
			{
				// Starting power can be bought multiple times.  Max of whatever you have, or 
				// what it's set to now.
				FApp.PlayerCiv.StartGameWithAPower = Math.Max(FApp.PlayerCiv.StartGameWithAPower, ItemCount);
				break;
			}
			
			case Items.PlayerCivMaximumPower4:
			case Items.PlayerCivMaximumPower5:
			case Items.PlayerCivMaximumPower6:
			{	
				FApp.PlayerCiv.MaximumPower = Math.Max(FApp.PlayerCiv.MaximumPower, ItemCount);
				break;
			}
			
			case Items.PlayerCivTurnStyle1:
			case Items.PlayerCivTurnStyle2:
			case Items.PlayerCivTurnStyle3:
			{
				FApp.PlayerCiv.NumberOfExtraTurns = Math.Max(FApp.PlayerCiv.NumberOfExtraTurns, ItemCount);
				break;
			}
			
			case Items.PlayerCivGoldDoubler:
			{
				FApp.PlayerCiv.GoldMultiplier = Math.Max(FApp.PlayerCiv.GoldMultiplier, ItemCount);

				break;
			}
				

			default:
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// repurchase true skips the analytics events and freebie true skips the buyer flag; packs
	/// applied by other packs pass repurchase true.
	/// </summary>
	public bool Apply(bool repurchase, bool freebie = false)
	{
		// Arriving here, after a purchase was successfully made, we can now modify the player data and save
		if (FApp.PlayerData == null)
		{
			return false;
		}

		// first off flag theplayer as a buyer
		if (freebie == false)
		{
			CheckForBuyer();
		}

		// An owned single-purchase pack returns true without granting again, so a repeated
		// callback cannot double its content; the buyer flag above is still set.
		if (SinglePurchase && FApp.PlayerData.HasPurchasedNonConsumableIAP(Name))
		{
			// Already purchased
			return true;
		}

		if (Category == Categories.PlayerCiv)
		{
			if (ApplyPlayerCivIAP() == false)
			{
				return false;
			}
		}
		else if (Category == Categories.Consumable)
		{
			// Consumable packs find their prototype by the pack's own Name, and ItemCount is
			// passed on as the amount.
			FConsumableProto cp = FApp.ConsumableManager.GetConsumableProto(Name);
			if (cp == null || !cp.PurchaseAsIAP(ItemCount))
			{
				return false;
			}
		}
		else if (Category == Categories.UnitCustomization)
		{
			FUpgrade upg = FUpgradeManager.GetUpgrade(Customization);

			if ((upg == null) || (!upg.PurchaseCustomizationAsIAP()))
			{
				return false;
			}
		}
		else
		{
			switch (Item)
			{
				case Items.Gold:
				{
					FApp.PlayerData.EarnGold(ItemCount);
					break;
				}
				case Items.Perks:
				{
					FApp.PlayerData.EarnPerks(ItemCount);
					break;
				}
				case Items.Lives:
				{
					// Lives and Turns ignore ItemCount and do a refill instead.
					FApp.PlayerData.TempRefillLives(false);
					break;
				}

				case Items.Turns:
				{
					FApp.PlayerData.TempRefillTurns(false);
					break;
				}

				case Items.MaxLives:
				{
					// Max can be bought multiple times, but only if it's an upgrade.
					if (ItemCount > FApp.PlayerData.MaximumLives)
					{
						FApp.PlayerData.MaximumLives = ItemCount;
					}
					break;
				}

				case Items.Episode:
				{
					FApp.PlayerData.UnlockEpisodeWithIAP(Name);
					break;
				}

				case Items.TalnoriaPromo:
				{
					FIAPPack tarPitPack = FIAPManager.GetPack(TalnoriaPromoItemName);
					if (tarPitPack != null)
					{
						// Applied with repurchase and freebie both true, so the granted pack
						// neither logs a purchase nor flags a buyer.
						tarPitPack.Apply(true, true);
					}

					break;
				}

				case Items.SpecialOffer:
				{
					// This has special offer items listed in the XML and we have to buy all of them.

					foreach (string itemName in mSpecialOfferItems)
					{
						FIAPPack specialPurchasePack = FIAPManager.GetPack(itemName);
						if (specialPurchasePack != null)
						{
							specialPurchasePack.Apply(true);
						}
					}

					break;
				}

				default:
				{
					return false;
				}
			}

		}

		// Recorded only after the grant, so every early false return above leaves the pack unowned
		// and buyable again.
		if (SinglePurchase)
		{
			FApp.PlayerData.PurchaseNonConsumableIAP(Name);
		}

		// Analytics are logged only for first-time real-money purchases.
		if (repurchase == false && Currency == FPlayerData.Currency.Money)
		{
			float gameTimeMinutes = 0.0f;

			FFlurry.LogEvent("IAP_" + Name, new string[] {
				"LifetimeGameTimeMinutes",FBucketer.Bucket("TotalGameTimeMinutes", gameTimeMinutes)
			});
			
			FGoogleAnalytics.TrackEvent("IAP", Name, String.Empty, Mathf.RoundToInt(gameTimeMinutes));

			Dictionary<string, object> info = new Dictionary<string, object>();
			info["item_sku"] = StoreID;
			info["item_name"] = Name;
			info["total_price"] = Cost;
			// Falls back to "unknown" when no ISO currency code has been set on the pack.
			info["currency_iso"] = (String.IsNullOrEmpty(ISOCurrencyCode) == true ? "unknown" : ISOCurrencyCode);

			FMixpanel.LogEvent("purchase", info);
		}

		// Saved on every successful grant, including repurchases and in-game currency packs.
		FApp.PlayerData.Save();

		return true;
	}

	public void CancelPurchase()
	{
		// Nothing needs to be unwound on the server if we quit.
	}
}
