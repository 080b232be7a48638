/*
 * A laser boost whose looping sound switches to a powered variant while a damage or tri-shot boost
 * is active. At start it checks the active boost flags. When one of those boosts starts or ends
 * while the laser runs, the current loop is replaced with the powered or the normal loop and end
 * sounds.
 */
using TelraTia.BBDrift.Common;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class Laser : Boost
    {
        [SerializeField]
        private AudioClip m_PowerLaserStartSFX;

        [SerializeField]
        private AudioClip m_PowerLaserLoopSFX;

        [SerializeField]
        private AudioClip m_PowerLaserEndSFX;

        public override float Duration => Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.LaserDuration[Singleton<BoostDataManager>.Instance.PickupLevel( m_PickupType )];

        public override eType BoostType => eType.LASER;

        public override void OnOtherBoostStarted( eType boostType )
        {
            base.OnOtherBoostStarted( boostType );

            if( boostType == eType.DAMAGE || boostType == eType.TRI_SHOT )
            {
                // The old loop under the same key is removed first. No start sound is passed, so
                // the switch goes straight into the new loop.
                AudioManager.Instance.RemoveLoopingSFX( GetLoopingEffectKey );
                AudioManager.Instance.PlayLoopingSFX( GetLoopingEffectKey, null, m_PowerLaserLoopSFX, m_PowerLaserEndSFX );
            }
        }

        public override void OnOtherBoostEnded( eType boostType )
        {
            base.OnOtherBoostEnded( boostType );

            if( boostType == eType.DAMAGE || boostType == eType.TRI_SHOT )
            {
                AudioManager.Instance.RemoveLoopingSFX( GetLoopingEffectKey );
                AudioManager.Instance.PlayLoopingSFX( GetLoopingEffectKey, null, m_LoopSFX, m_EndSFX );
            }
        }

        protected override void StartSFX( eType activeBoosts )
        {
            // activeBoosts is a set of bit flags, so each boost type is tested with a mask.
            if( (activeBoosts & eType.DAMAGE) != 0 || (activeBoosts & eType.TRI_SHOT) != 0 )
            {
                AudioManager.Instance.PlayLoopingSFX( GetLoopingEffectKey, m_PowerLaserStartSFX, m_PowerLaserLoopSFX, m_PowerLaserEndSFX );
            }
            else
            {
                base.StartSFX( activeBoosts );
            }
        }
    }
}
