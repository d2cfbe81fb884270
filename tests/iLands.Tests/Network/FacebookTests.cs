using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Facebook login, the islands list and invites, through NetworkGUIBehavior and InviteListBehavior with the Facebook stand-in.
	[Collection("Game")]
	public class FacebookTests : ServerTest {
		[Fact]
		public void LoginListsMyIslandAndFriendsWhoPlayWithTheirPictures() {
			TestGame game = Net.Login(server, "bob");
			Assert.Equal(new[] { "My iLand", "Add Friend", "Alice" }, Net.Items());
			Assert.Equal("100002", NetworkHelper.networkScript.userName);
			Assert.Equal("Bob", NetworkHelper.networkScript.displayName);
			Transform list = Host.FindPath(Net.List).transform;
			Net.Until(game, () => list.GetChild(2).GetComponentInChildren<UITexture>().mainTexture != null);
		}

		[Theory]
		[InlineData("999999", "There was a problem connecting to Facebook.")]
		[InlineData(null, null)]
		public void UnknownUserShowsTheFacebookAlertAndCancelGoesBackToTheMenu(string user, string alert) {
			TestGame game = Net.Login(server, user);
			game.Run("frames 10");
			Assert.Equal(alert, Net.Alert());
			Assert.True(Host.FindPath("UI Root/Main Menu").activeSelf);
			Assert.False(FB.IsLoggedIn);
		}

		[Fact]
		public void InviteListsFriendsWhoDoNotPlayAndSendsTheRequest() {
			TestGame game = Net.Login(server, "alice");
			game.Run("click \"" + Net.List + "/Item(Clone)[1]\"");
			const string window = "UI Root/Invite Window/Window/", friends = window + "Scroll View/Friend List";
			Net.Until(game, () => Host.FindPath(friends).transform.childCount == 2);
			Assert.Equal("Dave Dyer", Host.FindPath(friends).GetComponentInChildren<UILabel>().text);
			game.Run("set \"" + window + "Search Input\" erin", "frames 70");
			Assert.Equal(1, Host.FindPath(friends).transform.childCount);
			UIButton invite = Host.FindPath(window + "Invite Button").GetComponent<UIButton>();
			Assert.False(invite.isEnabled);
			game.Run("click \"" + friends + "/Friend(Clone)\"");
			Assert.True(invite.isEnabled);
			game.Run("click \"" + window + "Invite Button\"", "frames 3");
			Assert.False(Host.FindPath("UI Root/Invite Window").activeSelf);
		}
	}
}
