// Stand-in for the game's servers, as a console: `GameServer [port] [webPort]` (defaults 9933 and 8080), loopback only.
using System;
using System.Threading;

namespace GameServer {
	static class Program {
		static void Main(string[] args) {
			var server = new Server();
			server.Start(args.Length > 0 ? int.Parse(args[0]) : 9933, args.Length > 1 ? int.Parse(args[1]) : 8080);
			Console.WriteLine("Game server on 127.0.0.1:" + server.Port + ", web app on http://127.0.0.1:" + server.WebPort + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
