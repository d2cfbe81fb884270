/*
 * Builds a two-column, scrollable grid of choices from parallel lists of identifiers, titles and
 * image URLs. UpdateList refills the lists, from the local world table in single-player or from
 * the friend list otherwise, and then RenderList rebuilds every child item. Selection is an index
 * into those lists. UpdateSelected sets the button states and the marker sprite, Update keeps the
 * selected button pressed, and the selected accessors read the lists through the index. Two
 * identifiers, "create" and "friend", stand for the add-world and add-friend tiles.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScrollListBehavior : MonoBehaviour
{
  public int itemHeight = 140;
  public int listMargin = 10;
  public Transform listItemPrefab;
  public Texture2D addWorldTexture;
  public Texture2D addUserTexture;

  NetworkBehavior networkScript;
  NetworkGUIBehavior networkGUIScript;
  List<string> identifiers = new List<string>();
  List<string> titles = new List<string>();
  /// <summary>
  /// Filled only in the online branch of UpdateList and read only for items in Facebook mode.
  /// </summary>
  List<string> imageUrls = new List<string>();
  /// <summary>
  /// -1 means no selection, and both selected accessors then return null.
  /// </summary>
  int selectedIndex = -1;


  public string selectedIdentifier
  {
    get
    {
      if (selectedIndex >= 0 && selectedIndex < identifiers.Count)
      {
        return identifiers[selectedIndex];
      }
      return null;
    }
  }


  public string selectedTitle
  {
    get
    {
      if (selectedIndex >= 0 && selectedIndex < identifiers.Count)
      {
        return titles[selectedIndex];
      }
      return null;
    }
  }


  public int numItems
  {
    get
    {
      return identifiers.Count;
    }
  }


  void Awake()
  {
    networkScript = GameObject.Find("Network").GetComponent<NetworkBehavior>();
    networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
  }


  void Update()
  {
    // Reapplies the pressed state to the selected child every frame.
    for (int index = 0; index < transform.childCount; index += 1)
    {
      if (index == selectedIndex)
      {
        UIButton buttonScript = transform.GetChild(index).GetComponent<UIButton>();
        buttonScript.SetState(UIButtonColor.State.Pressed, true);
      }
    }
  }


  public void UpdateSelected(int index)
  {
    selectedIndex = index;

    for (int childIndex = 0; childIndex < transform.childCount; childIndex += 1)
    {
      UIButton buttonScript = transform.GetChild(childIndex).GetComponent<UIButton>();
      Transform spriteTransform = buttonScript.transform.Find("Sprite");

      if (childIndex == index)
      {
        buttonScript.SetState(UIButtonColor.State.Pressed, true);
        // The selection sprite appears only in single-player or on the first item. Passing -1 sets
        // every item to normal and hides every sprite.
        if (networkScript.gameMode == GameMode.Singleplayer || childIndex == 0)
        {
          spriteTransform.gameObject.SetActive(true);
        }
      }
      else
      {
        buttonScript.SetState(UIButtonColor.State.Normal, true);
        spriteTransform.gameObject.SetActive(false);
      }
    }
  }


  public void UpdateList()
  {
    identifiers.Clear();
    titles.Clear();
    imageUrls.Clear();


    if (networkScript.gameMode == GameMode.Singleplayer)
    {
      // Each stored world becomes an item, followed by the "create" tile.
      string commandText = "SELECT id, title FROM world";
      DataTable dataTable = DatabaseHelper.ExecuteQuery(commandText);
      foreach (DataRow row in dataTable.Rows)
      {
        string id = Convert.ToString(row["id"]);
        string title = Convert.ToString(row["title"]);
        identifiers.Add(id);
        titles.Add(title);
      }

      identifiers.Add("create");
      titles.Add("Create New iLand");
    }
    else
    {
      // The first friend entry is treated as the player's own world, so the list must hold at
      // least one entry. The "friend" tile follows it, then the remaining friends.
      List<FBFriend> fbFriends = networkGUIScript.fbFriends;

      identifiers.Add(fbFriends[0].id);
      titles.Add("My iLand");
      imageUrls.Add(fbFriends[0].imageUrl);

      identifiers.Add("friend");
      titles.Add("Add Friend");
      imageUrls.Add(string.Empty);

      for (int index = 1; index < fbFriends.Count; index += 1)
      {
        identifiers.Add(fbFriends[index].id);
        titles.Add(fbFriends[index].name);
        imageUrls.Add(fbFriends[index].imageUrl);
      }
    }
    RenderList();
  }


  void RenderList()
  {
    // The loop ends only because each destroyed child leaves this transform's children.
    while (transform.childCount > 0)
    {
      NGUITools.Destroy(transform.GetChild(0).gameObject);
    }

    for (int index = 0; index < identifiers.Count; index += 1)
    {
      GameObject listItemObject = NGUITools.AddChild(gameObject, listItemPrefab.gameObject);
      ScrollListItemBehavior listItemScript = listItemObject.GetComponent<ScrollListItemBehavior>();
      listItemScript.index = index;
      listItemScript.identifier = identifiers[index];
      listItemScript.title = titles[index];

      UISprite spriteScript = listItemObject.GetComponent<UISprite>();
      spriteScript.SetAnchor(transform);

      UILabel labelScript = listItemObject.GetComponentInChildren<UILabel>();
      labelScript.text = titles[index];

      // Even indices fill the left half and odd indices the right half, with a gap of listMargin/2
      // (integer division) on each side of the centre. Rows are index/2, each itemHeight +
      // listMargin tall, measured down from the top. With the defaults, index 3 is the right
      // column of row 1, spanning -150 to -290.
      if (index % 2 == 0)
      {
        spriteScript.leftAnchor.Set(0, 0);
        spriteScript.rightAnchor.Set(0.5F, -listMargin / 2);
      }
      else
      {
        spriteScript.leftAnchor.Set(0.5F, listMargin / 2);
        spriteScript.rightAnchor.Set(1, 0);
      }

      int itemRow = index / 2;
      int itemIncrement = itemHeight + listMargin;
      spriteScript.topAnchor.Set(1, -itemRow * itemIncrement);
      spriteScript.bottomAnchor.Set(1, -itemRow * itemIncrement - itemHeight);


      // create texture
      if (identifiers[index] == "create")
      {
        UITexture textureScript = listItemObject.GetComponentInChildren<UITexture>();
        textureScript.mainTexture = addWorldTexture;
      }
      // friend
      else if (identifiers[index] == "friend")
      {
        UITexture textureScript = listItemObject.GetComponentInChildren<UITexture>();
        textureScript.mainTexture = addUserTexture;
      }
      else if (networkScript.gameMode == GameMode.Facebook)
      {
        UITexture textureScript = listItemObject.GetComponentInChildren<UITexture>();
        StartCoroutine(LoadProfilePicture(imageUrls[index], textureScript));
      }
    }

    // Exactly two items means one world plus "create", or the player's own entry plus "friend", so
    // the first one is selected automatically.
    if (identifiers.Count == 2)
    {
      UpdateSelected(0);
    }
  }

  IEnumerator LoadProfilePicture(string url, UITexture texture)
  {
    WWW wwwResource = new WWW(url);
    // A 50×50 placeholder is assigned before the download finishes, then filled once the request
    // completes.
    Texture2D pic = new Texture2D(50, 50, TextureFormat.DXT1, false);
    
    yield return wwwResource;

    texture.mainTexture = pic;
    wwwResource.LoadImageIntoTexture(pic);
  }
}
