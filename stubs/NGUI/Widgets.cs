// Stand-in for NGUI's widgets (UILabel, UISprite, UITexture, UIPanel, UIInput, UIToggle, UIPopupList, UIScrollView): components that keep their values.
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour {
	public string text = string.Empty;
}

public class UISprite : UIRect {
}

public class UITexture : MonoBehaviour {
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour {
	public float alpha = 1f;
}

public class UIInput : MonoBehaviour {
	public string value = string.Empty;
	public bool isSelected;
}

public class UIToggle : MonoBehaviour {
	public bool value;
}

public class UIPopupList : MonoBehaviour {
	public string value;
	public List<string> items = new List<string>();
}

public class UIScrollView : MonoBehaviour {
	// Nothing scrolls here: the list is always at its start.
	public void ResetPosition() {
	}
}
