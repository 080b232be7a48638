// Stand-in for UnityEngine.Playables.PlayableBinding (Unity engine): one named output of a playable asset.
namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }
}
