/*
 * Adds omnibeasts to the beast model. Whenever any beast becomes fab, each selectable omnibeast
 * gets a new random definition from its own element plus a population boost. Definitions are drawn
 * at random from the persisted beast list, keeping only found, unlocked, non-fabulous, non-ghost,
 * non-legendary beasts in the allowed elements. In competitive play a new omnibeast is limited to
 * the beneficiary player's region; otherwise Air, Land and Sea are all allowed. The event handlers
 * are subscribed in OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OmnibeastManager : MonoBehaviour
{
  /// <summary>
  /// Population the new omnibeast starts with, passed to AddBeastFromOmnibeast.
  /// </summary>
  public int _startPop;
  /// <summary>
  /// Amount added to each omnibeast on every fab event, and the amount reported in the showable
  /// event.
  /// </summary>
  public int _boost;

  public void AddOmnibeast(CompetitivePlayer beneficiaryPlayer)
  {
    var competitive = GameManager.instance.competitive;
    IEnumerable<BeastModel.Element> possibleRegions = null;
    if (competitive)
    {
      possibleRegions = new List<BeastModel.Element> { beneficiaryPlayer.region };
    }
    else
    {
      possibleRegions = new List<BeastModel.Element> { BeastModel.Element.Air, BeastModel.Element.Land, BeastModel.Element.Sea };
    }

    var beastDefinition = PickDefinitionForRegions(possibleRegions);
    GameManager.instance.beastModel.AddBeastFromOmnibeast(beastDefinition, _startPop);
  }

  public BeastDefinition PickDefinitionForRegions(IEnumerable<BeastModel.Element> validRegions)
  {
    return GameManager.instance.persistenceManager.allBeasts.Where(bdp => IsPossibleOmnibeastSpawn(bdp, validRegions)).PickRandom().beastDefinition;
  }

  void OnEnable()
  {
    GameManager.instance.onResetGame += OnResetGame;
    GameManager.instance.beastModel.onBeastBecomeFab += OnBeastBecomeFab;
  }

  void OnDisable()
  {
    GameManager.instance.onResetGame -= OnResetGame;
    GameManager.instance.beastModel.onBeastBecomeFab -= OnBeastBecomeFab;
  }

  void OnBeastBecomeFab(Beast beast, UIBeast uiBeast)
  {
    var selectableBeasts = GameManager.instance.beastModel.GetSelectableBeasts();
    foreach (var otherBeast in selectableBeasts)
    {
      if (otherBeast.identity.omnibeast)
      {
        BoostAndCycleOmnibeast(otherBeast);
      }
    }
  }

  void OnResetGame()
  {
  }

  void BoostAndCycleOmnibeast(Beast beast)
  {
    // The element stays fixed, because the replacement is drawn only from the beast's current
    // element.
    var beastDefinition = PickDefinitionForRegions(new List<BeastModel.Element> { beast.definition.element });
    beast.ChangeDefinition(beastDefinition);

    var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(beast);
    // The showable event is queued inside the callback given to IncreaseDueToOmnibeastBoost, not
    // straight after the call.
    beast.IncreaseDueToOmnibeastBoost(_boost, () =>
    {
      var showable = new CycleAndBoostOmnibeastShowableEvent(beast.Clone(), uiBeast, _boost, GameManager.instance.competitive);
      GameManager.instance.uiManager.AddShowableEvent(showable);
    });
  }

  bool IsPossibleOmnibeastSpawn(BeastDefinitionPersisted beastDefinitionPersisted, IEnumerable<BeastModel.Element> validRegions)
  {
    if (beastDefinitionPersisted.state != PersistenceManager.BeastState.NotFound &&
        !beastDefinitionPersisted.isFabulous &&
        beastDefinitionPersisted.unlocked &&
        !beastDefinitionPersisted.beastDefinition.isAGhost &&
        !beastDefinitionPersisted.beastDefinition.isLegendary &&
        validRegions.Contains(beastDefinitionPersisted.beastDefinition.element))
    {
      return true;
    }

    return false;
  }
}
