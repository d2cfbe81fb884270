/*
 * Builds the game scene in code: three shared materials go to the game, the ocean and the chunk
 * prefabs; then come the player, the world with one blank texture per BlockTexture value and six
 * chunk and cluster prefabs, and finally two UI trees set far from the world. The three cameras
 * split the work by layer: the player's camera skips both UI layers, and each orthographic camera
 * sees only its own layer and draws after the one before it (depth 0, 1, 2), clearing only depth.
 * ScreenBehavior is the shared hub whose overlay, chat, menu and window fields BuildGUI and
 * BuildNGUI fill.
 */
using System;
using UnityEngine;

namespace Example {
	// Scene 1, "Game": the world and its meshes, the player with its camera and touch pads, the 3D item bar and
	// inventory ("GUI", seen by its own orthographic camera) and the NGUI panels, menus and windows ("NGUI").
	public static class GameScene {
		public static void Build() {
			Material terrain = Parts.Material();
			Material terrainAlpha = Parts.Material();
			// The same three instances are shared: terrain by land chunks, land clusters and the
			// ocean floor; water by the ocean and the water chunks and clusters; terrainAlpha by
			// the transparent ones.
			Material water = Parts.Material();

			GameObject game = Parts.Make("Game", null);
			ScreenBehavior screen = game.AddComponent<ScreenBehavior>();
			GameBehavior gameScript = game.AddComponent<GameBehavior>();
			game.AddComponent<TimeBehavior>();
			gameScript.terrainMaterial = terrain;
			gameScript.terrainAlphaMaterial = terrainAlpha;
			gameScript.waterMaterial = water;
			screen.overlayTexture = Parts.Blank(16);
			screen.clearTexture = Parts.Blank(16);

			Parts.Make("Sky Dome", null).AddComponent<TOD_Sky>();
			Parts.Make("Ocean", null).AddComponent<OceanBehavior>().material = water;
			Parts.Make("Ocean Floor", null).AddComponent<OceanFloorBehavior>().material = terrain;
			Parts.Make("Boundaries", null).AddComponent<BoundariesBehavior>();
			Parts.Make("Land", null);
			Parts.Make("Water", null);
			Parts.Make("Transparent", null);

			BuildPlayer(); // before the world, so that the player has its world when the world spawns it
			WorldBehavior world = Parts.Make("World", null).AddComponent<WorldBehavior>();
			// One blank 16 by 16 texture per BlockTexture value keeps the array's length equal to
			// the enum's.
			int textures = Enum.GetValues(typeof(BlockTexture)).Length;
			world.worldTextures = new Texture2D[textures];
			for (int i = 0; i < textures; i ++)
				world.worldTextures[i] = Parts.Blank(16);
			// Every chunk prefab is named Chunk and every cluster Cluster; only the behaviour type
			// and the material tell them apart.
			world.chunkLandPrefab = Prefab<ChunkLandBehavior>("Chunk", terrain);
			world.chunkWaterPrefab = Prefab<ChunkWaterBehavior>("Chunk", water);
			world.chunkTransparentPrefab = Prefab<ChunkTransparentBehavior>("Chunk", terrainAlpha);
			world.clusterLandPrefab = Prefab<ClusterBehavior>("Cluster", terrain);
			world.clusterWaterPrefab = Prefab<ClusterBehavior>("Cluster", water);
			world.clusterTransparentPrefab = Prefab<ClusterBehavior>("Cluster", terrainAlpha);

			BuildGUI(screen);
			BuildNGUI(screen);
		}

		/// <summary>
		/// T needs a public field named material: GetField returns null otherwise, and SetValue
		/// then throws.
		/// </summary>
		static Transform Prefab<T>(string name, Material material) where T : MonoBehaviour {
			GameObject go = Parts.Make(name, null);
			T script = go.AddComponent<T>();
			typeof(T).GetField("material").SetValue(script, material);
			return Host.Asset(go).transform;
		}

