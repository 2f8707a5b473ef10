using UnityEngine;

/// <summary>
/// Stub version, as this is Android only.
/// </summary>
public class DetectMusicPlayer
{
    /// <returns>Detected if music was playing.</returns>
    public static bool Detect()
    {
        Logging.LogInfo("Detecting music player without native code");
        // Always reports that no music is playing.
        return false;
    }
}
