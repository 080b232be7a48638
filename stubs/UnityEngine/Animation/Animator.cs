// Stand-in for UnityEngine.Animator (Unity engine): the component type, bound by timelines; nothing is animated.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
    }
}
