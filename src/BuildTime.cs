/*
 * Stores a TextMeshPro label and a build name; runs in edit mode.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class BuildTime : MonoBehaviour
{
  public TextMeshProUGUI text;
  public string buildName;
}
