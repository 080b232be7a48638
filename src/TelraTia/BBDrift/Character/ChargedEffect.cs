/*
 * Switches three groups of visual effects on and off: an electricity pulse, a multiply pulse and a
 * set of hover animations. All three start off in Awake. SetPostEvolveEffectsEnabled changes only
 * the electricity and the pulse and leaves the hovers as they are.
 */
using UnityEngine;
namespace TelraTia.BBDrift.Character
{
    public class ChargedEffect : MonoBehaviour
    {
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private BBDrift.VFX.ElectricityPulse m_Electricity;
        /// <summary>
        /// Pulse ratio given to the electricity while it is enabled; it is replaced by 0 when
        /// disabled.
        /// </summary>
        [SerializeField]
        private float m_PulseRatio;
        [Space]
        [SerializeField]
        private BBDrift.Utilities.Animations.PulseMultiply m_MultiplyPulse;
        [Space]
        [SerializeField]
        private BBDrift.Utilities.Animations.Hover[] m_Hovers;
        //================================================================================
        // Initialization
        //--------------------------------------------------------------------------------
        void Awake()
        {
            // Every sub-effect starts off until a caller enables it.
            SetAllSubEffectsEnabled(false);
        }
        //================================================================================
        // Efects enabled
        //--------------------------------------------------------------------------------
        public void SetAllSubEffectsEnabled(bool enable)
        {
            EnableElectricity(enable);
            EnablePulse(enable);
            EnableHover(enable);
        }

        /// <summary>
        /// Leaves the hovers in whatever state they already have.
        /// </summary>
        public void SetPostEvolveEffectsEnabled(bool enable)
        {
            EnableElectricity(enable);
            EnablePulse(enable);
        }

        public void EnableElectricity(bool enable)
        {
            m_Electricity.PulseEnabled = enable;
            // Disabling also zeroes the ratio, and enabling restores the serialized value.
            m_Electricity.PulseRatio = enable ? m_PulseRatio : 0f;
        }

        public void EnablePulse(bool enable)
        {
            m_MultiplyPulse.IsEnabled = enable;
        }

        public void EnableHover(bool enabled)
        {
            // A missing hover array is tolerated, but the electricity and pulse references must be
            // assigned or their setters throw.
            if (m_Hovers != null)
            {
                for(int i = 0; i < m_Hovers.Length; ++i)
                {
                    m_Hovers[i].IsHovering = enabled;
                }
            }
        }
    }
}
