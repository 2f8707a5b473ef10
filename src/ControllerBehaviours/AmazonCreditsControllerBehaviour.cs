/*
 * Drives the credits screen from the Amazon remote. After the base update, and only while the
 * scroll area is the selected element, held arrows set the scroll speed. Reaching the bottom hands
 * selection to the exit element.
 */
using UINavigation;

namespace ControllerBehaviours
{
    public class AmazonCreditsControllerBehaviour : CreditsControllerBehaviour
    {
        private AmazonRemote m_amazonRemote;

        public AmazonCreditsControllerBehaviour(AmazonRemote m_amazonRemote)
        {
            this.m_amazonRemote = m_amazonRemote;
        }

        public override void Update()
        {
            base.Update();
            if(UINavigationManager.Instance.CurrenlySelectedElement == m_ScrollSelectable)
            {
                AmazonScrolling();

                // A Unity ScrollRect's vertical position runs from 1 at the top to 0 at the
                // bottom, so at or below 0.01 the credits count as scrolled to the end.
                if(m_Scrollarea.verticalNormalizedPosition <= 0.01f)
                {
                    m_ExitSelectable.WasSelectedAsFirstNavigationElement();
                }
            }
        }

        private void AmazonScrolling()
        {
            if(m_amazonRemote.ArrowKeyHold())
            {
                // The sign is flipped and scaled, so holding up (y = 1) gives movement -0.1 and
                // holding down (y = -1) gives +0.1.
                m_credits.movement = -m_amazonRemote.GetInput().y*0.1f;
            }
            else
            {
                MoveTowardsNormalSpeed();
            }
        }
    }
}
