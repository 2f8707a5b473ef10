/*
 * Swaps the attached SVG image's graphic to pointerDown on press and back to pointerNormal on
 * release, giving a button pressed-state look.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StoreDemoButtonPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public SVGImporter.SVGAsset pointerNormal;
    public SVGImporter.SVGAsset pointerDown;

    SVGImporter.SVGImage imageComponent;

    void Awake()
    {
        // Cached once here, because both pointer handlers write to it.
        imageComponent = GetComponent<SVGImporter.SVGImage>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        imageComponent.vectorGraphics = pointerDown;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        imageComponent.vectorGraphics = pointerNormal;
    }
}
