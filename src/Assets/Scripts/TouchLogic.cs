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
	
	// A tap that a camera drawn over the main one takes (it hits one of that camera's colliders) is not a tap on the world
	protected virtual bool IsTapOnThis(Touch touch) {
		foreach (Camera camera in Camera.allCameras) {
			RaycastHit hit;
			if (camera.depth > Camera.main.depth && Physics.Raycast(camera.ScreenPointToRay(touch.position), out hit, float.PositiveInfinity, camera.cullingMask)) {
				return false;
			}
		}
		return true;
	}
	
	public virtual void OnTap(Touch touch) {
	}
}
