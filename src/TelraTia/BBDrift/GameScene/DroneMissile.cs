/*
 * Adds a one-time near-miss check to a missile. Each fixed update, after the base update, it first
 * waits for the player to come within an inner radius. It then dispatches a mission event once the
 * player is outside a larger outer radius. Init clears both flags so a reused missile can count
 * again, and checking stops once removal begins or one event has fired.
 */
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Drone missile that tracks near misses with the player.
    /// </summary>
    public class DroneMissile : MissileComponent
    {
        #region Private Members
        private bool m_PlayerWasInRange;
        private bool m_HasNearMissedPlayer;
        [SerializeField]
        private float m_NearMissRadiusIn = 1.1f;
        [SerializeField]
        private float m_NearMissRadiusOut = 1.5f;
        /// <summary>
        /// Only the overlap count is read, and a full buffer of five still gives a nonzero count.
        /// </summary>
        private Collider2D[] m_OverlapColliders = new Collider2D[5];
        #endregion

        #region Public Methods
        public override void Init(float lifetime, float speed, float damage, bool playSFX)
        {
            base.Init(lifetime, speed, damage, playSFX);
            m_PlayerWasInRange = false;
            m_HasNearMissedPlayer = false;
        }

        public override void FixedUpdateProjectileComponent(float deltaTime)
        {
            base.FixedUpdateProjectileComponent(deltaTime);
            CheckNearMissWithPlayer();
        }
        #endregion

        #region Private Methods
        private void CheckNearMissWithPlayer()
        {
            if(!WaitingRemoval && !m_HasNearMissedPlayer)
            {
                if(!m_PlayerWasInRange)
                {
                    if(Physics2D.OverlapCircleNonAlloc(transform.position, m_NearMissRadiusIn, m_OverlapColliders, 1 << LayerMask.NameToLayer("Player")) > 0)
                    {
                        m_PlayerWasInRange = true;
                    }
                }
                else
                {
                    if(Physics2D.OverlapCircleNonAlloc(transform.position, m_NearMissRadiusOut, m_OverlapColliders, 1 << LayerMask.NameToLayer("Player")) == 0)
                    {
                        OnNearMiss();
                    }
                }
            }
        }

        private void OnNearMiss()
        {
            m_HasNearMissedPlayer = true;
            System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("MISSION_KEY", "MissionUntouchableDroneMissiles");
            parameters.Add("ADDED_VALUE_KEY", 1);
            GameEventDispatcher.DispatchEvent<MissionEvent>(new MissionEvent(parameters));
        }
        #endregion
    }
}
