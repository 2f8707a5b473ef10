/*
 * Plays a water jet from the guardian to a beast as a chain of phases driven from Update. The
 * expand tween raises the material's _CutPoint and slides the cap out to the beast. The hold timer
 * keeps the jet at full length while a splash grows on the target. The shrink tween moves the
 * jet's origin toward the beast while cutting the jet back. Each phase starts the next on the
 * frame it stops running. DoneShrinking fades the splash out and calls Clear, which releases the
 * wait returned by Attack. Reset and cancel handlers are bound only while enabled with a
 * GameManager present.
 */
using UnityEngine;

public class UIGuardianAttackSea : UIGuardianAttack {
    public Transform jetFrameT;
    public Transform jetT;
    public SpriteRenderer spriteRenderer;
    public Transform _capT;
    public ParticleSystem _capParticles;
    public Transform _tailT;
    public Transform _beastSplash;
    public ParticleSystem _beastSplashParticles;
    public Transform _rawJetMarkerStart;
    public Transform _rawJetMarkerEnd;
    public float _splashInDuration = 0.2f;
    public float _splashOutDuration = 0.2f;
    public float _jetScrollSpeed;
    public ManualTween _expandTween;
    public ManualTimer _holdTimer;
    public ManualTween _shrinkTween;
    public ManualTween _splashTween;
    [ContextMenuItem("Attack", "DebugAttack")]
    public UIBeast debugBeast;
    public float debugSpeed = 0.5f;
    private float _holdDuration;
    private float _shrinkDuration;
    public bool isPlaying = false;
    private UIBeast _uiBeastToKill;
    /// <summary>
    /// The cut point at which the visible jet reaches the beast: the distance to the beast divided
    /// by the sprite's raw length between the two markers.
    /// </summary>
    private float _jetMaterialFullCutPoint;
    private float _distanceToBeast;

    private void OnEnable() {
        if (GameManager.instance != null) {
            Clear();
            GameManager.instance.onResetGame += Reset;
            GameManager.instance.uiManager.onCancelUI += OnCancel;
        }
    }

    private void OnDisable() {
        if (GameManager.instance != null) {
            GameManager.instance.onResetGame -= Reset;
            GameManager.instance.uiManager.onCancelUI -= OnCancel;
        }
    }

    void Reset() {
        Clear();
        _beastSplash.gameObject.SetActive(false);
        _beastSplashParticles.Clear();
        _beastSplashParticles.Stop();
    }

    private void Update() {
        if (_expandTween.running) {
            float update = _expandTween.Update();
            // Rises from 0 to the full cut point. Example: a distance of 6 over a raw length of 4
            // gives 1.5, reached when the tween hits 1.
            spriteRenderer.material.SetFloat("_CutPoint", _jetMaterialFullCutPoint * update);
            // The cap rides the jet tip along local x, from 0 out to the beast's distance.
            _capT.localPosition = new Vector3(_distanceToBeast * update, 0f, -0.16f);
            if (!_expandTween.running) {
                StartHolding();
            }
        }
        if (_holdTimer.running) {
            _holdTimer.Update();
            if (!_holdTimer.running) {
                StartShrinking();
            }
        }
        if (_shrinkTween.running) {
            float update = _shrinkTween.Update();
            // The origin slides toward the beast while the cut point falls, so the jet retracts
            // into the beast rather than back to the guardian.
            jetT.localPosition = new Vector3(_distanceToBeast * update, 0f, 0f);
            spriteRenderer.material.SetFloat("_CutPoint", _jetMaterialFullCutPoint * (1f - update));
            if (!_shrinkTween.running) {
                DoneShrinking();
            }
        }
        if (_splashTween.running) {
            // One splash tween serves both the in scale (0 to 1) and the out scale (1 to 0).
            _beastSplash.SetScale(_splashTween.Update());
        }
        // Scrolls the jet texture every frame, whether or not an attack is playing.
        spriteRenderer.material.SetFloat("_Offset", -Time.time * _jetScrollSpeed);
    }

