/*
 * Abstract base for components that display a single LevelInfo through Render.
 */
using UnityEngine;

namespace ZENDAVO.Addon.LevelManager
{
    public abstract class bl_LevelRenderBase : MonoBehaviour
    {
        public abstract void Render(LevelInfo level);
    }
}
