using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;

namespace iLands.Tests {
	// A fresh example host for one test, in a new data folder: the test drives it with the example's commands.
	public class TestGame {
		/// <summary>
		/// A new folder for each instance, so no test sees another's data.
		/// </summary>
		public readonly string data = Path.Combine(Path.GetTempPath(), "ilands-test-" + Guid.NewGuid().ToString("N"));

		public TestGame(int serverPort = 0, int webPort = 0, string fbUser = null) {
			Environment.SetEnvironmentVariable("ILANDS_DATA", data);
			// Null removes the variable, so the game uses its default server.
			Environment.SetEnvironmentVariable("ILANDS_SERVER", serverPort == 0 ? null : "127.0.0.1");
			Environment.SetEnvironmentVariable("ILANDS_SERVER_PORT", serverPort == 0 ? null : serverPort.ToString());
			Environment.SetEnvironmentVariable("ILANDS_WEB", webPort == 0 ? null : "127.0.0.1:" + webPort);
			Environment.SetEnvironmentVariable("ILANDS_FB_USER", fbUser);
			Commands.paced = serverPort != 0 || webPort != 0; // only sockets and web requests need real time
			Restart();
		}

		// Starts the game (again) on this data folder, as the next launch of the app would.
		public void Restart() {
			Host.Reset();
			// The database connection is cached in a static field; clearing it makes the next
			// start open this folder's main.db.
			typeof(DatabaseHelper).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Soomla.StoreEvents.OnMarketPurchase = null; // handlers of an earlier start's store
			Soomla.StoreEvents.OnMarketPurchaseStarted = null;
			Commands.Setup();
		}

		// Completes a premium purchase, as the billing service would once paid.
		public void Purchase() {
			// Calls the handler the store registered at the last start; Restart clears it.
			Soomla.StoreEvents.OnMarketPurchase(StoreAssets.PREMIUM, "token", "payload");
		}

		// From the start, once the main menu's buttons show (splash and logo), Solo opens the world list.
		public string OpenSoloList() {
			return Run("frames 125", "click \"UI Root/Main Menu/Buttons/Solo\"", "frames 1");
		}

		// Runs the command lines and returns all they printed.
		public string Run(params string[] lines) {
			string output = string.Empty;
			foreach (string line in lines)
				output += Commands.Run(line);
			return output;
		}
	}
}
