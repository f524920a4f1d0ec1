// Stand-in for Prime31's GoogleSkuInfo (Google Play billing): a product's details as the store lists them.
public class GoogleSkuInfo
{
	public string productId;
	public string price;
}
