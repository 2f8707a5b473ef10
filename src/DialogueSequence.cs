/*
 * Holds a serializable list of element regions and a list of dialogue steps, exposing each through
 * read-only views over the same lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

using static BeastModel;

[System.Serializable]
public class DialogueSequence {
  public List<Element> _regions;
  public List<DialogueStep> _steps;

  public ReadOnlyCollection<Element> regions { get { return _regions.AsReadOnly(); } }
  public ReadOnlyCollection<DialogueStep> steps { get { return _steps.AsReadOnly(); } }
}
