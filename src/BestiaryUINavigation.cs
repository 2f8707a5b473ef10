/*
 * Tracks which bestiary entry the active navigation controller has selected and scrolls the list
 * so that entry's row stays in view. Start removes the script when no controller exists; otherwise
 * it asks the controller for a bestiary behaviour, hands it the swap button, and Update drives
 * that behaviour every frame. Update then compares the manager's current selection with the
 * element cached in m_currentElement, restores the cached frame colour when the selection moves,
 * and derives a target scroll position from the selected row. The scroll rect eases towards that
 * target, and OnDisable restores the colour and clears the cache.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UINavigation;
using ControllerBehaviours;

public class BestiaryUINavigation : MonoBehaviour
{
    private const float m_colorLoopTime = 2.0f;
    private const float scrollingSpeed = 3;
    public UISelectableElement m_SwapToFabButton;
    public ScrollRect m_Scrollarea;

    private NavigationController m_controller;
    private BestiaryControllerBehaviour m_controllerBehaviour;
    private BeastUISelectableElement m_currentElement = null;
    private Color m_elementBaseColor;
    /// <summary>
    /// Target for the ScrollRect's normalized vertical position, where 1 is the top of the list.
    /// </summary>
    private float m_targetVerticalScrollareaPosition = 1f;

    private void Awake()
    {
    }

    void Start()
    {
        if (UINavigationManager.Instance.CurrentController == null)
        {
            Logging.LogWarning("Deleteing remote controller script");
            Destroy(this);
        }
        else
        {
            m_controller = UINavigationManager.Instance.CurrentController;
            m_controllerBehaviour = m_controller.CreateBestiaryControllerBehaviour();
            m_controllerBehaviour.Init(m_SwapToFabButton);
        }
    }

    void Update()
    {
        // Runs before the null check on m_controller, so the behaviour is driven every frame the
        // script is alive; without a controller there is none until the script is gone.
        m_controllerBehaviour?.Update();

        if (m_controller)
        {
            if (m_currentElement == null)
            {
                // With nothing cached, the selection is adopted only when it is a beast entry;
                // other selectables are ignored.
                if (UINavigationManager.Instance.CurrenlySelectedElement != null && UINavigationManager.Instance.CurrenlySelectedElement is BeastUISelectableElement)
                {
                    SetNewActiveBeastUIAnimation(UINavigationManager.Instance.CurrenlySelectedElement as BeastUISelectableElement);
                }
            }
            else
            {
                // A null selection keeps the cached entry, so focus only changes when another
                // element is actually selected.
                if (UINavigationManager.Instance.CurrenlySelectedElement != null && UINavigationManager.Instance.CurrenlySelectedElement != m_currentElement)
                {
                    RevertCurrentElement();

                    if (UINavigationManager.Instance.CurrenlySelectedElement is BeastUISelectableElement)
                    {
                        SetNewActiveBeastUIAnimation(UINavigationManager.Instance.CurrenlySelectedElement as BeastUISelectableElement);
                    }
                    else
                    {
                        // Leaving the list for a non-beast element hides the entry's selected
                        // indicator before the cache is cleared.
                        if (m_currentElement != null)
                        {
                            m_currentElement.m_UIBestiaryButton.selectedIndicator.gameObject.SetActive(false);
                        }

                        m_currentElement = null;
                    }
                }
            }

            if (m_currentElement != null)
            {
                // Row over total rows maps the entry onto the scroll range, e.g. row 3 of 12 gives
                // 1 - 3/12 = 0.75, and row 0 gives the top.
                m_targetVerticalScrollareaPosition = 1f - (float)m_currentElement.m_Row / (float)BeastUISelectableElement.TotalNumerOfRowsInListOfBeasts;
            }
            else
            {
                // With no beast selected the list heads back to the top.
                m_targetVerticalScrollareaPosition = 1f;
            }

            float movement = Mathf.Abs(m_Scrollarea.verticalNormalizedPosition - m_targetVerticalScrollareaPosition);

            // Differences of 0.001 or less are left alone so the position settles instead of being
            // nudged every frame.
            if (movement > 0.001f)
            {
                // The step is proportional to the remaining distance, so scrolling slows as it
                // arrives, e.g. 0.5 away at 60 fps moves 0.5 × 1/60 × 3 = 0.025; MoveTowards never
                // overshoots.
                m_Scrollarea.verticalNormalizedPosition = Mathf.MoveTowards(
                    m_Scrollarea.verticalNormalizedPosition,
                    m_targetVerticalScrollareaPosition,
                    movement * Time.deltaTime * scrollingSpeed);
            }
        }
    }

    /// <summary>
    /// Restores the frame colour and clears the cache so that the next enable adopts the selection
    /// again.
    /// </summary>
    void OnDisable()
    {
        if (m_currentElement != null)
        {
            RevertCurrentElement();
            m_currentElement = null;
        }
    }

    private void SetNewActiveBeastUIAnimation(BeastUISelectableElement newSelectedElement)
    {
        if (newSelectedElement != null)
        {
            m_currentElement = newSelectedElement;
            // The frame colour is stored as the entry is adopted, so RevertCurrentElement has a
            // value to put back.
            m_elementBaseColor = this.m_currentElement.m_UIBestiaryButton.frame.color;
            m_targetVerticalScrollareaPosition = 1f - (float)m_currentElement.m_Row / (float)BeastUISelectableElement.TotalNumerOfRowsInListOfBeasts;
        }
    }

    private void RevertCurrentElement()
    {
        // Checks the button too, since the frame is reached through it.
        if (m_currentElement != null && m_currentElement.m_UIBestiaryButton != null)
        {
            m_currentElement.m_UIBestiaryButton.frame.color = m_elementBaseColor;
        }
    }
}
