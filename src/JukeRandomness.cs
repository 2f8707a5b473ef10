/*
 * Holds inspector-editable lists of BeastDefinition from/to pairs for cross and migrate outcomes,
 * plus a list of distraction miracle behaviours.
 */
using System.Collections.Generic;
using UnityEngine;

public class JukeRandomness : MonoBehaviour {

  [System.Serializable]
  public class CrossOutcome {
    public BeastDefinition from;
    public BeastDefinition to;
  };

  [System.Serializable]
  public class MigrateOutcome {
    public BeastDefinition from;
    public BeastDefinition to;
  };

  public List<CrossOutcome> crossOutcomes;
  public List<MigrateOutcome> migrateOutcomes;
  public List<MiracleBehaviour> distractionMiracleBehaviours;
}
