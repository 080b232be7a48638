/*
 * A trigger collider that, when the player car enters it, asks the TimeScaler to move the time
 * scale to m_SpeedMultiplier over m_SpeedLerpTime. InternalInit re-enables the collider and lets
 * the entity's Data override both inspector values.
 */
using UnityEngine;

using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.Common
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class SpeedChangeTrigger : GameEntityCollidable
	{
		[Header("Speed Change Values")]
		[SerializeField] private float m_SpeedMultiplier = 1f;
		[SerializeField] private float m_SpeedLerpTime = 1f;

		private const string SPEED_MULTIPLIER_DATA_KEY = "SPEED_MULTIPLIER_DATA_KEY";
		private const string SPEED_LERP_TIME_DATA_KEY = "SPEED_LERP_TIME_DATA_KEY";

		public override CollisionMediator.eColliderType ColliderType()
		{
			return (CollisionMediator.eColliderType.TRIGGER);
		}

		public override void DoTriggerEnter(ICollisionHandler other)
		{
			// Only PLAYER_CAR colliders react; anything else that enters is ignored.
			if(other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR)
			{
				SingletonComponent<TimeScaler>.Instance.SetTargetTimeScale(m_SpeedMultiplier, m_SpeedLerpTime);
			}
		}

		protected override void InternalInit()
		{
			base.InternalInit();

			m_Collider.enabled = true;

			// A key with no value leaves the serialized default in place. A value that is present
			// is cast directly with (float).
			if (Data[SPEED_MULTIPLIER_DATA_KEY] != null)
			{
				m_SpeedMultiplier = (float)Data[SPEED_MULTIPLIER_DATA_KEY];
			}

			if (Data[SPEED_LERP_TIME_DATA_KEY] != null)
			{
				m_SpeedLerpTime = (float)Data[SPEED_LERP_TIME_DATA_KEY];
			}
		}
	}
}
