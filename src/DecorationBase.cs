using UnityEngine;

/// <summary>
/// A decoration of the world that grows with its region: off, half grown or fully grown.
/// </summary>
public abstract class DecorationBase : MonoBehaviour
{
    public enum State
    {
        Off,
        Semi,
        On
    }

    public abstract void Set(State state, float proportion, float duration);

    public abstract void SetImmediate(State state, float proportion);
}
