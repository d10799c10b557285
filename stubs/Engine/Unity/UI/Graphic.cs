// Stand-in for the Unity engine (UI): Graphic, the base of every UI element that is drawn. It holds its colour;
// a cross-fade applies at once to its CanvasRenderer. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        Color graphicColor = Color.white;
        public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var r = canvasRenderer;
            if (r == null) return;
            if (!useAlpha) targetColor.a = r.GetColor().a;
            r.SetColor(targetColor);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
