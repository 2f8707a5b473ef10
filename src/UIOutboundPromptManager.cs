/*
 * Shows an outbound link button in co-op games once the remote configuration is available.
 * OnEnable hides the button and subscribes to the game's init event. OnInit unsubscribes after its
 * first run and either applies the configuration at once or waits for the configuration-ready
 * event, which also unsubscribes after one call. Applying shows the button only when the
 * configuration says to show it and a sprite was loaded. OpenOutboundUrl is static and opens the
 * configured url.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOutboundPromptManager : MonoBehaviour {

    public GameObject _outboundButtonGO;
    public OutboundPromptJiggle _outboundPromptJiggle;

    public Image _image;

    public UIOutboundPromptManager() {}

    public static void OpenOutboundUrl() {
        RemoteConfigurationManager remoteConfig = GameManager.instance.remoteConfigurationManager;
        Application.OpenURL(remoteConfig.OutboundPromptConfiguration.url);
    }

    void OnEnable() {
        // Hidden up front so the button stays off in non-co-op games and until the configuration
        // has been checked.
        _outboundButtonGO.SetActive(false);
        GameManager.instance.onInit += OnInit;
    }

    void OnInit() {
        RemoteConfigurationManager remoteConfig = GameManager.instance.remoteConfigurationManager;
        _outboundButtonGO.SetActive(false);
        if (GameManager.instance.gameType == GameManager.GameType.Coop) {
            // Configuration may not be already fetched
            if (!remoteConfig.ConfigurationReady) {
                GameManager.instance.remoteConfigurationManager.onConfigurationReady += OnConfigurationReady;
            }
            else {
                ApplyRemoteConfiguration();
            }
        }

        // Removing the handler makes this a one-shot: later init events do not re-evaluate the
        // button.
        GameManager.instance.onInit -= OnInit;
    }

    void OnConfigurationReady() {
        ApplyRemoteConfiguration();
        GameManager.instance.remoteConfigurationManager.onConfigurationReady -= OnConfigurationReady;
    }

    void ApplyRemoteConfiguration() {
        RemoteConfigurationManager remoteConfig = GameManager.instance.remoteConfigurationManager;

        bool isShoudAppear = remoteConfig.OutboundPromptConfiguration.show;

        if (isShoudAppear) {
            // With no sprite loaded the button stays hidden, but the jiggle still receives its
            // pulse settings.
            if (remoteConfig.OutboundPromptSprite != null) {
                _image.sprite = remoteConfig.OutboundPromptSprite;
                _outboundButtonGO.SetActive(true);
            }
            _outboundPromptJiggle.ApplyRemoteConfiguration(remoteConfig.OutboundPromptConfiguration.pulseConfiguration);
        }
    }
}
