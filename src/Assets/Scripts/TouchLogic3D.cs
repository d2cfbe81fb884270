using System;
using UnityEngine;

public class TouchLogic3D : TouchLogic {
	// The topmost camera whose ray hits anything decides which object is tapped
	protected override bool IsTapOnThis(Touch touch) {
		Camera[] cameras = Camera.allCameras;
		Array.Sort(cameras, (a, b) => b.depth.CompareTo(a.depth));
		
		foreach (Camera camera in cameras) {
			RaycastHit hit;
			if (Physics.Raycast(camera.ScreenPointToRay(touch.position), out hit, float.PositiveInfinity, camera.cullingMask)) {
				return hit.collider.gameObject == gameObject;
			}
		}
		
		return false;
	}
}
