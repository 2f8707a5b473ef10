using UnityEngine;

/// <summary>
/// Shows the weather over the world in battles.
/// </summary>
public class UIWeather : MonoBehaviour
{
    public ConstellationPrefab GetCurrentWeatherStars()
    {
        return GameManager.instance.weatherManager.currentWeatherOccurrence.constallation;
    }
}
