/*
 * Shows and saves one permission checkbox for the current user. The checkbox is filled from
 * NetworkGUIBehavior once credentials are known. Save sends a changed value to the server and
 * stores it locally. Reset opens a confirmation window, and ConfirmReset sends the reset request.
 */
using System.Collections;
using UnityEngine;

public class FBSettingsWindowBehavior : MonoBehaviour {
	private UIToggle permission;
		
	private NetworkBehavior networkScript;
	private NetworkGUIBehavior networkGUIScript;
	
	void Awake() {
		// Get component references
		permission = transform.Find("Permission Checkbox").GetComponent<UIToggle>();
		
		// Find NGUI scripts
		networkScript = NetworkHelper.networkScript;
		networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
	}
	
	void Start() {
		// Get user credentials
		if (networkScript.userPassword != string.Empty) {
			Display();
		} else {
			StartCoroutine(GetCredentialsAndDisplay());
		}
	}
	
	IEnumerator GetCredentialsAndDisplay() {
		// Yielding on the nested coroutine makes Display wait until GetCredentials has finished.
		yield return StartCoroutine(networkScript.GetCredentials());
		Display();
	}
	
	void Display() {
		permission.value = networkGUIScript.permissionSetting;
	}
	
	public void Reset() {
		networkGUIScript.HideFBSettingsWindow();
		networkGUIScript.ShowResetWindow();
	}
	
	public void ConfirmReset() {
		// Reset user settings
		new WWW("https://game.example/minelands/app/reset.php?u="+WWW.EscapeURL(networkScript.userName)+"&p="+WWW.EscapeURL(networkScript.userPassword));
		
		networkGUIScript.HideResetWindow();
	}
	
	public void Save() {
		// Check if setting has changed
		if (permission.value != networkGUIScript.permissionSetting) {
			// Update NGUI setting
			networkGUIScript.permissionSetting = permission.value;
			
			// Save user settings for next time
			int allowPermission = (permission.value == true) ? 1 : 0;
			// The value is sent as 1 or 0, and the response is never read.
			new WWW("https://game.example/minelands/app/settings.php?u="+WWW.EscapeURL(networkScript.userName)+"&p="+WWW.EscapeURL(networkScript.userPassword)+"&permission="+allowPermission);
		}
		
		networkGUIScript.HideFBSettingsWindow();
	}
}
