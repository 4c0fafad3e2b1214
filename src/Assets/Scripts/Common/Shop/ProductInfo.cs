/*
 * Plain data pairing a store product id with its consumable flag.
 */
namespace Assets.Scripts.Common.Shop
{
	class ProductInfo
    {
		public string StoreId;
		public bool IsConsumable;
    }
}
