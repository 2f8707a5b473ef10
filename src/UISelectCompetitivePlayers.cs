/*
 * Lets the player pick guardian regions for a competitive game with three toggles. Any toggle
 * change shows the start button only while the selection is valid. Pressing start checks validity
 * again before starting the game.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISelectCompetitivePlayers : MonoBehaviour {

	public UIGuardianToggle airToggle;
	public UIGuardianToggle landToggle;
    public UIGuardianToggle seaToggle;
    public Button startButton;

    public UISelectCompetitivePlayers() {}

    /// <summary>
    /// The new value is ignored; validity is recomputed from all three toggles.
    /// </summary>
    public void OnToggleChanged(bool newVal) {
        startButton.gameObject.SetActive(IsValid());
    }

    public void OnPressStart() {
        if (IsValid()) {
            GameManager.instance.ActuallyStartCompetitiveGame(RegionsSelected(), true, true);
        }
    }

    public bool IsValid() {
        List<BeastModel.Element> selected = RegionsSelected();
        // For example, Air and Sea gives a count of 2 and passes, while Land alone fails.
        if (selected.Count() != 2 && selected.Count() != 3) {
            return false;
        }
        if (selected.Distinct().Count() != selected.Count()) {
            return false;
        }
        return true;
    }

    private List<BeastModel.Element> RegionsSelected() {
        // Built in Air, Land, Sea order, with each element added at most once.
        List<BeastModel.Element> r = new List<BeastModel.Element>();
		if (airToggle.active) {
            r.Add(BeastModel.Element.Air);
        }
		if (landToggle.active) {
            r.Add(BeastModel.Element.Land);
        }
        if (seaToggle.active) {
            r.Add(BeastModel.Element.Sea);
        }
        return r;
    }
}
