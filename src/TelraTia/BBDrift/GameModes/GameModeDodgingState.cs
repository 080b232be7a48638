/*
 * A distance-based game mode state. On revive it clears every enemy projectile. It feeds the
 * spawner either the current biome's transition segments or one main segment. In ENTRY, both
 * segment queries fall back to MAIN when no non-null transition segments exist, so a biome without
 * transition pieces goes straight to its main segment.
 */
using UnityEngine;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeDodgingState : GameModeDistanceState
    {
        public GameModeDodgingState() : base()
        {

        }

        public override void OnPlayerRevived(GameScene.SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);
            GameScene.ProjectileController projController = InGameServiceLocator.Instance.GetService<GameScene.ProjectileController>();
            // Enemy projectiles are cleared after the base revive logic so the revived car does
            // not start among shots fired before the death.
            projController.RemoveAllEnnemyProjectiles();
        }

        public override List<Segment> GetActiveSegments()
        {
            List<Segment> activeSegs = null;
            if (m_TransitionState == eTransitionState.ENTRY)
            {
                activeSegs = GameModeContext.TransitionSegmentsForCurrentBiome;
                // Null entries are stripped so the count below reflects only usable segments.
                activeSegs.RemoveAll(x => x == null);
                if (activeSegs != null && activeSegs.Count > 0)
                {
                    return activeSegs;
                }
                else
                {
                    // The state moves to MAIN, but this call still returns null; the single MAIN
                    // segment only comes back on a later call.
                    SetTransitionState(eTransitionState.MAIN);
                }
            }
            else if (m_TransitionState == eTransitionState.MAIN)
            {
                // MAIN yields one segment looked up by this state's id, the current biome and the
                // MAIN transition state.
                return new List<Segment>() { SegmentDataManager.Instance.GetSegment((eGameModeStateId)m_GameModeStateId, CurrentBiome, m_TransitionState) };
            }

            return null;
        }

        public override bool HasSegmentsForTransition()
        {
            List<Segment> activeSegs = null;
            if (m_TransitionState == eTransitionState.ENTRY)
            {
                activeSegs = GameModeContext.TransitionSegmentsForCurrentBiome;
                activeSegs.RemoveAll(x => x == null);
                if (activeSegs != null && activeSegs.Count > 0)
                {
                    return true;
                }
                else
                {
                    // Same fallback as GetActiveSegments: this call returns false, and the next
                    // query sees MAIN and returns true.
                    SetTransitionState(eTransitionState.MAIN);
                }
            }
            else if (m_TransitionState == eTransitionState.MAIN)
            {
                return true;
            }

            return false;
        }
    }
}
