// Stand-in for the Unity engine: AnimationClip, an animation asset; it holds its length in seconds.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }
}
