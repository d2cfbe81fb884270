/*
 * Checks the premium upgrade end to end through the test game's command lines: buying through
 * billing that answers unpaid, a completed purchase simulated by TestGame.Purchase, and the key
 * that the next start reads back from the meta table. Every fact gets a fresh TestGame and data
 * folder from the constructor. Restart reuses that folder, so it sees what the first start stored.
 * Chartboost's interstitial event and the printed GoogleAnalytics lines show the ads and screen
 * logging that a user without premium gets.
 */
using System;
using Chartboost;
using Example;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Issue 7: premium through billing (which answers unpaid), granted by StoreBehavior on a completed purchase and
	// kept as a key in main.db; ads and analytics for a user who is not premium.
	[Collection("Game")]
	public class PremiumTests {
		TestGame game;

		/// <summary>
		/// xUnit builds a new instance for each fact, so every test starts on its own data folder
		/// after 150 frames of start-up.
		/// </summary>
		public PremiumTests () {
			game = new TestGame();
			game.Run("frames 150");
		}

		// The next start of the game on the same data folder.
		void Restart () {
			// The same data folder is kept, so main.db and its stored key carry over to the new
			// start.
			game.Restart();
			game.Run("frames 150");
		}

		static NetworkBehavior Network {
			get { return NetworkHelper.networkScript; }
		}

		static bool Active (string path) {
			return Commands.Find(path).activeSelf;
		}

		/// <summary>
		/// Reads the key column of meta row 1, which is null until a purchase has stored a key.
		/// </summary>
		static object StoredKey () {
			return DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 1");
		}

		string Play () {
			return game.Run("click \"UI Root/Main Menu/Buttons/Solo\"", "click \"UI Root/Game Window/Window/Play Button\"", "frames 60");
		}

		// Item 21 is the first block that is not free: it offers premium instead of going to the item bar.
		void TapLockedBlock () {
			game.Run("tap \"GUI/Item Bar/Inventory Icon\"", "frames 2", "tap \"GUI/Inventory/Item 21/Block\"", "frames 2");
			Assert.True(Active("NGUI/Premium Window"));
			Assert.False(Active("GUI/Inventory"));
			// The locked block is not added to the item bar: slot 1 still holds Rock.
			Assert.Contains("Item 1\n    Block, block Rock\n", game.Run("show \"GUI/Item Bar/Build Items\""));
		}

		[Fact]
		public void BuyingPremiumReachesBillingWhichAnswersUnpaid () {
			// None of the main menu's Upgrade, Buy and Restore clicks grants premium, because
			// billing answers unpaid.
			game.Run("click \"UI Root/Main Menu/Buttons/Upgrade\"", "click \"UI Root/Premium Window/Window/Buy Button\"",
				"click \"UI Root/Premium Window/Window/Restore Button\"");
			Assert.False(Network.userPremium);

			Play();
			TapLockedBlock();
			game.Run("click \"NGUI/Premium Window/Buy Button\"");
			Assert.False(Network.userPremium);
			// Nothing is written to meta without a completed purchase, and the lock and the flight
			// button stay as they were.
			Assert.Null(StoredKey());
			Assert.True(Active("GUI/Inventory/Item 21/Lock"));
			Assert.False(Active("NGUI/Navigation Panel/Flight Button"));
		}

		[Fact]
		public void ACompletedPurchaseGrantsPremiumWhichTheNextStartFinds () {
			Play();
			TapLockedBlock();
			game.Purchase();
			Assert.True(Network.userPremium);
			// The stored key is exactly the one the network script generates, which is what the
			// next start compares against.
			Assert.Equal(Network.GenerateKey(), StoredKey());
			Assert.False(Active("UI Root/Main Menu/Buttons/Upgrade"));
			Assert.False(Active("UI Root/Premium Window"));
			Assert.False(Active("NGUI/Premium Window"));
			Assert.False(Active("GUI/Inventory/Item 21/Lock"));
			// Flight opens with the purchase, without a restart.
			game.Run("click \"NGUI/Navigation Panel/Flight Button\"", "frames 1");
			Assert.True(GameObject.Find("Player").GetComponent<PlayerBehavior>().flyMode);

			Restart();
			Assert.True(Network.userPremium);
			Assert.False(Active("UI Root/Main Menu/Buttons/Upgrade"));
			// Play's output carries no Chartboost line once premium is loaded from the stored key.
			Assert.DoesNotContain("Chartboost", Play()); // no ads
			Assert.False(Active("GUI/Inventory/Item 21/Lock"));
			Assert.True(Active("NGUI/Navigation Panel/Flight Button"));
		}

		[Fact]
		public void AWrongKeyInMainDbIsNotPremium () {
			// Stores a key that differs from the generated one only by letter case, and it does
			// not count as premium.
			DatabaseHelper.ExecuteNonQuery("UPDATE meta SET key = '" + Network.GenerateKey().ToLowerInvariant() + "' WHERE id = 1");
			Restart();
			Assert.False(Network.userPremium);
			Assert.True(Active("UI Root/Main Menu/Buttons/Upgrade"));
		}

		[Fact]
		public void NotPremiumSeesAnInterstitialBeforePlayAndAfterAGameAndAnalyticsLogsTheScreens () {
			bool overlayShown = false;
			// Records whether the clear overlay was active at the moment the interstitial showed,
			// not afterwards.
			Action<string> shown = location => overlayShown = Active("UI Root/Clear Overlay");
			CBManager.didShowInterstitialEvent += shown;
			try {
				string output = Play();
				Assert.True(overlayShown);
				// The overlay is gone again once play has started.
				Assert.False(Active("UI Root/Clear Overlay"));
				Assert.Contains("GoogleAnalytics: screen Loading Singleplayer", output);
				Assert.Contains("GoogleAnalytics: screen Playing Singleplayer", output);

				overlayShown = false;
				output = game.Run("click \"NGUI/Navigation Panel/Game Menu Button\"", "click \"NGUI/Game Menu/Exit Button\"", "frames 3"); // no video is available: an interstitial instead
				Assert.True(overlayShown);
				Assert.False(Active("UI Root/Clear Overlay"));
				Assert.Contains("GoogleAnalytics: screen Main Menu", output);
			} finally {
				// The event is static, so the handler is removed even when an assertion fails, and
				// later tests don't run it.
				CBManager.didShowInterstitialEvent -= shown;
			}
		}
	}
}
