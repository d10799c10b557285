// Stand-in for the Unity engine (UI): Selectable, the base of the controls. It keeps interactable (with the
// CanvasGroups above it), the selection and pointer state, and tints its target graphic's CanvasRenderer by state
// at once (no fade).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        bool isInteractable = true;
        ColorBlock colorBlock = ColorBlock.defaultColorBlock;
        Transition transitionMode = Transition.ColorTint;
        bool pointerInside, pointerDown, hasSelection;

        /// <summary>
        /// Unlike Unity, turning interactable off here leaves the EventSystem's selection as it is.
        /// Unity also clears that selection when this object is the one selected.
        /// </summary>
        public bool interactable { get { return isInteractable; } set { isInteractable = value; UpdateState(); } }
        public Transition transition { get { return transitionMode; } set { transitionMode = value; UpdateState(); } }
        public ColorBlock colors { get { return colorBlock; } set { colorBlock = value; UpdateState(); } }
        public Graphic targetGraphic { get; set; }

        /// <summary>interactable, and no CanvasGroup above it (up to one that ignores its parents) turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!isInteractable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool ignoreParents = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    ignoreParents |= g.ignoreParentGroups;
                }
                if (ignoreParents) break;
            }
            return true;
        }

        void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
        void OnEnable() { UpdateState(); }
        void OnDisable() { pointerInside = pointerDown = hasSelection = false; Tint(Color.white); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unlike Unity, which passes the pointer's event data on to the selection, this
            // selects with a new BaseEventData. So OnSelect and OnDeselect handlers never get the
            // PointerEventData.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            pointerDown = true; UpdateState();
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) { pointerDown = false; UpdateState(); } }
        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; UpdateState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; UpdateState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; UpdateState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; UpdateState(); }

        void UpdateState()
        {
            if (!isActiveAndEnabled) return;
            var c = colorBlock;
            Color tint = !IsInteractable() ? c.disabledColor : pointerDown ? c.pressedColor : hasSelection ? c.selectedColor : pointerInside ? c.highlightedColor : c.normalColor;
            Tint(tint * c.colorMultiplier);
        }

        void Tint(Color color)
        {
            if (transitionMode == Transition.ColorTint && targetGraphic != null) targetGraphic.CrossFadeColor(color, 0f, true, true);
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f,
                };
            }
        }
    }
}
