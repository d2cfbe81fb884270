/*
 * A tap on this object closes the inventory and the game menu, each only if it is open.
 */
using UnityEngine;

public class OverlayBehavior : TouchLogic3D
{
	private GUIBehavior guiScript;
	private ScreenBehavior screenScript;
	
	void Start()
	{
		// Both lookups run once, in Start, so the GUI and Game objects must already exist by then.
		guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
		screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
	}
	
	public override void OnTap(Touch touch)
	{
		if(guiScript.inventoryActive)
		{
			guiScript.HideInventory();
		}
		
		if(screenScript.gameMenu.activeSelf)
		{
			screenScript.HideGameMenu();
		}
	}
}
