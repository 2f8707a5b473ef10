/*
 * Runs a step-by-step connection troubleshooting screen. It checks permissions, then location on
 * Android, then whether Bluetooth is on, and then walks the user through the platform's power,
 * LEDs and batteries until feedback is sent or the platform is found. ShowPage is the single place
 * that records the current page and toggles which page object is visible. Update polls
 * permissions, location and Bluetooth on the pages waiting for them and advances on its own, and
 * it launches play one second after the found page appears.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITroubleshooting : MonoBehaviour {
    /// <summary>
    /// These are the steps of the flow. The three ticket pages have no page object of their own, so
    /// ShowPage hides every page object for them.
    /// </summary>
    public enum Page {
        BluetoothOn,
        PlatformSwitchedOn,
        PlatformLEDOn,
        PlatformBatteriesReplaced,
        SendTicket,
        SendTicketSuccess,
        SendTicketFailure,
        FoundIt,
        MissingPermissions,
        LocationNotOn
    }

    public Page page;
    /// <summary>
    /// Appended on every ShowPage call, repeats included.
    /// </summary>
    public List<Page> pageHistory;

    public ManualTimer foundItAutostartTimer;

    public GameObject bluetoothOnGO;
    public GameObject platformOnGO;
    public GameObject LEDOnGo;
    public GameObject replaceBatteriesGO;
    public GameObject foundItGO;
    public GameObject sendTicketTopTextGO;
    public GameObject missingPermissions;
    public GameObject locationNotOn;
    public TMPro.TMP_Text missingPermissionsText;
    public GameObject X;

    private bool bluetoothWasOff = false;
    /// <summary>
    /// Set once the user reports new batteries, so the next "platform switched on" answer leads to
    /// the ticket instead of the LED check.
    /// </summary>
    private bool haveReplacedBatteries;

    /// <summary>
    /// Times of the last polls in Update; they throttle the permission and location checks to one
    /// every half second.
    /// </summary>
    private float locationOnUpdateLastChecked;
    private float missingPermissionsUpdateLastChecked;

    public void StartFlow() {
        haveReplacedBatteries = false;
        Logging.LogInfo("Troubleshooting start flow: bt on?: ", GameManager.instance.bluetooth.isOn);
        // Records each permission and the location setting in the Bluetooth log before the flow
        // branches on them.
        GameManager.bluetoothLogger.AddSimpleLine("ACCESS_COARSE_LOCATION:", NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.ACCESS_COARSE_LOCATION));
        GameManager.bluetoothLogger.AddSimpleLine("BLUETOOTH:", NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH));
        GameManager.bluetoothLogger.AddSimpleLine("BLUETOOTH_ADMIN:", NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH_ADMIN));
        GameManager.bluetoothLogger.AddSimpleLine("location enabled:", NoodlePermissionGranter.CheckLocationEnabled());
        // If any of the three permissions is missing, the flow stops on the permissions page;
        // Update then re-checks and moves on once all are granted.
        if (
            !NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.ACCESS_COARSE_LOCATION)
            || !NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH)
            || !NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH_ADMIN)
        ) {
            ShowPage(Page.MissingPermissions);
        } else {
            // NB: the permission flow might be interrupted by location being off, from here
            DoFromIsLocationEnabled();
        }
    }

    public void OnClickOpenBluetoothSettings() {
        BluetoothLEHardwareInterface.OpenSettings();
    }

    public void OnClickRequestPermissions() {
        Logging.LogInfo("OnClickRequestPermissions");
        // The callback is set before the request. A grant resumes at the location check; a refusal
        // keeps the page and shows the still-missing message.
        NoodlePermissionGranter.PermissionRequestCallback = delegate(bool res) {
            Logging.LogInfo("res" + res);
            if (res) {
                DoFromIsLocationEnabled();
            } else {
                missingPermissionsText.text = Localizer.Value("menu.troubleshooting.missingPermissionsStill");
            }
        };
        // Only coarse location is requested. The check below resumes at once when all three
        // permissions are already held.
        NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.ACCESS_COARSE_LOCATION);
        if (
            NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.ACCESS_COARSE_LOCATION)
            && NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH)
            && NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH_ADMIN)
        ) {
            DoFromIsLocationEnabled();
        }
    }

    public void OnClickTurnedPlatformOn() {
        // After batteries were replaced, this answer goes straight to the ticket. Example:
        // switched on, LEDs off, batteries replaced, switched on again, then the ticket.
        if (haveReplacedBatteries) {
            ShowSendTicket();
        } else {
            ShowPage(Page.PlatformLEDOn);
        }
    }

    public void OnClickTurnOnLocation() {
        // NB: the flow will be tested again when it's returned to
        NoodlePermissionGranter.EnableLocation();
    }

    public void OnClickLEDsOn() {
        ShowSendTicket();
    }

    public void OnClickLEDsOff() {
        // LEDs off leads to the battery page. Replacing the batteries returns to the power page
        // with the battery flag set.
        ShowPage(Page.PlatformBatteriesReplaced);
    }

    public void OnClickReplacedBatteries() {
        haveReplacedBatteries = true;
        ShowPage(Page.PlatformSwitchedOn);
    }

    public void CanLaunch() {
        // Moves to the found page, which Update turns into a launch one second later.
        ShowPage(Page.FoundIt);
    }

    public void OnClickLaunching() {
        GameManager.instance.StartingFromTroubleshooting();
    }

    void Update() {
        // The Bluetooth page advances as soon as Bluetooth reports on. ShowPage changes the page,
        // so this fires only once.
        if (page == Page.BluetoothOn && GameManager.instance.bluetooth.isOn) {
            ShowPage(Page.PlatformSwitchedOn);
        }
        // Polls at most every half second. The timestamps start at zero, so the first poll comes
        // after half a second of game time.
        if (page == Page.MissingPermissions && (missingPermissionsUpdateLastChecked + 0.5f < Time.time)) {
            missingPermissionsUpdateLastChecked = Time.time;
            if (
                NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.ACCESS_COARSE_LOCATION)
                && NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH)
                && NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.BLUETOOTH_ADMIN)
            ) {
                DoFromIsLocationEnabled();
            }
        }
        if (page == Page.LocationNotOn && (locationOnUpdateLastChecked + 0.5f < Time.time)) {
            locationOnUpdateLastChecked = Time.time;
            // Location turned on resumes at the Bluetooth check, skipping the permission check
            // already passed.
            if (NoodlePermissionGranter.CheckLocationEnabled()) {
                DoFromIsBluetoothOn();
            }
        }
        // The one-second autostart runs only while the found page is shown. Leaving the page
        // cancels it, so play does not start from another page.
        if (foundItAutostartTimer.running) {
            if (page == Page.FoundIt) {
                if (foundItAutostartTimer.Update()) {
                    GameManager.instance.StartingFromTroubleshooting();
                }
            } else {
                foundItAutostartTimer.Cancel();
            }
        }
    }

    /// <summary>
    /// Sets the current page, appends it to the history and shows its object alone. The close
    /// button X is hidden only on the found page, which also starts the one-second autostart timer.
    /// </summary>
    void ShowPage(Page page) {
        this.page = page;
        pageHistory.Add(page);
        if (page == Page.BluetoothOn) {
            bluetoothOnGO.SetActive(true);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.PlatformSwitchedOn) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(true);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.PlatformLEDOn) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(true);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.PlatformBatteriesReplaced) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(true);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.SendTicket) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.FoundIt) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(true);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(false);
            foundItAutostartTimer.Start(1f);
        } else if (page == Page.SendTicketSuccess) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.SendTicketFailure) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(false);
            X.SetActive(true);
        } else if (page == Page.MissingPermissions) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(true);
            locationNotOn.SetActive(false);
            X.SetActive(true);
            // Resets to the first missing-permissions message, replacing any still-missing text
            // that a refused request may have set.
            missingPermissionsText.text = Localizer.Value("menu.troubleshooting.missingPermissions");
        } else if (page == Page.LocationNotOn) {
            bluetoothOnGO.SetActive(false);
            platformOnGO.SetActive(false);
            LEDOnGo.SetActive(false);
            replaceBatteriesGO.SetActive(false);
            foundItGO.SetActive(false);
            missingPermissions.SetActive(false);
            locationNotOn.SetActive(true);
            X.SetActive(true);
        }
    }

    /// <summary>
    /// If Bluetooth is on, the flow skips straight to the platform power page.
    /// </summary>
    void DoFromIsBluetoothOn() {
        if (GameManager.instance.bluetooth.isOn) {
            ShowPage(Page.PlatformSwitchedOn);
        } else {
            ShowPage(Page.BluetoothOn);
        }
    }

    void DoFromIsLocationEnabled() {
        // Location is checked only on Android; other platforms go straight to the Bluetooth check.
        if (Application.platform == RuntimePlatform.Android && !NoodlePermissionGranter.CheckLocationEnabled()) {
            ShowPage(Page.LocationNotOn);
        } else {
            DoFromIsBluetoothOn();
        }
    }

    void ShowSendTicket() {
        // Sends feedback through the game manager; this method does not change the page itself.
        GameManager.instance.SendFeedback();
    }
}
