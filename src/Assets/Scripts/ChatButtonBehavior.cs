/*
 * Toggles the chat window when the button is clicked. Every frame it shows the button as pressed
 * while that window is active, reading the window through the ScreenBehavior on the object named
 * Game.
 */
using UnityEngine;

public class ChatButtonBehavior : MonoBehaviour
{
  public GameObject flightButton;
  
  private UIButton button;
  private ScreenBehavior screenScript;
  
  
  private void Awake()
  {
    button = gameObject.GetComponent<UIButton>();
    screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
  }
  
  
  private void Update()
  {
    // Skips syncing the state when this object has no UIButton.
    if (button == null)
    {
      return;
    }

    if (screenScript.chatWindow.activeSelf)
    {
      button.SetState(UIButtonColor.State.Pressed, true);
    }
    else
    {
      button.SetState(UIButtonColor.State.Normal, true);
    }
  }
  
  
  private void OnClick()
  {
    if (screenScript.chatWindow.activeSelf)
    {
      screenScript.HideChatWindow();
    }
    else
    {
      screenScript.ShowChatWindow();
    }
  }
  
}
