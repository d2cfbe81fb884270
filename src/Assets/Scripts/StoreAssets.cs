/*
 * Gives the store one purchasable item, PREMIUM, in a new array each call.
 */
using Soomla;

public class StoreAssets : IStoreAssets {
	public static PurchasableVirtualItem PREMIUM = new PurchasableVirtualItem("premium");
	
	public PurchasableVirtualItem[] GetItems() {
		return new PurchasableVirtualItem[] { PREMIUM };
	}
}
