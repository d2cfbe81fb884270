/*
 * Keeps a button's look in step with the player's fly mode every frame, and flips that mode on
 * click.
 */
using UnityEngine;

public class FlightButtonBehavior : MonoBehaviour {
	private UIButton button;
	private PlayerBehavior playerScript;
	
	void Awake() {
		// Get component references
		button = gameObject.GetComponent<UIButton>();
		
		// Find scripts
		playerScript = GameObject.Find("Player").GetComponent<PlayerBehavior>();
	}
	
	void Update() {
		if (button == null) { return; }
		
		// The state is set every frame, so the button follows flyMode even when something else
		// changes it.
		if (playerScript.flyMode) {
			button.SetState(UIButtonColor.State.Pressed, true);
		} else {
			button.SetState(UIButtonColor.State.Normal, true);
		}
	}
		
	void OnClick() {
		// Toggle player fly mode
		playerScript.flyMode = !playerScript.flyMode;
	}
}
