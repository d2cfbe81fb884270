// Stand-in for Facebook's user graph: the users of the data file Facebook/users.json (id, first_name, name, access_token, plays, picture, friends).
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;

namespace Facebook {
	public static class FacebookUsers {
		// Every user of the data file, by id.
		public static Dictionary<string, Dictionary<string, object>> Load() {
			var users = new Dictionary<string, Dictionary<string, object>>();
			var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "users.json"));
			foreach (Dictionary<string, object> user in (List<object>) Json.Deserialize(text)) {
				users[(string) user["id"]] = user;
			}
			return users;
		}
	}
}
