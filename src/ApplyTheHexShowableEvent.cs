/*
 * Shows the hex being placed on a beast. A hex appearance is created on the overlay, appears,
 * attaches shields, and shrinks onto the target UIBeast. It is then destroyed, and the beast's hex
 * countdown is set to the given turn count and shown. Each animation call is followed by a Delay
 * of the same scaled duration, so the steps run one after another. Success dialogue plays before
 * the card effect is closed.
 */
using System.Collections;
using System.Collections.Generic;
using static BeastModel;
using UnityEngine;

[System.Serializable]
public class ApplyTheHexShowableEvent : BaseShowableEvent
{
    public readonly CompetitivePlayer _player;
    public readonly UIBeast _uiBeast;
    public readonly Beast _beast;
    public readonly int _turns;

    public ApplyTheHexShowableEvent(CompetitivePlayer player, UIBeast uiBeast, Beast beast, int turns)
    {
        _player = player;
        _uiBeast = uiBeast;
        _beast = beast;
        _turns = turns;
    }

    public override IEnumerator Play(UIManager uiManager,
                                     SfxManager sfxManager,
                                     CompetitiveSoundtrackManager competitiveSoundtrackManager,
                                     DialogueManager dialogueManager,
                                     CompetitivePlayer currentPlayer,
                                     float guardianCutInDuration)
    {
        IEnumerator startEffectSteps = StartCardEffectCoroutine(uiManager);
        while (startEffectSteps.MoveNext())
        {
            yield return startEffectSteps.Current;
        }
        
        // The guardian of the hexed beast's element reacts before the hex appears.
        SetGuardianReaction(uiManager, _beast.element, GuardianReaction.Awed);
        TheHexManager theHexManager = GameManager.instance.theHexManager;
        // The appearance is parented to the overlay and destroyed once it has shrunk onto the
        // beast.
        UITheHexAppearance theHexAppearance = theHexManager.CreateTheHexAppearance(uiManager.uiWorld.competitive.overlayParent);
        float appearDuration = uiManager.T(1f);
        theHexAppearance.Appear(sfxManager, appearDuration);
        yield return new Delay(appearDuration);

        float attachShieldsDuration = uiManager.T(0.7f);
        theHexAppearance.AttachShields(sfxManager, attachShieldsDuration);
        yield return new Delay(attachShieldsDuration);

        // This extra T(0.5) is a pause after the shields attach; it is not part of that
        // animation's duration.
        yield return new Delay(uiManager.T(0.5f));

        float shrinkDuration = uiManager.T(0.5f);
        theHexAppearance.ShrinkToUIBeast(_uiBeast, shrinkDuration);
        yield return new Delay(shrinkDuration);

        yield return new Delay(uiManager.T(0.3f));
        Object.Destroy(theHexAppearance.gameObject);

        // Reset runs before SetCountdown, so _turns is applied to a freshly reset countdown before
        // it becomes visible.
        _uiBeast.theHexCountdown.Reset();
        _uiBeast.theHexCountdown.SetCountdown(_turns);
        _uiBeast.theHexCountdown.Show();

        IEnumerator dialogueSteps = ShowPostEffectDialogue(uiManager, dialogueManager);
        while (dialogueSteps.MoveNext())
        {
            yield return dialogueSteps.Current;
        }
        IEnumerator endEffectSteps = EndCardEffectCoroutine(uiManager);
        while (endEffectSteps.MoveNext())
        {
            yield return endEffectSteps.Current;
        }
    }

    /// <summary>
    /// Builds the TheHex success dialogue with the player's region and the beast's element as extra
    /// elements, and returns ShowDialogue's enumerator so that Play can step it inline.
    /// </summary>
    IEnumerator ShowPostEffectDialogue(UIManager uiManager, DialogueManager dialogueManager)
    {
        List<Element> additionalElements = new List<Element> { _player.region, _beast.element };
        var dialogue = dialogueManager.GetCardSuccessDialogueSequence(CardDefinition.CardAction.TheHex, additionalElements);
        return ShowDialogue(uiManager, dialogue);
    }
}
