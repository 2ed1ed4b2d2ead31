/*
 * Bridges the game's in-app purchase flow to Google Play billing and re-broadcasts results as
 * static events. Init subscribes to the billing manager, starts billing and at once queries
 * inventory, which refreshes pack prices and re-submits owned purchases. A purchase goes from
 * Purchase to the awaiting-verification callback and then to FComboServer.VerifyPlayReceipt. From
 * there, single-purchase packs go straight to PurchaseComplete, and other packs first go through a
 * consume request whose success calls PurchaseComplete. Failures route to PurchaseCanceled using
 * the store ID held in mLastPurchaseRequestID, which keeps only one request at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FStorekit
{
	public static event Action PricesUpdatedEvent;
	public static event Action<string> PurchaseCompleteEvent;
	public static event Action<string> PurchaseCanceledEvent;
	public static event Action RestorePurchasesSucceededEvent;
	public static event Action RestorePurchasesFailedEvent;

	/// <summary>
	/// Store ID of the most recent Purchase call; failure handlers cancel this pack because their
	/// callbacks pass only an error string.
	/// </summary>
	protected static string mLastPurchaseRequestID = null;
	/// <summary>
	/// Set when RestorePurchases starts an inventory query and cleared when the query succeeds or
	/// fails; not read elsewhere in this class.
	/// </summary>
	protected static bool mRestoringPurchases = false;

	/// <summary>
	/// With the Conditional attribute, calls to Log are removed at compile time unless DEBUG_IAP is
	/// defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_IAP")]
	public static void Log(string str)
	{
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static bool Available { get { return true; } } // let's always return true

	/// <summary>
	/// Java class asked for a currency guess when SKU prices arrive.
	/// </summary>
	static AndroidJavaClass mAppObject = new AndroidJavaClass("com.dordelin.cavemansmash.ComboApplication");

	//------------------------------------------------------
	//------------------------------------------------------
	public static void Init()
	{
		FComboServer.ServerURLUpdatedEvent += ServerURLUpdated;

		// Handlers are attached before GoogleIAB.init is called, so callbacks raised by
		// initialisation find them.
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GooglePlayPurchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.billingSupportedEvent += GooglePlayBillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += GooglePlayBillingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += GooglePlayQueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += GooglePlayQueryInventoryFailedEvent;
        GoogleIABManager.purchaseFailedEvent += GooglePlayPurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += GooglePlayConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += GooglePlayConsumePurchaseFailedEvent;

        GoogleIAB.init(FVersionInfo.GooglePlayPublicKey);

        // Queries inventory right away so purchases left unfinished earlier are verified again;
        // billingSupportedEvent also starts a query, so inventory may be requested twice during
        // start-up.
        ProcessPendingReceipts();
    }

    public static void GooglePlayServerVerifySucceededEvent(string storeID, bool isRestore)
    {
        // Single-purchase packs are granted straight away; every other pack must first be
        // consumed, and the grant waits for the consume success callback.
        FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
        if (pack.SinglePurchase)
        {
            PurchaseComplete(storeID, isRestore);
        }
        else
        {
            GoogleIAB.consumeProduct(storeID);
        }
    }

    public static void GooglePlayPurchaseFailedEvent(string error)
    {
        GooglePlayPurchaseFailedEventInternal(error, false);
    }

    /// <summary>
    /// fromInventory is true when the failure came from re-verifying an inventory purchase;
    /// re-querying is then skipped, since it would re-verify the same purchases again in a loop.
    /// </summary>
    public static void GooglePlayPurchaseFailedEventInternal(string error, bool fromInventory)
    {
        PurchaseCanceled(mLastPurchaseRequestID);
        if (!fromInventory)
        {
            ProcessPendingReceipts();
        }
    }

    public static void GooglePlayConsumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        // Consume success grants the pack with repurchase false.
        string storeID = purchase.productId;
        PurchaseComplete(storeID, false);
    }

    public static void GooglePlayConsumePurchaseFailedEvent(string error)
    {
        PurchaseCanceled(mLastPurchaseRequestID);
    }

    public static void GooglePlayBillingSupportedEvent()
    {
        GooglePlayQueryInventory();
    }

    public static void GooglePlayQueryInventory()
    {
        List<string> idList = new List<string>();

        // Only packs with a non-empty StoreID are queried.
        foreach (KeyValuePair<string, FIAPPack> pair in FIAPManager.Packs)
        {
            FIAPPack pack = pair.Value;
            if (string.IsNullOrEmpty(pack.StoreID)) continue;
            idList.Add(pack.StoreID);
        }

        GoogleIAB.queryInventory(idList.ToArray());
    }

    public static void GooglePlayBillingNotSupportedEvent(string error)
    {
    }

    public static void GooglePlayQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        // NOTE: Display currency symbol as is for now,
        //       but by default the symbol will be concatenated to the front of the cost value as a decimal value directly from the server
        //       which will be fine for US dollars. We'll have to handle it more properly when we get to parsing the proper cost value using floats
        string currencySymbol = mAppObject.CallStatic<string>("GetCurrencyGuess") + '?';
        List<string> idList = new List<string>();
        List<string> priceList = new List<string>();
        List<string> currencyCodeList = new List<string>();
        List<float> priceValueList = new List<float>();

        foreach (GoogleSkuInfo info in skuInfos)
        {
            // SKUs without an ID or price are skipped; the four lists are filled together, so
            // their lengths always match for ProductsFetched.
            if (string.IsNullOrEmpty(info.productId) || string.IsNullOrEmpty(info.price)) continue;

            idList.Add(info.productId);
            priceList.Add(info.price);
            priceValueList.Add(FUtil.HackyGetFloatFromCurrency(info.price));
            currencyCodeList.Add(currencySymbol);
        }

        ProductsFetched(idList.ToArray(), priceList.ToArray(), currencyCodeList.ToArray(), priceValueList.ToArray());

        if (purchases != null)
        {
            foreach (GooglePurchase purchase in purchases)
            {
                FIAPPack pack = FIAPManager.GetPackByStoreID(purchase.productId);
                if (pack == null) continue;

                // Purchases already recorded as owned non-consumables are not granted again; the
                // rest go back to server verification with fromInventory true.
                if (FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name)) continue;

                GooglePlayPurchaseCompleteAwaitingVerificationInternal(purchase.originalJson, purchase.signature, true);
            }
        }

        mRestoringPurchases = false; // HACK: Hmm, RestorePurchases doesn't always return false with errors...
        // Runs after prices are applied and re-verification requests are issued;
        // RestorePurchasesComplete saves player data and raises the success event.
        RestorePurchasesComplete();
    }

    public static void GooglePlayQueryInventoryFailedEvent(string error)
    {
        mRestoringPurchases = false; // HACK: Hmm, RestorePurchases doesn't always return false with errors...
        RestorePurchasesFailed(error);
    }

    public static void GooglePlayPurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        GooglePlayPurchaseCompleteAwaitingVerificationInternal(purchaseData, signature, false);
    }

    public static void GooglePlayPurchaseCompleteAwaitingVerificationInternal(string purchaseData, string signature, bool fromInventory)
    {
        FComboServer.VerifyPlayReceipt(
            purchaseData,
            signature,
            (string storeID, bool isRestore) =>
            {
                GooglePlayServerVerifySucceededEvent(
                    storeID,
                    isRestore);
            },
            () =>
            {
                GooglePlayPurchaseFailedEventInternal(
                    "InvalidReceipt",
                    fromInventory);
            }
        );
    }

	//------------------------------------------------------
	//------------------------------------------------------
	public static void SetAllPricing(string name, bool loaded)
	{
		// Overwrites the cost label and loaded flag on every pack in StoreIDMap.
		foreach (KeyValuePair<string, FIAPPack> pair in FIAPManager.StoreIDMap)
		{
			pair.Value.ExternalCostString = name;
			pair.Value.ExternalCostLoaded = loaded;
		}
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static IEnumerator MakeFakePurchase(string storeID)
	{
		// Coroutine that must be started by a MonoBehaviour; it grants the pack after two seconds
		// without contacting the store.
		yield return new WaitForSeconds(2.0f);
		PurchaseComplete(storeID, false);
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static IEnumerator FakeRestorePurchases()
	{
		yield return new WaitForSeconds(2.0f);
		if(FRandom.Generic.RangeInt(0, 1) == 0)
		{
			RestorePurchasesFailed("fake failure");
		}
		else
		{
			RestorePurchasesComplete();
		}
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void Purchase(string storeID)
	{
        // Remembered so failure callbacks can cancel this pack; a second Purchase before the first
        // finishes replaces it.
        mLastPurchaseRequestID = storeID;

        Guid developerPayload = Guid.NewGuid(); // We don't strictly require this
        // A fresh GUID string is sent as developer payload on each purchase.
        GoogleIAB.purchaseProduct(storeID, developerPayload.ToString());
    }

    //------------------------------------------------------
    //------------------------------------------------------
    public static void RestorePurchases()
    {
        // A restore is an inventory query; its success handler re-verifies owned purchases.
        mRestoringPurchases = true;
        GooglePlayQueryInventory();
    }

	//------------------------------------------------------
	//------------------------------------------------------
	public static bool IsNonConsumablePurchased(string storeID)
	{
		if (string.IsNullOrEmpty(storeID)) return false;
		return false;
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void ProductsFetchFailed()
	{
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void ProductsFetched(string[] idList, string[] priceList, string[] currencyList, float[] priceValueList)
	{
		// Mismatched array lengths abort the whole update without raising PricesUpdatedEvent.
		if (idList.Length != priceList.Length || idList.Length != currencyList.Length || idList.Length != priceValueList.Length)
			return;
		for (int i = 0; i < idList.Length; i++)
		{
			string storeID = idList[i];
			FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
			// Store IDs with no matching pack are ignored.
			if (pack == null) continue;
			pack.ExternalCostString = priceList[i];
			pack.ISOCurrencyCode = currencyList[i];
			pack.Cost = priceValueList[i];
			pack.ExternalCostLoaded = true;
		}

		PricesUpdated();
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void PricesUpdated()
	{
		if (PricesUpdatedEvent != null) PricesUpdatedEvent();
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void ApplePurchaseComplete(string storeID, int repurchase)
	{
		// Any nonzero flag counts as a repurchase; for example, 2 gives true.
		PurchaseComplete(storeID, repurchase == 0 ? false : true);
	}

    //------------------------------------------------------
    //------------------------------------------------------
    public static void PurchaseComplete(string storeID, bool repurchase)
	{
		FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
		if (pack == null) return;

        // Apply decides the outcome; a false result raises the canceled event instead of the
        // complete event.
        bool success = pack.Apply(repurchase, false);
		if (success)
		{
			if (PurchaseCompleteEvent != null) PurchaseCompleteEvent(storeID);
		}
		else
		{
			if (PurchaseCanceledEvent != null) PurchaseCanceledEvent(storeID);
		}
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void PurchaseCanceled(string storeID)
	{
		// If no pack is found, it returns without raising any event.
		FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
		if (pack == null) return;
		pack.CancelPurchase();
		if (PurchaseCanceledEvent != null) PurchaseCanceledEvent(storeID);
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void RestorePurchasesComplete()
	{
		// Player data is saved before listeners are told the restore succeeded.
		FApp.PlayerData.Save();
		if (RestorePurchasesSucceededEvent != null) RestorePurchasesSucceededEvent();
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void RestorePurchasesFailed(string errorString)
	{
		if (RestorePurchasesFailedEvent != null) RestorePurchasesFailedEvent();
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void ServerURLUpdated()
	{
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public static void ProcessPendingReceipts()
	{
		// Pending receipts are recovered by re-running the inventory query, the same path as a
		// user-triggered restore.
		RestorePurchases();
	}
}
