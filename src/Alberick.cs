using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// The volcano's keeper in battles: appears over a collapse and for Alberick's Fury, and
/// announces who will win when the collapse runs out.
/// </summary>
public class Alberick : MonoBehaviour
{
    public UIGuardianSpeechBubble speechBubble;
    public Transform albericksFuryOrigin;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        HideSpeech();
        gameObject.SetActive(false);
    }

    public void HideSpeech()
    {
        speechBubble.Hide();
    }

    public Vector3 GetAlbericksFuryOriginPosition()
    {
        return albericksFuryOrigin.position;
    }

    /// <summary>
    /// Names the future winners and the seconds left before the collapse locks.
    /// </summary>
    public void AnnounceCountdown(ReadOnlyCollection<CompetitivePlayer> futureWinners, ReadOnlyCollection<CompetitivePlayer> futureLosers, int seconds)
    {
        string winners = string.Join(", ", futureWinners.Select(p => p.region.GetName()));
        speechBubble.Show(Localizer.Value("alberick.countdown", new Dictionary<string, string> { { "winners", winners }, { "seconds", seconds.ToString() } }));
    }
}
