/*
 * Adds a one-time near-miss check to the laser projectile. Each fixed update, after the base beam
 * update, two rays run parallel to the beam, one on each side, looking for the player. Once a side
 * ray has seen the player and later stops seeing them, a mission event is dispatched. Removing the
 * laser also dispatches it if the player was ever in a side range and no near miss was counted.
 * Init resets this state so a reused laser can count again.
 */
using UnityEngine;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// DroneLaser Component
    /// </summary>
    public class DroneLaserComponent : LaserComponent
    {
        #region Private Members
        [SerializeField]
        private float m_NearMissWidthIn;
        private Vector2 m_NearMissDisplacementVectorIn;
        private bool m_PlayerWasInLeftRange;
        private bool m_PlayerWasInRightRange;
        private bool m_HasNearMissedPlayer;
        private RaycastHit2D[] m_NearMissRaycastHits = new RaycastHit2D[100];
        #endregion

        public override void Init(float lifetime, float speed, float damage, bool playSFX)
        {
            base.Init(lifetime, speed, damage, playSFX);
            m_PlayerWasInLeftRange = false;
            m_PlayerWasInRightRange = false;
            m_HasNearMissedPlayer = false;
            // Offset from the beam centre to each side ray: half the beam width plus the near-miss
            // margin, so width 2 and margin 0.5 give 1.5 units.
            m_NearMissDisplacementVectorIn = new Vector2(m_BeamWidth / 2f + m_NearMissWidthIn, 0f);
        }

        public override void FixedUpdateProjectileComponent(float deltaTime)
        {
            base.FixedUpdateProjectileComponent(deltaTime);
            CheckNearMissWithPlayer();
        }

        public override void OnProjectileRemoved()
        {
            base.OnProjectileRemoved();
            if(m_PlayerWasInLeftRange || m_PlayerWasInRightRange)
            {
                if(!m_HasNearMissedPlayer)
                {
                    OnNearMiss();
                }
            }
        }

        private void CheckNearMissWithPlayer()
        {
            if(!WaitingRemoval && !m_HasNearMissedPlayer)
            {
                if(!m_PlayerWasInLeftRange && IsRayCastHitPlayer(-m_NearMissDisplacementVectorIn))
                {
                    m_PlayerWasInLeftRange = true;
                }

                if(!m_PlayerWasInRightRange && IsRayCastHitPlayer(m_NearMissDisplacementVectorIn))
                {
                    m_PlayerWasInRightRange = true;
                }

                // A range flag set earlier in this same call still sees the player, so the event
                // fires on a later update at the earliest.
                if(m_PlayerWasInLeftRange && !m_HasNearMissedPlayer && !IsRayCastHitPlayer(-m_NearMissDisplacementVectorIn))
                {
                    OnNearMiss();
                }

                if(m_PlayerWasInRightRange && !m_HasNearMissedPlayer && !IsRayCastHitPlayer(m_NearMissDisplacementVectorIn))
                {
                    OnNearMiss();
                }
            }
        }

        private bool IsRayCastHitPlayer(Vector2 width)
        {
            // Casts along the beam's up direction for the current beam length, against the Player
            // layer only; only the hit count is used.
            return Physics2D.RaycastNonAlloc(transform.position + (Vector3)width, transform.up, m_NearMissRaycastHits, m_CurrentBeamLength, 1 << LayerMask.NameToLayer("Player")) > 0;
        }

        private void OnNearMiss()
        {
            m_HasNearMissedPlayer = true;
            System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("MISSION_KEY", "MissionUntouchableDroneLaser");
            parameters.Add("ADDED_VALUE_KEY", 1);
            GameEventDispatcher.DispatchEvent<MissionEvent>(new MissionEvent(parameters));
        }
    }
}
