using UnityEngine;

public class TouchPad : MonoBehaviour {
	// Screen area in pixels
	public Rect area;
	
	public bool touchDown {
		get {
			Vector2 offset;
			return FindTouch(out offset);
		}
	}
	
	// Offset of the touch from the centre of the area, -1 to 1 on each axis
	public Vector2 position {
		get {
			Vector2 offset;
			FindTouch(out offset);
			return offset;
		}
	}
	
	bool FindTouch(out Vector2 offset) {
		foreach (Touch touch in Input.touches) {
			bool down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
			if (down && area.Contains(touch.position)) {
				offset = new Vector2((touch.position.x - area.center.x) / (area.width / 2), (touch.position.y - area.center.y) / (area.height / 2));
				return true;
			}
		}
		
		offset = Vector2.zero;
		return false;
	}
}
