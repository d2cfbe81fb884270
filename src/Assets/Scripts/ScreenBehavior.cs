/*
 * Runs the in-game screen: chat display, the Escape-key menu, two overlay modes and the premium
 * window. Incoming chat goes into two lists. One holds recent entries that expire after
 * chatEntryLifeSpan and feeds the chat box; the other keeps history for the chat window. Both are
 * capped at maxChatEntries and rendered newest-first as coloured label text. Every overlay and
 * menu call ends in Blur or Focus, which toggles the player's motor control, so showing a window
 * freezes movement and hiding it restores movement.
 */
using UnityEngine;
using System.Collections.Generic;

public struct ChatEntry
{
  public string senderName;
  public string message;
  public float timeReceived;


  public ChatEntry(string senderName, string message)
  {
    this.senderName = senderName;
    this.message = message;
    // Time since the scene loaded; Update compares this with chatEntryLifeSpan to expire entries
    // from the chat box.
    this.timeReceived = Time.timeSinceLevelLoad;
  }
}


public class ScreenBehavior : MonoBehaviour
{
  public bool chatEnabled;
  public Texture overlayTexture;
  public Texture clearTexture;
  public GameObject premiumWindow;
  public GameObject chatWindow;
  public GameObject chatBox;
  public GameObject gameMenu;
  public GameObject guiOverlay;
  public GameObject nguiOverlay;
  public float chatEntryLifeSpan = 10;
  public int maxChatEntries = 100;

  Camera guiCamera;
  Camera nguiCamera;
  /// <summary>
  /// Short-lived entries for the chat box.
  /// </summary>
  List<ChatEntry> chatEntries = new List<ChatEntry>();
  /// <summary>
  /// History for the chat window, trimmed only by maxChatEntries.
  /// </summary>
  List<ChatEntry> allChatEntries = new List<ChatEntry>();
  UILabel chatWindowLabel;
  UILabel chatBoxLabel;
  GUIBehavior guiScript;
  NavigationPanelBehavior navigationPanelScript;
  CharacterMotor motorScript;
  NetworkBehavior networkScript;
  AdManagerBehavior adManagerScript;


  string chatText
  {
    get
    {
      return GetChatText(chatEntries);
    }
  }


  string allChatText
  {
    get
    {
      return GetChatText(allChatEntries);
    }
  }


  void Start()
  {
    guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
    navigationPanelScript = GameObject.Find("NGUI/Navigation Panel").GetComponent<NavigationPanelBehavior>();
    chatWindowLabel = chatWindow.transform.Find("Scroll View/Label").GetComponent<UILabel>();
    chatBoxLabel = chatBox.transform.Find("Container/Label").GetComponent<UILabel>();
    guiCamera = GameObject.Find("GUI/Camera").GetComponent<Camera>();
    nguiCamera = GameObject.Find("NGUI/Camera").GetComponent<Camera>();
    motorScript = GameObject.Find("Player").GetComponent<CharacterMotor>();
    networkScript = NetworkHelper.networkScript;
    // The ad manager is looked up only when a network script exists; ExitToMainMenu uses it under
    // the same condition.
    if (networkScript != null)
    {
      adManagerScript = GameObject.Find("Network").GetComponent<AdManagerBehavior>();
    }
    Focus();
  }


  void Update()
  {
    // If the ad binding's back-press handler reports that it handled Escape, nothing else reacts.
    // Otherwise Escape closes the inventory first, then toggles the game menu.
    if (Input.GetKeyUp(KeyCode.Escape))
    {
      if (Chartboost.CBBinding.onBackPressed())
      {
        return;
      }
      if (guiScript.inventoryActive)
      {
        guiScript.HideInventory();
      }
      else if (gameMenu.activeSelf)
      {
        HideGameMenu();
      }
      else
      {
        ShowGameMenu();
      }
    }
    // Expired entries are removed and the chat box label is rebuilt after each removal.
    for (int chatIndex = 0; chatIndex < chatEntries.Count; chatIndex += 1)
    {
      if (chatEntries[chatIndex].timeReceived + chatEntryLifeSpan < Time.timeSinceLevelLoad)
      {
        chatEntries.RemoveAt(chatIndex);
        chatBoxLabel.text = chatText;
      }
    }
  }


