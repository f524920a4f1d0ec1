// Stand-in for Prime31's GoogleIABManager (Google Play billing): the billing events, raised in its next Update after the call that asked for them, as the plug-in's answers come back from the store.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	private static GoogleIABManager mInstance;
	private static List<Action> mAnswers = new List<Action>();

	// queues an answer for the next Update; the manager object is made on first use
	internal static void Answer(Action answer)
	{
		if (mInstance == null)
		{
			GameObject obj = new GameObject("GoogleIABManager");
			DontDestroyOnLoad(obj);
			mInstance = obj.AddComponent<GoogleIABManager>();
		}
		mAnswers.Add(answer);
	}

	private void Update()
	{
		// answers queued by these answers wait for the next Update
		for (int count = mAnswers.Count; count > 0; count--)
		{
			Action answer = mAnswers[0];
			mAnswers.RemoveAt(0);
			answer();
		}
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(purchases, skus);
		}
	}

	internal static void RaisePurchaseCompleteAwaitingVerification(GooglePurchase purchase)
	{
		if (purchaseCompleteAwaitingVerificationEvent != null)
		{
			purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
		}
	}

	internal static void RaisePurchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(error, response);
		}
	}

	internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null)
		{
			consumePurchaseSucceededEvent(purchase);
		}
	}

	internal static void RaiseConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}
}
