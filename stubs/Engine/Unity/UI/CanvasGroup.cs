// Stand-in for the Unity engine (UI): CanvasGroup; its interactable and blocksRaycasts reach the UI below it.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get { return a; } set { a = Mathf.Clamp01(value); } }
        float a = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
