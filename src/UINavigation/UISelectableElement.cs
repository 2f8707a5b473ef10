using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UINavigation
{
    /// <summary>
    /// An element that a TV remote can select, with its neighbours in each direction. Activating it clicks its button.
    /// </summary>
    public class UISelectableElement : MonoBehaviour
    {
        public UISelectableElement m_NavUp;
        public UISelectableElement m_NavDown;
        public UISelectableElement m_NavLeft;
        public UISelectableElement m_NavRight;

        public bool isSelected;

        /// <summary>
        /// The element a screen starts on: it takes the selection each time it is shown on a TV, once the screen has
        /// settled which of its elements stay shown (the frame after).
        /// </summary>
        public bool m_SelectedWhenShown;

        void OnEnable()
        {
            if (m_SelectedWhenShown && AmazonFireTV.Platform.AnyTV) {
                StartCoroutine(SelectWhenShown());
            }
        }

        System.Collections.IEnumerator SelectWhenShown()
        {
            yield return null;
            WasSelectedAsFirstNavigationElement();
        }

        public UISelectableElement GetNeighbour(NavigationDirection direction)
        {
            switch (direction) {
                case NavigationDirection.Up: return m_NavUp;
                case NavigationDirection.Down: return m_NavDown;
                case NavigationDirection.Left: return m_NavLeft;
                default: return m_NavRight;
            }
        }

        public virtual void SetSelected(bool selected)
        {
            isSelected = selected;
        }

        public void WasSelectedAsFirstNavigationElement()
        {
            UINavigationManager.RegisterNewSelectedObject(this);
        }

        public virtual void OnActivateElement()
        {
            var eventData = new PointerEventData(EventSystem.current);
            var button = GetComponent<Button>();
            if (button != null) {
                button.OnPointerClick(eventData);
                return;
            }
            ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }
    }
}
