// Stand-in for UnityEngine.Animation and AnimationState (Unity engine, legacy): state times run with the scaled clock while playing, a clip that does not loop stops at its end; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationState
    {
        [SerializeField] internal string m_Name;
        [SerializeField] internal AnimationClip m_Clip;
        [SerializeField] internal float m_Speed = 1f;
        [SerializeField] internal WrapMode m_WrapMode;
        internal bool m_Enabled;
        internal float m_Time;

        public string name { get { return m_Name; } set { m_Name = value; } }
        public AnimationClip clip => m_Clip;
        public float length => m_Clip != null ? m_Clip.length : 0f;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public float time { get { return m_Time; } set { m_Time = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public float normalizedTime
        {
            get { return length > 0f ? m_Time / length : 0f; }
            set { m_Time = value * length; }
        }

        /// <summary>Advances a playing state; one that does not loop stops and rewinds at its end.</summary>
        internal void Step(float dt)
        {
            if (!m_Enabled) return;
            m_Time += dt * m_Speed;
            WrapMode mode = m_WrapMode;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return;
            if ((m_Speed >= 0f && m_Time >= length) || (m_Speed < 0f && m_Time <= 0f))
            {
                m_Enabled = false;
                m_Time = 0f;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private static readonly List<Animation> s_All = new List<Animation>();

        [SerializeField] private AnimationClip m_Clip;
        [SerializeField] private bool m_PlayAutomatically = true;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private List<AnimationState> m_States = new List<AnimationState>();

        static Animation()
        {
            EngineLoop.UpdateHooks += UpdateAll;
        }

        private Animation()
        {
            s_All.Add(this);
        }

        /// <summary>The default clip.</summary>
        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }

        /// <summary>Setting it sets the wrap mode of every state.</summary>
        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set
            {
                m_WrapMode = value;
                foreach (AnimationState s in m_States) s.m_WrapMode = value;
            }
        }

        public bool isPlaying => m_States.Exists(s => s.m_Enabled);

        public AnimationState this[string name] => Find(name);

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) throw new NullReferenceException("The clip is null.");
            AnimationState state = Find(newName);
            if (state == null)
            {
                state = new AnimationState { m_Name = newName };
                m_States.Add(state);
            }
            state.m_Clip = clip;
            state.m_WrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_WrapMode;
        }

        public AnimationClip GetClip(string name) => Find(name)?.m_Clip;

        public int GetClipCount() => m_States.Count;

        /// <summary>Plays the default clip.</summary>
        public bool Play() => m_Clip != null && Play(DefaultStateName());

        /// <summary>Stops the other states; a state that already plays goes on without rewinding.</summary>
        public bool Play(string animation)
        {
            AnimationState state = Find(animation);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_States)
            {
                if (s != state) Halt(s);
            }
            if (!state.m_Enabled)
            {
                state.m_Enabled = true;
                state.m_Time = 0f;
            }
            return true;
        }

        /// <summary>No blending is computed: the state plays at once as with Play.</summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void Stop()
        {
            foreach (AnimationState s in m_States) Halt(s);
        }

        public void Stop(string name)
        {
            AnimationState state = Find(name);
            if (state != null) Halt(state);
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = Find(name);
            return state != null && state.m_Enabled;
        }

        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();

        private AnimationState Find(string name) => m_States.Find(s => s.m_Name == name);

        private string DefaultStateName()
        {
            AnimationState state = m_States.Find(s => s.m_Clip == m_Clip);
            if (state != null) return state.m_Name;
            AddClip(m_Clip, m_Clip.name);
            return m_Clip.name;
        }

        private static void Halt(AnimationState s)
        {
            s.m_Enabled = false;
            s.m_Time = 0f;
        }

        private static void UpdateAll()
        {
            s_All.RemoveAll(a => a.m_IsDestroyed);
            float dt = Time.deltaTime;
            foreach (Animation a in s_All.ToArray())
            {
                if (!a.isActiveAndEnabled) continue;
                foreach (AnimationState s in a.m_States.ToArray()) s.Step(dt);
            }
        }
    }
}
