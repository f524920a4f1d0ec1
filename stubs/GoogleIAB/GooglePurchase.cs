// Stand-in for Prime31's GooglePurchase (Google Play billing): a purchase the billing stand-in reports.
public class GooglePurchase
{
	public string productId;
	public string originalJson;
	public string signature;
}
