/*
 * Action button with first-run hint extras: a switchable pulsing glow, plus a hint anchor and
 * radius that callers can read.
 */
using UnityEngine;
using TelraTia.BBDrift.Utilities.Animations;
using UnityEngine.Serialization;

namespace TelraTia.BBDrift
{
    public class FTUXUIButton : ActionUIButton
    {
        [SerializeField]
        PulseAlpha m_Glow;

        [SerializeField]
        [FormerlySerializedAs("m_HandHintAnchor")]
        Transform m_HintTarget;

        [SerializeField]
        float m_HintRadius = 200;

        public Transform HintAnchor { get { return m_HintTarget; } }
        public float HintRadius { get { return m_HintRadius; } }

        public void EnableFtuxAsset(bool enabled)
        {
            m_Glow.gameObject.SetActive(enabled);
            // The glow's object and its pulse flag are set together, so they never disagree.
            m_Glow.IsEnabled = enabled;
        }
    }
}
