/*
 * Drives the store demo overlay: logo and intro screen, a text panel that hides itself after a
 * timer, two video panels sharing one VideoPlayer and RenderTexture, the magnifying orb, the idle
 * prompt, and the victory and restart buttons. Setup shows the logo and StartGame plays the intro.
 * SkipVideo, reached when the intro ends or when called directly, starts the demo through
 * StoreDemoManager. During play StoreDemoManager calls Show and Hide, and both trailer flows end
 * in MarketVideoEnded, which sets StoreDemoEnd.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class UIStoreDemo : MonoBehaviour
{
    [Header("Logo and Intro")]
    public GameObject logoMenu;
    public GameObject displayText;
    public GameObject btnLogoPlay;
    public GameObject btnLogoSkip;
    
    [Header("Game")]
    public Button btnRestart;
    public GameObject btnVictory;
    public CanvasGroup grpVictory;
    public AudioSource audioSource;

    /// <summary>
    /// Index 0 is the fullscreen panel and index 1 the small one; only these two are used.
    /// </summary>
    public VideoPanel[] videoPanels;
    public VideoPlayer vdoPlayer;
    public StoreDemoVideoContainer videoData;
    public RenderTexture renderTexture;
    /// <summary>
    /// Counts video requests, so tween-outs started by Hide stop only the clip that was current.
    /// </summary>
    int videoRequestCount;

    public TextPanel textPanel;
    public TextPanel continuePlayingPanel;
    /// <summary>
    /// Time of the last user action; Update compares it with idleTimeout.
    /// </summary>
    double timeSinceLastAction;

    [Header("Magnifying Orb")]
    private bool magnifyingGlassActive;
    public RectTransform magnifyingOrb;
    public UIStoreDemoIris magnifyingIris;

    public float textDuration = 5.0f;
    public float idleTimeout = 60.0f;
    /// <summary>
    /// Keeps the magnifying camera 200 units back along z from the scan sprite.
    /// </summary>
    private Vector3 magnifyingOffset = Vector3.forward * -200.0f;

    /// <summary>
    /// Irises start at scale 0 so every panel begins hidden; outside store demo builds the overlay
    /// is switched off.
    /// </summary>
    void Awake() {
        if (Version.IsStoreDemo()) {
            for (int i = 0; i < 2; i++) {
                var panel = videoPanels[i];
                panel.iris.SetScale(0);
            }
            continuePlayingPanel.iris.SetScale(0);
            magnifyingIris.SetScale(0);
            textPanel.iris.SetScale(0);
            textPanel.timer = new AutoTimer();
            timeSinceLastAction = Time.time;
            vdoPlayer.targetCamera = logoMenu.GetComponent<Camera>();
        } else {
            enabled = false;
            gameObject.SetActive(false);
        }
    }

    void Update() {
        // The idle prompt appears only during play, not on the logo screen or with the victory
        // buttons shown.
        if (!logoMenu.activeInHierarchy && !btnVictory.activeInHierarchy && Time.time - timeSinceLastAction > idleTimeout) {
            ShowContinue();
        } 

        // The irises are advanced only from here, so their tweens move only while this component
        // updates.
        for (int i = 0; i < 2; i++) {
            videoPanels[i].iris.Update();
        }

        continuePlayingPanel.iris.Update();
        magnifyingIris.Update();
        textPanel.iris.Update();

        // While the glass is on and the scan sprite is active, the camera follows the sprite and
        // the orb moves to its screen position.
        if (magnifyingGlassActive && GameManager.instance.uiManager.uiWorld.scanSelectSprite.state != ScanSelectSprite.State.NotActive) {
            Vector3 pos = GameManager.instance.uiManager.uiWorld.scanSelectSprite.transform.position;
            GameManager.instance.storeDemoManager.magnifyingCamera.position = pos + magnifyingOffset;
        
            var cam = GameManager.instance.uiManager.worldCamera.gameObject.GetComponent<Camera>();
            magnifyingOrb.position = cam.WorldToScreenPoint(pos);
        }
    }

    /// <summary>
    /// Returns to the logo screen: world camera off, running video stopped, all panels hidden and
    /// sound muted.
    /// </summary>
    public void Setup() {
        GameManager.instance.uiManager.cameraManager._worldCamera.enabled = false;
        gameObject.SetActive(true);
        logoMenu.SetActive(true);
        btnLogoPlay.SetActive(true);
        displayText.SetActive(true);

        btnLogoSkip.SetActive(false);
        btnVictory.SetActive(false);
        btnRestart.gameObject.SetActive(false);

        if (vdoPlayer.isPlaying) {
            vdoPlayer.Stop();
            renderTexture.DiscardContents();
        }

        Hide();

        timeSinceLastAction = Time.time;
        MusicManager.instance.sfxMuted = true;
        MusicManager.instance.musicMuted = true;
    }

    /// <summary>
    /// Any reported action closes an open idle prompt; Hide calls this too, so hiding counts as
    /// activity.
    /// </summary>
    public void UpdateLastAction() {
        timeSinceLastAction = Time.time;
        if (continuePlayingPanel.iris.IsVisible) {
            ContinuePlayingYes();
        }
    }

    /// <summary>
    /// Resetting the timer makes Update wait another idleTimeout before asking again.
    /// </summary>
    public void ShowContinue() {
        if (continuePlayingPanel.iris.IsVisible) return;
        timeSinceLastAction = Time.time;
        continuePlayingPanel.iris.TweenIn();
    }

    /// <summary>
    /// Ignored in free play. A non-permanent message hides after textDuration seconds and then runs
    /// onHide, which is how StoreDemoManager chains messages; a permanent one stays until hidden
    /// and its onHide is not used.
    /// </summary>
    public void Show(string text, bool permanent = false, Action onHide = null) {
        if (GameManager.instance.storeDemoManager.isFreePlay) {
            return;
        }

        Action callback = () => {
            textPanel.iris.TweenIn();
                
            if (!permanent) {
                // Drops the handler of any earlier message so only this message's onHide runs.
                textPanel.timer.ClearTimerEndEvents();
                textPanel.timer.onTimerEnd += () => {
                    HideTextBox(onHide);
                };
                textPanel.timer.Start(this, textDuration);
            }
        };
        
        textPanel.text.text = text;
        callback();
    }
       
    /// <summary>
    /// Each request bumps videoRequestCount so pending Hide tween-outs leave this clip playing;
    /// playback and tween-in start in the prepareCompleted handler.
    /// </summary>
    public void Show(StoreDemoVideoContainer.VideoList videoID, bool fullscreen = true, bool looping = true) {
        videoRequestCount++;
        int index = fullscreen ? 0 : 1;
        var panelSet = videoPanels[index];
        renderTexture.DiscardContents();

        vdoPlayer.renderMode = VideoRenderMode.RenderTexture;
        vdoPlayer.targetTexture = renderTexture;
        vdoPlayer.isLooping = looping;

        vdoPlayer.clip = videoData.GetVideoClip(videoID);
        if (vdoPlayer.clip.audioTrackCount > 0) {
            vdoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            vdoPlayer.EnableAudioTrack(0, true);
            vdoPlayer.controlledAudioTrackCount = 1;
            vdoPlayer.SetTargetAudioSource(0, audioSource);
        }

        // All handlers are removed so only those for this request remain; callers needing an end
        // handler, such as StartGame, must add it after Show returns.
        vdoPlayer.prepareCompleted -= TweenPanelOne;
        vdoPlayer.prepareCompleted -= TweenPanelTwo;
        vdoPlayer.loopPointReached -= OnVideoEnded;
        vdoPlayer.loopPointReached -= MarketVideoEnded;
        vdoPlayer.loopPointReached -= ForcePlayAgain;
        if (fullscreen) {
            vdoPlayer.prepareCompleted += TweenPanelOne;
        } else {
            vdoPlayer.prepareCompleted += TweenPanelTwo;
        }

        // Looping is done by ForcePlayAgain restarting the player at each loop point.
        if (looping) {
            vdoPlayer.loopPointReached += ForcePlayAgain;
        }

        Action callback = () => {
            panelSet.panel.enabled = true;
            vdoPlayer.Prepare();
        };

        // A panel already showing tweens out before the new clip is prepared.
        if (!panelSet.iris.IsVisible) {
            callback();
        } else {
            panelSet.iris.TweenOut(callback);
        } 
    }

    /// <summary>
    /// Discards the render texture, starts playback, and tweens in the fullscreen panel.
    /// </summary>
    void TweenPanelOne(VideoPlayer vPlayer) {
        renderTexture.DiscardContents();    
        vdoPlayer.Play();
        videoPanels[0].iris.TweenIn();
    }

    void TweenPanelTwo(VideoPlayer vPlayer) {
        renderTexture.DiscardContents();
        vdoPlayer.Play();
        videoPanels[1].iris.TweenIn();
    }

    void ForcePlayAgain(VideoPlayer vPlayer) {
        vdoPlayer.Stop();
        vdoPlayer.Play();
    }

    public void ToggleMagnifyingGlass(bool enable) {
        magnifyingGlassActive = enable;
        if (enable) {				  
			magnifyingIris.TweenIn();
        } else {
			magnifyingIris.TweenOut();
        }
    }

    /// <summary>
    /// Does nothing while the component is disabled; otherwise tweens out both video panels, the
    /// magnifying glass and the text box.
    /// </summary>
    public void Hide() {
        if (!enabled) return;
        GameManager.instance.uiManager.storeDemoOverlay.UpdateLastAction();
        int requestAtHide = videoRequestCount;
        for (int i = 0; i < 2; i++) {
            var panelSet = videoPanels[i];
            panelSet.iris.TweenOut(() => { 
                // Each panel tween-out stops the shared player, unless a clip was requested after
                // Hide.
                if (videoRequestCount == requestAtHide) {
                    vdoPlayer.Stop();
                }
            });
        }
        ToggleMagnifyingGlass(false);
        HideTextBox(null);
    }

    public void TogglePersistentRestartButton(bool enable) {
        btnRestart.gameObject.SetActive(enable);
    }

    /// <summary>
    /// The restart button is always the opposite of the victory buttons.
    /// </summary>
    public void ToggleVictoryButtons(bool enable) {
        btnVictory.SetActive(enable);
        TogglePersistentRestartButton(!enable);
    }

    /// <summary>
    /// The intro plays once without looping; OnVideoEnded is added after Show because Show clears
    /// that handler.
    /// </summary>
    public void StartGame() {
        Show(StoreDemoVideoContainer.VideoList.IntroVideo, true, false);
		vdoPlayer.loopPointReached += OnVideoEnded;
        btnLogoPlay.SetActive(false);
        displayText.SetActive(false);
        btnLogoSkip.SetActive(true);

        MusicManager.instance.sfxMuted = true;
        MusicManager.instance.musicMuted = true;
    }

    /// <summary>
    /// Removes itself so the intro end is handled once.
    /// </summary>
    void OnVideoEnded(VideoPlayer x) {
        vdoPlayer.loopPointReached -= OnVideoEnded;
        SkipVideo();
    }

    /// <summary>
    /// Leaves the intro: sound back on, player cleared, world camera on, and the guided demo
    /// started.
    /// </summary>
    public void SkipVideo() {
        logoMenu.SetActive(false);
        btnLogoSkip.SetActive(false);

        MusicManager.instance.sfxMuted = false;
        MusicManager.instance.musicMuted = false;

        vdoPlayer.Stop();
        vdoPlayer.clip = null;
        GameManager.instance.uiManager.cameraManager._worldCamera.enabled = true;
        GameManager.instance.storeDemoManager.StartDemo();
        GameManager.instance.BeginPlay();
        btnRestart.gameObject.SetActive(true);
    }

    /// <summary>
    /// Restarts with freeplay true, so StoreDemoManager's tutorial handlers and the text messages
    /// do nothing.
    /// </summary>
    public void RestartFreePlay() {
        vdoPlayer.clip = null;
        renderTexture.DiscardContents();
        GameManager.instance.storeDemoManager.RestartDemo(true);
        logoMenu.SetActive(false);
        btnLogoPlay.SetActive(false);
        displayText.SetActive(false);
        GameManager.instance.uiManager.storeDemoOverlay.TogglePersistentRestartButton(true);

        MusicManager.instance.sfxMuted = false;
        MusicManager.instance.musicMuted = false;
    }

    public void RestartDemo() {
        vdoPlayer.clip = null;
        renderTexture.DiscardContents();
        GameManager.instance.storeDemoManager.RestartDemo();
        logoMenu.SetActive(false);
        btnLogoPlay.SetActive(false);
        displayText.SetActive(false);
        TogglePersistentRestartButton(true);

        MusicManager.instance.sfxMuted = false;
        MusicManager.instance.musicMuted = false;
    }

    /// <summary>
    /// Plays the long trailer once; the victory group stays non-interactable until
    /// MarketVideoEnded.
    /// </summary>
    public void OnPlayAppleVideo() {
        MusicManager.instance.sfxMuted = true;
        MusicManager.instance.musicMuted = true;

        grpVictory.interactable = false;
        TogglePersistentRestartButton(false);
        Show(StoreDemoVideoContainer.VideoList.AppleTrailerLong, true, false);
        vdoPlayer.loopPointReached += MarketVideoEnded;
    }

    /// <summary>
    /// Hides the tutorial overlay and shows the victory buttons, locked until the short trailer
    /// ends.
    /// </summary>
    public void PlayAppleVideoShort() {
        MusicManager.instance.sfxMuted = true;
        MusicManager.instance.musicMuted = true;

        Hide();
        ToggleVictoryButtons(true);
        TogglePersistentRestartButton(false);
        grpVictory.interactable = false;
        Show(StoreDemoVideoContainer.VideoList.AppleTrailerShort, true, false);
        vdoPlayer.loopPointReached += MarketVideoEnded;
    }

    /// <summary>
    /// Shared end handler for both trailers: sound back on, victory group usable, state set to
    /// StoreDemoEnd.
    /// </summary>
    void MarketVideoEnded(VideoPlayer x) {
        MusicManager.instance.sfxMuted = false;
        MusicManager.instance.musicMuted = false;

        Hide();
        grpVictory.gameObject.SetActive(true);
        grpVictory.interactable = true;
        GameManager.instance.SetState(GameManager.State.StoreDemoEnd);
        TogglePersistentRestartButton(false);
    }

    public void ContinuePlayingYes() {
        continuePlayingPanel.iris.TweenOut();
        timeSinceLastAction = Time.time;
    }

    /// <summary>
    /// Declining ends the demo and returns to the logo screen.
    /// </summary>
    public void ContinuePlayingNo() {
        continuePlayingPanel.iris.TweenOut();

        GameManager.instance.SetState(GameManager.State.StoreDemoEnd);
        Setup();
    }

    /// <summary>
    /// Closes the box only when no auto-hide timer runs; in C# a call with no arguments picks this
    /// overload over the one with an optional parameter.
    /// </summary>
    public void HideTextBox() {
        if (!textPanel.timer.running) {
            HideTextBox(null);
        }
    }

    /// <summary>
    /// Stops the auto-hide timer and tweens out, passing onHideCallback to the tween-out.
    /// </summary>
    public void HideTextBox(Action onHideCallback = null) {
        textPanel.timer.Cancel(false);
        textPanel.iris.TweenOut(onHideCallback);
    }

    [Serializable]
    public struct TextPanel {
        [SerializeField] public GameObject panel;
        [SerializeField] public TextMeshProUGUI text;
        /// <summary>
        /// Not set in the inspector; Awake creates it.
        /// </summary>
        [HideInInspector] public AutoTimer timer;
        [SerializeField] public UIStoreDemoIris iris;
    }

    [Serializable]
    public struct VideoPanel {
        [SerializeField] public RawImage panel;
        [SerializeField] public UIStoreDemoIris iris;
    }
}
