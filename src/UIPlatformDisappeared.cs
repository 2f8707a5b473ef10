/*
 * Show/hide panel that, on TV platforms, clears the navigation selection while it is visible and
 * restores the previously selected element when it is hidden.
 */
using UINavigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPlatformDisappeared : MonoBehaviour
{
    private UISelectableElement _previouslySelected;

    public bool hidden
    {
        // True whenever the object itself is inactive, regardless of its parents.
        get { return !gameObject.activeSelf; }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if(AmazonFireTV.Platform.AnyTV)
        {
            _previouslySelected = UINavigationManager.Instance.CurrenlySelectedElement;
            UINavigationManager.RegisterNewSelectedObject(null);
        }
    }

    private void OnDisable()
    {
        if(AmazonFireTV.Platform.AnyTV)
        {
            UINavigationManager.RegisterNewSelectedObject(_previouslySelected);
        }
    }
}
