/*
 * Shows a remotely configured promotional button only when it has been asked to show and the
 * remote configuration has supplied a sprite with show enabled. Show and Hide set the request
 * flag, and Refresh reconciles visibility; if the configuration isn't ready yet, it subscribes and
 * applies it when it arrives. Pressing the button is routed to the UI manager, and OpenOutboundUrl
 * opens the configured link.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOutboundPrompt : MonoBehaviour
{
    public OutboundPromptJiggle _outboundPromptJiggle;
    public Image _image;

    [Header("Internal")]
    public bool _configured;
    public bool _showing;

    public static void OpenOutboundUrl()
    {
        RemoteConfigurationManager remote = GameManager.instance.remoteConfigurationManager;
        Application.OpenURL(remote.OutboundPromptConfiguration.url);
    }

    public void Show()
    {
        _showing = true;
        Refresh();
    }

    public void Hide()
    {
        _showing = false;
        Refresh();
    }

    public void OnButtonPressed()
    {
        GameManager.instance.uiManager.OnPressOutboundPrompt();
    }

    void Awake()
    {
        // Starts inactive, and only Refresh turns it on.
        gameObject.SetActive(false);
    }

    private void OnConfigurationReady()
    {
        ApplyRemoteConfiguration();
        // Unsubscribes itself so the handler runs once per subscription.
        GameManager.instance.remoteConfigurationManager.onConfigurationReady -= OnConfigurationReady;
    }

    private void ApplyRemoteConfiguration()
    {
        RemoteConfigurationManager remote = GameManager.instance.remoteConfigurationManager;
        if (remote.OutboundPromptConfiguration.show)
        {
            Sprite sprite = remote.OutboundPromptSprite;
            // With no sprite or with show disabled, _configured stays false, and the next Refresh
            // while showing tries again.
            if (sprite != null)
            {
                _image.sprite = remote.OutboundPromptSprite;
                _outboundPromptJiggle.ApplyRemoteConfiguration(remote.OutboundPromptConfiguration
                    .pulseConfiguration);
                _configured = true;
                Refresh();
            }
        }
    }

    private void Refresh()
    {
        if (_configured && _showing)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }

        if (_showing && !_configured)
        {
            RemoteConfigurationManager remote = GameManager.instance.remoteConfigurationManager;
            if (!remote.ConfigurationReady)
            {
                GameManager.instance.remoteConfigurationManager.onConfigurationReady += OnConfigurationReady;
            }
            else
            {
                ApplyRemoteConfiguration();
            }
        }
    }
}
