/*
 * Unity component that only stores a reference to a UITextSandwich.
 */
using UnityEngine;

public class UIZoomedLayout : MonoBehaviour
{
    public UITextSandwich textSandwich;
}
