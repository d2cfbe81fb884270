// Stand-in for the Time of Day sky dome (TOD_Sky): keeps the hour and brightness; the sun's colour follows the hour.
using UnityEngine;

public class TOD_Sky : MonoBehaviour {
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_AtmosphereParameters Atmosphere = new TOD_AtmosphereParameters();

	public Color SunColor {
		get {
			float day = Mathf.Clamp01(Mathf.Sin((Cycle.Hour - 6) / 12 * Mathf.PI) * 2);
			return Color.Lerp(new Color(0.1f, 0.1f, 0.2f), new Color(1, 0.95f, 0.85f), day);
		}
	}
}

[System.Serializable]
public class TOD_CycleParameters {
	public float Hour = 12;
}

[System.Serializable]
public class TOD_AtmosphereParameters {
	public float Brightness = 1;
}
