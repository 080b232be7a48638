/*
 * A base state that car states extend: each one drives a set of BudgeAnimators, plays its clip and
 * sound effect, and keeps clip speed tied to how fast the car moves. SetAnimator must hand in the
 * animators before OnBegin, UpdateState or OnDestroy runs, because all three read m_Animators. The
 * state registers as an observer on each animator. "ON_ANIMATION_ENDED" notifications go to the
 * AnimationEnded hook, but only while this state is the context's current state. Subclasses
 * override the virtual properties to choose the clip, wrap mode, speed scaling and leg visibility.
 */
using System.Collections;
using UnityEngine;

using TelraTia.BBDrift.Common;
using TelraTia.BudgeAnimations;

namespace TelraTia.BBDrift.GameScene
{
    public class BaseCarState : State
    {
        public new const string CAR_STATE_TAG          = "CAR_STATE"    ;

        private const float DEFAULT_ANIMATION_SPEED = 5.0f;       // untransformed movement speed.

        /// <summary>
        /// Converts viewport velocity into car-speed units before AnimationSpeedRatio divides by
        /// CorrespondingCarSpeedForAnimation.
        /// </summary>
        private const float VIEWPORT_TO_VELOCITY_RATIO = 50f;

        /// <summary>
        /// Holds an eCarStates member name as text. Awake copies it into StateId, and StateValue
        /// parses it back.
        /// </summary>
        [TypeSafeEnum(typeof(CarContext.eCarStates))]
        [SerializeField]
        private string m_CarStateID;

        [SerializeField]
        private AudioClip m_StateSFX;

        [SerializeField]
        private AudioClip m_OnDamageSFX;

        protected BudgeAnimator[] m_Animators;
        /// <summary>
        /// Parses the enum again on every read. Enum.Parse throws if m_CarStateID does not name a
        /// member.
        /// </summary>
        public CarContext.eCarStates StateValue  { get { return (CarContext.eCarStates)System.Enum.Parse(typeof(CarContext.eCarStates), m_CarStateID); } }

        /// <summary>
        /// A null name makes PlayStateAnimation skip every animator, so the base state plays no
        /// clip.
        /// </summary>
        protected virtual string AnimationName                              { get { return null; } }
        protected virtual WrapMode StateWrapMode                            { get { return WrapMode.Loop; } }
        protected virtual bool AnimationScalesWithSpeed                     { get { return false; } }
        protected virtual float CorrespondingCarSpeedForAnimation           { get { return DEFAULT_ANIMATION_SPEED; } }
        protected virtual bool ShowLegs                                     { get { return false; } }

        /// <summary>
        /// Gives the playback speed relative to CorrespondingCarSpeedForAnimation. If the viewport
        /// velocity's y is 0 or below, it uses the viewport speed: a magnitude of 0.1 becomes 0.1 ×
        /// 50 = 5, and 5 / 5 = 1. Otherwise it uses the player car's movement velocity, so 10 / 5 =
        /// 2. With no player car it falls back to 1.
        /// </summary>
        protected float AnimationSpeedRatio
        {
            get
            {
                if(((CarContext)CurrentContext).ViewportVelocity.y <= 0)
                {
                    return Mathf.Abs(((CarContext)CurrentContext).ViewportVelocity.magnitude * VIEWPORT_TO_VELOCITY_RATIO) / CorrespondingCarSpeedForAnimation;
                }

                if (m_PlayerCar != null)
                {
                    return m_PlayerCar.MovementController.Velocity.magnitude / CorrespondingCarSpeedForAnimation;
                }

                return 1f;
            }
        }

        /// <summary>
        /// Reads the context's audio flag. This gates both the state sound and the damage sound.
        /// </summary>
        protected bool ShouldPlayAudio
        {
            get
            {
                if (((CarContext)CurrentContext).m_EnableAudioInContext)
                {
                    return true;
                }

                return false;
            }
        }

        protected PlayerCar m_PlayerCar;

        protected virtual void Awake()
        {
            StateId = m_CarStateID;

            // m_PlayerCar stays null when no InGameServiceLocator instance exists.
            // AnimationSpeedRatio then returns 1 whenever the viewport y velocity is positive.
            if (!InGameServiceLocator.IsInstanceNull)
            {
                m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
            }
        }

