// Stand-in for UnityEngine.Timeline.TimelineAsset (Timeline package): tracks as named outputs; length from clips or fixed.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode
        {
            BasedOnClips = 0,
            FixedLength = 1
        }

        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();
        [SerializeField] private DurationMode m_DurationMode = DurationMode.BasedOnClips;
        [SerializeField] private double m_FixedDuration;

        public DurationMode durationMode
        {
            get { return m_DurationMode; }
            set { m_DurationMode = value; }
        }

        public double fixedDuration
        {
            get { return m_FixedDuration; }
            set { m_FixedDuration = System.Math.Max(0.0, value); }
        }

        public override double duration
        {
            get
            {
                if (m_DurationMode == DurationMode.FixedLength) return m_FixedDuration;
                double end = 0.0;
                foreach (TrackAsset track in m_Tracks)
                {
                    if (track != null) end = System.Math.Max(end, track.end);
                }
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in m_Tracks)
                {
                    if (track == null) continue;
                    foreach (PlayableBinding binding in track.outputs) yield return binding;
                }
            }
        }

        public T CreateTrack<T>(string trackName) where T : TrackAsset, new()
        {
            T track = CreateInstance<T>();
            track.name = trackName;
            m_Tracks.Add(track);
            return track;
        }
    }
}
