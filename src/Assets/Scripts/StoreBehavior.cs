/*
 * Initializes the Soomla store at Start and subscribes purchase handlers; buy and restore requests
 * go to the store, and a completed premium purchase grants premium through the network script.
 */
using Soomla;
using UnityEngine;

public class StoreBehavior : MonoBehaviour
{
  // Use this for initialization
  void Start()
  {
    StoreController.Initialize(new StoreAssets());
    StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
    StoreEvents.OnMarketPurchase += OnMarketPurchase;
  }


  public void BuyPremium()
  {
    StoreInventory.BuyItem(StoreAssets.PREMIUM.ItemId);
  }


  public void RestorePremium()
  {
    StoreController.RestoreTransactions();
  }


  public void OnMarketPurchaseStarted(PurchasableVirtualItem pvi)
  {
  }


  public void OnMarketPurchase(PurchasableVirtualItem pvi, string purchaseToken, string payload)
  {
    if (pvi.ItemId == "premium")
    {
      NetworkHelper.networkScript.GrantPremium();

      GameObject gameObject = GameObject.Find("Game");
      // Premium is granted even when no Game object exists; only the screen update is skipped.
      if (gameObject != null)
      {
        ScreenBehavior screenScript = gameObject.GetComponent<ScreenBehavior>();
        screenScript.ActivatePremium();
      }
    }
  }
}
