/*
 * ScriptableObject asset holding five colors: inactive, air, land, sea and fire.
 */
using UnityEngine;

public class WeatherColors : ScriptableObject
{
	public Color inactiveColor;
	public Color airColor;
	public Color landColor;
	public Color seaColor;
	public Color fireColor;
}
