using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weather over the world in battles: each weather occurrence lasts turnsPerOccurrence turns, then the next one in
/// the list follows. Without occurrences (co-op) the weather is an inactive one.
/// </summary>
public class WeatherManager : MonoBehaviour
{
    public List<WeatherOccurrence> weatherOccurrences = new List<WeatherOccurrence>();
    public int turnsPerOccurrence = 3;

    private WeatherOccurrence _currentWeatherOccurrence;
    private int _occurrenceIndex;
    private int _turnsInOccurrence;

    public WeatherOccurrence currentWeatherOccurrence {
        get {
            if (_currentWeatherOccurrence == null) {
                _currentWeatherOccurrence = weatherOccurrences.Count > 0 ? weatherOccurrences[0] : ScriptableObject.CreateInstance<WeatherOccurrence>();
            }
            return _currentWeatherOccurrence;
        }
    }

    public void AdvanceTurn()
    {
        if (weatherOccurrences.Count == 0) {
            return;
        }
        _turnsInOccurrence++;
        if (_turnsInOccurrence < turnsPerOccurrence) {
            return;
        }
        _turnsInOccurrence = 0;
        _occurrenceIndex = (_occurrenceIndex + 1) % weatherOccurrences.Count;
        _currentWeatherOccurrence = weatherOccurrences[_occurrenceIndex];
    }
}
