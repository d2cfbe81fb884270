// Stand-in for the Facebook SDK's FB class and FBResult: FB.Init reaches the implementation through the project's Facebook.IOSFacebookLoader.
using System;
using System.Linq;
using Facebook;
using UnityEngine;

public class FBResult {
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error) {
		Text = text;
		Error = error;
	}
}

public static class FB {
	static IFacebook facebook;
	static InitDelegate initCallback;

	public static bool IsLoggedIn { get { return facebook != null && facebook.IsLoggedIn; } }
	public static string UserId { get { return facebook != null ? facebook.UserId : string.Empty; } }
	public static string AccessToken { get { return facebook != null ? facebook.AccessToken : string.Empty; } }

	// Adds the project's loader to a lasting object; once the loader starts, it sets the implementation and calls back.
	public static void Init(InitDelegate onInitComplete) {
		facebook = null;
		initCallback = onInitComplete;
		// This always loads the iOS loader, whatever the platform; the Facebook SDK picks its
		// loader by platform.
		var loaderType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Facebook.IOSFacebookLoader")).First(t => t != null);
		var loader = new GameObject("FacebookLoader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		loader.AddComponent(loaderType);
	}

	public static void Login(string scope, FacebookDelegate callback) {
		facebook.Login(scope, callback);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback) {
		facebook.API(query, method, callback);
	}

	public static void AppRequest(string message, string[] to, string data, FacebookDelegate callback, string title) {
		facebook.AppRequest(message, to, data, callback, title);
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour {
		protected abstract IFacebook fb { get; }

		protected void Start() {
			facebook = fb;
			initCallback();
		}
	}
}
