// Stand-in for UnityEngine.Playables.PlayableAsset (Unity engine): an asset a PlayableDirector plays; its length and outputs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>Unity's default for an asset that does not say: an endless playable.</summary>
        public virtual double duration => double.PositiveInfinity;

        public virtual IEnumerable<PlayableBinding> outputs => Array.Empty<PlayableBinding>();
    }
}
