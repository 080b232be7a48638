// The game scene's enemies and bosses, with the bosses' modes and the segments that bring them (see GameContent.cs).
using System.Collections.Generic;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        /// <summary>The enemies and the bosses, in the scene and in the resources bundle.</summary>
        private static void Enemies(PlayerScene scene)
        {
        }

        /// <summary>The enemies' and the bosses' prefabs that the loading list loads into the pools.</summary>
        private static IEnumerable<string> EnemyPrefabs()
        {
            return new string[0];
        }

        /// <summary>The bosses' game modes under the game-mode context.</summary>
        private static void BossModes(GameObject context)
        {
        }

        /// <summary>The segments of the loading list that bring the enemies (the chase's rammers and drones).</summary>
        private static IEnumerable<string> EnemySegments()
        {
            return new string[0];
        }

        /// <summary>The bosses' segments of the loading list.</summary>
        private static IEnumerable<string> BossSegments()
        {
            return new string[0];
        }
    }
}
