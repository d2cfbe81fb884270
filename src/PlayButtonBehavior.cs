/*
 * Starts the game chosen in the list. The button is enabled only while the list has a selection. A
 * click shows an interstitial to non-premium users, then loads the Game scene for a single-player
 * world or joins the selected room through NetworkBehavior.Play, leaving a Loading message.
 */
using UnityEngine;

public class PlayButtonBehavior : MonoBehaviour
{
	private UIButton button;
	private NetworkBehavior networkScript;
	private NetworkGUIBehavior networkGUIScript;
	private AdManagerBehavior adManagerScript;
	private ScrollListBehavior scrollListScript;
	
	void Awake()
	{
		button = gameObject.GetComponent<UIButton>();
		networkScript = NetworkHelper.networkScript;
		networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
		adManagerScript = GameObject.Find("Network").GetComponent<AdManagerBehavior>();
		scrollListScript = networkGUIScript.gameList.GetComponent<ScrollListBehavior>();
	}
	
	void Update()
	{
		// Checked every frame, so selecting or clearing an entry updates the button at once.
		button.isEnabled = scrollListScript.selectedIdentifier != null;
	}
	
	void OnClick()
	{
		if(!networkScript.userPremium)
		{
			adManagerScript.ShowInterstitial();
		}
		
		if(networkScript.gameMode == GameMode.Singleplayer)
		{
			networkScript.worldIdentifier = scrollListScript.selectedIdentifier;
			Application.LoadLevel("Game");
		}
		else
		{
			networkScript.roomName = scrollListScript.selectedIdentifier;
			networkScript.Play();
		}
		
		networkGUIScript.SetLoginMessage("Loading...");
		networkGUIScript.HideGameWindow();
		
		if(GoogleAnalytics.instance)
        {
			GoogleAnalytics.instance.LogScreen("Loading " + networkScript.gameMode.ToString());
		}
	}
}
