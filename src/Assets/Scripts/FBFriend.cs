/// <summary>
/// Holds a friend's id, name and image URL, all set by the constructor.
/// </summary>
public class FBFriend {
	public string id;
	public string name;
	public string imageUrl;
	
	public FBFriend(string id, string name, string imageUrl) {
		this.id = id;
		this.name = name;
		this.imageUrl = imageUrl;
	}
}
