// Stand-in for UnityEngine.Timeline.TrackAsset, AnimationTrack and TimelineClip (Timeline package): a bindable output with timed clips.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public double start
        {
            get
            {
                double s = double.PositiveInfinity;
                foreach (TimelineClip clip in m_Clips) s = Math.Min(s, clip.start);
                return m_Clips.Count > 0 ? s : 0.0;
            }
        }

        public double end
        {
            get
            {
                double e = 0.0;
                foreach (TimelineClip clip in m_Clips) e = Math.Max(e, clip.end);
                return e;
            }
        }

        public override double duration => end - start;

        /// <summary>The track is one output, named after the track, that a director binds an object to.</summary>
        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { streamName = name, sourceObject = this }; }
        }

        /// <summary>Adds a clip of Unity's default length (5 s) after the last clip.</summary>
        public TimelineClip CreateDefaultClip()
        {
            var clip = new TimelineClip { start = end, duration = TimelineClip.kDefaultClipDurationInSeconds };
            m_Clips.Add(clip);
            return clip;
        }
    }

    public class AnimationTrack : TrackAsset
    {
    }

    [Serializable]
    public class TimelineClip
    {
        public static readonly double kDefaultClipDurationInSeconds = 5.0;

        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration;

        internal TimelineClip()
        {
        }

        public double start
        {
            get { return m_Start; }
            set { m_Start = Math.Max(0.0, value); }
        }

        public double duration
        {
            get { return m_Duration; }
            set { m_Duration = Math.Max(0.0, value); }
        }

        public double end => m_Start + m_Duration;
    }
}
