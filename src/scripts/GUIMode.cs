/// <summary>
/// Two GUI modes; Build is 0, so it is the default value.
/// </summary>
public enum GUIMode {
	Build,
	Destroy
}
