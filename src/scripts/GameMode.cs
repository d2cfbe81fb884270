/// <summary>
/// Singleplayer (0, the default) or Facebook.
/// </summary>
public enum GameMode {
	Singleplayer,
	Facebook
}
