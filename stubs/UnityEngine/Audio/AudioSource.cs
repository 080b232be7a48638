// Stand-in for UnityEngine.AudioSource (Unity engine): settings kept and the play position timed on the unscaled clock; no sound is played.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private enum eState { Stopped, Playing, Paused }

        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_PanStereo;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private int m_Priority = 128;

        private eState m_State;
        private float m_Position;       // seconds into the clip at m_AnchorTime
        private float m_AnchorTime;     // unscaled time
        private float m_StartAt;        // unscaled time the sound starts (PlayDelayed)
        private float m_PausedDelay;
        private float m_OneShotEnd;     // unscaled time the last one-shot ends
        private float m_PausedOneShot;

        private static float Now => Time.unscaledTime;

        private float Rate => Mathf.Abs(m_Pitch);

        private float ClipLength => m_Clip != null ? m_Clip.length : 0f;

        #region Settings

        /// <summary>Changing the clip stops the playing one.</summary>
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (ReferenceEquals(value, m_Clip)) return;
                StopMain();
                m_Clip = value;
            }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                Advance();
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public bool loop { get { return m_Loop; } set { Advance(); m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }

        #endregion

        #region Playback

        /// <summary>True after Play until Stop or, for a clip that does not loop, until its length has passed (unscaled, at the pitch's rate).</summary>
        public bool isPlaying
        {
            get
            {
                Advance();
                return m_State == eState.Playing || (m_State != eState.Paused && Now < m_OneShotEnd);
            }
        }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                Advance();
                return m_Position;
            }
            set
            {
                Advance();
                m_Position = Mathf.Clamp(value, 0f, ClipLength);
                m_AnchorTime = Now;
            }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set
            {
                if (m_Clip != null && m_Clip.frequency > 0) time = (float)value / m_Clip.frequency;
            }
        }

        public void Play() => Start(0f);

        public void PlayDelayed(float delay) => Start(Mathf.Max(0f, delay));

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            float end = Rate > 0f ? Now + clip.length / Rate : float.PositiveInfinity;
            if (m_State == eState.Paused) m_PausedOneShot = Mathf.Max(m_PausedOneShot, end - Now);
            else m_OneShotEnd = Mathf.Max(m_OneShotEnd, end);
        }

        public void Stop()
        {
            StopMain();
            m_OneShotEnd = 0f;
            m_PausedOneShot = 0f;
        }

        public void Pause()
        {
            Advance();
            if (m_State != eState.Playing) return;
            m_State = eState.Paused;
            m_PausedDelay = Mathf.Max(0f, m_StartAt - Now);
            m_PausedOneShot = Mathf.Max(0f, m_OneShotEnd - Now);
            m_OneShotEnd = 0f;
        }

        public void UnPause()
        {
            if (m_State != eState.Paused) return;
            m_State = eState.Playing;
            m_AnchorTime = Now;
            m_StartAt = Now + m_PausedDelay;
            m_OneShotEnd = Now + m_PausedOneShot;
            m_PausedOneShot = 0f;
        }

        private void Start(float delay)
        {
            Advance();
            if (m_Clip == null || !isActiveAndEnabled) return;
            if (m_State != eState.Stopped) m_Position = 0f;
            m_State = eState.Playing;
            m_AnchorTime = Now;
            m_StartAt = Now + delay;
        }

        private void StopMain()
        {
            m_State = eState.Stopped;
            m_Position = 0f;
        }

        /// <summary>Brings the play position up to the unscaled clock; a clip that does not loop stops at its end.</summary>
        private void Advance()
        {
            if (m_State == eState.Stopped) return;
            if (!isActiveAndEnabled)
            {
                Stop();
                return;
            }
            if (m_State != eState.Playing) return;
            float now = Now;
            if (now < m_StartAt) return;
            float from = Mathf.Max(m_AnchorTime, m_StartAt);
            float position = m_Position + (now - from) * Rate;
            m_AnchorTime = now;
            float length = ClipLength;
            if (m_Loop)
            {
                m_Position = length > 0f ? position % length : 0f;
            }
            else if (position >= length)
            {
                StopMain();
            }
            else
            {
                m_Position = position;
            }
        }

        #endregion
    }
}
