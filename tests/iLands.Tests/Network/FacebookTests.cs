/*
 * Logs in through Net.Login against the per-test server and checks the island list, failed logins
 * and the invite window. Pictures and friend lists arrive over several frames, so those checks
 * wait with Net.Until.
 */
using Example;
using UnityEngine;
using Xunit;

namespace iLands.Tests {
	// Facebook login, the islands list and invites, through NetworkGUIBehavior and InviteListBehavior with the Facebook stand-in.
	[Collection("Game")]
	public class FacebookTests : ServerTest {
		[Fact]
		public void LoginListsMyIslandAndFriendsWhoPlayWithTheirPictures() {
			TestGame game = Net.Login(server, "bob");
			// The list holds Bob's own island, the Add Friend tile, then friends who play.
			Assert.Equal(new[] { "My iLand", "Add Friend", "Alice" }, Net.Items());
			Assert.Equal("100002", NetworkHelper.networkScript.userName);
			Assert.Equal("Bob", NetworkHelper.networkScript.displayName);
			Transform list = Commands.Find(Net.List).transform;
			// The friend's picture loads after the list is built, so the test waits for the
			// texture.
			Net.Until(game, () => list.GetChild(2).GetComponentInChildren<UITexture>().mainTexture != null);
		}

		[Theory]
		[InlineData("999999", "There was a problem connecting to Facebook.")]
		[InlineData(null, null)]
		public void UnknownUserShowsTheFacebookAlertAndCancelGoesBackToTheMenu(string user, string alert) {
			TestGame game = Net.Login(server, user);
			game.Run("frames 10");
			Assert.Equal(alert, Net.Alert());
			Assert.True(Commands.Find("UI Root/Main Menu").activeSelf);
			Assert.False(FB.IsLoggedIn);
			game.Run("click \"UI Root/Alert Window/Window/OK Button\"");
			Assert.Null(Net.Alert());
		}

		[Fact]
		public void InviteListsFriendsWhoDoNotPlayAndSendsTheRequest() {
			TestGame game = Net.Login(server, "alice");
			// Item 1 is the Add Friend tile, which opens the invite window.
			game.Run("click \"" + Net.List + "/Item(Clone)[1]\"");
			const string window = "UI Root/Invite Window/Window/", friends = window + "Scroll View/Friend List";
			Net.Until(game, () => Commands.Find(friends).transform.childCount == 2);
			Assert.Equal("Dave Dyer", Commands.Find(friends).GetComponentInChildren<UILabel>().text);
			// The search filters only after frames pass, so the test waits 70 before counting.
			game.Run("set \"" + window + "Search Input\" erin", "frames 70");
			Assert.Equal(1, Commands.Find(friends).transform.childCount);
			UIButton invite = Commands.Find(window + "Invite Button").GetComponent<UIButton>();
			Assert.False(invite.isEnabled);
			// Invite is enabled only once a friend is chosen; sending the invite closes the
			// window.
			game.Run("click \"" + friends + "/Friend(Clone)\"");
			Assert.True(invite.isEnabled);
			game.Run("click \"" + window + "Invite Button\"", "frames 3");
			Assert.False(Commands.Find("UI Root/Invite Window").activeSelf);
		}
	}
}
