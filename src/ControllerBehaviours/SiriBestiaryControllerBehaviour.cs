/*
 * Turns a press of the Siri remote's play/pause button into activation of the bestiary's
 * swap-to-fab button.
 */
using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
    public class SiriBestiaryControllerBehaviour : BestiaryControllerBehaviour
    {
        private SiriRemote m_SiriRemote;
        public SiriBestiaryControllerBehaviour(SiriRemote m_SiriRemote)
        {
            this.m_SiriRemote = m_SiriRemote;
        }

        public override void Update()
        {

            // This is checked on the press frame only, so holding the button triggers one
            // activation.
            if (m_SiriRemote.GetPlayPauseButtonDown())
            {
                m_SwapToFabButton.OnActivateElement();
            }
        }
    }
}
