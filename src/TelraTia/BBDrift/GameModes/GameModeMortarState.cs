/*
 * A boss state built around a mortar. In MAIN, it looks for a MortarCoordinator among spawned
 * entities, registers its mortar as an enemy, hooks its death to OnBossDefeated, starts the mortar
 * sequence and forces the car's vertical speed. Until a coordinator is found, segments come from
 * the base class; afterwards, only m_EmptySegments are spawned. Completion needs both the base
 * condition and a triggered mortar. OnEnd returns the coordinator to the RoadObjectPool.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Enemy;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeMortarState : GameModeBossState
    {
        protected MortarCoordinator m_MortarCoordinator;
        /// <summary>
        /// Set once the mortar sequence starts; cleared in OnBegin and required by
        /// IsMainConditionComplete.
        /// </summary>
        protected bool m_HasTriggeredMortar;

        /// <summary>
        /// Segments served in MAIN once the mortar coordinator exists.
        /// </summary>
        [SerializeField] protected List<Segment> m_EmptySegments = new List<Segment>();

        public GameModeMortarState() : base()
        {

        }

        public override void OnBegin()
        {
            base.OnBegin();
            m_MortarCoordinator = null;
            m_HasTriggeredMortar = false;
        }

        public override void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities)
        {
            base.OnGameEntitiesSpawned(spawnedEntities);

            // The search happens only in MAIN and only while no coordinator is held, so later
            // spawns do not rebind it.
            if (m_TransitionState == eTransitionState.MAIN && m_MortarCoordinator == null)
            {
                m_MortarCoordinator = spawnedEntities.Find(x => x is MortarCoordinator) as MortarCoordinator;
                if (m_MortarCoordinator != null && m_MortarCoordinator.Mortar != null)
                {
                    GameModeContext.UpdateEnemyList(m_MortarCoordinator.Mortar.gameObject);

                    EnemyMortar enemyMortar = m_MortarCoordinator.Mortar;
                    enemyMortar.OnDeath += OnBossDefeated;

                    m_MortarCoordinator.BeginMortarSequence();
                    m_HasTriggeredMortar = true;
                    float maxMortarSpeed = InGameServiceLocator.Instance.GetService<GameModeController>().MaxMortarSpeed;
                    // Car speed is clamped between 7 and the controller's MaxMortarSpeed before
                    // being forced; for example, with a max of 12, a car at 3 is pushed to 7 and
                    // one at 20 is held at 12.
                    float mortarSpeed = Mathf.Clamp(m_PlayerCar.MovementController.CurrentCarSpeed, 7.0f, maxMortarSpeed);
                    m_PlayerCar.MovementController.ForceVerticalSpeed(mortarSpeed);
                }
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();

            if (m_MortarCoordinator != null)
            {
                m_MortarCoordinator.OnRemoved();
                InGameServiceLocator.Instance.GetService<RoadObjectPool>().ReleaseEntity(m_MortarCoordinator.ID, m_MortarCoordinator);
                m_MortarCoordinator = null;
            }
        }

        public override void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);
            if (m_MortarCoordinator != null)
            {
                m_MortarCoordinator.OnPlayerRevived();
            }
        }

        protected override bool IsMainConditionComplete()
        {
            // The state cannot complete before the mortar has been triggered, even if the base
            // condition holds.
            return base.IsMainConditionComplete() && m_HasTriggeredMortar;
        }

        protected override void OnBossDefeated()
        {
            if (m_MortarCoordinator != null && m_MortarCoordinator.Mortar != null)
            {
                GameModeContext.OnEnemyDefeated(m_MortarCoordinator.Mortar.gameObject);
            }

            base.OnBossDefeated();
        }

        public override List<Segment> GetActiveSegments()
        {
            if (m_TransitionState == eTransitionState.MAIN)
            {
                // Base segments keep spawning until a coordinator appears among the spawned
                // entities.
                if(m_MortarCoordinator == null)
                {
                    return base.GetActiveSegments();
                }

                return m_EmptySegments;
            }

            return base.GetActiveSegments();
        }
    }
}
