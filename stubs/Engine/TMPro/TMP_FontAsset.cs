// Stand-in for TextMeshPro: a font asset (a data asset, as TMP's is), known by its name.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        static TMP_FontAsset fallback;

        /// <summary>The default font new text gets (TMP's LiberationSans SDF).</summary>
        internal static TMP_FontAsset Default
        {
            get
            {
                if (fallback == null) fallback = new TMP_FontAsset { name = "LiberationSans SDF" };
                return fallback;
            }
        }
    }
}
