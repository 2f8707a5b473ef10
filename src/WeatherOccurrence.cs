/*
 * ScriptableObject asset, creatable from the Unity Create menu, bundling an active flag, element
 * effect, constellation prefab and integer value.
 */
using UnityEngine;
using static BeastModel;

[CreateAssetMenu(fileName = "WeatherOccurrence", menuName = "Create Weather Occurrence")]
public class WeatherOccurrence : ScriptableObject
{
    public bool active;
    public ElementEffect elementEffect;
    public ConstellationPrefab constallation;
    public int value;
}
