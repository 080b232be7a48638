/*
 * A boost of type DAMAGE whose duration comes from the active config's DamageDuration list,
 * indexed by the upgrade level of its pickup type.
 */
using TelraTia.BBDrift.Common;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
	public class Damage : Boost
	{
		public override float Duration
		{
			get
			{
				return ConfigLoader.Instance.BoostConfig.ActiveConfig.DamageDuration[BoostDataManager.Instance.PickupLevel(m_PickupType)];
			}
		}

		public override eType BoostType
		{
			get
			{
				return eType.DAMAGE;
			}
		}
	}
}
