/*
 * Runs a four-digit keypad that either checks the stored parental-lock PIN or sets, changes or
 * removes it. Digits fill passCode in order, and once the fourth arrives a short timer fires the
 * pending one-shot callback. Each flow installs that callback to decide the next step: compare
 * with the saved PIN, ask again, or save a new PIN through persistenceManager. Back hands control
 * to the caller's OnBack, and enabling or disabling the component toggles its camera.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIParentalLock : MonoBehaviour
{
    public GameObject keypad;
    public GameObject backToSettings;
    public GameObject removeLock;
    public TextMeshProUGUI inputPrompt;
    public SVGImporter.SVGImage[] asterisks;
    /// <summary>
    /// Index of the next digit to fill, from 0 to 4; 4 means the code is complete.
    /// </summary>
    private int currentKey = 0;
    public GameObject confirmButton;
    public Camera _camera;

    /// <summary>
    /// Used once: it is cleared before being called, so the callback may install the next step.
    /// </summary>
    private System.Action OnPasscodeCompleteOnce;
    private Action OnBack;
    public GameObject inputArea;

    /// <summary>
    /// -1 marks an empty slot, and UpdateAsterisks shows a star for each filled one.
    /// </summary>
    private int[] passCode = new[] {-1, -1, -1, -1};
    public ManualTimer passcodeCompleteTimer;

    /// <summary>
    /// Read only once all four digits are set. Digits 0,4,2,1 give 421, and the saved PIN is built
    /// the same way, so leading zeros still compare correctly.
    /// </summary>
    private int passcodeInt => passCode[0] * 1000 + passCode[1] * 100 + passCode[2] * 10 + passCode[3];

    public void Start()
    {
        UpdateAsterisks();
    }

    private void ClearPasscode()
    {
        currentKey = 0;
        for (int i = 0; i < 4; i++)
        {
            passCode[i] = -1;
        }

        UpdateAsterisks();
    }

    public void Update()
    {
        if (passcodeCompleteTimer.running)
        {
            if (passcodeCompleteTimer.Update())
            {
                // Checked again so the callback only runs on a full code.
                if (currentKey == 4)
                {
                    // Copied and cleared first, because the callback often sets a new
                    // OnPasscodeCompleteOnce that clearing afterwards would wipe.
                    Action a = OnPasscodeCompleteOnce;
                    OnPasscodeCompleteOnce = null;
                    a();
                }
            }
        }
    }

    public void SetNewPassCode(Action OnBack)
    {
        this.OnBack = OnBack;
        inputArea.SetActive(true);
        keypad.SetActive(true);
        backToSettings.SetActive(false);
        removeLock.SetActive(false);
        ClearPasscode();
        UpdateAsterisks();
        OnPasscodeCompleteOnce = null;

        // An existing lock must be confirmed before a new PIN can replace it.
        if (GameManager.instance.persistenceManager.hasParentalLock)
        {
            inputPrompt.text = Localizer.Value("menu.parentalLock.enterCurrentPasscode");
            CheckOldPasscodeBeforeChanging();
        }
        else
        {
            inputPrompt.text = Localizer.Value("menu.parentalLock.enterFirstPasscode");
            EnterNewPasscode();
        }
    }

    public void CheckOldPasscodeBeforeChanging()
    {
        ClearPasscode();
        // A wrong entry loops back to this same check with the incorrect message; the remove-lock
        // option appears only after a correct entry.
        OnPasscodeCompleteOnce = () =>
        {
            if (passcodeInt == GameManager.instance.persistenceManager.parentalLockPin)
            {
                inputPrompt.text = Localizer.Value("menu.parentalLock.enterNewPasscode");
                EnterNewPasscode();
                removeLock.SetActive(true);
            }
            else
            {
                inputPrompt.text = Localizer.Value("menu.parentalLock.incorrectPasscode");
                CheckOldPasscodeBeforeChanging();
            }
        };
    }

    public void EnterNewPasscode()
    {
        ClearPasscode();
        // Two stages: the first entry is remembered, then a second entry must match it before the
        // PIN is saved and the lock enabled. A mismatch restarts from the first entry.
        OnPasscodeCompleteOnce = () =>
        {
            inputPrompt.text = Localizer.Value("menu.parentalLock.newPasscodeAgain");
            // Captured before ClearPasscode resets the digits.
            int firstPasscode = passcodeInt;
            ClearPasscode();
            OnPasscodeCompleteOnce = () =>
            {
                if (passcodeInt == firstPasscode)
                {
                    inputPrompt.text = Localizer.Value("menu.parentalLock.passcodeSet");
                    GameManager.instance.persistenceManager.parentalLockPin = passcodeInt;
                    GameManager.instance.persistenceManager.hasParentalLock = true;
                    GameManager.instance.persistenceManager.Save();
                    GameManager.instance.sfxManager.PlayDefinitionWithName("MenuParentalLockSuccess");
                    keypad.SetActive(false);
                    backToSettings.SetActive(true);
                }
                else
                {
                    inputPrompt.text = Localizer.Value("menu.parentalLock.passcodesDontMatch");
                    GameManager.instance.sfxManager.PlayDefinitionWithName("MenuParentalLockFail");
                    EnterNewPasscode();
                }
            };
        };
    }

    public void CheckPasscode(System.Action OnPasscodeCorrect, System.Action OnBack)
    {
        this.OnBack = OnBack;
        inputArea.SetActive(true);
        keypad.SetActive(true);
        backToSettings.SetActive(false);
        removeLock.SetActive(false);
        ClearPasscode();
        inputPrompt.text = Localizer.Value("menu.parentalLock.enterPasscode");
        OnPasscodeCompleteOnce = () =>
        {
            if (passcodeInt == GameManager.instance.persistenceManager.parentalLockPin)
            {
                GameManager.instance.sfxManager.PlayDefinitionWithName("MenuParentalLockSuccess");
                OnPasscodeCorrect?.Invoke();
            }
            else
            {
                // The retry resets the prompt, so the incorrect message is written after it to
                // stay visible.
                CheckPasscode(OnPasscodeCorrect, OnBack);
                GameManager.instance.sfxManager.PlayDefinitionWithName("MenuParentalLockFail");
                inputPrompt.text = Localizer.Value("menu.parentalLock.incorrectPasscode");
            }
        };
    }

    public void OnKeyPressed(int keyval)
    {
        // Negative keys act as backspace: they remove the last digit, if any, and cancel a pending
        // completion.
        if (keyval < 0)
        {
            if (currentKey > 0)
            {
                currentKey -= 1;
                passCode[currentKey] = -1;
            }

            UpdateAsterisks();
            passcodeCompleteTimer.Cancel(false);
            return;
        }

        // A fifth digit is ignored until a backspace or a reset.
        if (currentKey >= 4) return;

        passCode[currentKey] = keyval;
        currentKey++;
        UpdateAsterisks();
        passcodeCompleteTimer.Cancel(false);
        if (currentKey == 4)
        {
            if (OnPasscodeCompleteOnce != null)
            {
                // The 0.2 s delay lets the fourth asterisk appear before the callback clears the
                // digits.
                passcodeCompleteTimer.Start(0.2f);
            }

            // Entering this fixed code also calls pieceManager.UnlockDIY, whatever flow is active.
            if (passcodeInt == 8753)
            {
                GameManager.instance.pieceManager.UnlockDIY();
            }
        }
    }

    private void UpdateAsterisks()
    {
        for (int i = 0; i < 4; i++)
        {
            asterisks[i].enabled = passCode[i] >= 0;
        }
    }

    public void Back()
    {
        if (OnBack != null)
        {
            OnBack();
        }
        else
        {
            // With no handler registered, logs an error and falls back to the main menu.
            Logging.LogError("OnBack is null!");
            GameManager.instance.SetState(GameManager.State.MainMenu);
        }
    }

    public void OnClickRemoveLock()
    {
        inputArea.SetActive(false);
        removeLock.SetActive(false);
        keypad.SetActive(false);
        backToSettings.SetActive(true);
        // Only the flag is cleared; the saved PIN value is left in persistence.
        GameManager.instance.persistenceManager.hasParentalLock = false;
        GameManager.instance.persistenceManager.Save();
        ClearPasscode();
        inputPrompt.text = Localizer.Value("menu.parentalLock.removed");
    }

    void OnEnable()
    {
        // The keypad has its own camera, which is active only while this component is enabled.
        _camera.enabled = true;
    }

    void OnDisable()
    {
        _camera.enabled = false;
    }
}
