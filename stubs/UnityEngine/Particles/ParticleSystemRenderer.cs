// Stand-in for UnityEngine.ParticleSystemRenderer (Unity engine): the renderer a ParticleSystem brings along; draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
