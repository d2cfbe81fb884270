// Stand-in for the AdColony video ads plugin: no video is ever available.
using UnityEngine;

public static class AdColony {
	public static void Configure(string appVersion, string appId, params string[] zoneIds) {
	}

	public static bool IsVideoAvailable(string zoneId) {
		return false;
	}

	public static void ShowVideoAd(string zoneId) {
		Debug.Log("AdColony: no video to show in " + zoneId);
	}
}
