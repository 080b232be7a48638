/*
 * On collection, heals the player car by the level's repair value times its max health; a value of
 * 0.25 with max health 200 heals 50.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
    public class Repair : Pickup
    {
        protected override void OnPickedUp()
        {
            base.OnPickedUp();

            PlayerCar.Health.Heal( Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.RepairValue[Singleton<BoostDataManager>.Instance.PickupLevel( m_PickupType )]
                * InGameServiceLocator.Instance.GetService<PlayerCar>().Health.MaxHealth);
        }
    }
}
