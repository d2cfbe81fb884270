using UnityEngine;

public class GameBehavior : MonoBehaviour {
	// Environment Colors
	public Material terrainMaterial;
	public Material terrainAlphaMaterial;
	public Material waterMaterial;
	
	public Color waterColor = new Color(0.5f, 0.8f, 1f);
	public Color ambientColor = new Color(1f, 1f, 1f);
	
	// World Hour Save Period
	private float saveHourPeriod = 10f; // seconds
		
	// Get script references
	private World world;
	private TOD_Sky sky;
	private TimeBehavior timeScript;
	private NetworkBehavior networkScript;
	private CharacterMotor motorScript;
	
	/// <summary>
	/// Seconds accumulated since the world hour was last written.
	/// </summary>
	private float lastHourSavedTime;
	
	void Start() {
		// Get component references		
		world = World.gameInstance;
		sky = GameObject.Find("Sky Dome").GetComponent<TOD_Sky>();
		timeScript = GetComponent<TimeBehavior>();
		networkScript = NetworkHelper.networkScript;
		motorScript = GameObject.Find("Player").GetComponent<CharacterMotor>();
		
		// Get the world hour from the database if we're running in single player mode
		if (networkScript != null && networkScript.gameMode == GameMode.Singleplayer) {
			// Single quotes are doubled so the identifier stays inside the SQL string literal.
			string query = "SELECT hour FROM world WHERE id = '" + networkScript.worldIdentifier.Replace("'", "''") + "'";
			float hour = (float) System.Convert.ToDouble(DatabaseHelper.ExecuteScalar(query));
			timeScript.hourOfDay = hour;
		}
	}
	
	void Update() {
		SetRenderSettings();
		SetTime();
		
		// Save the world hour if we're running in single player mode
		if (networkScript != null && networkScript.gameMode == GameMode.Singleplayer) {		
			SaveHour();
		}
	}
	
	/// <summary>
	/// Change the render settings based on sun's color.
	/// </summary>
	void SetRenderSettings() {				
		Color ambient;
		Color fogColor;
		float fogDensity;
		
		// Set terrain colors
		Color sunColor = sky.SunColor + new Color(0.4f, 0.4f, 0.4f);
		terrainMaterial.SetColor("_Color", sunColor);
		terrainAlphaMaterial.SetColor("_Color", sunColor);
		
		// Set water horizon color
		Color horizonColor = waterColor * sky.SunColor * 1.8f;
		waterMaterial.SetColor("_horizonColor", horizonColor);
				
		// Set underwater colors
		if (Submerged()) {
			ambient = waterColor;
			
			// Apply a source darkness tint as well
			Transform cameraTransform = Camera.main.transform;
			// The casts truncate toward zero, and world lookups take arguments in x, z, y order.
			int x = (int) cameraTransform.position.x;
			int z = (int) cameraTransform.position.z;
			int y = (int) cameraTransform.position.y;
			
			float lightLevel = world.GetBlockLightLevel(x, z, y, BlockLightType.Sky);
			fogColor = (sky.SunColor - new Color(0.85f, 0.7f, 0.6f));			
			// The tint scales linearly with sky light: level 15 keeps the full tint, and 0 gives
			// black.
			fogColor = (fogColor * lightLevel) / 15;
		
			// Set thicker fog
			fogDensity = 0.04f; 		
		} else {						
			ambient = ambientColor;
			fogColor = horizonColor * 0.6f;
			
			// Set fog density to default value
			fogDensity = 0.008f;
		}
		
		// Adjust render settings
		RenderSettings.ambientLight = ambient;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogDensity = fogDensity;
	}
	
	void SetTime() {
		sky.Cycle.Hour = timeScript.hourOfDay;
		
		// Brightness rises to 1.4 at 9 and 15, falls back to 1 at 12 and 18, and stays at 1
		// outside 6 to 18. For example, hour 7.5 gives 1.2.
		if (timeScript.hourOfDay > 6f && timeScript.hourOfDay <= 9f) {
			sky.Atmosphere.Brightness = Mathf.Lerp(1f, 1.4f, (timeScript.hourOfDay - 6f) / 3f);
		} else if (timeScript.hourOfDay > 9f && timeScript.hourOfDay <= 12f) {
			sky.Atmosphere.Brightness = Mathf.Lerp(1.4f, 1f, (timeScript.hourOfDay - 9f) / 3f);
		} else if (timeScript.hourOfDay > 12f && timeScript.hourOfDay <= 15f) {
			sky.Atmosphere.Brightness = Mathf.Lerp(1f, 1.4f, (timeScript.hourOfDay - 12f) / 3f);
		} else if (timeScript.hourOfDay > 15f && timeScript.hourOfDay <= 18f) {
			sky.Atmosphere.Brightness = Mathf.Lerp(1.4f, 1f, (timeScript.hourOfDay - 15f) / 3f);
		} else {
			sky.Atmosphere.Brightness = 1f;
		}
	}
	
	/// <summary>
	/// Returns true when the camera is under water.
	/// </summary>	
	bool Submerged() {
		if (motorScript.suspended) {
			Transform cameraTransform = Camera.main.transform;
			int x = (int) cameraTransform.position.x;
			int z = (int) cameraTransform.position.z;
			int y = (int) cameraTransform.position.y;
			
			if (world.GetBlockType(x, z, y) == BlockType.Water) { 
				// Check that there's not air above the block
				if (world.GetBlockType(x, z, y + 1) == BlockType.Air) {
					// Check the player is at or below the water's height
					float waterHeight =  y + Block.GetBlockHeight(BlockType.Water) + 0.01f;
					if (cameraTransform.position.y < waterHeight) {
						return true;
					}
				} else {
					return true;
				}
			}
		}
		
		return false;
	}
	
	void SaveHour() {
		// Saves happen roughly every 10 seconds. The saving frame's deltaTime is not counted, so
		// each interval runs slightly longer.
		if (lastHourSavedTime >= saveHourPeriod) {
			// Invariant culture keeps the decimal point a dot in the SQL, whatever the device
			// locale.
			string hour = timeScript.hourOfDay.ToString(System.Globalization.CultureInfo.InvariantCulture);
			string query = "UPDATE world SET hour = " + hour + " WHERE id = '" + networkScript.worldIdentifier.Replace("'", "''") + "'";
			DatabaseHelper.ExecuteNonQuery(query);
			lastHourSavedTime = 0f;
		} else {
			lastHourSavedTime += Time.deltaTime;
		}
	}
}
