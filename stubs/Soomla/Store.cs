// Stand-in for Soomla's Unity store (billing): it answers unpaid, so a purchase never completes and nothing is granted.
using System;
using UnityEngine;

namespace Soomla {
	public class PurchasableVirtualItem {
		public readonly string ItemId;

		public PurchasableVirtualItem(string itemId) {
			ItemId = itemId;
		}
	}

	// The game's catalogue, handed to StoreController.Initialize.
	public interface IStoreAssets {
		PurchasableVirtualItem[] GetItems();
	}

	// Fields rather than events, so that a purchase completed elsewhere can be raised by its caller.
	public static class StoreEvents {
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<PurchasableVirtualItem, string, string> OnMarketPurchase;
	}

	public static class StoreController {
		internal static IStoreAssets assets;

		public static void Initialize(IStoreAssets storeAssets) {
			assets = storeAssets;
		}

		public static void RestoreTransactions() {
			Debug.Log("Soomla: billing restored no purchases");
		}
	}

	public static class StoreInventory {
		public static void BuyItem(string itemId) {
			PurchasableVirtualItem item = Array.Find(StoreController.assets.GetItems(), i => i.ItemId == itemId);
			Debug.Log("Soomla: purchase of " + itemId + " started");
			if (StoreEvents.OnMarketPurchaseStarted != null) {
				StoreEvents.OnMarketPurchaseStarted(item);
			}
			Debug.Log("Soomla: billing answered unpaid, " + itemId + " not bought");
		}
	}
}
