/*
 * Handles the chat panel's input. A non-blank submission is sent over the network in multiplayer
 * and shown locally through ScreenBehavior, and the input is then cleared.
 */
using UnityEngine;

public class ChatWindowBehavior : MonoBehaviour
{
  
  private UIInput input;
  private UIScrollView scrollView;
  private NetworkBehavior networkScript;
  private ScreenBehavior screenScript;
  
  
  public void Awake()
  {
    // Child objects named Input and Scroll View must exist, or GetComponent is called on null.
    input = transform.Find("Input").GetComponent<UIInput>();
    scrollView = transform.Find("Scroll View").GetComponent<UIScrollView>();
    networkScript = NetworkHelper.networkScript;
    screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
  }
  
  
  public void InputSubmitted()
  {
    // Make sure user has entered something
    if (input.value.Trim() != string.Empty)
    {
      // With no network script, or in singleplayer, the label stays "You" and nothing is sent.
      string name = "You";
      
      // Send the name too
      if (networkScript != null && networkScript.gameMode != GameMode.Singleplayer)
      {
        name = networkScript.displayName;
        networkScript.SendChat(input.value);
      }
      
      screenScript.ReceiveChat(name, input.value);
      scrollView.ResetPosition();
    }
    
    // Clear out the input
    input.value = string.Empty;
  }
  
  
  public void InputFocus()
  {
    // Gives the input field focus.
    input.isSelected = true;
  }
  
}
