/*
 * A game mode state that completes once the shared context reports no enemies remaining, and
 * reports no distance target by returning -1.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeEnemyState : GameModeState
    {
        public const string DEATH_SEQUENCE_PATH = "Prefabs/GameEntities/Enemies/DeathSequence";

        public GameModeEnemyState() : base()
        {

        }

        public override float RemainingDistanceInUnits
        {
              get { return -1; }
        }

        public override void ForceEndState()
        {

        }

        protected override bool IsMainConditionComplete()
        {
            return GameModeContext.EnemiesRemaining <= 0;
        }
    }
}
