// Stand-in for the Facebook SDK's native implementation (IFacebook, IOSFacebook, FBComponentFactory): signs in the user that ILANDS_FB_USER names and answers from users.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook {
	public delegate void InitDelegate();
	public delegate void FacebookDelegate(FBResult result);

	/// <summary>
	/// This stub has only GET; the SDK's HttpMethod also has POST and DELETE.
	/// </summary>
	public enum HttpMethod { GET }

	public enum IfNotExist { AddNew }

	public interface IFacebook {
		bool IsLoggedIn { get; }
		string UserId { get; }
		string AccessToken { get; }
		void Login(string scope, FacebookDelegate callback);
		void API(string query, HttpMethod method, FacebookDelegate callback);
		void AppRequest(string message, string[] to, string data, FacebookDelegate callback, string title);
	}

	public static class FBComponentFactory {
		// The component on the SDK's lasting object, added when missing.
		public static T GetComponent<T>(IfNotExist ifNotExist) where T : MonoBehaviour {
			var plugin = GameObject.Find("UnityFacebookSDKPlugin");
			if (plugin == null) {
				plugin = new GameObject("UnityFacebookSDKPlugin");
				UnityEngine.Object.DontDestroyOnLoad(plugin);
			}
			var component = plugin.GetComponent<T>();
			return component != null ? component : plugin.AddComponent<T>();
		}
	}

	// Answers come on the next frame, as the SDK's do. Unset ILANDS_FB_USER: the login is cancelled; an id not in the data file: an error.
	public class IOSFacebook : MonoBehaviour, IFacebook {
		readonly Dictionary<string, Dictionary<string, object>> users = FacebookUsers.Load();
		Dictionary<string, object> me;
		int lastRequest;

		public bool IsLoggedIn { get { return me != null; } }
		public string UserId { get { return me != null ? (string) me["id"] : string.Empty; } }
		public string AccessToken { get { return me != null ? (string) me["access_token"] : string.Empty; } }

		IEnumerable<Dictionary<string, object>> Friends(bool playing) {
			return ((List<object>) me["friends"]).Select(id => users[(string) id]).Where(user => (bool) user["plays"] == playing);
		}

		/// <summary>
		/// The scope argument is ignored here; the SDK asks for these permissions when it logs in.
		/// </summary>
		public void Login(string scope, FacebookDelegate callback) {
			var id = Environment.GetEnvironmentVariable("ILANDS_FB_USER");
			if (string.IsNullOrEmpty(id)) {
				Answer(callback, new Dictionary<string, object> { { "is_logged_in", false } });
			} else if (!users.TryGetValue(id, out me)) {
				Answer(callback, null, "Unknown user " + id);
			} else {
				Answer(callback, new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken } });
			}
		}

		// "/fql?q=...": me and my friends who play (uid, first_name, pic_square); "v2.0/me/invitable_friends": friends who do not play.
		public void API(string query, HttpMethod method, FacebookDelegate callback) {
			if (me == null) {
				Answer(callback, null, "Not logged in");
			} else if (query.StartsWith("/fql?")) {
				Answer(callback, Data(new[] { me }.Concat(Friends(true)).Select(user => new Dictionary<string, object> {
					{ "uid", user["id"] }, { "first_name", user["first_name"] }, { "pic_square", user["picture"] } })));
			} else if (query == "v2.0/me/invitable_friends") {
				Answer(callback, Data(Friends(false).Select(user => new Dictionary<string, object> {
					{ "id", user["id"] }, { "name", user["name"] },
					{ "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", user["picture"] } } } } } })));
			} else {
				// Any other query gives an error here, while the SDK sends any Graph API path on
				// to Facebook.
				Answer(callback, null, "Unknown query " + query);
			}
		}

		public void AppRequest(string message, string[] to, string data, FacebookDelegate callback, string title) {
			if (me == null || to.Except(Friends(false).Select(user => (string) user["id"])).Any()) {
				Answer(callback, null, "Recipients are not invitable friends");
			} else {
				Answer(callback, new Dictionary<string, object> { { "request", (++lastRequest).ToString() }, { "to", to } });
			}
		}

		static Dictionary<string, object> Data(IEnumerable<Dictionary<string, object>> items) {
			return new Dictionary<string, object> { { "data", items.ToList() } };
		}

		void Answer(FacebookDelegate callback, Dictionary<string, object> result, string error = null) {
			StartCoroutine(Call(callback, new FBResult(result != null ? Json.Serialize(result) : null, error)));
		}

		IEnumerator Call(FacebookDelegate callback, FBResult result) {
			yield return null;
			callback(result);
		}
	}
}
