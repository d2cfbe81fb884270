// Stand-in for NGUI's NGUITools: adding a copy of a prefab under a parent and destroying a child.
using UnityEngine;

public static class NGUITools {
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject child = (GameObject) Object.Instantiate(prefab);
		Transform transform = child.transform;
		transform.parent = parent.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		child.layer = parent.layer;
		return child;
	}

	// The child leaves its parent at once, so a loop on the parent's childCount ends.
	public static void Destroy(GameObject obj) {
		obj.transform.parent = null;
		Object.Destroy(obj);
	}
}
