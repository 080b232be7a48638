/*
 * Asset describing one track segment: the game mode, biome, transition and difficulty range it
 * spawns in, its length in units, required boost unlocks and entity data. IsValidForDifficulty and
 * IsValidForBoosts let a spawner filter segments by current difficulty and unlocked pickups.
 */
namespace TelraTia.BBDrift.Common
{
    using BBDrift.GameModes;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class Segment : ScriptableObject
    {
        public const float UNIT_LENGTH = 25f;
        public const float LANE_WIDTH = 2.5f;

        [TypeSafeEnum(typeof(eGameModeStateId))]
        public string m_Type;
        public eBiomeId m_Biome;
        public GameModeState.eTransitionState m_TransitionType;

        public MinMaxInt m_Difficulty;
        public int m_UnitLengthCount;
        [Tooltip("This Segment will spawn as soon as possible (Correct biome/difficulty) and once cleared will never spawn again.")]
        public bool m_IsSingleSpawn;
        public List<CarUtilities.ePickup> m_RequiredUnlockedBoost;
        public List<GameEntityData> m_GameEntities;

        // PRECOMPILE DATA
        public float Length
        {
            // Length in world units; e.g. 4 units give 4 × 25 = 100.
            get { return m_UnitLengthCount * UNIT_LENGTH; }
        }

        [Serializable]
        public struct sTextureReferences
        {
            public string TexturePath;
            public int ReferenceCount;

            public sTextureReferences(string texturePath)
            {
                TexturePath = texturePath;
                // A new reference starts with a count of zero.
                ReferenceCount = 0;
            }
        }

        public List<sTextureReferences> m_TextureReferences;

        public bool IsValidForDifficulty(int difficulty)
        {
            // When both bounds are 0 or below the segment matches any difficulty; otherwise the
            // range is inclusive, e.g. 3..6 accepts 3 and 6 but not 7.
            bool isDifficutlyType = m_Difficulty.Min <= 0 && m_Difficulty.Max <= 0;
            bool isWithinRange = m_Difficulty.Min <= difficulty && difficulty <= m_Difficulty.Max;
            return isDifficutlyType || isWithinRange;
        }

        public bool IsValidForBoosts()
        {
            // With no boost manager or no required list the segment counts as valid.
            if(Singleton<BoostDataManager>.Instance != null && m_RequiredUnlockedBoost != null)
            {
                for(int i = 0; i < m_RequiredUnlockedBoost.Count; i++)
                {
                    if(!Singleton<BoostDataManager>.Instance.IsPickupUnlocked(m_RequiredUnlockedBoost[i]))
                    {
                        // Fails at the first required pickup not yet unlocked.
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
