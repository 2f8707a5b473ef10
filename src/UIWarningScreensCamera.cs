/*
 * Exposes the camera assigned in the inspector through a read-only property.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIWarningScreensCamera : MonoBehaviour
{
	public Camera _warningScreensCamera;

    public Camera warningScreensCamera
    {
        get { return _warningScreensCamera; }
    }
}
