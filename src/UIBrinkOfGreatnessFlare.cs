/*
 * Moves a flare in a straight line over one ManualTween, from a guardian's spikeyBits to a point
 * above a beast, turned to face along its path.
 */
using UnityEngine;

public class UIBrinkOfGreatnessFlare : MonoBehaviour 
{
    public ManualTween _tween;

    private UIManager _uiManager;
    
    private Vector3 _fromWorldSpacePosition;
    private Vector3 _toWorldSpacePosition;

    public Vector3 target
    {
        get
        {
            return _toWorldSpacePosition;
        }
    }

    public void Fly(UIManager uiManager, UIWorldGuardian fromGuardian, UIBeast toAboveBeast, float height, float duration)
    {
        _uiManager = uiManager;
        _uiManager.onCancelUI += OnCancelUI;
        _fromWorldSpacePosition = fromGuardian.spikeyBits.position;
        transform.position = _fromWorldSpacePosition;
        // The target takes the beast's x, the start's z and the given height as y.
        _toWorldSpacePosition = new Vector3();
        _toWorldSpacePosition.x = toAboveBeast.transform.position.x;
        _toWorldSpacePosition.z = fromGuardian.spikeyBits.transform.position.z;
        _toWorldSpacePosition.y = height;
        _tween.Start(duration, 0, 1);
    }

    private void Update()
    {
        if (_tween.running == true)
        {
            float currentTime = _tween.Update();
      
            Vector3 newPosition = Vector3.Lerp(_fromWorldSpacePosition, _toWorldSpacePosition, currentTime);
            // Converting to Vector2 drops z, so the angle comes from x and y only and stays the
            // same for the whole flight; a direction of (3, 3) gives 45 degrees.
            Vector2 direction = _toWorldSpacePosition - _fromWorldSpacePosition;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            transform.position = newPosition;
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }
    }

    private void OnDestroy()
    {
        _uiManager.onCancelUI -= OnCancelUI;
    }

    private void OnCancelUI()
    {
        _uiManager.ChangeDuration(_tween);
    }
}