		// The player: a body 1 wide and 2 high, eyes near its top, looking a little down; moved by two touch pads.
		static void BuildPlayer() {
			GameObject player = Parts.Make("Player", null);
			player.tag = "Character";
			Parts.Box(player, Vector3.zero, new Vector3(1, 2, 1), Parts.Material(), false);
			CharacterController controller = player.AddComponent<CharacterController>();
			controller.height = 2;
			// Height 2 matches the box, and a 0.4 radius gives a capsule 0.8 wide inside the body
			// that is 1 wide.
			controller.radius = 0.4f;
			player.AddComponent<CharacterMotor>();
			PlayerBehavior playerScript = player.AddComponent<PlayerBehavior>();
			playerScript.moveTouchPad = TouchPad(player, "Move Pad", new Rect(0, 0, 240, 240));
			// The right pad starts 240 pixels from the right edge, using Host.screenWidth as it is
			// at build time: with a width of 1024 it spans x 784 to 1024.
			playerScript.jumpTouchPad = TouchPad(player, "Jump Pad", new Rect(Host.screenWidth - 240, 0, 240, 240));

			// 0.6 above the centre puts the eye 0.4 below the body's top at 1.
			GameObject eye = Parts.Make("Main Camera", player, new Vector3(0, 0.6f, 0));
			eye.tag = "MainCamera";
			eye.transform.localRotation = Quaternion.Euler(30, 0, 0);
			Camera camera = eye.AddComponent<Camera>();
			camera.fieldOfView = 60;
			camera.depth = 0;
			// Clears both UI layers' bits from an all-ones mask, so the world camera draws neither
			// UI tree.
			camera.cullingMask = ~((1 << Parts.guiLayer) | (1 << Parts.nguiLayer));
		}

		static TouchPad TouchPad(GameObject parent, string name, Rect area) {
			TouchPad pad = Parts.Make(name, parent).AddComponent<TouchPad>();
			pad.area = area;
			return pad;
		}

		// The item bar (five blocks, the inventory icon, the destroy icon) at the top, the inventory below it,
		// the overlay behind them; all tapped through "GUI/Camera".
		static void BuildGUI(ScreenBehavior screen) {
			// Its camera is a child at z -10, so it looks along +z at the GUI wherever the tree is
			// placed.
			GameObject gui = Parts.Make("GUI", null, new Vector3(-1000, 0, 0));
			gui.layer = Parts.guiLayer;
			GUIBehavior guiScript = gui.AddComponent<GUIBehavior>();
			guiScript.inventoryItemPrefab = InventoryItemPrefab();

			GameObject eye = Parts.Make("Camera", gui, new Vector3(0, 0, -10));
			Camera camera = eye.AddComponent<Camera>();
			camera.orthographic = true;
			// Half the view height, so the view is 14 units tall, the same height as the overlay
			// box.
			camera.orthographicSize = 7;
			camera.depth = 1;
			// Clearing depth only draws it over the world camera's image.
			camera.clearFlags = CameraClearFlags.Depth;
			camera.cullingMask = 1 << Parts.guiLayer;

			Material material = Parts.Material();
			Parts.Box(Parts.Make("Item Bar Background", gui, new Vector3(-1, 5.9f, 2)), Vector3.zero, new Vector3(17, 2, 0.1f), material, false);
			GameObject bar = Parts.Make("Item Bar", gui, new Vector3(-8.5f, 5.3f, 0));
			Parts.Make("Build Items", bar);
			Parts.Box(Parts.Make("Item Selector", bar, new Vector3(0.86f, 0.57f, 1)), Vector3.zero, new Vector3(1.6f, 1.6f, 0.1f), material, false);
			// Slots are 2.27 apart: the inventory icon takes slot 5 (x 11.35) and the destroy icon
			// slot 6 (x 13.62).
			GameObject inventoryIcon = Parts.Make("Inventory Icon", bar, new Vector3(5 * 2.27f, 0, 0));
			// The 1.2 box offset by 0.6 spans 0 to 1.2 on x and y from the icon's origin, and its
			// collider is what a tap hits.
			Parts.Box(inventoryIcon, new Vector3(0.6f, 0.6f, 0), new Vector3(1.2f, 1.2f, 0.2f), material, true);
			inventoryIcon.AddComponent<InventoryIconBehavior>();
			GameObject destroyIcon = Parts.Make("Destroy Icon", bar, new Vector3(6 * 2.27f, 0, 0));
			Parts.Box(destroyIcon, new Vector3(0.6f, 0.6f, 0), new Vector3(1.2f, 1.2f, 0.2f), material, true);
			destroyIcon.AddComponent<DestroyIconBehavior>();

			Parts.Make("Inventory", gui, new Vector3(-8.6f, 3.2f, 0));
			screen.guiOverlay = Parts.Make("Overlay", gui, false);
			// Centred 5 behind the GUI plane, the 21 by 14 box fills the orthographic view and has
			// a collider.
			Parts.Box(screen.guiOverlay, new Vector3(0, 0, 5), new Vector3(21, 14, 0.1f), Parts.Material(), true);
			screen.guiOverlay.AddComponent<OverlayBehavior>();

			Transform particles = Parts.Make("Particles", null).AddComponent<ParticleRenderer>().transform;
			particles.GetComponent<ParticleRenderer>().material = Parts.Material();
			// Particles is built as a root; the asset made from it is what BlockControlBehavior
			// keeps.
			Parts.Make("Block Control", gui).AddComponent<BlockControlBehavior>().particlesPrefab = Host.Asset(particles.gameObject).transform;
		}

