/*
 * Distance state that, while the transition state is BONUS, selects segments from its own
 * serialized bonus list instead of the base selection, and clears enemy projectiles when the
 * player is revived.
 */
#region Using Directives

using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.ScriptableObjects;
using UnityEngine;

#endregion

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeRobotState : GameModeDistanceState
    {

        #region Attributes

        [SerializeField] protected List<Segment> m_BonusSegments = new List<Segment>();

        #endregion

        #region METHODS

        /// <summary>
        /// Remove all missiles when the player is respawned
        /// </summary>
        /// <param name="segmentSpawner">The segment spawner.</param>
        public override void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllEnnemyProjectiles();
        }

        public override List<Segment> GetActiveSegments()
        {
            if (m_TransitionState == eTransitionState.BONUS)
            {
                // Returns the serialized list itself, so callers receive the same list object.
                return m_BonusSegments;
            }
            return base.GetActiveSegments();
        }
        
        public override bool HasSegmentsForTransition()
        {
            if (m_TransitionState == eTransitionState.BONUS)
            {
                // A null or empty bonus list reports false instead of falling back to the base
                // check.
                return m_BonusSegments != null && m_BonusSegments.Count > 0;
            }
            return base.HasSegmentsForTransition();
        }

        #endregion

    }
}
