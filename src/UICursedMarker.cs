/*
 * Shows or hides its own GameObject when asked.
 */
using UnityEngine;

public class UICursedMarker : MonoBehaviour
{
	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
