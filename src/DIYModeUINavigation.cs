/*
 * Follows the navigation manager's selection in the DIY mode list and scrolls towards the selected
 * artefact's row. Start keeps a reference to the current controller, or removes the script when
 * there is none. Update adopts the selection when it is a DIYModeUISelectableElement, drops it
 * when focus moves to any other kind of element, and moves the list at a fixed rate while an
 * element is cached. OnDisable clears the cache so that the next enable starts from the current
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UINavigation;
using ControllerBehaviours;

public class DIYModeUINavigation : MonoBehaviour
{
    private const float m_colorLoopTime = 2.0f;
    public ScrollRect m_Scrollarea;

    private NavigationController m_controller;
    private DIYModeUISelectableElement m_currentElement = null;
    private Color m_elementBaseColor;
    private float m_targetVerticalScrollareaPosition = 1f;

    void Start()
    {
        if (UINavigationManager.Instance.CurrentController == null)
        {
            Logging.LogWarning("Deleteing siri remote script");
            Destroy(this);
        }
        else
        {
            m_controller = UINavigationManager.Instance.CurrentController;
        }
    }

    void Update()
    {
        if (m_controller)
        {
            if (m_currentElement == null)
            {
                if (UINavigationManager.Instance.CurrenlySelectedElement != null && UINavigationManager.Instance.CurrenlySelectedElement is DIYModeUISelectableElement)
                {
                    SetNewActiveBeastUIAnimation((DIYModeUISelectableElement)UINavigationManager.Instance.CurrenlySelectedElement);
                }
            }
            else
            {
                // A null selection keeps the cached element.
                if (UINavigationManager.Instance.CurrenlySelectedElement != null && UINavigationManager.Instance.CurrenlySelectedElement != m_currentElement)
                {
                    RevertCurrentElement();

                    if (UINavigationManager.Instance.CurrenlySelectedElement is DIYModeUISelectableElement)
                    {
                        SetNewActiveBeastUIAnimation((DIYModeUISelectableElement)UINavigationManager.Instance.CurrenlySelectedElement);
                    }
                    else
                    {
                        m_currentElement = null;
                    }
                }
            }

            // With nothing cached the scroll position is left where it is.
            if (m_currentElement != null)
            {
                // For example, row 5 of 20 rows gives 1 - 5/20 = 0.75.
                m_targetVerticalScrollareaPosition = 1f - (float)m_currentElement.m_Row / (float)DIYModeUISelectableElement.TotalNumerOfRowsInListOfArtefacts;
                // Stops within 0.01 of the target so the list does not keep creeping.
                if (Mathf.Abs(this.m_Scrollarea.verticalNormalizedPosition - m_targetVerticalScrollareaPosition) > 0.01f)
                {
                    // Fixed speed of 0.5 normalized units per second, so going from top (1) to
                    // bottom (0) takes about two seconds; MoveTowards never overshoots.
                    this.m_Scrollarea.verticalNormalizedPosition =
                        Mathf.MoveTowards(
                        this.m_Scrollarea.verticalNormalizedPosition,
                        m_targetVerticalScrollareaPosition,
                        Time.deltaTime * 0.5f);
                }
            }
        }
    }

    void OnDisable()
    {
        if (m_currentElement != null)
        {
            RevertCurrentElement();
            m_currentElement = null;
        }
    }

    /// <summary>
    /// Sets the target at once; Update recomputes it every frame while the element stays cached.
    /// </summary>
    private void SetNewActiveBeastUIAnimation(DIYModeUISelectableElement newSelectedElement)
    {
        if (newSelectedElement != null)
        {
            m_currentElement = newSelectedElement;

            m_targetVerticalScrollareaPosition = 1f - (float)m_currentElement.m_Row / (float)DIYModeUISelectableElement.TotalNumerOfRowsInListOfArtefacts;
        }
    }

    private void RevertCurrentElement()
    {
    }
}
