/*
 * Toggles a panel's flight and chat buttons from the network script's premium flag and game mode,
 * then re-anchors the chat button. Awake caches the chat button's own anchors before the first
 * UpdatePanel call, so later calls can restore them.
 */
using UnityEngine;

public class NavigationPanelBehavior : MonoBehaviour
{
    private GameObject flightButton;
    private GameObject chatButton;

    private UIRect.AnchorPoint chatButtonLeftAnchor;
    private UIRect.AnchorPoint chatButtonRightAnchor;

    void Awake()
    {
        flightButton = gameObject.transform.Find("Flight Button").gameObject;
        chatButton = gameObject.transform.Find("Chat Button").gameObject;

        UISprite script = chatButton.GetComponent<UISprite>();
        chatButtonLeftAnchor = script.leftAnchor;
        chatButtonRightAnchor = script.rightAnchor;

        UpdatePanel();
    }

    public void UpdatePanel()
    {
        NetworkBehavior network = NetworkHelper.networkScript;

        // Without a network script, button visibility is left unchanged and only the layout step
        // runs.
        if (network != null)
        {
            flightButton.SetActive(network.userPremium);
            chatButton.SetActive(network.gameMode == GameMode.Facebook);
        }

        // Update chat button layout
        if (chatButton.activeSelf)
        {
            UISprite script = chatButton.GetComponent<UISprite>();
            UISprite flightScript = flightButton.GetComponent<UISprite>();

            // With the flight button hidden, chat takes over its anchors and fills its slot;
            // otherwise the cached anchors put chat back in place.
            if (!flightButton.activeSelf)
            {
                script.leftAnchor = flightScript.leftAnchor;
                script.rightAnchor = flightScript.rightAnchor;
            }
            else
            {
                script.leftAnchor = chatButtonLeftAnchor;
                script.rightAnchor = chatButtonRightAnchor;
            }

            // Applies the swapped anchors right away.
            script.UpdateAnchors();
        }
    }
}
