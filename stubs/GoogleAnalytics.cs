// Stand-in for the Google Analytics plugin: screens are logged through Debug.Log.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour {
	public static GoogleAnalytics instance;

	void Awake() {
		instance = this;
	}

	public void LogScreen(string title) {
		Debug.Log("GoogleAnalytics: screen " + title);
	}
}
