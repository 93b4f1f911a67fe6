// Stand-in for Prime31's GoogleSkuInfo: a product as the Play store lists it.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
	}
}
