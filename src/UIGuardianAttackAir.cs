/*
 * Plays a lightning strike from the guardian to a beast. Attack aims and stretches the lightning,
 * starts a 0 to 1 flicker tween, and returns a wait that ends when isPlaying goes false. Each
 * frame, Update feeds the tween value into the sprite alpha and the particle emission rate, and
 * sometimes swaps the sprite. When the tween stops, Clear hides the lightning and releases the
 * wait. Reset and cancel handlers are bound only while the component is enabled and a GameManager
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGuardianAttackAir : UIGuardianAttack {
    public Transform lightningT;
    public SpriteRenderer spriteRenderer;
    public Sprite[] sprites;
    public ParticleSystem particles;
    public ManualTween flickerTween;
    public bool isPlaying = false;
    /// <summary>
    /// Lets the inspector context menu run DebugAttack, which aims at and targets this one beast.
    /// </summary>
    [ContextMenuItem("Attack", "DebugAttack")]
    public UIBeast debugBeast;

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
    }

    private void Update() {
        if (flickerTween.running) {
            float update = flickerTween.Update();
            spriteRenderer.SetAlpha(update);
            ParticleSystem.MinMaxCurve minMaxCurve = particles.emission.rateOverTime;
            // Emission follows the tween: a value of 0.5 gives 350 particles per second, and 1
            // gives 700.
            minMaxCurve.constant = update * 700.0f;
            // The modified curve is written back through the emission module, whose setters apply
            // it to the particle system.
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = minMaxCurve;
            // About one frame in ten picks a new sprite and flip, which produces the flicker.
            if (Random.value < 0.1f) {
                SetRandomFlash();
            }

            // Checked after the tween's Update, so the last frame still applies its final value
            // before the lightning hides.
            if (!flickerTween.running) {
                Clear();
            }
        }
    }

    public void DebugAttack() {
        Attack(debugBeast, debugBeast);
    }

    public override YieldInstruction Attack(UIBeast uiBeastToTarget, UIBeast uiBeastToKill, float duration = 1f) {
        isPlaying = true;
        lightningT.gameObject.SetActive(true);
        SetRandomFlash();
        // Local z is set before positions are read. Only x and y feed the aim.
        transform.localPosition = transform.localPosition.WithZ(-800.0f);
        Vector2 guardianPos = transform.position.xy();
        Vector2 beastPos = uiBeastToTarget.transform.position.xy();
        // This is the angle of the beast-to-guardian vector plus 180°, which points from the
        // guardian to the beast. Example: with the beast directly to the right, atan2(0, negative)
        // gives 180°, and adding 180 makes 360°, pointing right.
        float angle = Mathf.Atan2(guardianPos.y - beastPos.y, guardianPos.x - beastPos.x) * Mathf.Rad2Deg + 180.0f;
        lightningT.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
        // Stretching local x by the world distance makes a one-unit-long sprite span exactly from
        // the guardian to the beast.
        lightningT.localScale = new Vector3(Vector2.Distance(guardianPos, beastPos), 1f, 1f);
        flickerTween.Start(duration, 0.0f, 1f);
        // The caller resumes only after Clear sets isPlaying to false, either at the end of the
        // flicker or on reset.
        return new WaitForContinue(() => !isPlaying);
    }

    public void SetRandomFlash() {
        spriteRenderer.sprite = sprites.PickRandom();
        spriteRenderer.flipY = Random.value > 0.5f;
    }

    void Clear() {
        lightningT.gameObject.SetActive(false);
        isPlaying = false;
    }

    void OnCancel() {
        GameManager.instance.uiManager.ChangeDuration(flickerTween);
    }
}
