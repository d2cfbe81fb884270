/*
 * When tapped, opens the inventory through the GUIBehavior on the object named "GUI".
 */
using UnityEngine;

public class InventoryIconBehavior : TouchLogic3D {		
	private GUIBehavior guiScript;
	
	void Start() {
		guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
	}

	public override void OnTap(Touch touch) {
		guiScript.ActivateInventory();
	}
}
