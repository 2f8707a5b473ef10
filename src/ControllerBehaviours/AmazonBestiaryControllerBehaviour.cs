/*
 * Turns a press of the Amazon remote's play button into activation of the bestiary's swap-to-fab
 * button.
 */
using UINavigation;

namespace ControllerBehaviours
{
    public class AmazonBestiaryControllerBehaviour:BestiaryControllerBehaviour
    {
        private AmazonRemote m_AmazonRemote;
        public AmazonBestiaryControllerBehaviour(AmazonRemote m_AmazonRemote)
        {
            this.m_AmazonRemote = m_AmazonRemote;
        }

        public override void Update()
        {


            // This is true only on the frame the button goes down, so holding it activates the
            // button once.
            if (m_AmazonRemote.GetPlayButtonDown())
            {
                m_SwapToFabButton.OnActivateElement();
            }
        }
    }
}
