// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine): plays a PlayableAsset on the stand-in's clock.
// Nothing is animated; time really advances each frame while playing (after Update, per timeUpdateMode), and at the
// end Hold keeps time at duration and stays Playing, Loop wraps, None stops. Play on awake and the stop on disable
// are noticed at the frame's update, as the engine calls no messages on a component that is not a MonoBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_Directors = new List<PlayableDirector>();

        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] private double m_InitialTime;
        [SerializeField] private List<Object> m_BindingKeys = new List<Object>();
        [SerializeField] private List<Object> m_BindingValues = new List<Object>();

        private PlayState m_State = PlayState.Paused;
        private bool m_HasGraph;
        private double? m_Time;
        private bool m_WasActive;

        static PlayableDirector()
        {
            EngineLoop.UpdateHooks += UpdateAll;
        }

        public PlayableDirector()
        {
            s_Directors.Add(this);
        }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get { return m_PlayableAsset; }
            set
            {
                if (ReferenceEquals(m_PlayableAsset, value)) return;
                if (m_HasGraph) StopGraph();
                m_PlayableAsset = value;
            }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public DirectorUpdateMode timeUpdateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        public DirectorWrapMode extrapolationMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public PlayState state => m_State;

        /// <summary>The current time; while stopped it is initialTime unless set since the stop.</summary>
        public double time
        {
            get { return m_Time ?? m_InitialTime; }
            set { m_Time = value; }
        }

        public double initialTime
        {
            get { return m_InitialTime; }
            set { m_InitialTime = value; }
        }

        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0;

        public void Play()
        {
            NoteControl();
            if (m_PlayableAsset == null) return;
            if (!m_HasGraph)
            {
                m_HasGraph = true;
                m_Time = time;
            }
            if (m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset) => Play(asset, m_WrapMode);

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            playableAsset = asset;
            m_WrapMode = mode;
            Play();
        }

        public void Pause()
        {
            NoteControl();
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            NoteControl();
            if (!m_HasGraph || m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Stop()
        {
            NoteControl();
            if (m_HasGraph) StopGraph();
            else m_Time = null;
        }

        /// <summary>Evaluates the asset at the current time: nothing is animated, so there is nothing to apply.</summary>
        public void Evaluate()
        {
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (ReferenceEquals(key, null)) return;
            int index = m_BindingKeys.FindIndex(k => ReferenceEquals(k, key));
            if (index >= 0)
            {
                m_BindingValues[index] = value;
                return;
            }
            m_BindingKeys.Add(key);
            m_BindingValues.Add(value);
        }

        public Object GetGenericBinding(Object key)
        {
            int index = m_BindingKeys.FindIndex(k => ReferenceEquals(k, key));
            return index >= 0 ? m_BindingValues[index] : null;
        }

        private void StopGraph()
        {
            m_HasGraph = false;
            m_State = PlayState.Paused;
            m_Time = null;
            stopped?.Invoke(this);
        }

        /// <summary>A call from the game while active stands for the play on awake it would otherwise follow.</summary>
        private void NoteControl()
        {
            if (isActiveAndEnabled) m_WasActive = true;
        }

        private static void UpdateAll()
        {
            foreach (PlayableDirector director in s_Directors.ToArray())
            {
                if (IsNull(director))
                {
                    s_Directors.Remove(director);
                    continue;
                }
                director.Tick();
            }
        }

        private void Tick()
        {
            bool active = isActiveAndEnabled;
            if (active != m_WasActive)
            {
                m_WasActive = active;
                if (active && m_PlayOnAwake) Play();
                else if (!active && m_HasGraph) StopGraph();
            }
            if (!active || m_State != PlayState.Playing || m_UpdateMode == DirectorUpdateMode.Manual) return;

            m_Time = time + (m_UpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime);
            double end = duration;
            if (m_Time < end) return;
            switch (m_WrapMode)
            {
                case DirectorWrapMode.Hold:
                    m_Time = end;
                    break;
                case DirectorWrapMode.Loop:
                    m_Time = end > 0.0 ? m_Time % end : 0.0;
                    break;
                default:
                    StopGraph();
                    break;
            }
        }
    }
}
