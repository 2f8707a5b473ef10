using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An on-screen log of the last lines that Logging reports.
/// </summary>
public class DebugUI : MonoBehaviour
{
    public int maxLines = 20;
    public readonly List<string> lines = new List<string>();

    public void AddDebugLogLine(string line)
    {
        lines.Add(line);
        if (lines.Count > maxLines) {
            lines.RemoveAt(0);
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(10, 10, Screen.width - 20, Screen.height - 20), string.Join("\n", lines));
    }
}
