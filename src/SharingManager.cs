using UnityEngine;

/// <summary>
/// Sharing of the game-over screen through the platform's share sheet. Only phones and tablets
/// have one, and this build carries no share plug-in, so no service is ever available.
/// </summary>
public static class SharingManager
{
    public static bool IsSharingSupported()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
    }

    public static bool IsAnySharingServiceAvailable()
    {
        return false;
    }

    public static void ShareGameOver(Camera camera)
    {
        Logging.LogWarning("No sharing service for ", camera.name);
    }
}
