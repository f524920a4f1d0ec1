// Stand-in for Prime31's GoogleIAB (Google Play billing), unpaid: every purchase fails as cancelled and the inventory holds nothing (the products' prices are listed); only a test's own call (TestCompletePurchase) pays for a purchase. Answers come as GoogleIABManager's events in its next Update.
using System.Collections.Generic;
using System.Text.Json;

public static class GoogleIAB
{
	public const int cResponseUserCanceled = 1;
	public const string cTestSignature = "TestSignature";

	private static List<string> mTestPaidSkus = new List<string>();
	private static Dictionary<string, GooglePurchase> mOwned = new Dictionary<string, GooglePurchase>();
	private static int mOrderCount;

	// the products set up for the app in the store, with their prices as the store formats them
	private static Dictionary<string, string> mCatalog = new Dictionary<string, string>
	{
		{ "com.dordelin.valleza.gems100", "$0.99" },
		{ "com.dordelin.valleza.gems550", "$4.99" },
	};

	public static void init(string publicKey)
	{
		GoogleIABManager.Answer(GoogleIABManager.RaiseBillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.Answer(delegate()
		{
			List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				string price;
				if (mCatalog.TryGetValue(sku, out price))
				{
					skuInfos.Add(new GoogleSkuInfo { productId = sku, price = price });
				}
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(mOwned.Values), skuInfos);
		});
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		GoogleIABManager.Answer(delegate()
		{
			if (!mTestPaidSkus.Remove(sku))
			{
				GoogleIABManager.RaisePurchaseFailed("User canceled: nothing is paid on this machine (" + sku + ")", cResponseUserCanceled);
				return;
			}
			mOrderCount++;
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["orderId"] = "TEST." + mOrderCount;
			data["productId"] = sku;
			data["purchaseState"] = 0;
			data["developerPayload"] = developerPayload;
			GooglePurchase purchase = new GooglePurchase();
			purchase.productId = sku;
			purchase.originalJson = JsonSerializer.Serialize(data);
			purchase.signature = cTestSignature;
			mOwned[sku] = purchase;
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase);
		});
	}

	public static void consumeProduct(string sku)
	{
		GoogleIABManager.Answer(delegate()
		{
			GooglePurchase purchase;
			if (!mOwned.TryGetValue(sku, out purchase))
			{
				GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
				return;
			}
			mOwned.Remove(sku);
			GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
		});
	}

	// For tests only, no game code calls it: the next purchase of this product is paid, also one asked for whose answer has not come yet.
	public static void TestCompletePurchase(string sku)
	{
		mTestPaidSkus.Add(sku);
	}
}
