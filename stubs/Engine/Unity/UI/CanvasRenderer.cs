// Stand-in for the Unity engine (UI): CanvasRenderer keeps the colour a Graphic is drawn with (its colour tinted by
// transitions and fades); nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color color) { this.color = color; }
        public Color GetColor() { return color; }
    }
}
