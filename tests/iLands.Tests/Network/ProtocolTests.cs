using Xunit;

namespace iLands.Tests {
	// The rules that the Facebook jobs rest on: a refused login is retried once.
	[Collection("Game")]
	public class ProtocolTests : ServerTest {
		[Fact]
		public void AWrongPasswordIsRetriedOnceThenTheServerIsBusy() {
			TestGame game = Net.Login(server, "alice");
			NetworkBehavior network = NetworkHelper.networkScript;
			// The server refuses this password; the login is retried once, then the alert shows
			// and retryCount is back to 0.
			network.userPassword = "wrong";
			Net.Choose(game, 0);
			Net.Alerted(game, "Server is busy or full. Try again later.");
			Assert.Equal(0, network.retryCount);
		}
	}
}
