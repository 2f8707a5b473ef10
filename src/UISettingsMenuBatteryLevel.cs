/*
 * Shows the Bluetooth battery level. When the level is very low, a blinking trickle icon replaces
 * the percentage text.
 */
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;
using TMPro;

public class UISettingsMenuBatteryLevel : MonoBehaviour {
    public SVGImage plinth;
    public SVGImage trickle;
    public TextMeshProUGUI percentage;

    void OnEnable() {
        GameManager.instance.bluetooth.onNewBatteryLevel += OnNewBatteryLevel;
        // Pushes the current level at once, so the display is right before the first change event
        // arrives.
        OnNewBatteryLevel(GameManager.instance.bluetooth.batteryLevelVeryLow,
                          GameManager.instance.bluetooth.batteryLevelPercentage);
    }

    void OnDisable() {
        if (GameManager.instance != null) {
            GameManager.instance.bluetooth.onNewBatteryLevel -= OnNewBatteryLevel;
        }
    }

    private void OnNewBatteryLevel(bool veryLow, int percentageCharge) {
        if (veryLow) {
            trickle.gameObject.SetActive(true);
            percentage.gameObject.SetActive(false);
        }
        else {
            trickle.gameObject.SetActive(false);
            percentage.gameObject.SetActive(true);
            percentage.text = (percentageCharge) + "%";
        }
    }

    void Update() {
        // Blinks the trickle: it is visible during the second half of each second and hidden
        // during the first half.
        trickle.SetAlpha(Time.time % 1f > 0.5f ? 1f : 0f);
    }
}
