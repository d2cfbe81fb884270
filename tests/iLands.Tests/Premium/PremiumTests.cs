using System;
using System.Reflection;
using Chartboost;
using Example;
using Soomla;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Issue 7: premium through billing (which answers unpaid), granted by StoreBehavior on a completed purchase and
	// kept as a key in main.db; ads and analytics for a user who is not premium.
	[Collection("Game")]
	public class PremiumTests {
		TestGame game;

		public PremiumTests () {
			ForgetStoreHandlers();
			game = new TestGame();
			game.Run("frames 150");
		}

		// Earlier hosts' StoreBehavior scripts subscribed too.
		static void ForgetStoreHandlers () {
			StoreEvents.OnMarketPurchaseStarted = null;
			StoreEvents.OnMarketPurchase = null;
		}

		// The next start of the game on the same data folder.
		void Restart () {
			ForgetStoreHandlers();
			Host.Reset();
			typeof(DatabaseHelper).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Commands.Setup();
			game.Run("frames 150");
		}

		static NetworkBehavior Network {
			get { return NetworkHelper.networkScript; }
		}

		static bool Active (string path) {
			return Host.FindPath(path).activeSelf;
		}

		static object StoredKey () {
			return DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 1");
		}

		string Play () {
			return game.Run("click \"UI Root/Main Menu/Buttons/Solo\"", "click \"UI Root/Game Window/Window/Play Button\"", "frames 60");
		}

		// Item 21 is the first block that is not free.
		void TapLockedBlock () {
			game.Run("tap \"GUI/Item Bar/Inventory Icon\"", "frames 2", "tap \"GUI/Inventory/Item 21/Block\"", "frames 2");
			Assert.True(Active("NGUI/Premium Window"));
		}

		[Fact]
		public void BuyingPremiumReachesBillingWhichAnswersUnpaid () {
			string output = game.Run("click \"UI Root/Main Menu/Buttons/Upgrade\"", "click \"UI Root/Premium Window/Window/Buy Button\"",
				"click \"UI Root/Premium Window/Window/Restore Button\"");
			Assert.Contains("Soomla: billing answered unpaid, premium not bought", output);
			Assert.Contains("Soomla: billing restored no purchases", output);
			Assert.False(Network.userPremium);

			Play();
			TapLockedBlock();
			Assert.Contains("billing answered unpaid", game.Run("click \"NGUI/Premium Window/Buy Button\""));
			Assert.False(Network.userPremium);
			Assert.Null(StoredKey());
			Assert.True(Active("GUI/Inventory/Item 21/Lock"));
			Assert.False(Active("NGUI/Navigation Panel/Flight Button"));
		}

		[Fact]
		public void ACompletedPurchaseGrantsPremiumWhichTheNextStartFinds () {
			Play();
			TapLockedBlock();
			StoreEvents.OnMarketPurchase(StoreAssets.PREMIUM, "token", "payload");
			Assert.True(Network.userPremium);
			Assert.Equal(Network.GenerateKey(), StoredKey());
			Assert.False(Active("UI Root/Main Menu/Buttons/Upgrade"));
			Assert.False(Active("UI Root/Premium Window"));
			Assert.False(Active("NGUI/Premium Window"));
			Assert.False(Active("GUI/Inventory/Item 21/Lock"));
			Assert.True(Active("NGUI/Navigation Panel/Flight Button"));

			Restart();
			Assert.True(Network.userPremium);
			Assert.False(Active("UI Root/Main Menu/Buttons/Upgrade"));
			Assert.DoesNotContain("Chartboost", Play()); // no ads
			Assert.False(Active("GUI/Inventory/Item 21/Lock"));
			Assert.True(Active("NGUI/Navigation Panel/Flight Button"));
		}

		[Fact]
		public void AWrongKeyInMainDbIsNotPremium () {
			DatabaseHelper.ExecuteNonQuery("UPDATE meta SET key = '" + Network.GenerateKey().ToLowerInvariant() + "' WHERE id = 1");
			Restart();
			Assert.False(Network.userPremium);
			Assert.True(Active("UI Root/Main Menu/Buttons/Upgrade"));
		}

		[Fact]
		public void NotPremiumSeesAnInterstitialBeforePlayAndAfterAGameAndAnalyticsLogsTheScreens () {
			bool overlayShown = false;
			Action<string> shown = location => overlayShown = Active("UI Root/Clear Overlay");
			CBManager.didShowInterstitialEvent += shown;
			try {
				string output = Play();
				Assert.True(overlayShown);
				Assert.False(Active("UI Root/Clear Overlay"));
				Assert.Contains("GoogleAnalytics: screen Loading Singleplayer", output);
				Assert.Contains("GoogleAnalytics: screen Playing Singleplayer", output);

				overlayShown = false;
				output = game.Run("send Game ExitToMainMenu", "frames 3"); // no video is available: an interstitial instead
				Assert.True(overlayShown);
				Assert.False(Active("UI Root/Clear Overlay"));
				Assert.Contains("GoogleAnalytics: screen Main Menu", output);
			} finally {
				CBManager.didShowInterstitialEvent -= shown;
			}
		}
	}
}
