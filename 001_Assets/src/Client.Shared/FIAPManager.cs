/*
 * Loads the purchasable packs from the Data/IAPPacks resource and routes purchases and restores
 * through the store wrapper. Init subscribes four store event handlers and then loads, so a second
 * Init would run every handler twice. BuyPack and RestorePurchases open a wait dialog and park the
 * caller's callbacks in static fields; the matching store event later updates or closes that
 * dialog and runs the parked callback. Only one pending purchase and one pending restore are
 * tracked, because each new call overwrites the stored dialog and callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class FIAPManager
{
	protected static Dictionary<string, FIAPPack> mPacks;
	/// <summary>
	/// Created once and never cleared, unlike mPacks, which LoadXml replaces on every call.
	/// </summary>
	protected static Dictionary<string, FIAPPack> mStoreIDMap = new Dictionary<string, FIAPPack>();

	/// <summary>
	/// Advanced only for packs that load, so IDs run 0, 1, 2 in load order with no gaps for
	/// rejected elements.
	/// </summary>
	protected static int mNextID;

	protected static System.Action mPendingPurchaseCompleteAction;
	protected static System.Action mPendingPurchaseCanceledAction;

	protected static System.Action mPendingRestorePurchasesCompleteAction;
	protected static System.Action mPendingRestorePurchasesCanceledAction;


	/// <summary>
	/// Cleared by every store event handler that finds it, so a later event never touches a dialog
	/// that has already been finished.
	/// </summary>
	protected static FPageOkDialog mWaitDialog;

	public static Dictionary<string, FIAPPack> Packs
	{
		get { return mPacks; }
	}

	public static Dictionary<string, FIAPPack> StoreIDMap
	{
		get { return mStoreIDMap; }
	}

	public static bool Init()
	{
		FStorekit.PurchaseCompleteEvent += PurchaseComplete;
		FStorekit.PurchaseCanceledEvent += PurchaseCanceled;

		FStorekit.RestorePurchasesSucceededEvent += RestorePurchasesSucceeded;
		FStorekit.RestorePurchasesFailedEvent += RestorePurchasesFailed;

		return LoadXml("Data/IAPPacks");
	}

	public static bool LoadXml(string filename)
	{
		XmlDocument xml = new XmlDocument();

		try
		{
			// Resources.Load returns null when no asset has that path; reading rawText.text then
			// throws, and the catch logs the error and returns false.
			TextAsset rawText = (TextAsset)Resources.Load(filename, typeof(TextAsset));

			xml.LoadXml(rawText.text);

			XmlElement root = xml.DocumentElement;
			if (root == null)
			{
				Debug.LogError("Failed to parse IAP Packs file.");
			}
			else
			{
				return LoadXml(root);
			}
		}
		catch (Exception exception)
		{
			Debug.LogError("Failed during load of IAP Packs file: " + exception);
		}

		return false;
	}

	public static bool LoadXml(XmlElement root)
	{
		// A new map on each call, so a reload drops every previously loaded pack by name.
		mPacks = new Dictionary<string, FIAPPack>();

		mNextID = 0;
		bool rc = true;

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			FIAPPack pack = new FIAPPack();
			if (pack == null)
			{
				continue;
			}

			// Set before pack.LoadXml so that its error log for a missing Name can report this ID.
			pack.ID = mNextID;
	
			bool pass = pack.LoadXml(node as XmlElement);
			if (pass)
			{
				// A duplicate is logged first, and Add then throws for the repeated key, which
				// ends the loop; through the string overload that exception is caught and the load
				// reports false.
				if (mPacks.ContainsKey(pack.Name))
				{
					Debug.LogError("Duplicate IAPPack name: " + pack.Name);
				}
				mPacks.Add(pack.Name, pack);

				// attempt to add it to the lookup.
				if (!String.IsNullOrEmpty(pack.StoreID))
				{
					mStoreIDMap.Add(pack.StoreID, pack);
				}

				mNextID++;
			}
			else
			{
				Debug.LogError("Error loading IAPPack name '" + pack.Name + "'.");
				rc = false;
			}
		}

		// apply any non-consumable purchases
		ApplyNonConsumablePurchases();

		return rc;
	}

	public static FIAPPack GetPack(string name)
	{
		FIAPPack pack = null;

		// mPacks is null until LoadXml has run, and TryGetValue throws on a null name.
		if (mPacks.TryGetValue(name, out pack))
		{
			return pack;
		}
		
		return null;
	}

	/// <summary>
	/// Linear scan; IDs follow load order, so ID 0 is the first pack that loaded successfully.
	/// </summary>
	public static FIAPPack GetPack(int id)
	{
		foreach (KeyValuePair<string, FIAPPack> kvp in mPacks)
		{
			if (kvp.Value.ID == id)
			{
				return kvp.Value;
			}
		}

		return null;
	}

	public static FIAPPack GetPackByStoreID(string storeID)
	{
		FIAPPack pack = null;

		if (mStoreIDMap.TryGetValue(storeID, out pack))
		{
			return pack;
		}

		return null;
	}

	/// <summary>
	/// The store ID is not used: whichever product completed, the single pending dialog is closed
	/// and the pending complete callback runs.
	/// </summary>
	protected static void PurchaseComplete(string storeID)
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}

		if (mPendingPurchaseCompleteAction != null)
		{
			mPendingPurchaseCompleteAction();
		}
	}

	/// <summary>
	/// Instead of closing, the dialog turns into a failure message with an OK button and the
	/// spinner stops; the reference is then dropped so the user dismisses it.
	/// </summary>
	protected static void PurchaseCanceled(string storeID)
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.SetButton0Visible(true);
			mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
			mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
			mWaitDialog.SetBodyText(FLoc.GetString("PurchaseFailed"));
			mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;
		}

		if (mPendingPurchaseCanceledAction != null)
		{
			mPendingPurchaseCanceledAction();
		}
	}

	/// <summary>
	/// Reapplies single-purchase packs that the player data records as owned: PlayerCiv packs push
	/// their upgrades back onto the player civ, and every owned pack may flag the player as a
	/// buyer. LoadXml calls it last so these effects hold after each load.
	/// </summary>
	public static void ApplyNonConsumablePurchases()
	{
		foreach (KeyValuePair<string, FIAPPack> kvp in mPacks)
		{
			FIAPPack pack = kvp.Value;

			if (!pack.SinglePurchase)
			{
				continue;
			}

			if (FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
			{
				if (kvp.Value.Category == FIAPPack.Categories.PlayerCiv)
				{
					kvp.Value.ApplyPlayerCivIAP();
				}
				kvp.Value.CheckForBuyer();
			}
		}
	}

	/// <summary>
	/// For Money packs the result is always false, because FIAPPack.Buy only sends the store
	/// request; success arrives later through PurchaseComplete. For other currencies the outcome is
	/// known at once and exactly one of the two callbacks runs before this returns.
	/// </summary>
	public static bool BuyPack(string name, System.Action completeAction = null, System.Action canceledAction = null)
	{
		FIAPPack pack = GetPack(name);

		if (pack == null)
		{
			// No IAP.
			return false;
		}

		// show the wait dialog if this is a money purchase, because there is an app store communication.
		if (pack.Currency == FPlayerData.Currency.Money)
		{
			// Opened before pack.Buy so the dialog is already on screen if the store answers
			// quickly.
			mWaitDialog = FApp.HUD.OpenWaitDialog(
				FLoc.GetString("WaitForPurchaseTitle"),
				FLoc.GetString("WaitForPurchase")
				); 

			mPendingPurchaseCompleteAction = completeAction;
			mPendingPurchaseCanceledAction = canceledAction;
		}

		bool buySucceeded = pack.Buy();

		// a pack paid in gold is done here: no app store answers later.
		if (pack.Currency != FPlayerData.Currency.Money)
		{
			System.Action doneAction = buySucceeded ? completeAction : canceledAction;
			if (doneAction != null)
			{
				doneAction();
			}
		}

		return buySucceeded;
	}

	/// <summary>
	/// Fills each pack's display price from its XML Cost, e.g. Cost 4.99 gives "$4.99", and marks
	/// it loaded so IsReady passes for Money packs without a store price query.
	/// </summary>
	public static void FakeExternalPrices()
	{
		foreach (KeyValuePair<string, FIAPPack> kvp in mPacks)
		{
			kvp.Value.ExternalCostString = ("$" + kvp.Value.Cost);
			kvp.Value.ExternalCostLoaded = true;
		}
	}

	public static string GetStoreIDForPack(string packName)
	{
		FIAPPack pack = GetPack(packName);
		if (pack == null)
		{
			return null;
		}

		return pack.StoreID;
	}

	/// <summary>
	/// Opens the wait dialog and parks both callbacks before asking the store, so
	/// RestorePurchasesSucceeded or RestorePurchasesFailed finds them when the answer arrives.
	/// </summary>
	public static void RestorePurchases(System.Action completeAction = null, System.Action canceledAction = null)
	{
		mWaitDialog = FApp.HUD.OpenWaitDialog(
			FLoc.GetString("RestorePurchases"),
			FLoc.GetString("RestorePurchasesMessage")
			);

		mPendingRestorePurchasesCompleteAction = completeAction;
		mPendingRestorePurchasesCanceledAction = canceledAction;
		
		FStorekit.RestorePurchases();
	}


	/// <summary>
	/// Leaves the dialog open with a completion message and OK button rather than closing it, then
	/// runs the parked complete callback.
	/// </summary>
	protected static void RestorePurchasesSucceeded()
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.SetButton0Visible(true);
			mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
			mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
			mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesComplete"));
			mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;
		}

		if (mPendingRestorePurchasesCompleteAction != null)
		{
			mPendingRestorePurchasesCompleteAction();
		}
	}


	/// <summary>
	/// Same dialog handling as a successful restore but with the failure text, then runs the parked
	/// canceled callback.
	/// </summary>
	protected static void RestorePurchasesFailed()
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.SetButton0Visible(true);
			mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
			mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
			mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesFailed"));
			mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;
		}

		if (mPendingRestorePurchasesCanceledAction != null)
		{
			mPendingRestorePurchasesCanceledAction();
		}
	}
	
	/// <summary>
	/// Adds one 0/1 entry per single-purchase pack, keyed "iap_" plus the pack name, e.g. an owned
	/// pack Gold100 gives info["iap_Gold100"] = 1; the indexer overwrites an existing key. Does
	/// nothing if packs were never loaded.
	/// </summary>
	public static void AddNonConsumableStats(Dictionary<string, object> info)
	{
		if (mPacks == null)
		{
			return;
		}

		foreach (KeyValuePair<string, FIAPPack> kvp in mPacks)
		{
			FIAPPack pack = kvp.Value;

			if (pack.SinglePurchase == false)
			{
				continue;
			}

			info["iap_" + pack.Name] = FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name) ? 1 : 0;
		}
	}
}
