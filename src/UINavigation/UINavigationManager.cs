/*
 * Picks the platform's remote in Awake, moves the selection on each of its distance ticks, and
 * activates the selected element when the main button goes down. RegisterNewSelectedObject is the
 * only path that changes CurrenlySelectedElement, and it deselects the old element before
 * selecting the new one.
 */
using UnityEngine;

namespace UINavigation
{
    /// <summary>
    /// Moves the selection between UISelectableElements with a TV remote, and its main button activates the selected
    /// element. Off a TV there is no controller.
    /// </summary>
    public class UINavigationManager : MonoBehaviour
    {
        private static UINavigationManager _instance;

        /// <summary>
        /// Uses a component already in the scene if there is one, otherwise creates one.
        /// </summary>
        public static UINavigationManager Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<UINavigationManager>();
                }
                if (_instance == null) {
                    _instance = new GameObject("UINavigationManager").AddComponent<UINavigationManager>();
                }
                return _instance;
            }
        }

        public NavigationController CurrentController { get; private set; }

        public UISelectableElement CurrenlySelectedElement { get; private set; }

        void Awake()
        {
            // Claims the singleton even if Instance has not been read yet.
            _instance = this;
            if (AmazonFireTV.Platform.AmazonFireTV) {
                CurrentController = AmazonRemote.CreateToolInstance();
            } else if (AmazonFireTV.Platform.AppleTV) {
                CurrentController = gameObject.AddComponent<SiriRemote>();
            }
            if (CurrentController != null) {
                // Each tick moves one step, so a long Siri swipe crosses several elements.
                CurrentController.onDistanceTick.AddListener(Navigate);
            }
        }

        void Update()
        {
            var current = CurrenlySelectedElement;
            // A selected element that is inactive or disabled ignores the button.
            if (CurrentController != null && current != null && current.isActiveAndEnabled && CurrentController.GetMainButtonDown()) {
                current.OnActivateElement();
            }
        }

        public static void RegisterNewSelectedObject(UISelectableElement element)
        {
            var manager = Instance;
            // Passing null only clears the selection; re-registering the current element deselects
            // it and then selects it again.
            if (manager.CurrenlySelectedElement != null) {
                manager.CurrenlySelectedElement.SetSelected(false);
            }
            manager.CurrenlySelectedElement = element;
            if (element != null) {
                element.SetSelected(true);
            }
        }

        /// <summary>
        /// Moves to the current element's neighbour in the remote's direction, if it has one.
        /// </summary>
        private void Navigate()
        {
            var current = CurrenlySelectedElement;
            if (current == null || CurrentController == null) {
                return;
            }
            // The input at the moment of the tick picks the direction; for example, (0.3,-0.8)
            // gives Down.
            var next = current.GetNeighbour(CurrentController.GetDirection(CurrentController.GetInput()));
            // A missing or hidden neighbour leaves the selection where it is.
            if (next != null && next.isActiveAndEnabled) {
                RegisterNewSelectedObject(next);
            }
        }
    }
}
