// The game scene's enemies and bosses (see GameContent.cs).
using System.Collections.Generic;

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
    }
}
