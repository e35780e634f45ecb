// Stand-in of the Unity engine's ParticleSystemRenderer: the renderer of a particle system; nothing is drawn.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
