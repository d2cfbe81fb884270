/*
 * Drives the window for creating a new world. The create button is enabled only while the name
 * input is non-empty. Create parses the chosen type, stores the world through DatabaseHelper,
 * refreshes the game list and closes the window. The pan methods move the window after a
 * half-second delay.
 */
using System.Collections;
using UnityEngine;

public class CreateWindowBehavior : MonoBehaviour {
	private UIInput nameInput;
	private UIPopupList typePopupList;
	private UIButton createButton;
	
	private NetworkGUIBehavior networkGUIScript;
	private ScrollListBehavior scrollListScript;
	
	void Awake() { 
		// Get component references
		nameInput = transform.Find("Name Input").GetComponent<UIInput>();
		typePopupList = transform.Find("Type Popup List").GetComponent<UIPopupList>();
		createButton = transform.Find("Create Button").GetComponent<UIButton>();
		
		// Disable create button by default
		createButton.isEnabled = false;
				
		// Find NGUI scripts
		networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
		scrollListScript = networkGUIScript.gameList.GetComponent<ScrollListBehavior>();
	}
	
	public void NameInputChanged() {
		createButton.isEnabled = nameInput.value != string.Empty;
	}
	
	public void PanUp() {
		StartCoroutine(PanUpDelayed());
	}
	
	public void PanDown() {
		StartCoroutine(PanDownDelayed());
	}
			
	private IEnumerator PanUpDelayed() {
		yield return new WaitForSeconds(0.5f);
		// Runs 0.5 s after PanUp and lifts the window to local y = 120.
		transform.localPosition = new Vector3(0f, 120f, 0f);
	}
	
	private IEnumerator PanDownDelayed() {
		yield return new WaitForSeconds(0.5f);
        ResetPosition(); // Only reset after currently playing animation is done
	}
	
	public void ResetPosition() {
		transform.localPosition = new Vector3(0f, 0f, 0f);		
	}
	
	public void ResetState() {
		nameInput.value = string.Empty;
		typePopupList.value = WorldType.Normal.ToString();
	}
	
	public void Create() {
		string worldName = nameInput.value;
		// Enum.Parse throws if the popup text is not a WorldType member name, so the popup entries
		// must match the enum names exactly, as ResetState writes them with ToString.
		WorldType worldType = (WorldType) System.Enum.Parse(typeof(WorldType), typePopupList.value);
		
		DatabaseHelper.CreateWorld(worldName, worldType);
		// UpdateList must run first so that numItems counts the new world before an entry is
		// selected from it.
		scrollListScript.UpdateList();
		scrollListScript.UpdateSelected(scrollListScript.numItems - 2);
		networkGUIScript.HideCreateWindow();
	}
}
