/*
 * Wraps the UM_InAppPurchaseManager billing client in one shared instance whose constructor
 * subscribes to its connect, purchase and restore events. Connect starts the connection, and a
 * successful connection runs CheckPurchases, while a failed one schedules Connect again after 60
 * seconds. CheckPurchases grants the double-coins unlock when the store reports it owned, and
 * consumes owned consumable products. Completed purchases are logged and sent to analytics, and a
 * successful restore runs CheckPurchases again.
 */
using System;
using UnityEngine;

public class IAPManager
{	
	public const string k_boomBank = "BoomBank";
	public const string k_doubleCoins = "DoubleCoins";
	public const string k_purchaseCoins = "TwoThousandCoins";
	/// <summary>
	/// The static initializer is the only caller of the private constructor, so the event handlers
	/// are attached once.
	/// </summary>
	public static readonly IAPManager Instance  = new IAPManager();

	IAPManager()
	{
		UM_InAppPurchaseManager.Client.OnServiceConnected 	 += OnServiceConnected;
		UM_InAppPurchaseManager.Client.OnPurchaseFinished 	 += OnPurchaseFinished;
		UM_InAppPurchaseManager.Client.OnRestoreFinished 	 += OnRestoreFinished;
	}
	
	public bool IsConnected
	{
		get { return UM_InAppPurchaseManager.Client.IsConnected;}
	}
	
	public void Connect()
	{
		if(IsConnected) //We have already initialiezd the billing service, no need to do it again
		{
			return;
		}
		
		UM_InAppPurchaseManager.Client.Connect();
	}
	
	public void CheckPurchases()
	{
		if(!IsConnected)
		{
			return;
		}

		UserDetails.Instance.CheckDoubleCoins();

		// The local flag is checked first, so later runs of CheckPurchases (after connect or
		// restore) neither repeat the grant nor send the analytics event again.
		if(!UserDetails.DoubleCoins && UM_InAppPurchaseManager.Client.IsProductPurchased(k_doubleCoins))
		{
			AnalyticsHelper.Instance.Event("Give_Double_Coins");
			UserDetails.Instance.GiveDoubleCoins();
		}

		// Consumable products still recorded as owned are consumed here.
		if (UM_InAppPurchaseManager.Client.IsProductPurchased (k_boomBank))
		{
			UM_InAppPurchaseManager.Client.Consume (k_boomBank);
		}

		if (UM_InAppPurchaseManager.Client.IsProductPurchased (k_purchaseCoins))
		{
			UM_InAppPurchaseManager.Client.Consume (k_purchaseCoins);
		}
	}
	
	public void RestorePurchases()
	{
		if(!IsConnected)
		{
			return;
		}
		
		UM_InAppPurchaseManager.Client.RestorePurchases();
	}
	#region Callbacks
	
	private void OnServiceConnected(UM_BillingConnectionResult result)
	{
		if(result.isSuccess) //The service has been successfully connected you can start using billing functions.
		{
			Debug.LogFormat("IAPManager: succesfully connected to billing service. message = '{0}'", result.message);
			CheckPurchases();
		}
		else //There was some problems while connecting to The Store Service
		{
			Debug.LogErrorFormat("IAPManager: failed to connect to billing service. message = '{0}'", result.message);
			
			// Retries after 60 seconds; if the client reports connected by then, Connect returns
			// without doing anything.
			Timer.In(60f, Connect);
		}
	}
	
	private void OnPurchaseFinished(UM_PurchaseResult result)
	{
		if(result.isSuccess)
		{
			Debug.LogFormat("IAPManager: succesful purchase of product '{0}', TransactionId = '{1}'", result.product.id, result.TransactionId);
			// ActualPriceValue is converted to decimal for the analytics transaction call.
			AnalyticsHelper.Instance.Transaction(result.product.id, Convert.ToDecimal(result.product.ActualPriceValue), result.product.CurrencyCode);
			// Only consumables are consumed; non-consumables stay owned, which is what lets
			// CheckPurchases detect DoubleCoins with IsProductPurchased.
			if(result.product.IsConsumable)
			{
				UM_InAppPurchaseManager.Client.Consume(result.product);
			}
		}
		else
		{
			Debug.LogErrorFormat("IAPManager: failed to purchase product '{0}', ResponceCode = '{1}'", result.product.id, result.ResponceCode);
		}
	}
	
	private void OnRestoreFinished(UM_BaseResult result)
	{
		if(result.IsSucceeded)
		{
			Debug.Log("IAPManager: succesful restore of purchases.");
			CheckPurchases();
		}
		else
		{
			Debug.LogError("IAPManager: failed to restore purchases.");
		}
	}
	
	#endregion
}
