/*
 * Handles clicks on a game-list entry, dispatching on its identifier to the create, premium or
 * invite windows, or else marking this entry selected by its index.
 */
using UnityEngine;

public class ScrollListItemBehavior : MonoBehaviour
{
  public int index;
  public string identifier;
  public string title;

  NetworkBehavior networkScript;
  NetworkGUIBehavior networkGUIScript;
  ScrollListBehavior scrollListScript;


  void Awake()
  {
    networkScript = NetworkHelper.networkScript;
    networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
    scrollListScript = networkGUIScript.gameList.GetComponent<ScrollListBehavior>();
  }


  void OnClick()
  {
    if (identifier == "create")
    {
      // Without premium, creating is allowed only while the list holds a single item.
      if (scrollListScript.numItems == 1 || networkScript.userPremium)
      {
        networkGUIScript.ShowCreateWindow();
      }
      else
      {
        networkGUIScript.ShowPremiumWindow();
      }
    }
    else if (identifier == "friend")
    {
      networkGUIScript.ShowInviteWindow();
    }
    else
    {
      scrollListScript.UpdateSelected(index);
    }
  }
}
