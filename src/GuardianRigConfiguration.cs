/*
 * Stores the prefabs and colours for the three guardian kinds (air, land and sea), plus one score
 * prefab shared by all of them. Each one is exposed through a read-only property that returns its
 * serialized field. Values come only from the asset as filled in the inspector. Nothing here
 * checks that a slot was assigned.
 */
using UnityEngine;
/// <summary>
/// As a ScriptableObject, this is a single asset whose fields Unity serializes. The public fields
/// are what the inspector writes, and the properties below are the read path for callers.
/// </summary>
public class GuardianRigConfiguration : ScriptableObject
{
    public Animator _airActivePrefab;
    public Animator _airInactivePrefab;
    public UIGuardianTopSpeechBubble _airTopSpeechBubblePrefab;
    public Color _airInactiveGuardianScoreColor;
    public Animator _landActivePrefab;
    public Animator _landInactivePrefab;
    public UIGuardianTopSpeechBubble _landTopSpeechBubblePrefab;
    public Color _landInactiveGuardianScoreColor;
    public Animator _seaActivePrefab;
    public Animator _seaInactivePrefab;
    public UIGuardianTopSpeechBubble _seaTopSpeechBubblePrefab;
    public Color _seaInactiveGuardianScoreColor;
    /// <summary>
    /// Shared by every kind, unlike the per-kind groups above.
    /// </summary>
    public UIGuardianScore _guardianScorePrefab;

    public Animator airActivePrefab
    {
        get {
            return _airActivePrefab;
        }
    }

    public Animator airInactivePrefab
    {
        get {
            return _airInactivePrefab;
        }
    }

    /// <summary>
    /// The speech-bubble property names leave out the "Top" that appears in their backing field
    /// names.
    /// </summary>
    public UIGuardianTopSpeechBubble airSpeechBubblePrefab
    {
        get {
            return _airTopSpeechBubblePrefab;
        }
    }

    public Color airInactiveGuardianScoreColor
    {
        get {
            return _airInactiveGuardianScoreColor;
        }
    }

    public Animator landActivePrefab
    {
        get {
            return _landActivePrefab;
        }
    }

    public Animator landInactivePrefab
    {
        get {
            return _landInactivePrefab;
        }
    }

    public UIGuardianTopSpeechBubble landSpeechBubblePrefab
    {
        get {
            return _landTopSpeechBubblePrefab;
        }
    }

    public Color landInactiveGuardianScoreColor
    {
        get {
            return _landInactiveGuardianScoreColor;
        }
    }

    public Animator seaActivePrefab
    {
        get {
            return _seaActivePrefab;
        }
    }

    public Animator seaInactivePrefab
    {
        get {
            return _seaInactivePrefab;
        }
    }

    public UIGuardianTopSpeechBubble seaSpeechBubblePrefab
    {
        get {
            return _seaTopSpeechBubblePrefab;
        }
    }

    public Color seaInactiveGuardianScoreColor
    {
        get {
            return _seaInactiveGuardianScoreColor;
        }
    }

    public UIGuardianScore guardianScorePrefab
    {
        get {
            return _guardianScorePrefab;
        }
    }
}
