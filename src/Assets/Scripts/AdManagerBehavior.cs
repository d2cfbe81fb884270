using UnityEngine;
using Chartboost;

public class AdManagerBehavior : MonoBehaviour
{
  private NetworkGUIBehavior networkGUIScript;
  
  
  private void Start()
  {
    // Get components
    networkGUIScript = gameObject.GetComponent<NetworkGUIBehavior>();
  }


  private void OnEnable()
  {
    // Register to receive notifications from Chartboost.
    CBBinding.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
    
    // Listen for dismissal events
    CBManager.didDismissInterstitialEvent += didDismissInterstitialEvent;
    
    // Listen for show events
    CBManager.didShowInterstitialEvent += didShowInterstitialEvent;
    
    CBBinding.cacheInterstitial(null);
    
    // Configure AdColony
    AdColony.Configure(
        "version:1.0,store:google",
        "YOUR_ADCOLONY_APP_ID",
        new string[] { "YOUR_ADCOLONY_ZONE_ID" });
  }

  private void didDismissInterstitialEvent(string location)
  {
    // Show the game again
    networkGUIScript.HideClearOverlay();

    // Cache the next interstitial
    CBBinding.cacheInterstitial(location);
  }

  private void didShowInterstitialEvent(string location)
  {
    // Hide the game while in the ad
    networkGUIScript.ShowClearOverlay();
  }


  private void OnDisable()
  {
    // Remove event handlers
    CBManager.didDismissInterstitialEvent -= didDismissInterstitialEvent;
    CBManager.didShowInterstitialEvent -= didShowInterstitialEvent;
    
    // Destroy cache
    CBBinding.destroy();
  }
  
  
  void OnApplicationPause(bool paused)
  {
    CBBinding.pause(paused);
  }
  
  
  public void ShowInterstitial()
  {
    CBBinding.showInterstitial(null);
  }
  
  
  public void PlayVideo()
  {
    PlayVideo("YOUR_ADCOLONY_ZONE_ID");
  }
  
  
  public void PlayVideo(string zoneID)
  {

    if (AdColony.IsVideoAvailable(zoneID))
    {
      // Video is available to play
      AdColony.ShowVideoAd(zoneID);
    }
    else
    {
      // Video not available to play
      ShowInterstitial();
    }
  }

}
