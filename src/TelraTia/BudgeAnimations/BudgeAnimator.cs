using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BudgeAnimations
{
    /// <summary>
    /// Plays the named legacy AnimationClips of its Animation component, with crossfade, queue, speed and wrap
    /// options given in a Hashtable keyed by <see cref="eAnimationParameters"/>. When a clip ends (a looping
    /// clip: each time a loop ends) it notifies its observers with
    /// <c>sNotification(ON_ANIMATION_ENDED, animator, clipName)</c> and calls the clip's CLIP_ENDED_CALLBACK;
    /// then the next queued clip plays, or else, after a clip that stops, one of the idle animations.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class BudgeAnimator : Subject
    {
        public const string ON_ANIMATION_ENDED = "ON_ANIMATION_ENDED";

        private const float DEFAULT_CROSSFADE_DURATION = 0.3f;

        /// <summary>
        /// Keys of the Play parameters: WRAP_MODE (WrapMode), CROSSFADE (bool), CROSSFADE_DURATION (float),
        /// SPEED (float), QUEUE (bool: wait for the clip that plays), CLEAR_QUEUE (bool),
        /// CLIP_ENDED_CALLBACK (Action&lt;string&gt;).
        /// </summary>
        public enum eAnimationParameters
        {
            WRAP_MODE,
            CROSSFADE,
            CROSSFADE_DURATION,
            SPEED,
            QUEUE,
            CLEAR_QUEUE,
            CLIP_ENDED_CALLBACK
        }

        private struct sQueuedAnimation
        {
            public string m_Clip;
            public Hashtable m_Args;
        }

        #region Fields

        /// <summary>
        /// The idle clips: played at start when PlayAutomatically, and after a clip that stops.
        /// </summary>
        [SerializeField]
        private AnimationClip[] m_DefaultAnimations = new AnimationClip[0];

        [SerializeField]
        private bool m_PlayAutomatically = true;

        [SerializeField]
        private float m_Speed = 1f;

        private Animation m_Animation;
        private readonly Queue<sQueuedAnimation> m_Queue = new Queue<sQueuedAnimation>();
        private string[] m_IdleAnimations;

        private string m_CurrentAnimation;
        private Action<string> m_ClipEndedCallback;
        private int m_LastLoop;
        private bool m_HasReachedEnd;
        private int m_PlayCount;

        #endregion

        #region Properties

        public float Speed
        {
            get { return m_Speed; }
            set
            {
                m_Speed = value;
                AnimationState state = CurrentState;
                if (state != null)
                {
                    state.speed = m_Speed;
                }
            }
        }

        public string CurrentAnimation
        {
            get { return m_CurrentAnimation; }
        }

        public WrapMode CurrentWrapMode
        {
            set
            {
                AnimationState state = CurrentState;
                if (state != null)
                {
                    state.wrapMode = value;
                }
            }
        }

        public AnimationClip[] DefaultAnimations
        {
            set
            {
                m_DefaultAnimations = value ?? new AnimationClip[0];
                AddDefaultAnimations();
            }
        }

        public bool PlayAutomatically
        {
            set { m_PlayAutomatically = value; }
        }

        private Animation AnimationComponent
        {
            get
            {
                if (m_Animation == null)
                {
                    m_Animation = GetComponent<Animation>();
                }
                return m_Animation;
            }
        }

        private AnimationState CurrentState
        {
            get { return m_CurrentAnimation != null ? AnimationComponent[m_CurrentAnimation] : null; }
        }

        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            AddDefaultAnimations();
        }

        private void Start()
        {
            if (m_PlayAutomatically && m_CurrentAnimation == null)
            {
                PlayIdle();
            }
        }

        /// <summary>
        /// Watches the clip's end after the animation states have stepped.
        /// </summary>
        private void LateUpdate()
        {
            AnimationState state = CurrentState;
            if (state == null)
            {
                return;
            }

            if (state.wrapMode == WrapMode.Loop || state.wrapMode == WrapMode.PingPong)
            {
                if (state.length > 0f)
                {
                    int loop = Mathf.FloorToInt(state.time / state.length);
                    if (loop > m_LastLoop)
                    {
                        m_LastLoop = loop;
                        ClipEnded(m_CurrentAnimation, false);
                    }
                }
            }
            else if (state.wrapMode == WrapMode.ClampForever)
            {
                if (!m_HasReachedEnd && state.time >= state.length)
                {
                    m_HasReachedEnd = true;
                    ClipEnded(m_CurrentAnimation, false);
                }
            }
            else if (!state.enabled)
            {
                ClipEnded(m_CurrentAnimation, true);
            }
        }

        #endregion

        #region Playback

        public void Play(string clip)
        {
            Play(clip, null);
        }

        public void Play(string clip, Hashtable args)
        {
            if (args == null)
            {
                args = new Hashtable();
            }

            if (GetBool(args, eAnimationParameters.CLEAR_QUEUE))
            {
                m_Queue.Clear();
            }

            if (GetBool(args, eAnimationParameters.QUEUE) && IsBusy())
            {
                m_Queue.Enqueue(new sQueuedAnimation { m_Clip = clip, m_Args = new Hashtable(args) });
                return;
            }

            StartClip(clip, args);
        }

        /// <summary>
        /// Stops the clip that plays, without an end notification; the queue stays.
        /// </summary>
        public void Stop()
        {
            AnimationComponent.Stop();
            m_CurrentAnimation = null;
            m_ClipEndedCallback = null;
        }

        /// <summary>
        /// Stops the clip that plays; CLEAR_QUEUE also empties the queue.
        /// </summary>
        public void Stop(Hashtable args)
        {
            if (args != null && GetBool(args, eAnimationParameters.CLEAR_QUEUE))
            {
                m_Queue.Clear();
            }
            Stop();
        }

        /// <summary>
        /// Lets the current clip play on at the animator's speed.
        /// </summary>
        public void ResumeAnimation()
        {
            AnimationComponent.enabled = true;
            AnimationState state = CurrentState;
            if (state != null)
            {
                state.speed = m_Speed;
            }
        }

        /// <summary>
        /// Names the clips to fall back on when a clip stops and nothing is queued.
        /// </summary>
        public void SetIdleAnimations(string[] idleAnimations)
        {
            m_IdleAnimations = idleAnimations ?? new string[0];
        }

        #endregion

        #region Queries

        public bool IsPlaying()
        {
            return AnimationComponent.isPlaying;
        }

        public bool IsPlaying(string clip)
        {
            return AnimationComponent.IsPlaying(clip);
        }

        public bool HasAnimation(string clip)
        {
            return AnimationComponent[clip] != null;
        }

        public AnimationClip GetAnimationClip(string clip)
        {
            return AnimationComponent.GetClip(clip);
        }

        public float GetAnimationClipLength(string clip)
        {
            AnimationClip animationClip = GetAnimationClip(clip);
            return animationClip != null ? animationClip.length : 0f;
        }

        public IEnumerable<AnimationClip> GetAnimationClips()
        {
            List<AnimationClip> clips = new List<AnimationClip>();
            foreach (AnimationState state in AnimationComponent)
            {
                clips.Add(state.clip);
            }
            return clips;
        }

        #endregion

        #region Private Methods

        private void StartClip(string clip, Hashtable args)
        {
            AnimationState state = AnimationComponent[clip];
            if (state == null)
            {
                Debug.LogWarning(string.Format("{0} has no animation {1}.", name, clip));
                return;
            }

            if (args.ContainsKey(eAnimationParameters.WRAP_MODE))
            {
                state.wrapMode = (WrapMode)args[eAnimationParameters.WRAP_MODE];
            }

            if (args.ContainsKey(eAnimationParameters.SPEED))
            {
                m_Speed = Convert.ToSingle(args[eAnimationParameters.SPEED]);
            }
            state.speed = m_Speed;

            m_PlayCount++;
            m_CurrentAnimation = clip;
            m_ClipEndedCallback = args[eAnimationParameters.CLIP_ENDED_CALLBACK] as Action<string>;
            m_HasReachedEnd = false;

            if (GetBool(args, eAnimationParameters.CROSSFADE))
            {
                float duration = args.ContainsKey(eAnimationParameters.CROSSFADE_DURATION)
                    ? Convert.ToSingle(args[eAnimationParameters.CROSSFADE_DURATION])
                    : DEFAULT_CROSSFADE_DURATION;
                AnimationComponent.CrossFade(clip, duration);
            }
            else
            {
                AnimationComponent.Play(clip);
            }

            m_LastLoop = state.length > 0f ? Mathf.FloorToInt(state.time / state.length) : 0;
        }

        /// <summary>
        /// Tells the end, then, unless an observer or the callback played something, plays the next queued
        /// clip, or the idle one after a clip that stopped.
        /// </summary>
        private void ClipEnded(string clip, bool hasStopped)
        {
            Action<string> callback = m_ClipEndedCallback;
            int playCount = m_PlayCount;

            if (hasStopped)
            {
                m_CurrentAnimation = null;
                m_ClipEndedCallback = null;
            }

            NotifyObservers(new sNotification(ON_ANIMATION_ENDED, this, clip));

            if (callback != null)
            {
                callback(clip);
            }

            if (playCount != m_PlayCount)
            {
                return;
            }

            if (m_Queue.Count > 0)
            {
                sQueuedAnimation next = m_Queue.Dequeue();
                StartClip(next.m_Clip, next.m_Args);
            }
            else if (hasStopped)
            {
                PlayIdle();
            }
        }

        /// <summary>
        /// Whether a clip plays that a queued one should wait for.
        /// </summary>
        private bool IsBusy()
        {
            AnimationState state = CurrentState;
            return state != null && state.enabled && !m_HasReachedEnd;
        }

        private void PlayIdle()
        {
            if (m_IdleAnimations.Length > 0)
            {
                Hashtable args = new Hashtable();
                args.Add(eAnimationParameters.WRAP_MODE, WrapMode.Loop);
                StartClip(m_IdleAnimations[UnityEngine.Random.Range(0, m_IdleAnimations.Length)], args);
            }
        }

        /// <summary>
        /// Adds the default clips to the Animation component and makes them the idle animations.
        /// </summary>
        private void AddDefaultAnimations()
        {
            List<string> idleAnimations = new List<string>();
            for (int i = 0; i < m_DefaultAnimations.Length; i++)
            {
                AnimationClip clip = m_DefaultAnimations[i];
                if (clip == null)
                {
                    continue;
                }

                if (AnimationComponent.GetClip(clip.name) == null)
                {
                    AnimationComponent.AddClip(clip, clip.name);
                }
                idleAnimations.Add(clip.name);
            }
            m_IdleAnimations = idleAnimations.ToArray();
        }

        private static bool GetBool(Hashtable args, eAnimationParameters key)
        {
            return args.ContainsKey(key) && (bool)args[key];
        }

        #endregion
    }
}
