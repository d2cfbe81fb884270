/*
 * Builds the lobby scene's objects in code: StoreEvents and GoogleAnalytics are made once and kept
 * through scene loads with DontDestroyOnLoad, and the Network object gets a NetworkGUIBehavior
 * whose fields point at each window built under UI Root. Buttons are wired through Parts to method
 * names on the GUI, the store or a window's script, so a click runs that method by reflection.
 * Three prefabs, for list items, invitable friends and remote players, are built and handed to
 * Host.Asset before they are assigned.
 */
using UnityEngine;

namespace Example {
	// Scene 0, "Disconnection": the splash, the main menu, the world lists and the windows under "UI Root", run by "Network".
	// They last across scenes, so going back to this scene finds them and makes them once.
	public static class DisconnectionScene {
		public static void Build() {
			// Each root is checked on its own, so a missing StoreEvents is remade even when
			// GoogleAnalytics already exists.
			if (!Parts.Exists("StoreEvents"))
				Object.DontDestroyOnLoad(Parts.Make("StoreEvents", null).AddComponent<StoreBehavior>().gameObject);
			if (!Parts.Exists("GoogleAnalytics"))
				Object.DontDestroyOnLoad(Parts.Make("GoogleAnalytics", null).AddComponent<GoogleAnalytics>().gameObject);
			// Once Network exists, nothing below is built again.
			if (Parts.Exists("Network"))
				return;

			GameObject network = Parts.Make("Network", null);
			NetworkBehavior networkScript = network.AddComponent<NetworkBehavior>();
			NetworkGUIBehavior gui = network.AddComponent<NetworkGUIBehavior>();
			network.AddComponent<AdManagerBehavior>();
			// Copies the values that Commands.Setup read.
			networkScript.serverName = Commands.serverName;
			networkScript.serverPort = Commands.serverPort;
			networkScript.networkPlayerPrefab = NetworkPlayerPrefab();
			gui.closeButtonIcon = Parts.Blank(16);

			GameObject root = Parts.Make("UI Root", null);
			// Parts.Make gives each child its parent's layer, so every object made under this root
			// is on the NGUI layer.
			root.layer = Parts.nguiLayer;
			root.AddComponent<UIRootBehavior>();
			Parts.Label(root, "Login Message", string.Empty);
			Parts.Label(root, "Debug Message", string.Empty);

			gui.splash = Parts.Make("Splash", root);
			gui.splash.AddComponent<UIPanel>();
			Parts.Make("Texture", gui.splash).AddComponent<UITexture>();

			gui.mainMenu = Parts.Make("Main Menu", root);
			Parts.Make("Logo", gui.mainMenu).AddComponent<UITexture>();
			// Made inactive, so Commands.Click reports its buttons as inactive until something
			// switches Buttons on.
			GameObject buttons = Parts.Make("Buttons", gui.mainMenu, false);
			Parts.Button(buttons, "Solo", "Solo", gui, "StartSoloGame");
			Parts.Button(buttons, "Facebook", "Facebook", gui, "StartFacebookGame");
			Parts.Button(buttons, "Upgrade", "Upgrade", gui, "ShowPremiumWindow");

			GameObject window = Parts.Window(root, "Game Window", "Choose an iLand");
			// Parts.Window returns the inner Window child; the GUI field holds its parent, the
			// outer object that starts inactive.
			gui.gameWindow = window.transform.parent.gameObject;
			GameObject scrollView = Parts.Make("Scroll View", window);
			scrollView.AddComponent<UIPanel>();
			scrollView.AddComponent<UIScrollView>();
			gui.gameList = Parts.Make("Game List", scrollView);
			ScrollListBehavior list = gui.gameList.AddComponent<ScrollListBehavior>();
			list.listItemPrefab = ListItemPrefab();
			list.addWorldTexture = Parts.Blank(16);
			list.addUserTexture = Parts.Blank(16);
			// No target means no Wire, so a click reaches only the components' own OnClick methods
			// through SendMessage.
			Parts.Button(window, "Play Button", "Play", null).AddComponent<PlayButtonBehavior>();
			// Wire calls HideGameWindow and then ShowMainMenu, in that order, on each click.
			Parts.Button(window, "Back Button", "Back", gui, "HideGameWindow", "ShowMainMenu");

			window = Parts.Window(root, "Premium Window", "Upgrade to Premium: every block, more iLands, flight, no ads");
			gui.premiumWindow = window.transform.parent.gameObject;
			// GameObject.Find sees it because StoreEvents is made at the top of Build or kept from
			// an earlier load, and it is active.
			StoreBehavior store = GameObject.Find("StoreEvents").GetComponent<StoreBehavior>();
			Parts.Button(window, "Buy Button", "Buy", store, "BuyPremium");
			Parts.Button(window, "Restore Button", "Restore", store, "RestorePremium");
			Parts.Button(window, "Close Button", "Close", gui, "HidePremiumWindow");

			window = Parts.Window(root, "Create Window", "Create New iLand");
			gui.createWindow = window.transform.parent.gameObject;
			CreateWindowBehavior create = window.AddComponent<CreateWindowBehavior>();
			Parts.Input(window, "Name Input", create, "NameInputChanged");
			UIPopupList types = Parts.Make("Type Popup List", window).AddComponent<UIPopupList>();
			types.items.Add(WorldType.Normal.ToString());
			types.items.Add(WorldType.Flat.ToString());
			// Items are the two WorldType names as strings, with Normal preselected.
			types.value = WorldType.Normal.ToString();
			Parts.Button(window, "Create Button", "Create", create, "Create");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideCreateWindow");

			window = Parts.Window(root, "Settings Window", "iLand Settings");
			gui.settingsWindow = window.transform.parent.gameObject;
			SettingsWindowBehavior settings = window.AddComponent<SettingsWindowBehavior>();
			Parts.Input(window, "Name Input", settings, "NameInputChanged");
			Parts.Button(window, "Save Button", "Save", settings, "Save");
			Parts.Button(window, "Delete Button", "Delete", settings, "Delete");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideSettingsWindow");

			window = Parts.Window(root, "FB Settings Window", "My iLand Settings");
			gui.fbSettingsWindow = window.transform.parent.gameObject;
			FBSettingsWindowBehavior fbSettings = window.AddComponent<FBSettingsWindowBehavior>();
			// No Wire is added, so changing this toggle calls no method.
			Parts.Make("Permission Checkbox", window).AddComponent<UIToggle>();
			Parts.Button(window, "Save Button", "Save", fbSettings, "Save");
			Parts.Button(window, "Reset Button", "Reset", fbSettings, "Reset");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideFBSettingsWindow");

			window = Parts.Window(root, "Invite Window", "Invite Friends");
			gui.inviteWindow = window.transform.parent.gameObject;
			scrollView = Parts.Make("Scroll View", window);
			scrollView.AddComponent<UIPanel>();
			scrollView.AddComponent<UIScrollView>();
			InviteListBehavior invite = Parts.Make("Friend List", scrollView).AddComponent<InviteListBehavior>();
			invite.friendPrefab = FriendPrefab();
			invite.infoLabel = Parts.Label(window, "Info Label", string.Empty).gameObject;
			// Typing calls SearchInputChanged on the invite list through Wire's onChange, either
			// from Wire's check each frame or at once when set with Commands.Set.
			invite.searchInput = Parts.Input(window, "Search Input", invite, "SearchInputChanged").gameObject;
			invite.inviteButton = Parts.Button(window, "Invite Button", "Invite", invite, "InviteCheckedList");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideInviteWindow");

			window = Parts.Window(root, "Delete Window", "Delete this iLand?");
			gui.deleteWindow = window.transform.parent.gameObject;
			// Calls the same SettingsWindowBehavior instance made for the Settings Window, so that
			// window has to be built before this one.
			Parts.Button(window, "Delete Button", "Delete", settings, "ConfirmDelete");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideDeleteWindow");

			window = Parts.Window(root, "Reset Window", "Reset My iLand?");
			gui.resetWindow = window.transform.parent.gameObject;
			// Likewise uses the FB Settings Window's script instance, built above.
			Parts.Button(window, "Reset Button", "Reset", fbSettings, "ConfirmReset");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideResetWindow");

			window = Parts.Window(root, "Alert Window", string.Empty);
			gui.alertWindow = window.transform.parent.gameObject;
			Parts.Button(window, "OK Button", "OK", gui, "HideAlertWindow");

			window = Parts.Window(root, "Quit Window", "Quit iLands?");
			gui.quitWindow = window.transform.parent.gameObject;
			Parts.Button(window, "Quit Button", "Quit", gui, "QuitGame");
			Parts.Button(window, "Cancel Button", "Cancel", gui, "HideQuitWindow");

			// Starts inactive, with only a UIPanel.
			gui.clearOverlay = Parts.Make("Clear Overlay", root, false);
			gui.clearOverlay.AddComponent<UIPanel>();
		}

