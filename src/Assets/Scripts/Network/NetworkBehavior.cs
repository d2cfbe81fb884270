/*
 * Keeps one SmartFox client alive across scene loads and drives the session through a chain of
 * steps. Play fetches credentials if none are stored, Connect opens the socket, OnConnection logs
 * in, and OnLogin starts UDP and sends the joinRoom extension request. HandleJoinRoom then stores
 * the world seed, block updates and permission before loading the Game scene. Registered listeners
 * run when FixedUpdate calls ProcessEvents. Extension responses are routed by command name to
 * handlers that update networkPlayers, the world and chat. It also derives a per-device premium
 * key and compares it with one stored in the local database.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Logging;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

/*
 * The network interface with the SmartFoxServer (SFS). Accessible through other scripts via
 * NetworkHelper.networkScript. Handles connecting, disconnecting, and receiving messages.
 */
public class NetworkBehavior : MonoBehaviour
{
    public string serverName = string.Empty;
    public int serverPort = 9933;
    public string zoneName = "SimpleChat";

    public string roomName = string.Empty;
    public string userName = string.Empty;
    public string userPassword = string.Empty;
    public string displayName = string.Empty;

    /// <summary>
    /// Extra login attempts allowed after a login error; OnLoginError decrements it on each retry,
    /// and nothing here resets it.
    /// </summary>
    public int retryCount = 1;

    public Transform networkPlayerPrefab;

    /// <summary>
    /// Remote players keyed by SmartFox user id: HandleSpawnPlayer adds them, OnUserLeaveRoom
    /// removes them, and the transform and chat handlers look them up.
    /// </summary>
    public Dictionary<int, NetworkPlayerBehavior> networkPlayers
        = new Dictionary<int, NetworkPlayerBehavior>();

    public string worldIdentifier;
    public WorldType worldType;

    public int worldSeed;
    /// <summary>
    /// Replaced with a fresh list on each successful join.
    /// </summary>
    public List<NetworkBlockUpdate> worldUpdates;

    public bool userPremium;
    public bool userPermission;

    private SmartFox smartFox;

    // serverAddress

    public string serverAddress
    {
        get
        {
            // Every read does a new synchronous DNS lookup of serverName and takes the first
            // address; Connect and OnLogin each read it again.
            var addresses = Dns.GetHostAddresses(serverName);

            return addresses[0].ToString();
        }
    }

    // GUI Script

    private NetworkGUIBehavior networkGUIScript;

    // Permission

    public bool hasPermission
    {
        get
        {
            // Editing is allowed in single-player, for the user whose name equals the current room
            // name, and otherwise only through the server-set userPermission flag.
            if (gameMode == GameMode.Singleplayer)
            {
                return true;
            }

            if (userName == roomName)
            {
                return true;
            }

            return userPermission;
        }
    }

    // Game Mode

    public GameMode gameMode
    {
        get
        {
            // networkGUIScript is assigned in Start, so this property cannot be read before Start
            // has run.
            return networkGUIScript.gameMode;
        }
    }

    // Premium

    public void CheckPremium()
    {
        // Compares the key stored in row 1 of the meta table with the key derived for this device,
        // so a key written on another device does not match.
        var query = "SELECT key from meta WHERE id = 1";
        var key = (string) DatabaseHelper.ExecuteScalar(query);

        userPremium = key == GenerateKey();
    }

    public void GrantPremium()
    {
        // Writes this device's key into the same row that CheckPremium reads.
        var query = "UPDATE meta SET key = '" + GenerateKey() + "' WHERE id = 1";
        DatabaseHelper.ExecuteNonQuery (query);

        userPremium = true;

        networkGUIScript.HidePremiumButton();
        networkGUIScript.HidePremiumWindow();
    }

    public string GenerateKey()
    {
        // HMAC-MD5 of the device's unique identifier under a fixed ASCII key, written as uppercase
        // hex; MD5 yields 16 bytes, so the result is always 32 characters, and a byte of 0x0A
        // becomes "0A".
        var encoder = new ASCIIEncoding();
        var key = encoder.GetBytes("PREMIUM_HMAC_KEY_PLACEHOLDER");
        var message = encoder.GetBytes(SystemInfo.deviceUniqueIdentifier);

        var hmac = new HMACMD5(key);
        var hash = hmac.ComputeHash(message);

        var result = string.Empty;

        for (int i = 0; i < hash.Length; i++)
        {
            result = result + hash[i].ToString("X2");
        }

        return result;
    }

    // Monobehaviour

