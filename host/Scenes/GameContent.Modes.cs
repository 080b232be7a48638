// The game scene's game modes, and the segments they lay with their entities (see GameContent.cs).
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        public const string WALL = "Prefabs/GameEntities/Obstacles/BreakableWall";
        public const string COIN = "Prefabs/GameEntities/Pickups/SoftCurrencyPickup";
        private const int START_LENGTH_IN_UNITS = 1000;

        /// <summary>The game modes under the game-mode context, but the bosses'.</summary>
        private static void Modes(GameObject context)
        {
            PlayerScene.SetField(RunScene.State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE), "m_LengthInUnits", START_LENGTH_IN_UNITS);
        }

        /// <summary>
        /// The segments of the loading list (but the enemies' and the bosses'), registered with the entity prefabs they hold: a starting stretch of
        /// three-lane rows, a wall and two coins in each row, the wall in another lane at each row.
        /// </summary>
        private static IEnumerable<string> Segments()
        {
            var segments = new List<string>();
            foreach (eBiomeId biome in new[] { eBiomeId.CITY, eBiomeId.DIRT })
            {
                var entities = new List<GameEntityData>();
                for (int row = 0; row < 3; row++)
                {
                    for (int lane = 0; lane < 3; lane++)
                    {
                        entities.Add(Entity(lane == row ? WALL : COIN, lane == row ? "BreakableWall" : null, new Vector3((lane - 1) * 3f, 10f + row * 15f, 0f)));
                    }
                }
                segments.Add("Segments/" + RunScene.Segment("Start_" + biome, eGameModeStateId.STARTING_STATE, biome, 2, entities.ToArray()).name);
            }
            RunScene.EntityPrefab<GameEntityCollidable>(WALL, wall => Collider<BoxCollider2D>(wall).size = new Vector2(2.5f, 1f));
            RunScene.EntityPrefab<SoftCurrencyPickup>(COIN, coin =>
            {
                Collider<CircleCollider2D>(coin).radius = 0.5f;
                PlayerScene.SetField(coin, "m_PickupType", CarUtilities.ePickup.SOFT_CURRENCY_PICKUP);
            });
            return segments;
        }

        private static GameEntityData Entity(string id, string attributeId, Vector3 position)
        {
            return new GameEntityData
            {
                m_ID = id,
                m_AttributeID = attributeId,
                transform = new TransformData { localPosition = position, localScale = Vector3.one },
            };
        }

        private static T Collider<T>(GameEntityCollidable entity) where T : Collider2D
        {
            T collider = entity.gameObject.AddComponent<T>();
            collider.isTrigger = true;
            PlayerScene.SetField(entity, "m_Collider", collider);
            return collider;
        }
    }
}
