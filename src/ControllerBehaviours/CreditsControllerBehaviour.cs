/*
 * Eases the credits scroll speed back toward its normal value each frame unless the scroll element
 * holds controller focus. Init must run before Update, since Update reads the credits and
 * selectable references that Init stores.
 */
using UnityEngine;
using UnityEngine.UI;
using UINavigation;

namespace ControllerBehaviours
{
  public class CreditsControllerBehaviour : ControllerBehaviour
  {
        protected UICredits m_credits { get; private set; }
        protected ScrollRect m_Scrollarea { get; private set; }
        protected UISelectableElement m_ScrollSelectable { get; private set; }
        protected UISelectableElement m_ExitSelectable { get; private set; }

        public CreditsControllerBehaviour()
        {
        }

        public void Init(UICredits m_credits, ScrollRect m_Scrollarea, UISelectableElement m_ScrollSelectable, UISelectableElement m_ExitSelectable)
        {
            this.m_credits = m_credits;
            this.m_Scrollarea = m_Scrollarea;
            this.m_ScrollSelectable = m_ScrollSelectable;
            this.m_ExitSelectable = m_ExitSelectable;
        }

        public override void Update()
        {
            CommonBehaviour();
        }

        protected void MoveTowardsNormalSpeed()
        {
            // Steps movement toward 0.003 by at most 0.3 per second, so from 0.3 it settles in
            // about one second; values below 0.003 rise to it as well.
            m_credits.movement = Mathf.MoveTowards(m_credits.movement, 0.003f, Time.deltaTime * 0.3f);
        }

        private void CommonBehaviour()
        {
            // While the scroll element is selected, the current speed is left untouched.
            if (UINavigationManager.Instance.CurrenlySelectedElement != m_ScrollSelectable)
            {
                MoveTowardsNormalSpeed();
            }
        }
    }
}
