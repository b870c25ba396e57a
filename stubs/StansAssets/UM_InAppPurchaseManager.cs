// Stand-in for Stan's Assets Ultimate Mobile billing (UM_InAppPurchaseManager, UM_InAppClient, UM_InAppProduct, results): lists three products, every purchase answers unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppProduct
{
	public string id;
	public float ActualPriceValue;
	public string CurrencyCode = "USD";
	public bool IsConsumable;
}

public class UM_BaseResult { public bool IsSucceeded; }
public class UM_BillingConnectionResult { public bool isSuccess; public string message; }
public class UM_PurchaseResult { public bool isSuccess; public UM_InAppProduct product; public string TransactionId; public int ResponceCode; }

public static class UM_InAppPurchaseManager
{
	// Test hook: only a test sets this; the next purchase then succeeds (once).
	public static bool TestNextPurchaseSucceeds;
	public static readonly UM_InAppClient Client = new UM_InAppClient();
	/// <summary>
	/// Products and prices are fixed here, not fetched from the store.
	/// </summary>
	static readonly List<UM_InAppProduct> products = new List<UM_InAppProduct> {
		new UM_InAppProduct { id = "TwoThousandCoins", ActualPriceValue = 1.99f, IsConsumable = true },
		new UM_InAppProduct { id = "BoomBank", ActualPriceValue = 2.99f, IsConsumable = true },
		new UM_InAppProduct { id = "DoubleCoins", ActualPriceValue = 3.99f },
	};

	public static UM_InAppProduct GetProductById(string id) { return products.Find(p => p.id == id); }
}

public class UM_InAppClient
{
	public event Action<UM_BillingConnectionResult> OnServiceConnected = delegate { };
	public event Action<UM_PurchaseResult> OnPurchaseFinished = delegate { };
	public event Action<UM_BaseResult> OnRestoreFinished = delegate { };
	public bool IsConnected { get; private set; }
	readonly List<string> owned = new List<string>();

	public void Connect()
	{
		Debug.Log("[Billing] Connect");
		IsConnected = true;
		OnServiceConnected(new UM_BillingConnectionResult { isSuccess = true, message = "stand-in store: TwoThousandCoins, BoomBank, DoubleCoins" });
	}

	/// <summary>
	/// Purchases fail here with response code 1 unless the test flag was set; no store dialog
	/// appears.
	/// </summary>
	public void Purchase(string id)
	{
		bool paid = UM_InAppPurchaseManager.TestNextPurchaseSucceeds;
		UM_InAppPurchaseManager.TestNextPurchaseSucceeds = false;
		Debug.Log("[Billing] Purchase " + id + (paid ? ": paid (test)" : ": unpaid"));
		var result = new UM_PurchaseResult { isSuccess = paid, product = UM_InAppPurchaseManager.GetProductById(id) ?? new UM_InAppProduct { id = id } };
		if (paid) { result.TransactionId = Guid.NewGuid().ToString(); owned.Add(id); }
		else result.ResponceCode = 1;
		OnPurchaseFinished(result);
	}

	public bool IsProductPurchased(string id) { return owned.Contains(id); }
	public void Consume(UM_InAppProduct product) { Consume(product.id); }
	public void Consume(string id) { Debug.Log("[Billing] Consume " + id); owned.Remove(id); }

	/// <summary>
	/// Reports success without restoring any purchase or raising purchase events for owned items.
	/// </summary>
	public void RestorePurchases()
	{
		Debug.Log("[Billing] RestorePurchases: " + owned.Count + " owned");
		OnRestoreFinished(new UM_BaseResult { IsSucceeded = true });
	}
}
