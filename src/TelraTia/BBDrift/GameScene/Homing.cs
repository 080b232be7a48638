/*
 * A boost whose duration is read from the homing table in the boost config, indexed by this pickup
 * type's current level.
 */
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
    public class Homing : Boost
    {
        public override float Duration => Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.HomingDuration[Singleton<BoostDataManager>.Instance.PickupLevel( m_PickupType )];

        public override eType BoostType => eType.HOMING;
    }
}
