/*
 * On click, opens the settings window in singleplayer mode, and the window from
 * ShowFBSettingsWindow in any other game mode.
 */
using UnityEngine;

public class ScrollListItemSettingsBehavior : MonoBehaviour
{
  NetworkBehavior networkScript;
  NetworkGUIBehavior networkGUIScript;


  void Awake()
  {
    networkScript = NetworkHelper.networkScript;
    networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
  }


  void OnClick()
  {
    if (networkScript.gameMode == GameMode.Singleplayer)
    {
      networkGUIScript.ShowSettingsWindow();
    }
    else
    {
      networkGUIScript.ShowFBSettingsWindow();
    }
  }
}
