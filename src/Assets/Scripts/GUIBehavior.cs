using System.Collections.Generic;
using UnityEngine;

public class GUIBehavior : MonoBehaviour {
	public const int buildItemsCount = 5;

	public Transform inventoryItemPrefab;
	
	public GUIMode activeMode;
	public int activeIndex;
	
	// Get component references
	private GameObject itemBarObject;
	private GameObject itemBarBackgroundObject;
	private GameObject inventoryObject;
	private GameObject itemSelectorObject;
	private GameObject buildItemsObject;
	private GameObject blockControlObject;
	
	private List<BlockType> inventory = new List<BlockType>();
	private List<BlockType> buildItems = new List<BlockType>();
	private List<BlockType> freeItems = new List<BlockType>();
	
	// Get script references
	private ScreenBehavior screenScript;
	private NetworkBehavior networkScript;
		
	public bool inventoryActive {
		get { return inventoryObject.activeSelf; }
	}
	
	public BlockType activeBlockType {
		get { return buildItems[activeIndex]; }
	}
	
	void Start() {
		// Get component references
		itemBarObject = GameObject.Find("Item Bar");
		itemBarBackgroundObject = GameObject.Find("Item Bar Background");
		inventoryObject = GameObject.Find("Inventory");
		buildItemsObject = GameObject.Find("Build Items");
		itemSelectorObject = GameObject.Find("Item Selector");
		blockControlObject = GameObject.Find("Block Control");
		
		// Get script references
		screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
		networkScript = NetworkHelper.networkScript;
		
		InitializeInventory();
		InitializeItems();
	}
	
	void Update() {
		bool hasPermission = (networkScript == null || networkScript.hasPermission);
		
		// Toggle item bar if user doesn't have permission to build
		itemBarObject.SetActive(hasPermission);
		itemBarBackgroundObject.SetActive(hasPermission);
		
		// Toggle block control visibility
		blockControlObject.SetActive(hasPermission);
	}
	
	bool LoadPlayerPrefs() {
		if (!PlayerPrefs.HasKey("Item 1")) { 
			return false; 
		} else if (networkScript == null || !networkScript.userPremium) { 
			return false; 
		}
		
		for (int i = 0; i < buildItemsCount; i++) {
			BlockType blockType = (BlockType) System.Enum.Parse(typeof(BlockType), PlayerPrefs.GetString("Item "+ (i + 1)));
			buildItems.Add(blockType);
		}
		
		return true;
	}
	
