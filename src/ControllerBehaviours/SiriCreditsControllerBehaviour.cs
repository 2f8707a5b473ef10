/*
 * Drives the credits screen from the Siri remote. Enabling it resets the scroll to the top. While
 * the scroll area is selected, the touch input's y sets the scroll speed each frame, and a short
 * downward swipe at the bottom moves selection to the exit element.
 */
using UnityEngine;
using UINavigation;
using UnityEngine.UI;

namespace ControllerBehaviours
{
    public class SiriCreditsControllerBehaviour : CreditsControllerBehaviour
    {
        private SiriRemote m_siriRemote;

        public SiriCreditsControllerBehaviour(SiriRemote m_siriRemote)
        {
            this.m_siriRemote = m_siriRemote;
        }

        public override void OnEnable()
        {
            // 1 is the top of a Unity ScrollRect.
            m_Scrollarea.verticalNormalizedPosition = 1;
        }

        public override void Update()
        {
            base.Update();
            if (UINavigationManager.Instance.CurrenlySelectedElement == m_ScrollSelectable)
            {
                SiriScrolling();
                // All three must hold: the bottom has been reached, a short swipe has just ended,
                // and it went down. A swipe still in progress never exits.
                if (m_Scrollarea.verticalNormalizedPosition <= 0.01f &&
                 m_siriRemote.OnShortSwipeEnd() &&
                 m_siriRemote.GetSwipeDirectionFromDeltaPosition() == NavigationDirection.Down)
                {
                    m_ExitSelectable.WasSelectedAsFirstNavigationElement();
                }
            }
        }



        private void SiriScrolling()
        {
            // The speed is set every frame from the touch position, so y = 0.5 gives movement
            // -0.05.
            m_credits.movement = -m_siriRemote.GetInput().y * 0.1f;
        }

    }
}
