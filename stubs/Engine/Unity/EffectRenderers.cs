// Stand-in for the Unity engine: the renderers of particle systems and trails. Nothing is drawn; they hold their
// materials as every renderer does.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }
}
