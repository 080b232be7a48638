/*
 * A trigger zone that switches the color-dodge effect on or off, depending on m_ColorDodgeOn, when
 * the player car enters it.
 */
using UnityEngine;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.Common
{
	public class GameEntityColorDodgeTrigger : GameEntityCollidable
	{
		[SerializeField]
		private bool m_ColorDodgeOn;

		public override CollisionMediator.eColliderType ColliderType()
		{
			return CollisionMediator.eColliderType.TRIGGER;
		}

		/// <summary>
		/// Replaces the base trigger reaction entirely, so this object is never destroyed and never
		/// scores.
		/// </summary>
		public override void DoTriggerEnter(ICollisionHandler other)
		{
			if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR)
			{
				if (m_ColorDodgeOn)
				{
					InGameServiceLocator.Instance.GetService<ColorDodgeTransitioner>().TransitionOn(false);
				}
				else
				{
					InGameServiceLocator.Instance.GetService<ColorDodgeTransitioner>().TransitionOff(false);
				}
			}
		}
	}
}
