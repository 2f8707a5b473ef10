/*
 * Loads a remote JSON configuration once when the component starts, then exposes its settings
 * through read-only properties. The Start coroutine picks the alpha or production URL and
 * downloads it with a cache-breaking query. It parses the reply into ConfigurationWrapper and
 * accepts only version 1.0. If the outbound prompt is enabled, it also fetches that prompt's image
 * as a sprite. Only then does it store the configuration and raise onConfigurationReady. A
 * download error, a parse failure or a version mismatch ends the coroutine early, so the
 * properties keep returning null or false and the event never fires.
 */
using System.Collections;
using System;
using UnityEngine;

public class RemoteConfigurationManager : MonoBehaviour
{
    public string _productionConfigurationUrl;
    public string _alphaConfigurationUrl;

    private RemoteConfiguration _remoteConfiguration;
    private Sprite _outboundPromptSprite;
    public event OnConfigurationReady onConfigurationReady;

    private static string AddCacheBreakerToUrl(string url)
    {
        // Random.value lies in [0, 1], so the query number runs from 0 to 10,000,000. For example,
        // 0.25 gives "url?cache-breaker=2500000".
        return url + "?cache-breaker=" + Mathf.RoundToInt(UnityEngine.Random.value * 10000000);
    }

    /// <summary>
    /// Becomes true only once Start has run to its end, because that is the one place the
    /// configuration is assigned.
    /// </summary>
    public bool ConfigurationReady
    {
        get { return _remoteConfiguration != null; }
    }

    public bool PromptNotificationPermission
    {
        get { return _remoteConfiguration != null && _remoteConfiguration.promptNotificationPermission; }
    }

    public OutboundPromptConfigurationObject OutboundPromptConfiguration
    {
        get { return _remoteConfiguration != null ? _remoteConfiguration.outboundPromptConfiguration : null; }
    }

    public Sprite OutboundPromptSprite
    {
        get { return _outboundPromptSprite; }
    }

    public string feedbackForumUrl
    {
        get { return _remoteConfiguration != null ? _remoteConfiguration.feedbackForumUrl : null; }
    }

    public string externalTutorialUrl
    {
        get { return _remoteConfiguration != null ? _remoteConfiguration.externalTutorialUrl : null; }
    }

    public delegate void OnConfigurationReady();

    public IEnumerator Start()
    {
        var configurationUrl = Version.IsAlpha() ? _alphaConfigurationUrl : _productionConfigurationUrl;
        var www = new WWW(AddCacheBreakerToUrl(configurationUrl));
        yield return www;
        // A null or empty error string counts as success; anything else abandons the configuration
        // without logging.
        if (www.error != null && www.error != string.Empty)
        {
            yield break;
        }

        ConfigurationWrapper configurationWrapper = null;
        try
        {
            configurationWrapper = JsonUtility.FromJson<ConfigurationWrapper>(www.text);
        }
        catch (Exception)
        {
            Logging.LogError("Failed to read remote configuration");
        }
        if (configurationWrapper == null)
        {
            yield break;
        }

        // This is an exact float comparison: a JSON version of 1 parses to 1.0f and passes, while
        // 1.1 is rejected.
        if (configurationWrapper.version != 1.0f)
        {
            yield break;
        }

        if (configurationWrapper.config.outboundPromptConfiguration.show)
        {
            var outboundPromptImageUrl = configurationWrapper.config.outboundPromptConfiguration.imageUrl;
            var imageWww = new WWW(AddCacheBreakerToUrl(outboundPromptImageUrl));
            yield return imageWww;
            // A failed download leaves the sprite unset, so the prompt stays hidden while the rest of
            // the configuration still applies.
            if (imageWww.error == null || imageWww.error == string.Empty)
            {
                // The texture takes the downloaded image's size, uses RGBA32 and has no mipmaps,
                // and LoadImageIntoTexture then fills it.
                Texture2D texture = new Texture2D(imageWww.texture.width, imageWww.texture.height, TextureFormat.RGBA32, false);
                imageWww.LoadImageIntoTexture(texture);
                Rect rec = new Rect(0, 0, texture.width, texture.height);
                // The sprite pivot is its centre, at 100 pixels per unit.
                _outboundPromptSprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
            }
            // Disposes the request whether or not the image loaded.
            imageWww.Dispose();
        }
        // Stored only after the optional image is fetched, so listeners find the sprite in place
        // whenever the download succeeded.
        _remoteConfiguration = configurationWrapper.config;

        // The event is null when nothing has subscribed, so it is checked before it is invoked.
        if (onConfigurationReady != null)
        {
            onConfigurationReady();
        }
    }

    /// <summary>
    /// These serializable classes mirror the JSON layout, and JsonUtility matches their field names
    /// to the JSON keys.
    /// </summary>
    [Serializable]
    public class ConfigurationWrapper
    {
        public float version;
        public RemoteConfiguration config;
    }

    [Serializable]
    public class RemoteConfiguration
    {
        public bool promptNotificationPermission;
        public OutboundPromptConfigurationObject outboundPromptConfiguration;
        public string feedbackForumUrl;
        public string externalTutorialUrl;
    }

    [Serializable]
    public class OutboundPromptConfigurationObject
    {
        public bool show;
        public string url;
        public string imageUrl;
        public OutboundPromptPulseConfiguration pulseConfiguration;
    }

    [Serializable]
    public class OutboundPromptPulseConfiguration
    {
        public bool rotate;
        public float rotationArc;
        public float rotationCycleDuration;
        public bool pulse;
        public float pulseCycleDuration;
    }
}
