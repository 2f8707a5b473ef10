/*
 * Offsets a graphic by the current controller input so the selector visibly nudges on Apple TV and
 * Fire TV; on other platforms the graphic is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UINavigation;
using AmazonFireTV;

namespace UINavigation
{
	[RequireComponent(typeof(MaskableGraphic))]
	public class SelectorMovableImage : MonoBehaviour
	{
		private MaskableGraphic m_image;
		private bool isMovable;

		public float m_OffsetForVisualEffect = 1.0f;

		void Awake()
		{
			m_image = GetComponent<MaskableGraphic>();

			if (Platform.AppleTV || Platform.AmazonFireTV)
			{
				isMovable = true;
				m_image.gameObject.SetActive(true);
			}
			else
			{
				m_image.gameObject.SetActive(false);
			}
		}

		void Update()
		{
			if(isMovable)
			{
				// The scaled input becomes the anchored position, so zero input puts the image
				// back at its anchor.
				m_image.rectTransform.anchoredPosition = UINavigationManager.Instance.CurrentController.GetInput() * m_OffsetForVisualEffect;
            }
		}
	}
}