    void Awake()
    {
        // Keeps the connection and player state alive through every Application.LoadLevel call.
        DontDestroyOnLoad(gameObject);

        // Awake runs before Start, so networkGUIScript is still null here; CheckPremium does not
        // use it.
        CheckPremium();

        smartFox = new SmartFox();
        smartFox.AddLogListener(LogLevel.INFO, OnDebugMessage);
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
        smartFox.AddEventListener(SFSEvent.UDP_INIT, OnUDPInit);
    }

    void Start()
    {
        networkGUIScript = gameObject.GetComponent<NetworkGUIBehavior>();
    }

    void FixedUpdate()
    {
        // Queued SmartFox events are dispatched here, so every handler below runs from FixedUpdate
        // on the main thread.
        smartFox.ProcessEvents();
    }

    void OnApplicationQuit()
    {
        // Listeners are removed before disconnecting, so quitting does not run OnConnectionLost.
        smartFox.RemoveAllEventListeners();

        if (smartFox.IsConnected)
        {
            smartFox.Disconnect();
        }
    }

    // Connectivity

    public void Disconnect(string message = "")
    {
        // The scene load is requested before the alert and the socket close; this client-side
        // disconnect reports a MANUAL reason, so OnConnectionLost does not call Disconnect again.
        Application.LoadLevel("Disconnection");

        if (message != string.Empty)
        {
            networkGUIScript.ShowAlertWindow(message);
        }

        if (smartFox.IsConnected)
        {
            smartFox.Disconnect();
        }
    }

    public void Connect()
    {
        networkGUIScript.SetLoginMessage("Connecting to server...");

        // The policy prefetch runs on every platform, with a 10000 ms timeout, but only the web
        // player aborts when it fails.
        if (!Security.PrefetchSocketPolicy(serverAddress, serverPort, 10000) &&
            Application.isWebPlayer)
        {
            Disconnect("Check your internet connection.");
            return;
        }

        // Success or failure arrives later in OnConnection.
        smartFox.Connect(serverAddress, serverPort);
    }

    /// <summary>
    /// Blocks a second joinRoom request while one is pending; HandleJoinRoom and OnConnectionLost
    /// clear it.
    /// </summary>
    private bool joining = false;

    public void JoinRoom(string room)
    {
        if (!joining)
        {
            networkGUIScript.SetLoginMessage("Joining...");

            joining = true;
            // Stored before the reply so that hasPermission compares against this room and a later
            // Join rejoins it.
            roomName = room;

            var parameters = new SFSObject();
            parameters.PutUtfString("roomName", room);

            var request = new ExtensionRequest("joinRoom", parameters);
            smartFox.Send(request);
        }
    }

    // Networking

    public void SpawnPlayer(NetworkTransform networkTransform)
    {
        var parameters = new SFSObject();

        parameters.PutSFSObject("transform", networkTransform.ToSFSObject());

        var request = new ExtensionRequest("spawnPlayer", parameters);
        smartFox.Send(request);
    }

    public void SendTransform(NetworkTransform networkTransform)
    {
        var parameters = new SFSObject();

        parameters.PutSFSObject("transform", networkTransform.ToSFSObject());

        // The null room and true flag send this request over UDP, which OnLogin sets up.
        var request = new ExtensionRequest("sendTransform", parameters, null, true);
        smartFox.Send(request);
    }

    public void SendKeepAlive()
    {
        var parameters = new SFSObject();

        var request = new ExtensionRequest("keepAlive", parameters, null, true);
        smartFox.Send(request);
    }

    public void MineBlock(NetworkBlockUpdate block, BlockType fillType)
    {
        var parameters = new SFSObject();

        // block

        parameters.PutSFSObject("block", block.ToSFSObject());

        // fillType

        parameters.PutByte("fillType", (byte) fillType);

        var request = new ExtensionRequest("mineBlock", parameters);
        smartFox.Send(request);
    }

    public void BuildBlock(NetworkBlockUpdate block)
    {
        var parameters = new SFSObject();

        // block

        parameters.PutSFSObject("block", block.ToSFSObject());

        var request = new ExtensionRequest("buildBlock", parameters);
        smartFox.Send(request);
    }

    public void SendChat(string chatMessage)
    {
        var parameters = new SFSObject();

        parameters.PutUtfString("message", chatMessage);

        var request = new ExtensionRequest("sendChat", parameters);
        smartFox.Send(request);
    }

    public void SetPermission(bool permission)
    {
        var parameters = new SFSObject();

        parameters.PutBool("permission", permission);

        var request = new ExtensionRequest("setPermission", parameters);
        smartFox.Send(request);
    }

