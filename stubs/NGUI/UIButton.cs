// Stand-in for NGUI's UIButtonColor and UIButton: a button that keeps its state, colours and whether it is enabled.
using UnityEngine;

public class UIButtonColor : MonoBehaviour {
	public enum State { Normal, Pressed }

	public Color defaultColor = Color.white;
	public Color pressed = new Color(0.72f, 0.72f, 0.72f);
	public State state;
	Color startingColor;

	void Awake() {
		startingColor = defaultColor;
	}

	public void SetState(State state, bool instant) {
		this.state = state;
	}

	public void ResetDefaultColor() {
		defaultColor = startingColor;
	}
}

public class UIButton : UIButtonColor {
	public bool isEnabled = true;
}
