/*
 * One friend row in an invite list. Clicking it flips its checkbox, recolors the button and asks
 * the parent list to recount which rows are checked.
 */
using UnityEngine;

public class InvitableFriendBehavior : MonoBehaviour {	
	public FBFriend data;
	
	private UIToggle checkbox;
	private UIButton button;
	
	public bool isChecked {
		get { return checkbox.value; }
		set { SetChecked(value); }
	}
	
	/// <summary>
	/// References are fetched again on each enable, so they are ready before any click.
	/// </summary>
	void OnEnable() {
		// Get component references
        checkbox = gameObject.GetComponentInChildren<UIToggle>();
        button = gameObject.GetComponent<UIButton>();
    }
	
	void OnClick() {	
		SetChecked(!checkbox.value);
		
		InviteListBehavior listScript = gameObject.GetComponentInParent<InviteListBehavior>();
		listScript.UpdateCheckedList();
	}
	
	void SetChecked(bool value) {
		checkbox.value = value;
		if (checkbox.value == true) {
			// A checked row keeps the pressed color as its default look, and unchecking it
			// restores the normal color.
			button.defaultColor = button.pressed;
		} else {
			button.ResetDefaultColor();
		}
	}
}
