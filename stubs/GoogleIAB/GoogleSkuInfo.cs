// Stand-in for Prime31's GoogleSkuInfo (Google Play billing): a product's details; the billing stand-in reports none.
public class GoogleSkuInfo
{
	public string productId;
	public string price;
}
