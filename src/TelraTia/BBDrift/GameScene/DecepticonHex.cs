/*
 * Runs an appear animation for a hex obstacle when it becomes visible: the top hex shrinks away
 * and then a spike springs up, with every duration scaled by 20 / the player's vertical speed.
 * Example: at speed 40 the factor is 0.5, so the shrink takes 0.225 s after a 0.075 s delay, and
 * the spike grows over 0.5 s from 0.3 s. With the default ratio of 0.5, the sound plays at (0.3 +
 * 0.5) * 0.5 = 0.4 s.
 */
using TelraTia.BBDrift.Common;
using DG.Tweening;
using UnityEngine;
using TelraTia.BBDrift.GameScene.Health;

namespace TelraTia.BBDrift.GameScene
{
    public class DecepticonHex : GameEntityCollidable
    {
        #region CONSTANTS

        /// <summary>
        /// Reference car speed at which the animation runs at its base timings.
        /// </summary>
        private const float ANIMATED_FOR_CAR_SPEED = 20.0f;
        private const float ANIMATION_TIME = (45.0f / 100.0f);
        private const float ANIMATION_DELAY = (15.0f / 100.0f);
        private const float SPIKE_ANIMATION_DURATION = 1.0f;
        private const float SPIKE_AUDIO_INTERVAL = 0.1f;
        private const string AUDIO_KEY = "HexSpike";
        private const int MAX_QUEUED_AUDIO_CLIPS = 1;

        #endregion
        
        #region VARIABLES

        [Header("Decepticon Hex")]
        [SerializeField] private VisibilityUpdater m_VisibilityUpdater;

        [SerializeField] private Transform m_TopHexTransform;
        [SerializeField] private Transform m_SpikeTransform;
		[SerializeField] private AudioClip[] m_AppearSFX;
        /// <summary>
        /// Fraction of the total spike animation time to wait before the sound. A value of 0 plays
        /// it at once.
        /// </summary>
        [SerializeField, Range(0, 1)] private float m_SFXAnimationTimingRatio = .5f;
        private BBDriftTimer m_SFXDelayTimer = new BBDriftTimer(0, false);

        #endregion

        #region CORE FUNCTIONS

        protected void Update()
        {
            if(m_SFXDelayTimer != null)
				m_SFXDelayTimer.Update();
        }

        protected override void InternalInit()
        {
			base.InternalInit();

            // The -= before += keeps a single subscription when a pooled instance is initialised
            // again.
            m_VisibilityUpdater.BecameVisible -= BecameVisible;
            m_VisibilityUpdater.BecameVisible += BecameVisible;

            // Restores the top hex and the flat spike, a Y scale of 0, so a reused instance
            // animates from the start.
            m_TopHexTransform.localScale = Vector3.one;
            m_TopHexTransform.localPosition = new Vector3(0, 0, m_TopHexTransform.localPosition.z);
            m_TopHexTransform.rotation = Quaternion.identity;

            m_SpikeTransform.localScale = new Vector3(1, 0, 1);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
 
            // Clearing the callback keeps a pending sound from playing after removal.
            m_SFXDelayTimer.Stop();
            m_SFXDelayTimer.m_OnDone = null;  
        }

        #endregion

        #region ANIMATION CALLBACKS
        private void BecameVisible()
        {
            PlayerCar playerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
            
            float repulsionTimeMod = (ANIMATED_FOR_CAR_SPEED / playerCar.VerticalSpeed) * ANIMATION_TIME;
            float delayTimeMod = (ANIMATED_FOR_CAR_SPEED / playerCar.VerticalSpeed) * ANIMATION_DELAY;
            
            float spikeDelay = delayTimeMod + repulsionTimeMod;
            float spikeAnimTimeMod = (ANIMATED_FOR_CAR_SPEED / playerCar.VerticalSpeed) * SPIKE_ANIMATION_DURATION;
            
            m_TopHexTransform.DOScale(Vector3.zero, repulsionTimeMod).SetDelay(delayTimeMod).SetEase(Ease.InCirc);
            m_SpikeTransform.DOScaleY(1.0f, spikeAnimTimeMod).SetDelay(spikeDelay).SetEase(Ease.OutElastic);

            if(m_SFXAnimationTimingRatio > 0)
            {
                // Its callback is assigned after Start and before the next Update tick, so PlaySFX
                // still runs when the delay ends.
                m_SFXDelayTimer.Start((spikeDelay + spikeAnimTimeMod) * m_SFXAnimationTimingRatio);
                m_SFXDelayTimer.m_OnDone = PlaySFX;
            }
            else
            {
                PlaySFX();
            }
        }

        private void PlaySFX() 
        {
            if(m_AppearSFX != null && m_AppearSFX.Length > 0)
            {
                // Plays the clips in order 0.1 s apart, at this object's x position, with a queue
                // limit of one.
                AudioManager.Instance.PlaySequentialAudio(m_AppearSFX, SPIKE_AUDIO_INTERVAL, AUDIO_KEY, transform.position.x, MAX_QUEUED_AUDIO_CLIPS); 
            }
        }
        #endregion
    }
}
