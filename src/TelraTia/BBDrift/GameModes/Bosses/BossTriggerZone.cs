/*
 * Hooks the parent collidable's trigger-enter event in Awake. Every entry dispatches a
 * BossTriggeredEvent with the active boss's name, or "Unknown" when none is active, and calls the
 * OnBossTriggered subscribers once before dropping them.
 */
using System;
using UnityEngine;

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public class BossTriggerZone : MonoBehaviour
	{
		[SerializeField] protected GameEntityCollidable m_ParentCollidableEntity;

		public event Action<string> OnBossTriggered
		{
			add{m_OnBossTriggered += value;}
			remove{m_OnBossTriggered -= value;}
		}

		private Action<string> m_OnBossTriggered;
		
		private void Awake()
		{
			if(m_ParentCollidableEntity == null)
			{
				// Falls back to the nearest GameEntityCollidable on this object or its parents.
				m_ParentCollidableEntity = GetComponentInParent<GameEntityCollidable>();
			}

			m_ParentCollidableEntity.OnTriggerEnter += TriggerBoss;
		}

		private void TriggerBoss(GameEntityCollidable collidable, Collider2D collider)
		{
            string bossName = "Unknown";

			var activeBoss = Singleton<BossDataManager>.Instance.GetActiveBoss(false, true);

			if(activeBoss != null)
			{
				bossName = activeBoss.BossName;
			}

			GameEventDispatcher.DispatchEvent<BossTriggeredEvent>(new BossTriggeredEvent(bossName));

			// Subscribers are cleared after the first call, so later entries still dispatch the
			// global event but reach no local listener until one subscribes again.
			if(m_OnBossTriggered != null)
			{
				m_OnBossTriggered(bossName);
				m_OnBossTriggered = null;
			}
		}
	}
}
