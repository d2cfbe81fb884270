using GameServer;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace iLands.Tests {
	[Collection("Game")]
	public class Dbg {
		readonly ITestOutputHelper o;
		public Dbg(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void D() {
			var server = new Server(); server.Start(0, 0);
			TestGame game = Net.Play(server, "alice", 0);
			GameObject.Find("Player").GetComponent<PlayerBehavior>().idlePeriod = 0.5f;
			Net.Alerted(game, "Disconnected from server.");
			o.WriteLine(game.Run("click \"UI Root/Main Menu/Buttons/Facebook\"", "frames 2"));
			Net.Choose(game, 0);
			Net.Until(game, () => GameObject.Find("Player") != null);
			foreach (var r in Host.roots) o.WriteLine(r.name);
			server.Stop();
			o.WriteLine(game.Run("frames 30"));
			foreach (var r in Host.roots) o.WriteLine(r.name);
		}
	}
}