    // SmartFox Event Handlers

    private void OnDebugMessage(BaseEvent evt)
    {
        var message = (string) evt.Params["message"];

        Debug.Log("[SFS DEBUG] " + message);
    }

    private void OnExtensionResponse(BaseEvent evt)
    {
        var cmd = (string) evt.Params["cmd"];
        var data = (SFSObject) evt.Params["params"];

        // Commands not listed below are ignored.
        switch (cmd)
        {
            case "joinRoom":
                HandleJoinRoom(data);
                break;

            case "spawnPlayer":
                HandleSpawnPlayer(data);
                break;

            case "sendTransform":
                HandleSendTransform(data);
                break;

            case "serverTime":
                HandleServerTime(data);
                break;

            case "removeBlock":
                HandleRemoveBlock(data);
                break;

            case "addBlock":
                HandleAddBlock(data);
                break;

            case "sendChat":
                HandleSendChat(data);
                break;

            case "setPermission":
                HandleSetPermission(data);
                break;
        }
    }

    private void OnConnection(BaseEvent evt)
    {
        var success = (bool) evt.Params["success"];

        if (success)
        {
            var sfsObject = new SFSObject();
            // displayName travels as extra login data, and the login is sent as soon as the socket
            // opens.
            sfsObject.PutUtfString("displayName", displayName);

            smartFox.Send(new LoginRequest(userName, userPassword, zoneName, sfsObject));
        }
        else
        {
            networkGUIScript.ShowMainMenu();
            networkGUIScript.ShowAlertWindow("Unable to connect. Try again later.");
        }
    }

    private void OnConnectionLost(BaseEvent evt)
    {
        joining = false;

        var reason = (string) evt.Params["reason"];

        // Only a disconnect that was not started by this client is reported as a lost connection.
        if (reason != ClientDisconnectionReason.MANUAL)
        {
            Disconnect("Connection was lost.");
        }
    }

    private void OnLogin(BaseEvent evt)
    {
        // UDP is set up at most once per client, and the join request goes out at once without
        // waiting for OnUDPInit.
        if (!smartFox.UdpInited)
        {
            smartFox.InitUDP(serverAddress, serverPort);
        }

        JoinRoom(roomName);
    }

    private void OnUDPInit(BaseEvent evt)
    {
        var success = (bool) evt.Params["success"];

        if (!success)
        {
            Disconnect("Check your internet connection.");
        }
    }

    private void OnLoginError(BaseEvent evt)
    {
        // With the default retryCount of 1, the first error resends the login and the second shows
        // the busy alert.
        if (retryCount > 0)
        {
            var sfsObject = new SFSObject();
            sfsObject.PutUtfString("displayName", displayName);

            smartFox.Send(new LoginRequest(userName, userPassword, zoneName, sfsObject));

            retryCount--;
        }
        else
        {
            networkGUIScript.ShowMainMenu();
            networkGUIScript.ShowAlertWindow("Server is busy or full. Try again later.");
        }
    }

    private void OnUserLeaveRoom(BaseEvent evt)
    {
        var user = (User) evt.Params["user"];

        NetworkPlayerBehavior script;

        // Users who never spawned are ignored.
        if (networkPlayers.TryGetValue(user.Id, out script))
        {
            var playerName = script.playerName;

            Destroy(script.gameObject);
            networkPlayers.Remove(user.Id);

            var game = GameObject.Find("Game").GetComponent<ScreenBehavior>();

            game.ReceiveChat(string.Empty, playerName + " has left.");
        }
    }

    // Request Handlers

    private void HandleJoinRoom(ISFSObject data)
    {
        // Cleared on both success and failure so that a later JoinRoom can run.
        joining = false;

        var success = data.GetBool("success");

        if (success)
        {
            worldSeed = data.GetInt("worldSeed");

            var worldData = data.GetSFSArray("worldData");
            worldUpdates = new List<NetworkBlockUpdate>();

            for (int i = 0; i < worldData.Size(); i++)
            {
                worldUpdates.Add(new NetworkBlockUpdate(worldData.GetSFSObject(i)));
            }

            userPermission = data.GetBool("permission");

            // The world data is stored before the load so the Game scene can read worldSeed and
            // worldUpdates.
            Application.LoadLevel("Game");
            networkGUIScript.SetLoginMessage("Loading...");
        }
        else
        {
            Disconnect("Failed to join.");
        }
    }