        public override void UpdateState()
        {
            base.UpdateState();

            // Speed is written every update, so scaled clips follow the car continuously. Unscaled
            // clips are pinned back to 1 each update.
            if (AnimationScalesWithSpeed)
            {
                for(int i = 0; i != m_Animators.Length; i++ )
                {
                m_Animators[i].Speed = AnimationSpeedRatio;
                }
            }
            else
            {
                for (int i = 0; i != m_Animators.Length; i++)
                {
                    m_Animators[i].Speed = 1;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The null check skips animators that have already been destroyed or were never
            // assigned.
            for(int i = 0; i != m_Animators.Length; i++)
            {
                if(m_Animators[i] != null)
                {
                    m_Animators[i].UnregisterObserver(this);
                }
            }
        }

        /// <summary>
        /// Called manually by BaseCar
        /// </summary>
        public void SetAnimator(BudgeAnimator[] animators)
        {
            // Clearing DefaultAnimations and PlayAutomatically means clips start only through
            // PlayStateAnimation. Registering as observer is what lets OnNotify receive
            // animation-ended events.
            m_Animators = animators;
            for(int i = 0; i != m_Animators.Length; i++)
            {
                m_Animators[i].RegisterObserver(this);
                m_Animators[i].DefaultAnimations = null;
                m_Animators[i].PlayAutomatically = false;
            }
        }

        public override void OnBegin()
        {
            base.OnBegin();

            // The LEGS index assumes the array is ordered by eCarRendererPart. Hidden legs get
            // their up vector reset to world up, so they reappear upright when a later state shows
            // them.
            m_Animators[(int)eCarRendererPart.LEGS].gameObject.SetActive(ShowLegs);
            if (!ShowLegs)
            {
                m_Animators[(int)eCarRendererPart.LEGS].transform.up = Vector2.up;
            }

            if(m_StateSFX != null && ShouldPlayAudio)
            {
                AudioManager.Instance.PlaySFX(m_StateSFX);
            }

            // -1 means no crossfade, because only positive durations add the crossfade parameters.
            PlayStateAnimation(-1);
        }

        public override void OnNotify(ISubject subject, object args)
        {
            base.OnNotify(subject, args);

            // Animators notify every registered observer, so states that are not current ignore
            // the event. args is expected to be an sNotification whose args[1] holds the ended
            // clip's name.
            if(CurrentContext != null && CurrentContext.CurrentState == this)
            {
                if(subject is BudgeAnimator)
                {
                    sNotification notification = (sNotification)args;

                    if (notification.Key == "ON_ANIMATION_ENDED")
                    {
                        string name = (string)notification.args[1];
                        
                        AnimationEnded(name);
                    }
                }
            }
        }

        public void OnDamageTaken()
        {
            if(m_OnDamageSFX != null && ShouldPlayAudio)
            {
                AudioManager.Instance.PlaySFX(m_OnDamageSFX);
            }
        }

        /// <summary>
        /// An empty hook that subclasses override to react when a clip finishes, for example to
        /// switch state.
        /// </summary>
        protected virtual void AnimationEnded(string animationName)
        {

        }

        /// <summary>
        /// Animators already playing AnimationName are left alone, so re-entering a state does not
        /// restart its clip. The others are resumed, stopped and started with the wrap mode, an
        /// optional crossfade and the current AnimationSpeedRatio as the starting speed.
        /// </summary>
        protected void PlayStateAnimation(float crossfadeDuration = -1)
        {
            for (int i = 0; i != m_Animators.Length; i++)
            {
                if (AnimationName != null && m_Animators[i].CurrentAnimation != AnimationName)
                {
                    m_Animators[i].ResumeAnimation();

                    Hashtable animatorArgs = new Hashtable();
                    animatorArgs.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, StateWrapMode);

                    if (crossfadeDuration > 0)
                    {
                        animatorArgs.Add(BudgeAnimator.eAnimationParameters.CROSSFADE, true);
                        animatorArgs.Add(BudgeAnimator.eAnimationParameters.CROSSFADE_DURATION, crossfadeDuration);
                    }

                    animatorArgs.Add(BudgeAnimator.eAnimationParameters.SPEED, AnimationSpeedRatio);

                    m_Animators[i].Stop();
                    m_Animators[i].Play(AnimationName, animatorArgs);
                }
            }
        }
    }
}
