/*
 * Remembers the last game state other than ParentalLock so that Hide can return to it. On
 * enabling, it shows either the guided-access failure panel or the connecting panel.
 */
using UnityEngine;

public class UIStoreView : MonoBehaviour {
    public GameObject webviewCloseContainer;
    public GameManager.State lastState;

    public GameObject connecting;
    public GameObject failed;

    public GameObject failedGuidedAccess;

    public void Setup() {
        GameManager.instance.onSetState += delegate (GameManager.State state) {
            // Skipping ParentalLock means entering it never overwrites the state that Hide returns
            // to.
            if (state != GameManager.State.ParentalLock) {
                lastState = state;
            }
        };
    }

    void OnEnable() {
        if (BluetoothLEHardwareInterface.GuidedAccessEnabled()) {
            failedGuidedAccess.SetActive(true);
            failed.SetActive(false);
            connecting.SetActive(false);
        } else {
            failedGuidedAccess.SetActive(false);
            failed.SetActive(false);
            connecting.SetActive(true);
        }
    }

    public void Hide() {
        GameManager.instance.SetState(lastState);
    }
}
