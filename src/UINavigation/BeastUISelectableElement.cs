/*
 * Adds a beast id, a row index and a highlight image to the remote-selectable element; selecting
 * or deselecting it through the base class also switches that image, so the highlight follows the
 * selection.
 */
using UnityEngine.UI;

namespace UINavigation
{
    /// <summary>
    /// A beast's button in the bestiary list, in its row of the list.
    /// </summary>
    public class BeastUISelectableElement : UISelectableElement
    {
        public static int TotalNumerOfRowsInListOfBeasts;

        public UIBestiaryButton m_UIBestiaryButton;
        public Image m_ActiveElementVisualEffect;
        public bool m_WorkWithLongSwipe = true;
        public bool navigateToUsingNavDirectionsOnly;
        public int m_Row;
        public int beastId;

        public void SetBeastId(int id)
        {
            beastId = id;
        }

        public override void SetSelected(bool selected)
        {
            base.SetSelected(selected);
            // With no image assigned, only isSelected changes.
            if (m_ActiveElementVisualEffect != null) {
                m_ActiveElementVisualEffect.enabled = selected;
            }
        }
    }
}
