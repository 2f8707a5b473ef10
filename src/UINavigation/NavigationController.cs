using UnityEngine;
using UnityEngine.Events;

namespace UINavigation
{
    /// <summary>
    /// A TV remote: its input, its buttons, and the controller behaviours it drives each screen with.
    /// </summary>
    public abstract class NavigationController : MonoBehaviour
    {
        /// <summary>
        /// Raised at each step while a direction is held.
        /// </summary>
        public UnityEvent onDistanceTick = new UnityEvent();

        public abstract float GetOffsetAngle();
        public abstract string GetControllerName();
        public abstract Vector2 GetInput();
        public abstract bool GetMainButton();
        public abstract bool GetMainButtonDown();
        public abstract bool GetMenuButtonDown();
        public abstract bool IsAnalogInput();

        public abstract ControllerBehaviours.BestiaryControllerBehaviour CreateBestiaryControllerBehaviour();
        public abstract ControllerBehaviours.CreditsControllerBehaviour CreateCreditsControllerBehaviour();
        public abstract ControllerBehaviours.InGameControllerBehaviour CreateInGameControllerBehaviour();
        public abstract ControllerBehaviours.ReturnToMainMenuControllerBehaviour CreateReturnToMainMenuControllerBehaviour();
        public abstract ControllerBehaviours.MainMenuControllerBehaviour CreateMainMenuControllerBehaviour();

        /// <summary>
        /// The direction nearest to the input vector's angle.
        /// </summary>
        public NavigationDirection GetDirection(Vector2 direction)
        {
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
                return direction.x > 0f ? NavigationDirection.Right : NavigationDirection.Left;
            }
            return direction.y > 0f ? NavigationDirection.Up : NavigationDirection.Down;
        }
    }
}
