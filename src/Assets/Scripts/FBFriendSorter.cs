using System.Collections.Generic;

// The logged-in user first, then by name.
public class FBFriendSorter : IComparer<FBFriend> {
	public int Compare(FBFriend a, FBFriend b) {
		if (a.id == b.id) {
			return 0;
		}
		if (a.id == FB.UserId) {
			return -1;
		}
		if (b.id == FB.UserId) {
			return 1;
		}
		return string.Compare(a.name, b.name);
	}
}