		// One world or friend tile of the lobby list; "Sprite" is its settings button, shown when selected.
		static Transform ListItemPrefab() {
			// Made as a root with no parent; the transform returned by Host.Asset is what the list
			// keeps.
			GameObject item = Parts.Make("Item", null);
			item.AddComponent<UISprite>();
			item.AddComponent<UIButton>();
			item.AddComponent<ScrollListItemBehavior>();
			Parts.Label(item, "Label", string.Empty);
			Parts.Make("Texture", item).AddComponent<UITexture>();
			GameObject settings = Parts.Make("Sprite", item, false);
			settings.AddComponent<UISprite>();
			settings.AddComponent<UIButton>();
			settings.AddComponent<ScrollListItemSettingsBehavior>();
			return Host.Asset(item).transform;
		}

		static Transform FriendPrefab() {
			GameObject friend = Parts.Make("Friend", null);
			friend.AddComponent<UISprite>();
			friend.AddComponent<UIButton>();
			Parts.Label(friend, "Label", string.Empty);
			Parts.Make("Texture", friend).AddComponent<UITexture>();
			Parts.Make("Checkbox", friend).AddComponent<UIToggle>();
			friend.AddComponent<InvitableFriendBehavior>();
			return Host.Asset(friend).transform;
		}

		// Another player in a Facebook game: a body of 1 by 2 and a name above it.
		static Transform NetworkPlayerPrefab() {
			GameObject player = Parts.Make("Network Player", null);
			// Tagged Character, like the local player in the Game scene.
			player.tag = "Character";
			// Centred on the origin, the 1 by 2 by 1 box spans -1 to 1 in y and gets no collider.
			Parts.Box(player, Vector3.zero, new Vector3(1, 2, 1), Parts.Material(), false);
			player.AddComponent<NetworkPlayerBehavior>();
			// At 1.3 the name sits 0.3 above the body's top at 1.
			GameObject label = Parts.Make("Label", player, new Vector3(0, 1.3f, 0));
			label.AddComponent<TextMesh>();
			label.AddComponent<NetworkPlayerLabelBehavior>();
			return Host.Asset(player).transform;
		}
	}
}
