// Stand-in for the game's web app: app/user.php, minelands/app/settings.php and reset.php, and profile pictures, over HTTP on loopback.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Web;
using Facebook.MiniJSON;

namespace GameServer {
	public partial class Server {
		static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
		TcpListener web;

		// One GET a connection: "GET /path?query HTTP/1.1", the headers, then the answer and close.
		void Answer(TcpClient tcp) {
			using (tcp) {
				var stream = tcp.GetStream();
				var reader = new StreamReader(stream);
				var requestLine = reader.ReadLine();
				while (!string.IsNullOrEmpty(reader.ReadLine())) {
				}
				if (requestLine == null) {
					return;
				}
				var uri = new Uri("http://game.example" + requestLine.Split(' ')[1]);
				string status, type = "text/plain";
				byte[] body;
				lock (gate) status = Route(uri.AbsolutePath, HttpUtility.ParseQueryString(uri.Query), ref type, out body);
				var head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
				stream.Write(Encoding.ASCII.GetBytes(head));
				stream.Write(body);
			}
		}

		string Route(string path, NameValueCollection query, ref string type, out byte[] body) {
			body = Encoding.UTF8.GetBytes("OK");
			Account account;
			switch (path) {
				case "/app/user.php":
					account = accounts.Values.FirstOrDefault(a => a.token == query["access_token"]);
					if (account == null) break;
					type = "application/json";
					body = Encoding.UTF8.GetBytes(Json.Serialize(new Dictionary<string, object> {
						{ "password", account.password }, { "permission", account.permission ? "1" : "0" } }));
					return "200 OK";
				case "/minelands/app/settings.php":
				case "/minelands/app/reset.php":
					if (!accounts.TryGetValue(query["u"] ?? string.Empty, out account) || account.password != query["p"]) break;
					SetPermission(account.id, query["permission"] == "1");
					return "200 OK";
				default:
					if (!path.StartsWith("/pictures/") || !accounts.ContainsKey(Path.GetFileNameWithoutExtension(path))) {
						body = Encoding.UTF8.GetBytes("Not Found");
						return "404 Not Found";
					}
					type = "image/png";
					body = blankPng;
					return "200 OK";
			}
			body = Encoding.UTF8.GetBytes("Forbidden");
			return "403 Forbidden";
		}
	}
}
