/*
 * A boss state for a helicopter. It keeps the first registered boss that is a HeliEntity, wires
 * its death to OnBossDefeated and adds it to the context's enemy list. The intro sequence pins the
 * player car to depth -26, restricts its movement zone and starts rain. A revive resets that
 * depth, clears enemy projectiles and notifies the helicopter. OnEnd returns the helicopter to the
 * RoadObjectPool, and OnBegin nulls the reference so each run starts empty.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeHelicopterState : GameModeBossState
    {
        protected HeliEntity m_HeliEntity;

        public GameModeHelicopterState() : base()
        {

        }

        public override void OnBegin()
        {
            base.OnBegin();
            m_HeliEntity = null;
        }

        public override void OnEnd()
        {
            base.OnEnd();

            if (m_HeliEntity != null)
            {
                // OnRemoved runs before the entity goes back to the pool under its ID.
                m_HeliEntity.OnRemoved();
                InGameServiceLocator.Instance.GetService<RoadObjectPool>().ReleaseEntity(m_HeliEntity.ID, m_HeliEntity);
                m_HeliEntity = null;
            }
        }

        public override void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);

            m_PlayerCar.MovementController.SetPlayerDepth(-26.0f);
            ProjectileController projController = InGameServiceLocator.Instance.GetService<ProjectileController>();
            projController.RemoveAllEnnemyProjectiles();
            if (m_HeliEntity != null)
            {
                m_HeliEntity.OnPlayerRevived();
            }
        }

        public override void RegisterBoss(GameEntity bossEntity)
        {
            base.RegisterBoss(bossEntity);
            // Only the first helicopter is kept. Later registrations still reach the base, and a
            // boss that is not a HeliEntity casts to null, leaving the slot open for the next one.
            if (m_HeliEntity == null)
            {
                m_HeliEntity = bossEntity as HeliEntity;
                if (m_HeliEntity != null)
                {
                    m_HeliEntity.m_OnDeath += OnBossDefeated;
                    GameModeContext.UpdateEnemyList(m_HeliEntity.gameObject);
                }
            }
        }

        protected override void ShowBossIntroSequence(string bossName)
        {
            base.ShowBossIntroSequence(bossName);

            m_PlayerCar.MovementController.RestrictZoneAroundEdge(0.0f, 0.0f, 0.5f, 0.0f);
            m_PlayerCar.MovementController.SetPlayerDepth(-26.0f);
            m_RainController.TriggerRainOn();
        }

        protected override void OnBossDefeated()
        {
            if (m_HeliEntity != null)
            {
                // The helicopter is reported to the context as defeated before the base defeat
                // handling runs.
                GameModeContext.OnEnemyDefeated(m_HeliEntity.gameObject);
            }

            base.OnBossDefeated();
        }
    }
}
