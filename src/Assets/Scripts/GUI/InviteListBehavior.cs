/*
 * Builds a scrollable, searchable checklist of friends who can be invited, fetched from the
 * Facebook Graph API, and sends app requests to the ones the user ticks. Enabling the object
 * resets all state and sends the fetch. InvitableCallback parses the response into friendList and
 * calls RenderList, which rebuilds the child rows from friendList and checkedFriends. Each row's
 * checkbox feeds UpdateCheckedList, which enables the invite button when anything is ticked.
 * InviteCheckedList sends the request, and its callback closes the invite window. Search edits
 * trigger a render only after one second with no further typing.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;

using UnityEngine;

public class InviteListBehavior : MonoBehaviour
{
    public GameObject infoLabel;
    public GameObject searchInput;
    public GameObject inviteButton;
    public Transform friendPrefab;

    /// <summary>
    /// Row layout in pixels: each row takes itemHeight plus listMargin of vertical space below the
    /// top of the list (see AddFriendPrefab).
    /// </summary>
    public int itemHeight = 72;
    public int listMargin = 10;
    /// <summary>
    /// Caps only the unchecked rows shown in one render; checked rows are appended after the cap is
    /// reached.
    /// </summary>
    public int maxFriends = 100;

    private UIScrollView scrollView;
    private NetworkGUIBehavior networkGUIScript;

    private List<FBFriend> friendList = new List<FBFriend>();
    /// <summary>
    /// Friends currently ticked, rebuilt from the rows by UpdateCheckedList and always drawn at the
    /// bottom so they stay visible whatever the search filter.
    /// </summary>
    private List<FBFriend> checkedFriends = new List<FBFriend>();

    /// <summary>
    /// Latest search text; DelayedRenderList compares against it to drop stale renders.
    /// </summary>
    private string searchText = string.Empty;

    void Awake()
    {
        networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
    }

    void OnEnable()
    {
        // Fetched on every enable because RenderList calls ResetPosition on it.
        scrollView = gameObject.GetComponentInParent<UIScrollView>();
        friendList.Clear();
        checkedFriends.Clear();
        ClearList();

        searchInput.GetComponent<UIInput>().value = string.Empty;
        infoLabel.GetComponent<UILabel>().text = "Loading...";
        inviteButton.GetComponent<UIButton>().isEnabled = false;

        // Until InvitableCallback fills friendList, the label shows the loading text and the
        // invite button stays disabled.
        FB.API("v2.0/me/invitable_friends", Facebook.HttpMethod.GET, InvitableCallback);
    }

    public void SearchInputChanged()
    {
        searchText = searchInput.GetComponent<UIInput>().value;

        StartCoroutine(DelayedRenderList(searchText));
    }

    /// <summary>
    /// Debounce: each keystroke starts a coroutine holding the text typed so far, and after one
    /// second only the one whose text still equals searchText renders, so typing "ann" quickly
    /// renders once, not three times.
    /// </summary>
    IEnumerator DelayedRenderList(string text)
    {
        yield return new WaitForSeconds(1);

        if (text == searchText)
        {
            RenderList();
        }
    }

    void InvitableCallback(FBResult result)
    {
        var jsonObject = Json.Deserialize(result.Text) as Dictionary<string, object>;
        // A response that does not parse as a JSON object is treated like an empty list.
        var jsonList = jsonObject != null ? (List<object>) jsonObject["data"] : new List<object>();

        if (jsonList.Count == 0)
        {
            infoLabel.GetComponent<UILabel>().text = "No friends to invite.";
            return;
        }

        for (int i = 0; i < jsonList.Count; i++)
        {
            // Each entry must carry id, name and picture.data.url; a missing key or a different
            // shape throws here.
            var jsonDict = (Dictionary<string, object>) jsonList[i];
            var jsonPicture = (Dictionary<string, object>) jsonDict["picture"];
            var jsonData = (Dictionary<string, object>) jsonPicture["data"];

            friendList.Add(new FBFriend(jsonDict["id"].ToString(),
                jsonDict["name"].ToString(), jsonData["url"].ToString()));
        }

        RenderList();
    }

    void ClearList()
    {
        // Always removes child 0 until no children remain.
        while (transform.childCount > 0)
        {
            NGUITools.Destroy(transform.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Reads isChecked from every row, so it must run after a row toggles; the list it builds is
    /// what RenderList pins to the bottom and InviteCheckedList sends.
    /// </summary>
    public void UpdateCheckedList()
    {
        checkedFriends.Clear();

        for (int i = 0; i < transform.childCount; i++)
        {
            var script = transform.GetChild(i).GetComponent<InvitableFriendBehavior>();

            if (script.isChecked)
            {
                checkedFriends.Add(script.data);
            }
        }

        inviteButton.GetComponent<UIButton>().isEnabled = checkedFriends.Count > 0;
    }

    void RenderList()
    {
        ClearList();
        infoLabel.GetComponent<UILabel>().text = string.Empty;

        // k counts rows placed so far and is also the slot index used for each row's vertical
        // position.
        var k = 0;

        for (int i = 0; i < friendList.Count; i++)
        {
            if (k >= maxFriends)
            {
                break;
            }

            // Case-insensitive substring match; an empty search shows every friend.
            if (searchText != string.Empty)
            {
                if (!friendList[i].name.ToLower().Contains(searchText.ToLower()))
                {
                    continue;
                }
            }

            // Ticked friends are skipped here and added once after the loop, so none appears
            // twice.
            if (!checkedFriends.Contains(friendList[i]))
            {
                AddFriendPrefab(friendList[i], k, false);
                k++;
            }
        }

        // Ticked friends ignore both the search filter and maxFriends.
        for (int j = 0; j < checkedFriends.Count; j++)
        {
            AddFriendPrefab(checkedFriends[j], k, true);
            k++;
        }

        scrollView.ResetPosition();
    }

    void AddFriendPrefab(FBFriend friend, int index, bool isChecked)
    {
        var prefab = NGUITools.AddChild(gameObject, friendPrefab.gameObject);

        InvitableFriendBehavior script = prefab.GetComponent<InvitableFriendBehavior>();
        script.data = friend;
        script.isChecked = isChecked;

        UILabel label = prefab.GetComponentInChildren<UILabel>();
        label.text = friend.name;

        UISprite container = prefab.GetComponent<UISprite>();
        container.SetAnchor(transform);

        // With itemHeight 72 and listMargin 10, the row at index 2 has its top 164 below the
        // list's top and its bottom at 236, leaving a 10-pixel gap under every 72-pixel row.
        int totalHeight = itemHeight + listMargin;
        container.topAnchor.Set(1, -index * totalHeight);
        container.bottomAnchor.Set(1, -index * totalHeight - itemHeight);

        UITexture texture = prefab.GetComponentInChildren<UITexture>();

        StartCoroutine(LoadProfilePicture(friend.imageUrl, texture));
    }

    IEnumerator LoadProfilePicture(string url, UITexture texture)
    {
        // The placeholder texture is assigned only after the download completes, and
        // LoadImageIntoTexture replaces its size and format with those of the downloaded image.
        WWW resource = new WWW(url);
        Texture2D pic = new Texture2D(50, 50, TextureFormat.DXT1, false);

        yield return resource;

        texture.mainTexture = pic;
        resource.LoadImageIntoTexture(pic);
    }

    public void InviteCheckedList()
    {
        // Graph ids of the ticked friends, in checkedFriends order.
        var recipients = new string[checkedFriends.Count];

        for (int i = 0; i < checkedFriends.Count; i++)
        {
            recipients[i] = checkedFriends[i].id;
        }

        FB.AppRequest(
            message: "Come visit my blocky paradise. You can create your own too!",
            to: recipients,
            data: "{}",
            callback: AppRequestCallback,
            title: "iLands Request"
        );
    }

    void AppRequestCallback(FBResult result)
    {
        // The window closes whatever the result holds, since the result is not inspected.
        networkGUIScript.HideInviteWindow();
    }
}
