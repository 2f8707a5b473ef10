using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The distraction miracle's black hole: it spins from its starting speed down to rest, then raises
/// m_OnMovementZero once.
/// </summary>
public class BlackHoleDistraction : MonoBehaviour
{
    public float initialSpeed = 720f;
    public float deceleration = 240f;
    public UnityEvent m_OnMovementZero = new UnityEvent();

    private float _speed;
    private bool _moving;

    public void Init()
    {
        _speed = initialSpeed;
        _moving = true;
    }

    public void Hide()
    {
        _moving = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!_moving) {
            return;
        }
        transform.Rotate(0f, 0f, _speed * Time.deltaTime);
        _speed = Mathf.MoveTowards(_speed, 0f, deceleration * Time.deltaTime);
        if (_speed <= 0f) {
            _moving = false;
            m_OnMovementZero.Invoke();
        }
    }
}
