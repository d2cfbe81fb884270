// Stand-in for the Chartboost ads plugin (CBBinding, CBManager): an interstitial shows and is dismissed at once.
using System;
using UnityEngine;

namespace Chartboost {
	public static class CBBinding {
		public static void init(string appId, string appSignature) {
		}

		public static void cacheInterstitial(string location) {
		}

		/// <summary>
		/// Both events fire before this returns, not later as the plugin's do.
		/// </summary>
		public static void showInterstitial(string location) {
			CBManager.ShowAndDismiss(location);
		}

		public static void destroy() {
		}

		public static void pause(bool paused) {
		}

		// No ad is ever left open for the back button to close.
		public static bool onBackPressed() {
			return false;
		}
	}

	public static class CBManager {
		public static event Action<string> didShowInterstitialEvent;
		public static event Action<string> didDismissInterstitialEvent;

		internal static void ShowAndDismiss(string location) {
			Debug.Log("Chartboost: interstitial shown");
			if (didShowInterstitialEvent != null) {
				didShowInterstitialEvent(location);
			}
			Debug.Log("Chartboost: interstitial dismissed");
			if (didDismissInterstitialEvent != null) {
				didDismissInterstitialEvent(location);
			}
		}
	}
}
