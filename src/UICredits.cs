/*
 * Scrolls a credits list downward by itself, pausing while the user touches or holds the mouse
 * button. Enabling it turns its camera on and moves the scroll back to origPos; disabling turns
 * the camera off.
 */
using UnityEngine;

public class UICredits : MonoBehaviour
{
    public RectTransform        content;
    public float                origPos;
    public float                movement;
    public float                pauseBeforeResuming = 2;
	public UnityEngine.UI.ScrollRect scrollRect;
    public Camera               _camera;

	public void Show()
	{
		scrollRect.verticalNormalizedPosition = origPos;
	}

	public void OnClickX()
	{
		GameManager.instance.SetState(GameManager.State.AppSettings);
	}

	public void OnClickBackToMainMenu()
	{
		GameManager.instance.SetState(GameManager.State.MainMenu);
	}

	private void OnEnable()
    {
        _camera.enabled = true;

        Logging.LogInfo( scrollRect.verticalNormalizedPosition );

        Show();
    }

    private void OnDisable()
    {
        _camera.enabled = false;
    }

    float lastTimeDragged;

    private void Update()
    {
        if( Input.touchCount > 0 || Input.GetMouseButton( 0 ) )
            lastTimeDragged = Time.time;

        // Scrolling resumes after pauseBeforeResuming seconds (2 by default) with no input, and on
        // TV platforms it never pauses. For example, movement 0.05 at 60 fps lowers the position
        // by about 0.00083 per frame, so it goes from 1 to 0 in 20 seconds.
        if( lastTimeDragged < Time.time - pauseBeforeResuming || AmazonFireTV.Platform.AnyTV )
        {
			float verticalNormalizedPosition = scrollRect.verticalNormalizedPosition - ( movement * Time.deltaTime );
            // Clamps at 0, the bottom of the scroll range.
            if( verticalNormalizedPosition > 0 )
                scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
            else
				scrollRect.verticalNormalizedPosition = 0;
                
        }
    }
}
