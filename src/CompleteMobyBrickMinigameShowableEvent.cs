/*
 * Finishes placing a beast after its minigame. Unless the collapse manager reports a collapse, it
 * switches to the legendary entrance soundtrack snapshot, plays a place sound and runs the shared
 * placement coroutine. In both cases the UI beast is then snapped to the stored world position
 * with identity local rotation and shown with annotations, and the soundtrack eases back to the
 * main snapshot.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CompleteMobyBrickMinigameShowableEvent : BaseSuccessAddBeastShowableEvent
{
    private readonly UIBeast _uiBeast;
    private readonly Beast _beast;
    private readonly Vector3 _finalWorldPosition;

    public CompleteMobyBrickMinigameShowableEvent(UIBeast uiBeast, Beast beast, Vector3 finalWorldPosition) : base(beast.definition)
    {
        _uiBeast = uiBeast;
        _beast = beast;
        _finalWorldPosition = finalWorldPosition;
    }

    public override IEnumerator Play(
        UIManager uiManager,
        SfxManager sfxManager,
        CompetitiveSoundtrackManager competitiveSoundtrackManager,
        DialogueManager dialogueManager,
        CompetitivePlayer currentPlayer,
        float guardianCutInDuration
    )
    {
        if (!GameManager.instance.collapseManager.collapsed)
        {
            competitiveSoundtrackManager.ChangeToLegendaryEntranceSnapshot(0f);
            sfxManager.PlayDefinitionWithName("MobyBrickPlace");
            IEnumerator completePlacementCoroutine = CompletePlacement(uiManager, sfxManager, _uiBeast, _beast);
            while (completePlacementCoroutine.MoveNext())
            {
                yield return completePlacementCoroutine.Current;
            }
        }

        // Runs even when collapsed, so the beast ends at its final position whether or not the
        // placement animation played.
        _uiBeast.transform.position = _finalWorldPosition;
        _uiBeast.transform.localRotation = Quaternion.identity;

        _uiBeast.Show();
        _uiBeast.ShowAnnotations();

        competitiveSoundtrackManager.ChangeToMainSnapshot(0.5f);
    }
}
