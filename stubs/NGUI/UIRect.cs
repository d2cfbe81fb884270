// Stand-in for NGUI's UIRect anchors: they keep their targets and offsets; nothing is laid out.
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
	[System.Serializable]
	public class AnchorPoint {
		public Transform target;
		public float relative;
		public float absolute;

		public void Set(float relative, float absolute) {
			this.relative = relative;
			this.absolute = absolute;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public void SetAnchor(Transform target) {
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = target;
	}

	// Widgets are not drawn, so there is no layout to bring up to date.
	public void UpdateAnchors() {
	}
}
