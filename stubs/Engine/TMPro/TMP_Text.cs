// Stand-in for TextMeshPro: TMP_Text holds its text and style; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";
        TMP_FontAsset fontAsset;

        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
        public TMP_FontAsset font { get { return fontAsset != null ? fontAsset : (fontAsset = TMP_FontAsset.Default); } set { fontAsset = value; } }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float characterSpacing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