    void StartHolding() {
        Logging.LogInfo("StartHolding " + Time.time);
        _holdTimer.Start(_holdDuration);
        _capParticles.Stop();
        _beastSplash.gameObject.SetActive(true);
        // The splash goes on the beast to kill, which can differ from the beast being aimed at.
        // Its local z is then forced to -1.
        _beastSplash.position = _uiBeastToKill.transform.position;
        _beastSplash.localPosition = _beastSplash.localPosition.WithZ(-1f);
        _beastSplashParticles.transform.position = _uiBeastToKill.transform.position.WithZ(_beastSplashParticles.transform.position.z);
        _beastSplashParticles.Play();
        _splashTween.Start(_splashInDuration, 0f, 1f);
    }

    void StartShrinking() {
        Logging.LogInfo("StartShrinking " + Time.time);
        _shrinkTween.Start(_shrinkDuration, 0f, 1f);
    }

    void DoneShrinking() {
        _splashTween.Start(_splashOutDuration, 1f, 0f);
        // The hide runs only after the fade-out ends. Clear below releases the attack's wait
        // straight away, so the caller does not wait for the splash.
        _splashTween.onTweenEndOnce += () => {
            _beastSplash.gameObject.SetActive(false);
            _beastSplashParticles.Stop();
        };
        Clear();
    }

    public void DebugAttack() {
        Attack(debugBeast, debugBeast, 1f);
    }

    public override YieldInstruction Attack(UIBeast uiBeastToTarget, UIBeast uiBeastToKill, float totalDuration = 1f) {
        // Splits the total into 17% expand, 66% hold and 17% shrink. A total of 1 gives 0.17, 0.66
        // and 0.17 seconds; the splash fade-out comes after this.
        return Attack(uiBeastToTarget, uiBeastToKill, totalDuration * 0.17f, totalDuration * 0.66f, totalDuration * 0.17f);
    }

    public YieldInstruction Attack(UIBeast uiBeastToTarget, UIBeast uiBeastToKill, float expandDuration, float holdDuration, float shrinkDuration) {
        isPlaying = true;
        _uiBeastToKill = uiBeastToKill;
        _holdDuration = holdDuration;
        _shrinkDuration = shrinkDuration;
        jetT.gameObject.SetActive(true);
        jetFrameT.gameObject.SetActive(true);
        _capT.gameObject.SetActive(true);
        _capT.localPosition = Vector3.zero;
        _capParticles.Play();
        jetT.localPosition = Vector3.zero;
        // z is set before world positions are read. Only x and y are used for the angle and
        // distance.
        transform.localPosition = transform.localPosition.WithZ(-200.0f);
        Vector2 guardianPos = transform.position.xy();
        Vector2 beastPos = uiBeastToTarget.transform.position.xy();

        float rawJetLength = Vector2.Distance(_rawJetMarkerStart.position.xy(), _rawJetMarkerEnd.position.xy());
        // Guardian-to-beast direction: the beast-to-guardian angle plus 180°, as in the other
        // attacks.
        float angle = Mathf.Atan2(guardianPos.y - beastPos.y, guardianPos.x - beastPos.x) * Mathf.Rad2Deg + 180.0f;
        jetFrameT.localRotation = Quaternion.Euler(0, 0, angle);
        _distanceToBeast = Vector2.Distance(guardianPos, beastPos);
        _jetMaterialFullCutPoint = _distanceToBeast / rawJetLength;
        // The cut point restarts at 0 for the expand phase.
        spriteRenderer.material.SetFloat("_CutPoint", 0f);
        _expandTween.Start(expandDuration, 0f, 1f);
        return new WaitForContinue(() => !isPlaying);
    }

    void Clear() {
        isPlaying = false;
        jetFrameT.gameObject.SetActive(false);
        _capT.gameObject.SetActive(false);
        _uiBeastToKill = null;
    }

    void OnCancel() {
        // Applied to all four phases, including ones that are not running at the moment.
        GameManager.instance.uiManager.ChangeDuration(_expandTween);
        GameManager.instance.uiManager.ChangeDuration(_holdTimer);
        GameManager.instance.uiManager.ChangeDuration(_shrinkTween);
        GameManager.instance.uiManager.ChangeDuration(_splashTween);
    }
}
