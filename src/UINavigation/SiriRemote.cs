/*
 * Turns the touchpad's single touch into a clamped input vector, a swipe direction and distance
 * ticks, and reads the remote's buttons as joystick keys. Update refreshes all of the touch state
 * once a frame: where the touch began, the swipe since then, the path travelled and the frame on
 * which a short swipe ended. GetInput divides the swipe, less the offset that ResetOffset set, by
 * tickDistance. The Create methods bind this remote to a Siri behaviour for each screen.
 */
using UnityEngine;

namespace UINavigation
{
    /// <summary>
    /// The Apple TV remote: its touchpad reports as touch 0 and its buttons as joystick buttons. A swipe moves the input
    /// from where the touch began; every tickDistance of travel raises onDistanceTick.
    /// </summary>
    public class SiriRemote : NavigationController
    {
        /// <summary>
        /// Pixels of finger travel per onDistanceTick, and also the swipe length that gives
        /// full-length input.
        /// </summary>
        public float tickDistance = 200f;
        /// <summary>
        /// Longest touch, in unscaled seconds, that still counts as a short swipe when it ends.
        /// </summary>
        public float shortSwipeDuration = 0.3f;

        private Vector2 _touchStart;
        private Vector2 _offset;
        private Vector2 _lastSwipe;
        private float _touchStartTime;
        private float _travelled;
        private bool _touching;
        /// <summary>
        /// At -1, OnShortSwipeEnd is false before any swipe has ended.
        /// </summary>
        private int _shortSwipeEndFrame = -1;

        void Update()
        {
            bool touching = Input.touchCount > 0;
            if (touching) {
                var touch = Input.GetTouch(0);
                // A touch that starts this frame resets the origin, the offset, the start time and
                // the travel.
                if (!_touching) {
                    _touchStart = touch.position;
                    _offset = Vector2.zero;
                    _touchStartTime = Time.unscaledTime;
                    _travelled = 0f;
                }
                _lastSwipe = touch.position - _touchStart;
                // Travel adds up the path length frame by frame rather than straight-line
                // distance, so a swipe back and forth still ticks.
                _travelled += touch.deltaPosition.magnitude;
                // The loop keeps the remainder; with tickDistance 200, 450 of travel raises two
                // ticks and leaves 50.
                while (_travelled >= tickDistance) {
                    _travelled -= tickDistance;
                    onDistanceTick.Invoke();
                }
            } else if (_touching && Time.unscaledTime - _touchStartTime <= shortSwipeDuration) {
                // Recorded so that OnShortSwipeEnd is true only during the frame the finger
                // lifted.
                _shortSwipeEndFrame = Time.frameCount;
            }
            _touching = touching;
        }

        public bool TouchingTouchpad()
        {
            return _touching;
        }

        public bool OnShortSwipeEnd()
        {
            return _shortSwipeEndFrame == Time.frameCount;
        }

        public NavigationDirection GetSwipeDirectionFromDeltaPosition()
        {
            // Uses the swipe from the touch start and ignores the offset.
            return GetDirection(_lastSwipe);
        }

        /// <summary>
        /// Makes the current touch position the new origin of the input.
        /// </summary>
        public void ResetOffset()
        {
            // GetInput then measures from this point until the next touch begins and clears the
            // offset.
            _offset = _lastSwipe;
        }

        public bool GetPlayPauseButtonDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton15);
        }

        public override float GetOffsetAngle()
        {
            var input = GetInput();
            // Degrees counterclockwise from the right, in -180 to 180; zero input gives 0.
            return Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
        }

        public override string GetControllerName()
        {
            return "Siri Remote";
        }

        public override Vector2 GetInput()
        {
            // For example, a swipe of (300,0) with an offset of (100,0) and tickDistance 200 gives
            // (1,0); longer swipes clamp to length 1.
            return _touching ? Vector2.ClampMagnitude((_lastSwipe - _offset) / tickDistance, 1f) : Vector2.zero;
        }

        public override bool GetMainButton()
        {
            return Input.GetKey(KeyCode.JoystickButton14);
        }

        public override bool GetMainButtonDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton14);
        }

        public override bool GetMenuButtonDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton0);
        }

        public override bool IsAnalogInput()
        {
            return true;
        }

        /// <summary>
        /// Each call returns a new behaviour bound to this remote.
        /// </summary>
        public override ControllerBehaviours.BestiaryControllerBehaviour CreateBestiaryControllerBehaviour()
        {
            return new ControllerBehaviours.SiriBestiaryControllerBehaviour(this);
        }

        public override ControllerBehaviours.CreditsControllerBehaviour CreateCreditsControllerBehaviour()
        {
            return new ControllerBehaviours.SiriCreditsControllerBehaviour(this);
        }

        public override ControllerBehaviours.InGameControllerBehaviour CreateInGameControllerBehaviour()
        {
            return new ControllerBehaviours.SiriInGameControllerBehaviour(this);
        }

        public override ControllerBehaviours.ReturnToMainMenuControllerBehaviour CreateReturnToMainMenuControllerBehaviour()
        {
            return new ControllerBehaviours.SiriReturnToMainMenuControllerBehaviour(this);
        }

        public override ControllerBehaviours.MainMenuControllerBehaviour CreateMainMenuControllerBehaviour()
        {
            return new ControllerBehaviours.SiriMainMenuControllerBehaviour(this);
        }
    }
}