		// One block of the item bar or inventory: "Block" draws and takes taps, "Lock" marks a premium block.
		static Transform InventoryItemPrefab() {
			GameObject item = Parts.Make("Item", null);
			item.layer = Parts.guiLayer;
			Parts.Make("Block", item).AddComponent<BlockBehavior>().material = Parts.Material();
			// Lock starts inactive and gets no collider.
			Parts.Box(Parts.Make("Lock", item, false), new Vector3(0.8f, 0.2f, -0.6f), new Vector3(0.4f, 0.4f, 0.1f), Parts.Material(), false);
			return Host.Asset(item).transform;
		}

		// The NGUI panels: navigation buttons, chat box and window, game menu, premium window and their overlay.
		static void BuildNGUI(ScreenBehavior screen) {
			// Set 1000 down on y; its camera is a child 10 in front of it.
			GameObject ngui = Parts.Make("NGUI", null, new Vector3(0, -1000, 0));
			ngui.layer = Parts.nguiLayer;
			Camera camera = Parts.Make("Camera", ngui, new Vector3(0, 0, -10)).AddComponent<Camera>();
			camera.orthographic = true;
			// Depth 2 draws after the GUI camera at depth 1.
			camera.depth = 2;
			camera.clearFlags = CameraClearFlags.Depth;
			camera.cullingMask = 1 << Parts.nguiLayer;

			GameObject panel = Parts.Make("Navigation Panel", ngui);
			panel.AddComponent<UIPanel>();
			GameObject flight = Parts.Button(panel, "Flight Button", "Fly", null);
			flight.AddComponent<FlightButtonBehavior>();
			Parts.Button(panel, "Chat Button", "Chat", null).AddComponent<ChatButtonBehavior>().flightButton = flight;
			Parts.Button(panel, "Game Menu Button", "Menu", null).AddComponent<GameMenuButtonBehavior>();
			panel.AddComponent<NavigationPanelBehavior>();

			screen.chatBox = Parts.Make("Chat Box", ngui);
			Parts.Label(Parts.Make("Container", screen.chatBox), "Label", string.Empty);
			screen.chatWindow = Parts.Make("Chat Window", ngui, false);
			ChatWindowBehavior chat = screen.chatWindow.AddComponent<ChatWindowBehavior>();
			// Passing null leaves onChange unset; onSubmit calls InputSubmitted when Return is
			// released while the input is selected.
			Parts.Input(screen.chatWindow, "Input", chat, null).GetComponent<Wire>().onSubmit = "InputSubmitted";
			GameObject scrollView = Parts.Make("Scroll View", screen.chatWindow);
			scrollView.AddComponent<UIScrollView>();
			Parts.Label(scrollView, "Label", string.Empty);

			screen.gameMenu = Parts.Make("Game Menu", ngui, false);
			// Resume and Exit call methods on ScreenBehavior itself.
			Parts.Button(screen.gameMenu, "Resume Button", "Resume", screen, "HideGameMenu");
			Parts.Button(screen.gameMenu, "Exit Button", "Exit to Main Menu", screen, "ExitToMainMenu");

			screen.premiumWindow = Parts.Make("Premium Window", ngui, false);
			Parts.Label(screen.premiumWindow, "Title", "Upgrade to Premium: every block, more iLands, flight, no ads");
			Parts.Button(screen.premiumWindow, "Buy Button", "Buy", screen, "BuyPremium");
			Parts.Button(screen.premiumWindow, "Close Button", "Close", screen, "HidePremiumWindow");

			screen.nguiOverlay = Parts.Make("Overlay", ngui, false);
			screen.nguiOverlay.AddComponent<UIPanel>();
		}
	}
}
