/*
 * Picks a dialogue sequence from a named definition. It keeps only sequences whose regions match
 * the given list exactly and whose every speaker is a current player's region, then chooses one at
 * random. The card and generic helpers build names such as "Card" plus action plus circumstance
 * before delegating.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using static BeastModel;

public class DialogueManager : MonoBehaviour
{

    public List<DialogueDefinition> _dialogueDefinitions;

    public DialogueSequence _emptySequence;

    public DialogueSequence GetDialogueSequenceByName(string name, List<Element> regions)
    {
        // Single throws unless exactly one definition has this asset name.
        var definition = _dialogueDefinitions.Single(dd => dd.name == name);
        // Regions must match element by element in the same order. When nothing passes, the
        // configured empty sequence becomes the only candidate.
        return definition.sequences
            .Where(ds => ds.regions.SequenceEqual(regions) && ds.steps.All(step => GameManager.instance.playerManager.players.Any(p => p.region == step.speaker)))
            .DefaultIfEmpty(_emptySequence)
            .PickRandom();
    }

    public DialogueSequence GetCardDialogueSequence(CardDefinition.CardAction cardAction, string cirumstance, List<Element> regions)
    {
        return GetDialogueSequenceByName("Card" + cardAction.ToString() + cirumstance, regions);
    }

    public DialogueSequence GetCardSuccessDialogueSequence(CardDefinition.CardAction cardAction, List<Element> regions)
    {
        return GetCardDialogueSequence(cardAction, "Success", regions);
    }

    public DialogueSequence GetCardFailureDialogueSequence(CardDefinition.CardAction cardAction, Element region)
    {
        return GetCardDialogueSequence(cardAction, "Failure", new List<Element> { region });
    }

    public DialogueSequence GetGenericDialogueSequence(string genericType, Element region)
    {
        return GetDialogueSequenceByName("Generic" + genericType, new List<Element> { region });
    }
}
