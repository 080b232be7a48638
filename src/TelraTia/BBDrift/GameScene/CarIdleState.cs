/*
 * Idle car state that loops the character's idle animation and a looping engine sound keyed by
 * character plus _Engine, raising that sound's pitch over time along a curve. A timer wired in
 * Awake fades the engine out when it finishes. OnBegin starts the sound but stops that timer,
 * while a hit that leaves health restarts both the sound and the timer. OnEnd and OnDestroy remove
 * the looping sound, and OnEnd also drops the hit subscription.
 */
using TelraTia.BudgeAnimations;
using TelraTia.BBDrift.Character;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class CarIdleState : BaseCarState
    {
        private const string ANIMATION_NAME = "_Idle";
        private const string ENGINE_SFX_SUFFIX = "_Engine";
        /// <summary>
        /// Seconds over which the curve input runs from 0 to 1.
        /// </summary>
        private const float GEAR_SHIFTING_SECONDS = 60.0f;
        /// <summary>
        /// Largest pitch added on top of the base pitch of 1.0.
        /// </summary>
        private const float MAX_GEAR_PITCH_INCREMENT = 1.5f;
        private const float ENGINE_FADE_OUT_TIME = 20.0f;

        protected override string AnimationName
        {
            get
            {
                return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + ANIMATION_NAME;
            }
        }

        protected override WrapMode StateWrapMode
        {
            get
            {
                return WrapMode.Loop;
            }
        }

        private string EngineSoundKey
        {
            // Needs m_CharacterData, which OnBegin fills before the first use.
            get
            {
                return m_CharacterData.Character + ENGINE_SFX_SUFFIX;
            }
        }

        [SerializeField]
        private AnimationCurve m_GearShiftingCurve;

        private CharacterData m_CharacterData;
        private BBDriftTimer m_EngineSFXTimer = new BBDriftTimer(ENGINE_FADE_OUT_TIME, true);

        private float m_CurrentGearShiftingTime;
        private AudioSource m_GearSource;

        protected override void Awake()
        {
            base.Awake();

            m_EngineSFXTimer.m_OnDone = FadeOutEngineSFX;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // m_CharacterData is set only once OnBegin has run, so only then can the key be built.
            if (!AudioManager.IsInstanceNull && m_CharacterData != null)
            {
                AudioManager.Instance.RemoveLoopingSFX(EngineSoundKey);
            }
        }

        public override void UpdateState()
        {
            base.UpdateState();

            m_CurrentGearShiftingTime += Time.deltaTime;

            // Pitch = 1 + 1.5 * curve(t / 60); at t = 30 s with a curve value of 0.5, the pitch is
            // 1.75.
            float t_GearPitch = 1.0f + (MAX_GEAR_PITCH_INCREMENT * m_GearShiftingCurve.Evaluate(m_CurrentGearShiftingTime / GEAR_SHIFTING_SECONDS));

            if (m_GearSource != null)
            {
                m_GearSource.pitch = t_GearPitch;
            }

            m_EngineSFXTimer.Update();
        }

        public override void OnBegin()
        {
            base.OnBegin();

            if (m_PlayerCar != null)
            {
                m_PlayerCar.Health.OnHit += OnPlayerHit;
            }

            // Character data is cached before StartEngineSFX because the sound key is built from
            // it.
            CarContext t_Context = (CarContext)CurrentContext;
            m_CharacterData = t_Context.CurrentCharacterData;

            StartEngineSFX();

            if (ShouldPlayAudio)
            {
                m_GearSource = AudioManager.Instance.GetLoopingSFXSource(EngineSoundKey);
                if (m_GearSource != null)
                {
                    m_GearSource.timeSamples = 1;
                }

                // Stops the fade timer that StartEngineSFX just started, so the engine keeps
                // playing on entry until a hit restarts the timer.
                m_EngineSFXTimer.Stop();
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();

            AudioManager.Instance.RemoveLoopingSFX(EngineSoundKey);

            if (m_PlayerCar != null)
            {
                m_PlayerCar.Health.OnHit -= OnPlayerHit;
            }
        }

        private void OnPlayerHit(float damageAmount)
        {
            // Only positive damage counts. With health above zero, the engine sound and fade timer
            // restart; otherwise only the pitch curve is reset to its start.
            if (damageAmount > 0)
            {
                if (m_PlayerCar != null && m_PlayerCar.Health.CurrentHealth > 0)
                {
                    StartEngineSFX();
                }
                else
                {
                    m_CurrentGearShiftingTime = 0;
                }
            }
        }

        private void StartEngineSFX()
        {
            if (ShouldPlayAudio)
            {
                // Resets the curve time so the pitch climbs again from its low end.
                m_CurrentGearShiftingTime = 0;
                AudioManager.Instance.PlayLoopingSFX(EngineSoundKey, m_CharacterData.m_EngineSFX);
                m_EngineSFXTimer.Start();
            }
        }

        private void FadeOutEngineSFX()
        {
            AudioManager.Instance.StopLoopingSFX(EngineSoundKey, true);
        }
    }
}
