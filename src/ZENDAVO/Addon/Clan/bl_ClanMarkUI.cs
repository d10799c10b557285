using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// Reusable clan mark display. Attach this to any GameObject to show a clan mark.
    /// </summary>
    public class bl_ClanMarkUI : MonoBehaviour
    {
        [Header("Layers")]
        [SerializeField] private Image bgImage;
        [SerializeField] private Image outlineImage;
        [SerializeField] private Image symbolImage;

        [Header("Settings")]
        public bool autoFetchByClanID = false;
        public int clanID = -1;
        // Counts the marks shown, so a fetch still pending when other marks were shown is dropped.
        private int shownMarks;

        private void Awake()
        {
            // Resolve the layers before anything else calls SetMark or SetClan.
            EnsureLayers();
        }

        private void OnEnable()
        {
            // Refetches on every enable, so a reactivated badge picks up the current mark. Ids of
            // zero or below are never fetched.
            if (autoFetchByClanID && clanID > 0)
            {
                SetClan(clanID);
            }
        }

        /// <summary>
        /// Ensure the three layer Images exist. If not assigned in Inspector,
        /// try to find child objects named 'Mark_BG', 'Mark_Outline', 'Mark_Symbol'.
        /// If still null, create them at runtime.
        /// </summary>
        public void EnsureLayers()
        {
            if (bgImage == null)
            {
                Transform t = transform.Find("Mark_BG");
                if (t != null) bgImage = t.GetComponent<Image>();
                else bgImage = CreateLayerGo("Mark_BG").GetComponent<Image>();
            }

            if (outlineImage == null)
            {
                Transform t = transform.Find("Mark_Outline");
                if (t != null) outlineImage = t.GetComponent<Image>();
                else outlineImage = CreateLayerGo("Mark_Outline").GetComponent<Image>();
            }

            if (symbolImage == null)
            {
                Transform t = transform.Find("Mark_Symbol");
                if (t != null) symbolImage = t.GetComponent<Image>();
                else symbolImage = CreateLayerGo("Mark_Symbol").GetComponent<Image>();
            }
        }

        private GameObject CreateLayerGo(string name)
        {
            // Each created layer becomes the last child, so creating BG, Outline and then Symbol
            // draws the symbol on top.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            // Passing false keeps the local layout, so the anchors below decide the size.
            go.transform.SetParent(transform, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            // Stretch to fill the parent with zero offsets.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            Image img = go.GetComponent<Image>();
            img.preserveAspect = true;
            // Lets clicks pass through the mark to elements behind it.
            img.raycastTarget = false;

            return go;
        }

        /// <summary>
        /// Set the clan mark directly using three mark IDs.
        /// </summary>
        public void SetMark(int mark1, int mark2, int mark3)
        {
            EnsureLayers();
            shownMarks++;
            bl_ClanMarkManager.ApplyClanMark(mark1, mark2, mark3, bgImage, outlineImage, symbolImage);
        }

        /// <summary>
        /// Fetch the clan mark by clan ID and display it.
        /// </summary>
        public void SetClan(int id)
        {
            clanID = id;
            EnsureLayers();
            // Zero or negative ids show the default mark and skip the fetch.
            if (id <= 0)
            {
                SetMark(0, 0, 0);
                return;
            }
            int shown = shownMarks;
            bl_ClanMarkManager.GetClanMarkData(id, (bl_ClanMarkManager.ClanMarkData data) =>
            {
                // Drops a late result if SetClan was called with another id, or other marks were
                // shown, while this fetch was pending.
                if (clanID == id && shownMarks == shown)
                {
                    SetMark(data.mark1, data.mark2, data.mark3);
                }
            });
        }

        /// <summary>
        /// Set the clan from a bl_ClanInfo object. Uses the marks directly if available, otherwise fetches them by clan ID.
        /// </summary>
        public void SetClan(bl_ClanInfo info)
        {
            if (info == null || info.ID <= 0)
            {
                clanID = -1;
                SetMark(0, 0, 0);
                return;
            }
            clanID = info.ID;
            EnsureLayers();
            // A MarkLayer01 of zero or below means the info has no marks, so fetch them.
            if (info.MarkLayer01 > 0)
            {
                SetMark(info.MarkLayer01, info.MarkLayer02, info.MarkLayer03);
            }
            else
            {
                SetClan(info.ID);
            }
        }
    }
}