	void SavePlayerPrefs() {
		for (int i = 0; i < buildItemsCount; i++) {
			PlayerPrefs.SetString("Item "+ (i + 1), buildItems[i].ToString());
		}
		
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Set-up the build item objects.
	/// </summary>
	void InitializeItems() {
		// Replace live items with stored items
		if (!LoadPlayerPrefs()) {
			for (int i = 0; i < buildItemsCount; i++) {
				buildItems.Add(inventory[i]);
			}
		}
		
		// Create block game objects from collected blocks
		RenderItems();
		
		// Hide toggles if user doesn't have permission to build
		bool hasPermission = (networkScript == null || networkScript.hasPermission);
		itemBarObject.SetActive(hasPermission);
		itemBarBackgroundObject.SetActive(hasPermission);
	}
	
	/// <summary>
	/// Create build item objects from build items list.
	/// </summary>
	void RenderItems() {
		// Create new item bar objects to replace build items
		for (int i = 0; i < buildItemsCount; i++) {
			Transform itemObject = Object.Instantiate(inventoryItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as Transform;
			itemObject.name = "Item " + (i + 1);
			itemObject.parent = buildItemsObject.transform;
			itemObject.localScale = new Vector3(1.2f, 1.2f, 1.2f);
			itemObject.localPosition = new Vector3(i * 2.27f, 0f, 0f);
			
			// Find cube object
			Transform blockObject = itemObject.Find("Block").transform;
			BlockBehavior blockScript = blockObject.GetComponent<BlockBehavior>();
			blockScript.CreateCube(buildItems[i]);
		}		
	}
	
	void DestroyItemObjects() {
		foreach (Transform childObject in buildItemsObject.transform) {
			Destroy(childObject.gameObject);
		}
	}
	
	/// <summary>
	/// Set-up the inventory item objects.
	/// </summary>
	void InitializeInventory() {
		// Initialize list of inventory items
		inventory.Add(BlockType.Rock);
		inventory.Add(BlockType.Grass);
		inventory.Add(BlockType.Dirt);
		inventory.Add(BlockType.Stonebrick);
		inventory.Add(BlockType.Wood);
		inventory.Add(BlockType.Planks);
		inventory.Add(BlockType.StoneSlabDouble);
		inventory.Add(BlockType.Stony);
		inventory.Add(BlockType.Redstone);
		inventory.Add(BlockType.Mossy);
		inventory.Add(BlockType.Leaf);
		inventory.Add(BlockType.Bricks);
		inventory.Add(BlockType.Bookshelf);
		inventory.Add(BlockType.Ice);
		inventory.Add(BlockType.Wool);
		inventory.Add(BlockType.TNT);
		inventory.Add(BlockType.Library);
		inventory.Add(BlockType.Candy);
		inventory.Add(BlockType.Pumpkin);
		inventory.Add(BlockType.Plum);
		inventory.Add(BlockType.Cactus);
		inventory.Add(BlockType.Bush);
		inventory.Add(BlockType.Mulberry);
		inventory.Add(BlockType.Bramble);
		inventory.Add(BlockType.Gems);
		inventory.Add(BlockType.Water);
		inventory.Add(BlockType.WaterMoving);
		inventory.Add(BlockType.Lava);
		inventory.Add(BlockType.LavaMoving);
		inventory.Add(BlockType.Quartz);
		inventory.Add(BlockType.MarbleWhite);
		inventory.Add(BlockType.BasaltBricks);
		inventory.Add(BlockType.SandSmooth);
		inventory.Add(BlockType.DirtCobbled);
		inventory.Add(BlockType.BasaltCobbled);
		inventory.Add(BlockType.EndstoneBricks);
		inventory.Add(BlockType.Sandstone);
		inventory.Add(BlockType.Glass);
		inventory.Add(BlockType.Ladder);
		inventory.Add(BlockType.Basalt);
		inventory.Add(BlockType.Marble);
		inventory.Add(BlockType.Sand);
		inventory.Add(BlockType.Gravel);
		inventory.Add(BlockType.Obsidian);
		inventory.Add(BlockType.Clay);
		inventory.Add(BlockType.Snow);
		inventory.Add(BlockType.Cobblestone);
		
		// First set free items
		for (int i = 0; i < buildItemsCount * 4; i++) {
			freeItems.Add(inventory[i]);
		}
		
		// Create block game objects from collected blocks
		RenderInventory();
	}
	
	/// <summary>
	/// Create inventory item objects from inventory list.
	/// </summary>
	void RenderInventory() {
		// Create new item bar objects to replace build items
		for (int i = 0; i < inventory.Count; i++) {
			float offsetX = (i % 10) * 1.8f;
			float offsetY = (i / 10) * -1.8f;
			
			Transform itemObject = Object.Instantiate(inventoryItemPrefab, new Vector3(0, 0, 0), Quaternion.identity) as Transform;
			itemObject.name = "Item " + (i + 1);
			itemObject.parent = inventoryObject.transform;
			itemObject.localPosition = new Vector3(offsetX, offsetY, 0f);
			
			// Find cube object
			Transform blockObject = itemObject.FindChild("Block").transform;
			BlockBehavior blockScript = blockObject.GetComponent<BlockBehavior>();
			blockScript.CreateCube(inventory[i]);
			
			// Show lock icon
			if (networkScript != null && !networkScript.userPremium && !freeItems.Contains(inventory[i])) {
				GameObject lockObject = itemObject.FindChild("Lock").gameObject;
				lockObject.SetActive(true);
			}
		}		
		
		RenderInventoryItems();
		inventoryObject.SetActive(false);
	}
	
	void RenderInventoryItems() {
		foreach (Transform itemObject in inventoryObject.transform) {
			// Find cube object
			Transform blockObject = itemObject.FindChild("Block").transform;
			
			// Reset position and scale
			blockObject.localPosition = new Vector3(0f, 0f, 0f);
			blockObject.localScale = new Vector3(1f, 1f, 1f);
		}	
	}
	
	public void UnlockInventoryItems() {
		foreach (Transform itemObject in inventoryObject.transform) {
			// Find lock gameobject
			GameObject lockObject = itemObject.FindChild("Lock").gameObject;
			
			// Hide lock icon
			lockObject.SetActive(false);
		}	
	}
	
	/// <summary>
	/// Show the inventory.
	/// </summary>
	public void ShowInventory() {
		RenderInventoryItems();
		inventoryObject.SetActive(true);
		screenScript.ShowGUIOverlay();
	}
		
	/// <summary>
	/// Hide the inventory.
	/// </summary>
	public void HideInventory() {
		MoveSelector(activeIndex);
		inventoryObject.SetActive(false);
		screenScript.HideOverlay();
	}
	
	/// <summary>
	/// Toggle the inventory.
	/// </summary>
	public void ToggleInventory() {
		if (inventoryActive) {
			HideInventory();
		} else {
			ShowInventory();
		}
	}
	
	/// <summary>
	/// Activate the inventory.
	/// </summary>
	public void ActivateInventory() {
		MoveSelector(buildItemsCount);
		ShowInventory();
	}
	
	public void ActivateDestroy() {
		activeMode = GUIMode.Destroy;
		activeIndex = 6;
		MoveSelector(activeIndex);
	}
	
	public void ActivateBlock(BlockType blockType) {
		if (inventoryActive) {
			SelectBlock(blockType);
			return;
		}
		
		int blockIndex = buildItems.IndexOf(blockType);
		
		activeMode = GUIMode.Build;
		activeIndex = blockIndex;
		
		MoveSelector(blockIndex);
	}
	
	public void SelectBlock(BlockType blockType) {
		int blockIndex = buildItems.IndexOf(blockType);
		
		// If the block is already in the item bar, multiple instances
		// could crash the game, so we need to remove the current block,
		// and if it's not present, the block at index 4
	 	if (blockIndex > -1) {
			buildItems.RemoveAt(blockIndex);
		} else {
			buildItems.RemoveAt(buildItemsCount - 1);
		}
		
		buildItems.Insert(0, blockType);
		
		// Select the new first block
		activeMode = GUIMode.Build;
		activeIndex = 0;
		MoveSelector(0);
		
		// Update build item objects
		DestroyItemObjects();
		RenderItems();
		
		// Hide the inventory
		ToggleInventory();
		
		// Save the player's chosen toolbar items between sessions
		SavePlayerPrefs();
	}
	
	void MoveSelector(int itemIndex) {
		float offsetX = itemIndex * 2.27f;
		itemSelectorObject.transform.localPosition = new Vector3(0.86f + offsetX, 0.57f, 1f);
	}
}
