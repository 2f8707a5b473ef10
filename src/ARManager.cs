using UnityEngine;

/// <summary>
/// The augmented-reality view. It is loaded only where the device supports AR.
/// </summary>
public class ARManager : MonoBehaviour
{
    public static bool IsARSupported()
    {
        return SystemInfo.supportsAR;
    }
}
