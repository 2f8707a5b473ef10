/*
 * A ScriptableObject asset that holds a list of dialogue sequences, exposed read-only at runtime
 * and replaceable whole from editor code.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueDefinition", menuName = "Create DialogueDefinition")]
public class DialogueDefinition : ScriptableObject
{
    public List<DialogueSequence> _sequences;

    public ReadOnlyCollection<DialogueSequence> sequences => _sequences.AsReadOnly();

    public void EditorSetSequences(List<DialogueSequence> sequences)
    {
        // This stores the caller's list itself, so later edits to it show through sequences.
        _sequences = sequences;
    }
}
