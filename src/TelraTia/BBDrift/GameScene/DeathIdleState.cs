/*
 * Holds the car after death with no animation; whether the legs show comes from the serialized
 * m_ShowLegs flag.
 */
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class DeathIdleState : TransitionState
    {
        [SerializeField]
        private bool m_ShowLegs;

        protected override string AnimationName
        {
            get
            {
                return null;
            }
        }

        protected override bool ShowLegs
        {
            get
            {
                return m_ShowLegs;
            }
        }
    }
}
