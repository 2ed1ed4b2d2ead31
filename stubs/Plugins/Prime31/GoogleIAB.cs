// Stand-in for Prime31's Google In-App Billing plug-in (there is no Google Play here). It answers unpaid:
// billing is supported, the inventory holds nothing, every purchase fails. Answers come at once, as events.
// Only a test may make a purchase succeed, through GoogleIABManager.TestPurchaseSucceeds.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId { get; internal set; }
	public string originalJson { get; internal set; }
	public string signature { get; internal set; }
}

public class GoogleSkuInfo
{
	public string productId { get; internal set; }
	public string price { get; internal set; }
}

public static class GoogleIAB
{
	public static void init(string publicKey)
	{
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.QueryInventorySucceeded();
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		GoogleIABManager.PurchaseFailed("Purchase failed: no payment can be made here.");
	}

	public static void consumeProduct(string sku)
	{
		GoogleIABManager.Consume(sku);
	}
}

#pragma warning disable 67 // events the stand-in never raises
public class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	// Purchases made through the test hook and not consumed yet.
	static List<GooglePurchase> sOwned = new List<GooglePurchase>();

	internal static void BillingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void QueryInventorySucceeded()
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(new List<GooglePurchase>(sOwned), new List<GoogleSkuInfo>());
	}

	internal static void PurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error);
	}

	internal static void Consume(string sku)
	{
		GooglePurchase purchase = sOwned.Find(p => p.productId == sku);
		if (purchase == null)
		{
			if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent("Item not owned: " + sku);
			return;
		}
		sOwned.Remove(purchase);
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	// For tests only (nothing in the game or the Host calls it): the store answers that the player paid for
	// this product, as it would after purchaseProduct. The purchase is then owned until consumed.
	public static void TestPurchaseSucceeds(string productId)
	{
		GooglePurchase purchase = new GooglePurchase
		{
			productId = productId,
			originalJson = "{\"productId\":\"" + productId + "\",\"purchaseState\":0}",
			signature = string.Empty
		};
		sOwned.Add(purchase);
		if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
	}
}
