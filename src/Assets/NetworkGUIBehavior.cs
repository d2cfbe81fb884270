/*
 * Runs the menu side of the app: it shows and hides the NGUI window objects set in the inspector,
 * plays the splash fade and logo slide at startup, and sends the Escape key to the first open
 * window. Facebook play is a chain of callbacks. StartFacebookGame logs in if needed, and
 * FBLoginCallback stores the user id. ShowFriends then fetches or reuses the friend list, and
 * FBFriendsCallback builds it before the game window opens. A failed request or an empty friend
 * list returns to the main menu with an alert.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class NetworkGUIBehavior : MonoBehaviour
{
	//General
	public GameMode gameMode;
	public Texture closeButtonIcon;
	/// <summary>
	/// Cached friend list. When it is null or empty, ShowFriends queries Facebook again, and each
	/// successful login resets it to null so a new account's friends are fetched.
	/// </summary>
	public List<FBFriend> fbFriends;
	public bool permissionSetting;
	
	//Windows
	public GameObject splash;
	public GameObject mainMenu;
	public GameObject gameWindow;
	public GameObject gameList;
	public GameObject premiumWindow;
	public GameObject createWindow;
	public GameObject settingsWindow;
	public GameObject fbSettingsWindow;
	public GameObject inviteWindow;
	public GameObject deleteWindow;
	public GameObject resetWindow;
	public GameObject alertWindow;
	public GameObject quitWindow;
	public GameObject clearOverlay;
	
	//Loading
	private GameObject uiRoot;
	private UILabel loginMessageLabel;
	private UILabel debugMessageLabel;
	
	//Network
	private ScrollListBehavior scrollListScript;
	private NetworkBehavior networkScript;
	
	void Awake()
	{
		uiRoot = GameObject.Find("UI Root");
		loginMessageLabel = GameObject.Find("UI Root/Login Message").GetComponent<UILabel>();
		debugMessageLabel = GameObject.Find("UI Root/Debug Message").GetComponent<UILabel>();
		FB.Init(FBInitCallback);
	}
	
	void FBInitCallback()
	{
		// When a Facebook session already exists at startup, its user id becomes the network user
		// name.
		if(FB.IsLoggedIn)
		{
			networkScript.userName = FB.UserId;
		}
	}
	
	void OnLevelWasLoaded(int level)
	{
		if(level == 1) //Game scene
		{
			ClearLoginMessage();
			// The whole NGUI hierarchy is switched off while playing; any other scene turns it
			// back on and returns to the main menu.
			uiRoot.SetActive(false);
			
			if(GoogleAnalytics.instance)
			{
				GoogleAnalytics.instance.LogScreen("Playing " + networkScript.gameMode.ToString());
			}
		}
		else
		{
			uiRoot.SetActive(true);
			ShowMainMenu();
		}
	}

	/// <summary>
	/// Runs as a coroutine. After a one-second hold, the splash fades out over half a second while
	/// the logo slides from y 0 to 180 over one second; the menu buttons appear only when the slide
	/// ends.
	/// </summary>
	IEnumerator Start()
	{
		scrollListScript = gameList.GetComponent<ScrollListBehavior>();
		networkScript = NetworkHelper.networkScript;

		if(networkScript.userPremium)
		{
			HidePremiumButton();
		}
		
		yield return new WaitForSeconds(1f);
		StartCoroutine(FadeSplash(1f, 0f, 0.5f));
		StartCoroutine(MoveLogo(0f, 180f, 1f));
	}
	
	IEnumerator FadeSplash(float start, float end, float duration)
	{
		// t gains elapsed time divided by duration each frame, so it reaches 1 after duration
		// seconds: with 0.5 s the speed is 2, and at 60 fps t gains about 0.033 per frame. The
		// last alpha set stops just short of end, and the splash is then deactivated.
		float speed = 1f/duration;
		UIPanel panel = splash.GetComponent<UIPanel>();
		float t = 0f;
		while(t < 1f)
		{
			panel.alpha = Mathf.Lerp(start, end, t);
			yield return null;
			t += Time.deltaTime * speed;
		}
		splash.SetActive(false);
	}
	
	IEnumerator MoveLogo(float start, float end, float duration)
	{
		float speed = 1f/duration;
		Transform logo = mainMenu.transform.Find("Logo");
		float t = 0f;
		while(t < 1f)
		{
			Vector3 position = logo.localPosition;
			position.y = Mathf.Lerp(start, end, t);
			logo.localPosition = position;
			yield return null;
			t += Time.deltaTime * speed;
		}
		Transform buttons = mainMenu.transform.Find("Buttons");
		buttons.gameObject.SetActive(true);
	}
	
	public void HidePremiumButton()
	{
		Transform button = mainMenu.transform.Find("Buttons/Upgrade");
		button.gameObject.SetActive(false);
	}
	
	void Update()
	{		
		// Each press closes at most one window, the first found open in this order; on the bare
		// main menu it opens the quit prompt instead.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			//Chartboost intercept
			if(Chartboost.CBBinding.onBackPressed())
			{
				return;
			}
			
			//Close windows
			if(premiumWindow.activeSelf)
			{
				HidePremiumWindow();
			}
			else if(createWindow.activeSelf)
			{
				HideCreateWindow();
			}
			else if(settingsWindow.activeSelf)
			{
				HideSettingsWindow();
			}
			else if(deleteWindow.activeSelf)
			{
				HideDeleteWindow();
			}
			else if(gameWindow.activeSelf)
			{
				// Going back from the game window also reopens the main menu that StartSoloGame
				// and StartFacebookGame hid.
				HideGameWindow();
				ShowMainMenu();
			}
			else if(quitWindow.activeSelf)
			{
				HideQuitWindow();
			}
			else if(mainMenu.activeSelf)
			{
				ShowQuitWindow();
			}
		}
	}
	
	public void StartSoloGame()
	{
		gameMode = GameMode.Singleplayer;
		HideMainMenu();
		ShowGameWindow();
	}
	
	public void StartFacebookGame()
	{
		gameMode = GameMode.Facebook;
		HideMainMenu();
		if(!FB.IsLoggedIn)
		{
			// The result arrives later in FBLoginCallback; until then no window is open and only
			// the login label shows progress.
			FB.Login(string.Empty, FBLoginCallback);
			SetLoginMessage("Connecting to Facebook...");
		}
		else
		{
			ShowFriends();
		}
	}

	void FBLoginCallback(FBResult result)
	{
		if(result.Error != null) //error
		{
			ShowFBError();
		}
		else if(!FB.IsLoggedIn) //cancel
		{
			ShowMainMenu();
		}
		else //login success
		{
			networkScript.userName = FB.UserId;
			// The stored password is blanked for the Facebook account, and the cached list is
			// dropped so ShowFriends queries again.
			networkScript.userPassword = string.Empty;
			fbFriends = null;
			ShowFriends();
		}
	}
	
	void ShowFriends()
	{
		if(fbFriends == null || fbFriends.Count == 0)
		{
			SetLoginMessage("Connecting to Facebook...");
			
			// Asks for the id, first name and square picture of the current user and of friends
			// who use the app, URL-escaped because it travels in the request path.
			string fqlQuery = "/fql?q=" + WWW.EscapeURL(@"SELECT uid, first_name, pic_square FROM user
					WHERE uid = me() OR uid IN (SELECT uid2 FROM friend WHERE uid1 = me()) AND is_app_user");

			FB.API(fqlQuery, HttpMethod.GET, FBFriendsCallback);
		}
		else
		{
			ShowGameWindow();
		}
	}
	
	void FBFriendsCallback(FBResult result)
	{
		if(result.Error != null) //failed
		{
			ShowFBError();
		}
		else //success
		{
			// The body is read as a JSON object whose data list holds one dictionary per user with
			// uid, first_name and pic_square; a body without these keys throws here instead of
			// reaching ShowFBError.
			var dict = MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
			var items = (List<object>) dict["data"];
			
			// An empty list counts as a failure and leaves fbFriends as it was.
			if(items.Count == 0)
			{
				ShowFBError();
				return;
			}
			
			fbFriends = new List<FBFriend>();
			
			for(int i = 0; i < items.Count; i++)
			{
				var item = (Dictionary<string, object>) items[i];
				FBFriend friend = new FBFriend(item["uid"].ToString(), item["first_name"].ToString(), item["pic_square"].ToString());
				fbFriends.Add(friend);
			}
			
			// The display name is taken from whichever entry FBFriendSorter puts first.
			fbFriends.Sort(new FBFriendSorter());
			networkScript.displayName = fbFriends[0].name;
			
			ShowGameWindow();
		}
	}
	
	void ShowFBError()
	{
		ShowMainMenu();
		ShowAlertWindow("There was a problem connecting to Facebook.");
	}
	
	public void SetLoginMessage(string message)
	{
		loginMessageLabel.text = message;
	}
	
	public void ClearLoginMessage()
	{
		loginMessageLabel.text = string.Empty;
	}
	
	public void SetDebugMessage(string message)
	{
		debugMessageLabel.text = message;
	}
	
	public void ClearDebugMessage()
	{
		debugMessageLabel.text = string.Empty;
	}
	
	public void ShowMainMenu()
	{
		ClearLoginMessage();
		mainMenu.SetActive(true);

		if(GoogleAnalytics.instance)
        {
			GoogleAnalytics.instance.LogScreen("Main Menu");
		}
	}
	
	public void HideMainMenu()
	{
		mainMenu.SetActive(false);
	}
	
	public void ShowGameWindow()
	{
		ClearLoginMessage();
		gameWindow.SetActive(true);
		scrollListScript.UpdateList();
	}
	
	public void HideGameWindow()
	{
		scrollListScript.UpdateSelected(-1);
		gameWindow.SetActive(false);
	}

	public void ShowPremiumWindow()
	{
		premiumWindow.SetActive(true);
	}

	public void HidePremiumWindow()
	{
		premiumWindow.SetActive(false);
	}
	
	public void ShowCreateWindow()
	{
		// The window is activated before GetComponentInChildren, because that call skips inactive
		// children by default. HideCreateWindow likewise fetches the script before deactivating.
		createWindow.SetActive(true);
		CreateWindowBehavior createScript = createWindow.GetComponentInChildren<CreateWindowBehavior>();
		createScript.ResetPosition();
	}
	
	public void HideCreateWindow()
	{
		CreateWindowBehavior createScript = createWindow.GetComponentInChildren<CreateWindowBehavior>();
		createScript.ResetState();
		createWindow.SetActive(false);
	}
	
	public void ShowSettingsWindow()
	{
		settingsWindow.SetActive(true);
		SettingsWindowBehavior settingsScript = settingsWindow.GetComponentInChildren<SettingsWindowBehavior>();
		settingsScript.ResetPosition();
		settingsScript.UpdateNameInput();
	}

	public void HideSettingsWindow()
	{
		settingsWindow.SetActive(false);
	}
	
	public void ShowFBSettingsWindow()
	{
		fbSettingsWindow.SetActive(true);
	}
	
	public void HideFBSettingsWindow()
	{
		fbSettingsWindow.SetActive(false);
	}
	
	public void ShowInviteWindow()
	{
		inviteWindow.SetActive(true);
	}

	public void HideInviteWindow()
	{
		inviteWindow.SetActive(false);
	}

	public void ShowDeleteWindow()
	{
		deleteWindow.SetActive(true);
	}
	
	public void HideDeleteWindow()
	{
		deleteWindow.SetActive(false);
	}
	
	public void ShowResetWindow()
	{
		resetWindow.SetActive(true);
	}
	
	public void HideResetWindow()
	{
		resetWindow.SetActive(false);
	}
	
	public void ShowAlertWindow(string message)
	{
		// Transform.Find also reaches inactive children, so the text can be set before the window
		// is shown.
		UILabel alertLabel = alertWindow.transform.Find("Window/Title").GetComponent<UILabel>();
		alertLabel.text = message;
		alertWindow.SetActive(true);
	}
	
	public void HideAlertWindow()
	{
		alertWindow.SetActive(false);
	}
	
	public void ShowQuitWindow()
	{
		quitWindow.SetActive(true);
	}
	
	public void HideQuitWindow()
	{
		quitWindow.SetActive(false);
	}
	
	public void QuitGame()
	{
		Application.Quit();
	}
	
	public void ShowClearOverlay()
	{
		clearOverlay.SetActive(true);
	}
	
	public void HideClearOverlay()
	{
		clearOverlay.SetActive(false);
	}
}