  string GetChatText(List<ChatEntry> chatEntries)
  {
    string text = string.Empty;
    // Walks from the newest entry to the oldest and puts a newline between entries but not after
    // the last one. Entries with a sender get a coloured name prefix; entries with an empty sender
    // are shown whole in a second colour. The bracket codes are label colour tags, and [-] ends a
    // colour.
    for (int chatIndex = chatEntries.Count - 1; chatIndex >= 0; chatIndex -= 1)
    {
      ChatEntry chatEntry = chatEntries[chatIndex];
      if (chatEntry.senderName != string.Empty)
      {
        text += "[FFDB00]" + chatEntries[chatIndex].senderName + ":[-] " + chatEntries[chatIndex].message;
      }
      else
      {
        text += "[00FFF4]" + chatEntries[chatIndex].message + "[-]";
      }
      if (chatIndex > 0)
      {
        text += "\n";
      }
    }
    return text;
  }


  public void ReceiveChat(string senderName, string message)
  {
    ChatEntry chatEntry = new ChatEntry(senderName, message);
    chatEntries.Add(chatEntry);
    allChatEntries.Add(chatEntry);
    // Each list drops its oldest entry once it passes maxChatEntries, so it holds at most that
    // many.
    if (chatEntries.Count > maxChatEntries)
    {
      chatEntries.RemoveAt(0);
    }
    if (allChatEntries.Count > maxChatEntries)
    {
      allChatEntries.RemoveAt(0);
    }
    chatWindowLabel.text = allChatText;
    chatBoxLabel.text = chatText;
  }


  public void Blur()
  {
    motorScript.canControl = false;
  }


  public void Focus()
  {
    motorScript.canControl = true;
  }


  /// <summary>
  /// Shows the textured GUI overlay over a nearly invisible NGUI panel. The GUI camera gets the
  /// higher depth, so it draws on top.
  /// </summary>
  public void ShowGUIOverlay()
  {
    guiOverlay.SetActive(true);
    nguiOverlay.SetActive(true);
    guiOverlay.renderer.material.mainTexture = overlayTexture;

    UIPanel panel = nguiOverlay.GetComponent<UIPanel>();
    panel.alpha = 0.01F;

    guiCamera.depth = 2;
    nguiCamera.depth = 1;

    Blur();
  }


  /// <summary>
  /// Shows a clear GUI overlay under a fully opaque NGUI panel, with the NGUI camera drawn on top;
  /// the menu and premium window use this mode.
  /// </summary>
  public void ShowUIOverlay()
  {
    guiOverlay.SetActive(true);
    nguiOverlay.SetActive(true);
    guiOverlay.renderer.material.mainTexture = clearTexture;

    UIPanel panel = nguiOverlay.GetComponent<UIPanel>();
    panel.alpha = 1;

    guiCamera.depth = 1;
    nguiCamera.depth = 2;

    Blur();
  }


  public void HideOverlay()
  {
    guiOverlay.SetActive(false);
    nguiOverlay.SetActive(false);

    // Restores the same camera order as ShowUIOverlay.
    guiCamera.depth = 1;
    nguiCamera.depth = 2;

    Focus();
  }


  public void ShowChatWindow()
  {
    chatWindow.SetActive(true);
    // The chat box and chat window are never shown together.
    chatBox.SetActive(false);

    ChatWindowBehavior chatWindowScript = chatWindow.GetComponent<ChatWindowBehavior>();
    chatWindowScript.InputFocus();
  }


  public void HideChatWindow()
  {
    chatWindow.SetActive(false);
    chatBox.SetActive(true);
  }


  public void ShowGameMenu()
  {
    gameMenu.SetActive(true);
    ShowUIOverlay();
  }


  public void HideGameMenu()
  {
    gameMenu.SetActive(false);
    HideOverlay();
  }


  public void ExitToMainMenu()
  {
    // Players who are not premium see a video before leaving. Online play disconnects through the
    // network script; without it, the Disconnection scene is loaded directly.
    if (networkScript != null && !networkScript.userPremium)
    {
      adManagerScript.PlayVideo();
    }
    if (networkScript != null)
    {
      networkScript.Disconnect(string.Empty);
    }
    else
    {
      Application.LoadLevel("Disconnection");
    }
  }


  public void ShowPremiumWindow()
  {
    premiumWindow.SetActive(true);
    ShowUIOverlay();
  }


  public void HidePremiumWindow()
  {
    premiumWindow.SetActive(false);
    HideOverlay();
  }


  public void BuyPremium()
  {
    StoreBehavior storeScript = GameObject.Find("StoreEvents").GetComponent<StoreBehavior>();
    storeScript.BuyPremium();
  }


  /// <summary>
  /// Unlocks inventory items and refreshes the navigation panel before closing the premium window
  /// and its overlay.
  /// </summary>
  public void ActivatePremium()
  {
    guiScript.UnlockInventoryItems();
    navigationPanelScript.UpdatePanel();
    HidePremiumWindow();
  }
}
