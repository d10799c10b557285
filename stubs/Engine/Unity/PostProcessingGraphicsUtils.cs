// Stand-in for Unity's post-processing package (UnityEngine.PostProcessing): only the GraphicsUtils
// member that the game's copy of MaterialFactory calls.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>Destroys an object: at the end of the frame in play mode, at once otherwise.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (Application.isPlaying) Object.Destroy(obj);
            else Object.DestroyImmediate(obj);
        }
    }
}
