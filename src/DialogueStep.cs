/*
 * Describes one serializable dialogue step: its speaker element, whether it shows text or one of
 * two pictograms, and an optional localization key that editor methods set or clear.
 */
using System;
using UnityEngine;

using static BeastModel;

[Serializable]
public class DialogueStep {

  public Element _speaker;
  public StepType _stepType;
  public string _maybeLocalizationKey;

  public Element speaker { get { return _speaker; } }
  public StepType stepType { get { return _stepType; } }
  public string maybeLocalizationKey { get { return _maybeLocalizationKey; } }

  public void EditorSetLocalizationKey(string maybeLocalizationKey) {
    _maybeLocalizationKey = maybeLocalizationKey;
  }

  /// <summary>
  /// Clearing stores null, so a step without a key reads as null.
  /// </summary>
  public void EditorClearLocalizationKey() {
    _maybeLocalizationKey = null;
  }

  public enum StepType {
    Text = 0,
    PictogramCross = 1,
    PictogramWaves = 2,
  }
}
