#region

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

#endregion

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// Boss state for a single plane boss. The player is restricted when the intro shows, and the
    /// plane goes back to the pool when the state ends.
    /// </summary>
    public class GameModePlaneState : GameModeBossState
    {
        #region Attributes

        protected PlaneEntity m_Plane;

        #endregion

        #region METHODS

        /// <summary>
        /// Begins the state and resets the plane.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();
            // Cleared so the next RegisterBoss stores a new plane.
            m_Plane = null;
        }

        /// <summary>
        /// Does the common cleanup and releases the plane back to the pool.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();

            if (m_Plane != null)
            {
                // Notified before release. The field is then nulled so a second end does not
                // release the same plane again.
                m_Plane.OnRemoved();
                InGameServiceLocator.Instance.GetService<RoadObjectPool>().ReleaseEntity(m_Plane.ID, m_Plane);
                m_Plane = null;
            }
        }

        /// <summary>
        /// Remove all missiles when the player is respawned
        /// </summary>
        /// <param name="segmentSpawner">The segment spawner.</param>
        public override void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllEnnemyProjectiles();
            if(m_Plane != null)
                m_Plane.OnPlayerRevived();
        }

        /// <summary>
        /// Register the Plane Boss.
        /// </summary>
        /// <param name="bossEntity">The game entity for the boss.</param>
        public override void RegisterBoss(GameEntity bossEntity)
        {
            base.RegisterBoss(bossEntity);
            
            // Only the first plane is kept. Entities that are not a PlaneEntity come out of the
            // cast as null and are ignored.
            if (m_Plane == null)
            {
                m_Plane = bossEntity as PlaneEntity;
                if (m_Plane != null)
                {
                    m_Plane.m_OnDeath += OnBossDefeated;
                    this.GameModeContext.UpdateEnemyList(m_Plane.gameObject);
                }
            }
        }

        protected override void ShowBossIntroSequence(string bossName)
        {
            base.ShowBossIntroSequence(bossName);
            
            //Force restrictions when boss occurs.
            m_PlayerCar.MovementController.RestrictZoneAroundEdge(0.0f, 0.0f, 0.5f, 0.0f);
            if (m_RainController != null)
            {
                m_RainController.TriggerRainOn();
            }
        }

        protected override void OnBossDefeated()
        {
            if (m_Plane != null)
            {
                // Reported to the context before the base defeat handling runs.
                this.GameModeContext.OnEnemyDefeated(m_Plane.gameObject);
            }
            base.OnBossDefeated();
        }

        #endregion
    }
}
