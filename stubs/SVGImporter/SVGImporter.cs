// Stand-in for the SVG Importer plugin: an SVGAsset is a named vector graphic with bounds; SVGImage (a UI graphic)
// and SVGRenderer (a world renderer) keep the asset and colour they are given and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter
{
    public class SVGAsset : ScriptableObject
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public Rect canvasRectangle { get { return new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y); } }
    }

    public class SVGImage : MaskableGraphic
    {
        public SVGAsset vectorGraphics { get; set; }
        public bool preserveAspect { get; set; }
        public override void SetNativeSize() { if (vectorGraphics != null) rectTransform.sizeDelta = (Vector2)vectorGraphics.bounds.size; }
    }

    public class SVGRenderer : Renderer
    {
        public SVGAsset vectorGraphics { get; set; }
        public Color color { get; set; } = Color.white;
        public Material opaqueMaterial { get; set; }
        public Material transparentMaterial { get; set; }
        public int sortingOrder2 { get { return sortingOrder; } }
        public System.Action<SVGRenderer> onVectorGraphicsChanged;
    }
}