    private void HandleSpawnPlayer(ISFSObject data)
    {
        var userId = data.GetInt("userId");
        var displayName = data.GetUtfString("displayName");
        var sfsObject = data.GetSFSObject("transform");
        var networkTransform = new NetworkTransform(sfsObject);

        var spawnedPlayer = Instantiate(networkPlayerPrefab,
            networkTransform.position, Quaternion.identity) as Transform;

        spawnedPlayer.name = "Network Player (" + userId + ")";

        var script = spawnedPlayer.GetComponent<NetworkPlayerBehavior>();
        script.SetPlayerName(displayName);

        // A repeated spawn for the same id replaces the stored reference.
        networkPlayers[userId] = script;

        var game = GameObject.Find("Game").GetComponent<ScreenBehavior>();

        game.ReceiveChat(string.Empty, displayName + " has joined.");
    }

    private void HandleSendTransform(ISFSObject data)
    {
        var userId = data.GetInt("userId");
        var sfsObject = data.GetSFSObject("transform");
        var networkTransform = new NetworkTransform(sfsObject);

        NetworkPlayerBehavior script;

        if (networkPlayers.TryGetValue(userId, out script))
        {
            script.ReceiveTransform(networkTransform);
        }
    }

    private void HandleServerTime(ISFSObject data)
    {
        var time = data.GetLong("time");

        var game = GameObject.Find("Game").GetComponent<TimeBehavior>();
        game.ProcessServerTime(time);
    }

    private void HandleRemoveBlock(ISFSObject data)
    {
        var block = new NetworkBlockUpdate(data);
        var blockType = block.blockType;

        // Only the first coordinate in the update is applied.
        var coords = block.coords[0];

        var x = coords.x;
        var y = coords.y;
        var z = coords.z;

        World.gameInstance.SetBlockType(x, y, z, BlockType.Air);

        // When the update's block type is Water, the emptied cell is passed to FillWithWater after
        // being set to Air.
        if (blockType == BlockType.Water)
        {
            World.gameInstance.FillWithWater(x, y, z);
        }
    }

    private void HandleAddBlock(ISFSObject data)
    {
        var block = new NetworkBlockUpdate(data);
        var blockType = block.blockType;

        var coords = block.coords[0];

        var x = coords.x;
        var y = coords.y;
        var z = coords.z;

        World.gameInstance.SetBlockType(x, y, z, blockType);
    }

    private void HandleSendChat(ISFSObject data)
    {
        var userId = data.GetInt("userId");
        var message = data.GetUtfString("message");

        // The sender must already be in networkPlayers; an unknown id throws KeyNotFoundException.
        var playerName = networkPlayers[userId].playerName;

        var game = GameObject.Find("Game").GetComponent<ScreenBehavior>();

        game.ReceiveChat(playerName, message);
    }

    private void HandleSetPermission(ISFSObject data)
    {
        userPermission = data.GetBool("permission");

        var status = userPermission ? "Editing has been enabled." : "Editing has been disabled.";

        var game = GameObject.Find("Game").GetComponent<ScreenBehavior>();

        game.ReceiveChat(string.Empty, status);
    }

    // Web request handlers

    public IEnumerator GetCredentials()
    {
        // The token is URL-escaped, and the coroutine waits for the response before parsing it.
        var resource = new WWW("https://game.example/app/user.php?access_token=" + WWW.EscapeURL(FB.AccessToken));
        yield return resource;

        var dict = Json.Deserialize(resource.text) as Dictionary<string, object>;

        // A reply that is not a JSON object leaves userPassword unchanged, and
        // GetCredentialsAndJoin still calls Join afterwards.
        if (dict == null)
        {
            yield break;
        }

        userPassword = dict["password"].ToString();
        // Only the exact string "1" turns the permission setting on.
        networkGUIScript.permissionSetting = dict["permission"].ToString() == "1";
    }

    public void Play()
    {
        // A stored password skips the web request, so credentials are fetched at most once per
        // successful reply.
        if (userPassword != string.Empty)
        {
            Join();
        }
        else
        {
            StartCoroutine(GetCredentialsAndJoin());
        }
    }

    IEnumerator GetCredentialsAndJoin()
    {
        // Waiting on the nested coroutine ensures GetCredentials has finished before Join runs.
        yield return StartCoroutine(GetCredentials());
        Join();
    }

    void Join()
    {
        // When already connected, the login is skipped and only the room join is sent.
        if (!smartFox.IsConnected)
        {
            Connect();
        }
        else
        {
            JoinRoom(roomName);
        }
    }
}
