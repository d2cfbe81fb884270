/*
 * Shows the game-menu button as pressed while the game menu is open, and opens the menu on click.
 */
using UnityEngine;

public class GameMenuButtonBehavior : MonoBehaviour {
	private UIButton button;
		
	// Get script references
	private ScreenBehavior screenScript;
	
	void Awake() {
		// Get component references
		button = gameObject.GetComponent<UIButton>();
				
		// Find scripts
		screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
	}
	
	void Update() {
		if (screenScript.gameMenu.activeSelf) {
			button.SetState(UIButtonColor.State.Pressed, true);
		} else {
			button.SetState(UIButtonColor.State.Normal, true);
		}
	}
	
	/// <summary>
	/// A click always calls ShowGameMenu and never closes the menu.
	/// </summary>
	void OnClick() {
		screenScript.ShowGameMenu();
	}
}
