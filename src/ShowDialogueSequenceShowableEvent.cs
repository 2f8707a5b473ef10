/*
 * Wraps a dialogue sequence as a showable event. Play drains the base ShowDialogue coroutine for
 * the stored sequence and passes each yielded value up, so the caller waits for the whole
 * dialogue. The class is serializable and keeps the sequence in a public field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ShowDialogueSequenceShowableEvent : BaseShowableEvent
{
    public DialogueSequence _dialogueSequence;

    public ShowDialogueSequenceShowableEvent(DialogueSequence dialogueSequence)
    {
        _dialogueSequence = dialogueSequence;
    }

    public override IEnumerator Play(UIManager uiManager, SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager, DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer, float guardianCutInDuration)
    {
        IEnumerator showDialogueSequenceCoroutine = ShowDialogue(uiManager, _dialogueSequence);
        while (showDialogueSequenceCoroutine.MoveNext())
        {
            yield return showDialogueSequenceCoroutine.Current;
        }
    }
}
