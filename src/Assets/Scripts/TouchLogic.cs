using UnityEngine;

public class TouchLogic : MonoBehaviour {
	// Each finished touch is a tap
	public virtual void Update() {
		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Ended && IsTapOnThis(touch)) {
				OnTap(touch);
			}
		}
	}
	
	protected virtual bool IsTapOnThis(Touch touch) {
		return true;
	}
	
	public virtual void OnTap(Touch touch) {
	}
}
