// Stand-in for the Unity engine (UI): the input module's part. The host's `click` and `type` commands and tests
// send pointer clicks, hovers and typed text through here, as the StandaloneInputModule and ExecuteEvents do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace StandIn
{
    public static class UiInput
    {
        static GameObject hovered;

        /// <summary>Calls every active and enabled T handler on the object; returns whether there was one.</summary>
        public static bool Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<Component>().OfType<T>().Where(Receives).ToList();
            foreach (var h in handlers)
            {
                try { call(h); } catch (Exception ex) { EngineLoop.Report(ex); }
            }
            return handlers.Count > 0;
        }

        static bool Receives(object handler) { return !(handler is Behaviour b) || b.isActiveAndEnabled; }

        /// <summary>The object itself or its nearest parent that has an active T handler.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<Component>().OfType<T>().Any(Receives)) return t.gameObject;
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call) where T : class, IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, call);
            return go;
        }

        /// <summary>Whether a pointer can reach the object: active, and no CanvasGroup above it blocks raycasts.</summary>
        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                bool ignoreParents = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    ignoreParents |= g.ignoreParentGroups;
                }
                if (ignoreParents) break;
            }
            return true;
        }

        /// <summary>A left click on the object at the mouse position: pointer down, up and click, as a mouse press and
        /// release over it. Returns whether a click handler got it.</summary>
        public static bool Click(GameObject go)
        {
            if (!Reachable(go)) return false;
            var system = EventSystem.current;
            var data = new PointerEventData(system) { button = PointerEventData.InputButton.Left, pointerEnter = go, position = Input.mousePosition };
            Hover(go);
            if (system != null && GetEventHandler<ISelectHandler>(go) != system.currentSelectedGameObject) system.SetSelectedGameObject(null);
            var press = ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            var clickHandler = GetEventHandler<IPointerClickHandler>(go);
            if (press == null) press = clickHandler;
            data.pointerPress = press;
            Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            if (press == null || press != clickHandler) return false;
            return Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
        }

        /// <summary>Moves the pointer over the object (null: over nothing): exit for the objects it leaves, enter for
        /// the ones it comes to, each with its parents.</summary>
        public static void Hover(GameObject go)
        {
            if (go != null && !Reachable(go)) go = null;
            var before = Chain(hovered);
            var after = Chain(go);
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go };
            foreach (var g in before.Where(g => !after.Contains(g))) Execute<IPointerExitHandler>(g, h => h.OnPointerExit(data));
            hovered = go;
            foreach (var g in after.Where(g => !before.Contains(g))) Execute<IPointerEnterHandler>(g, h => h.OnPointerEnter(data));
        }

        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        /// <summary>Types into the input field on the object: its text becomes TEXT (onValueChanged).</summary>
        public static void Type(GameObject go, string text)
        {
            var field = go != null ? go.GetComponent<TMPro.TMP_InputField>() : null;
            if (field == null) throw new ArgumentException("no input field on " + (go != null ? go.name : "nothing"));
            if (!Reachable(go) || !field.IsActive() || !field.IsInteractable()) throw new InvalidOperationException(go.name + " does not take input");
            field.TypeText(text);
        }

    }
}
