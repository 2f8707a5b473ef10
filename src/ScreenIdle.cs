/*
 * Lets the device sleep on menu-like screens and keeps the screen awake in every other game state,
 * updated on each state change.
 */
using UnityEngine;

public class ScreenIdle : MonoBehaviour
{
  void OnEnable()
  {
    GameManager.instance.onSetState += OnSetState;
  }

  void OnDisable()
  {
    GameManager.instance.onSetState -= OnSetState;
  }

  void OnSetState(GameManager.State state)
  {
    switch (state)
    {
      case GameManager.State.MainMenu:
      case GameManager.State.Bestiary:
      case GameManager.State.AppSettings:
      case GameManager.State.PreConnect:
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        break;
      default:
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        break;
    }
  }
}
