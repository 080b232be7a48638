/*
 * Loads per-entity gameplay attributes from a JSON file whose top-level keys are entity names,
 * plus two special keys for a global scaling table and difficulty ramp timings. Each entity holds
 * a table of damage, health, explosion, score, near-miss and crate-drop values. LoadData turns
 * every other table into an EntityAttributesData, filling absent values with defaults. When a
 * caller fetches an entry, LoadProgressionTableOverride rescales collision damage, health and
 * turret damage by the scaling table and the global difficulty multipliers, then applies
 * per-difficulty overrides stored with the entry. DefaultAttributeData supplies the fallback
 * entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.Extensions;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;


namespace TelraTia.BBDrift.Configs
{
      
  public class EntityAttributesConfiguration : GameplayABTestableConfiguration
  {
        private const string DATA_SERVER_CLIENT_KEY = "EntityAttributes";

        private const string DAMAGE_AMOUNT_ON_COLLISION = "DamageAmountOnCollision";
        private const string COLLISION_DAMAGE_SHAKE_MODIFIER = "CollisionDamageShakeModifier";
        private const string IS_INSTA_KILL = "IsInstaKill";
        private const string HEALTH = "Health";
        private const string EXPLODES_ON_DEATH = "ExplodesOnDeath";
        private const string EXPLOSION_DELAY = "ExplosionDelay";
        private const string EXPLOSION_PLAYER_RADIUS = "ExplosionPlayerRadius";
        private const string EXPLOSION_PLAYER_DAMAGE = "ExplosionPlayerDamage";
        private const string EXPLOSION_OBSTACLE_RADIUS = "ExplosionObstacleRadius";
        private const string EXPLOSION_OBSTACLE_DAMAGE = "ExplosionObstacleDamage";
        private const string TURRET_BULLET_DAMAGE = "TurretBulletDamage";
        private const string CRATE_DROP = "CrateDrop";
        private const string PROGRESSION_TABLE = "ProgressionTable";
        private const string GLOBAL_SCALING_KEY = "EntityAttributes_GlobalScaling";
        private const string DIFFICULTY_RAMPS_SECONDS_REQUIREMENTS = "DifficultyRampsSecondsRequirements";

        private const string SCORE_MODIFIER = "ScoreModifier";
        private const string SCORE_ON_AVOID = "ScoreOnAvoid";
        private const string NEAR_MISS_RADIUS = "NearMissRadius";

        private const string COLLISION_SHAKE_CAR = "CollisionShakeCar";
        private const string PROGRESSION_OVERRIDES = "ProgressionOverrides";

        /// <summary>
        /// Fallbacks for absent keys, shared by the hashtable constructor and DefaultAttributeData
        /// so both start from the same values; health and near-miss radius fall back to -1 rather
        /// than 0.
        /// </summary>
        private const float DEFAULT_SHAKE_MODIFIER = 1f;
        private const float DEFAULT_HEALTH = -1f;
        private const float DEFAULT_SCORE_MODIFIER = 1f;
        private const float DEFAULT_NEAR_MISS_RADIUS = -1f;

        /// <summary>
        /// Per-difficulty progression lists: index 0 is the baseline an entity's own value is
        /// measured against, and later indices are the targets for higher difficulty levels.
        /// </summary>
        [Serializable]
        public class GlobalEntityScalingData
        {
            public List<float> DamageAmountOnCollision;
            public List<float> Health;
            public List<float> TurretBulletDamage;
        }
        
        /// <summary>
        /// A struct, so every copy taken from EntityAttributesTable is independent; the scaling and
        /// override methods change only the copy they are called on.
        /// </summary>
        public struct EntityAttributesData
        {
            /// <summary>
            /// Builds an entry from one entity's table, where each absent key takes the default
            /// passed beside it. The ProgressionOverrides table is kept raw and read only later by
            /// LoadOverrides.
            /// </summary>
            public EntityAttributesData( System.Collections.Hashtable serialization)
            {
                DamageAmountOnCollision = serialization.GetValue(DAMAGE_AMOUNT_ON_COLLISION, 0);
                CollisionDamageShakeModifier = serialization.GetValue(COLLISION_DAMAGE_SHAKE_MODIFIER, DEFAULT_SHAKE_MODIFIER);
                CollisionShakeCar = serialization.GetValue(COLLISION_SHAKE_CAR, false);
                IsInstaKill = serialization.GetValue(IS_INSTA_KILL, false);
                Health = serialization.GetValue(HEALTH, DEFAULT_HEALTH);
                ExplosionDelay = serialization.GetValue(EXPLOSION_DELAY, 0f);
                ExplosionPlayerRadius = serialization.GetValue(EXPLOSION_PLAYER_RADIUS, 0f);
                ExplosionPlayerDamage = serialization.GetValue(EXPLOSION_PLAYER_DAMAGE, 0);
                ExplosionObstacleRadius = serialization.GetValue(EXPLOSION_OBSTACLE_RADIUS, 0f);
                ExplosionObstacleDamage = serialization.GetValue(EXPLOSION_OBSTACLE_DAMAGE, 0);
                TurretBulletDamage = serialization.GetValue(TURRET_BULLET_DAMAGE, 0);
                ScoreModifier = serialization.GetValue(SCORE_MODIFIER, DEFAULT_SCORE_MODIFIER);
                ScoreOnAvoid = serialization.GetValue(SCORE_ON_AVOID, false);
                NearMissRadius = serialization.GetValue(NEAR_MISS_RADIUS, DEFAULT_NEAR_MISS_RADIUS);
                // A missing CrateDrop table gives an empty dictionary, not null, because
                // GetDropChances returns an empty dictionary for null input.
                DropChances = EntityAttributesConfiguration.GetDropChances(serialization.GetValue<System.Collections.Hashtable>(CRATE_DROP, null));
                m_Overrides = serialization.GetValue<System.Collections.Hashtable>( PROGRESSION_OVERRIDES, null);
            }

            /// <summary>
            /// Builds an entry from explicit values with no overrides; DefaultAttributeData uses
            /// it.
            /// </summary>
            public EntityAttributesData(int damageAmountOnCollision,
                float collisionDamageShakeModifier,
                bool collisionShakeCar,
                bool isInstaKill,
                float health,
                float explosionDelay, 
                float explosionPlayerRadius, 
                int explosionPlayerDamage,
                float explosionObstacleRadius,
                int explosionObstacleDamage,
                int turretBulletDamage,
                float scoreModifier,
                bool scoreOnAvoid, 
                float nearMissRadius,
                Dictionary<CarUtilities.ePickup,float> dropChances)
            {
                this.DamageAmountOnCollision = damageAmountOnCollision;
                this.CollisionDamageShakeModifier = collisionDamageShakeModifier;
                this.IsInstaKill = isInstaKill;
                this.CollisionShakeCar = collisionShakeCar;
                this.Health = health;
                this.ExplosionDelay = explosionDelay;
                this.ExplosionPlayerRadius = explosionPlayerRadius;
                this.ExplosionPlayerDamage = explosionPlayerDamage;
                this.ExplosionObstacleRadius = explosionObstacleRadius;
                this.ExplosionObstacleDamage = explosionObstacleDamage;
                this.TurretBulletDamage = turretBulletDamage;
                this.ScoreModifier = scoreModifier;
                this.ScoreOnAvoid = scoreOnAvoid;
                this.NearMissRadius = nearMissRadius;
                this.DropChances = dropChances;
                m_Overrides = null;
            }

            public int DamageAmountOnCollision { get; private set; }
            public float CollisionDamageShakeModifier{get;private set;}
            public bool CollisionShakeCar { get; private set; }
            public bool IsInstaKill { get; private set;  }
            public float Health { get; private set; }
            public float ExplosionDelay { get; private set; }
            public float ExplosionPlayerRadius { get; private set; }
            public int ExplosionPlayerDamage { get; private set; }
            public float ExplosionObstacleRadius { get; private set; }
            public int ExplosionObstacleDamage { get; private set; }
            public int TurretBulletDamage { get; private set; }
            public float ScoreModifier { get; private set; }
            public bool ScoreOnAvoid { get; private set; }
            public float NearMissRadius { get; private set; }
            public Dictionary<CarUtilities.ePickup, float> DropChances { get; private set; }
            /// <summary>
            /// Raw ProgressionOverrides table, keyed by difficulty level as a string; null when the
            /// entity has none or was built from explicit values.
            /// </summary>
            private System.Collections.Hashtable m_Overrides;

            /// <summary>
            /// Applies the overrides for one difficulty level, looked up under its decimal string,
            /// so level 3 reads key "3". Each key present replaces the current value and each
            /// absent key keeps it. Nothing happens when there are no overrides or no entry for
            /// that level.
            /// </summary>
            private void LoadOverrides( System.Collections.Hashtable serialization, int difficultyLevel)
            {
                if (m_Overrides != null)
                {
                    var diffOverrides = m_Overrides.GetValue<System.Collections.Hashtable>(difficultyLevel.ToString(), null);
                    if (diffOverrides != null)
                    {
                        DamageAmountOnCollision = diffOverrides.GetValue(DAMAGE_AMOUNT_ON_COLLISION, this.DamageAmountOnCollision);
                        CollisionDamageShakeModifier = diffOverrides.GetValue(COLLISION_DAMAGE_SHAKE_MODIFIER, this.CollisionDamageShakeModifier);
                        CollisionShakeCar= diffOverrides.GetValue(COLLISION_SHAKE_CAR, this.CollisionShakeCar);
                        IsInstaKill = diffOverrides.GetValue(IS_INSTA_KILL, this.IsInstaKill);
                        Health = diffOverrides.GetValue(HEALTH, this.Health);
                        ExplosionDelay = diffOverrides.GetValue(EXPLOSION_DELAY, this.ExplosionDelay);
                        ExplosionPlayerRadius = diffOverrides.GetValue(EXPLOSION_PLAYER_RADIUS, this.ExplosionPlayerRadius);
                        ExplosionPlayerDamage = diffOverrides.GetValue(EXPLOSION_PLAYER_DAMAGE, this.ExplosionPlayerDamage);
                        ExplosionObstacleRadius = diffOverrides.GetValue(EXPLOSION_OBSTACLE_RADIUS, this.ExplosionObstacleRadius);
                        ExplosionObstacleDamage = diffOverrides.GetValue(EXPLOSION_OBSTACLE_DAMAGE, this.ExplosionObstacleDamage);
                        TurretBulletDamage = diffOverrides.GetValue(TURRET_BULLET_DAMAGE, this.TurretBulletDamage);
                        ScoreModifier = diffOverrides.GetValue(SCORE_MODIFIER, this.ScoreModifier);
                        ScoreOnAvoid = diffOverrides.GetValue(SCORE_ON_AVOID, this.ScoreOnAvoid);
                        NearMissRadius = diffOverrides.GetValue(NEAR_MISS_RADIUS, this.NearMissRadius);
                        
                        // Drop chances are replaced wholesale, not merged, and only when the level
                        // defines a CrateDrop table.
                        var dropChances = diffOverrides.GetValue<System.Collections.Hashtable>(CRATE_DROP, null);
                        if (dropChances != null)
                        {
                            DropChances = EntityAttributesConfiguration.GetDropChances(dropChances);
                        }
                    }
                }
            }

            /// <summary>
            /// Rescales three values from the baseline at index 0 of each progression list to the
            /// entry at the boss difficulty, clamped to the list's last index, then multiplies by
            /// the global multiplier. The boss difficulty is BossDataManager's level plus
            /// stateDifficulty. Example: damage 10, list [5, 7.5, 10], difficulty 1 and multiplier
            /// 1 give 10 / 5 * 7.5 = 15, while difficulty 9 clamps to index 2 and gives 20. Every
            /// list must be non-empty with a nonzero first value.
            /// </summary>
            public void LoadProgressionTableOverride(EntityAttributesConfiguration.GlobalEntityScalingData defaultProgressionTable, int stateDifficulty = 0)
            {
                int bossDifficulty = Singleton<BossDataManager>.Instance.UpdateDifficultyLevel() + stateDifficulty;//calling UpdateDifficultyLevel here to gaurantee that we are using to latest difficulty level

                // The int divided by a float list element uses float division, and the cast back
                // to int truncates, so 14.9 becomes 14.
                DamageAmountOnCollision = (int)(DamageAmountOnCollision / defaultProgressionTable.DamageAmountOnCollision[0] * defaultProgressionTable.DamageAmountOnCollision[Mathf.Clamp(bossDifficulty, 0, defaultProgressionTable.DamageAmountOnCollision.Count - 1)] * GlobalDifficultyScaler.Instance.ObjectDamageMultiplier);
                Health = Health/ defaultProgressionTable.Health[0] * defaultProgressionTable.Health[Mathf.Clamp(bossDifficulty, 0, defaultProgressionTable.Health.Count - 1)] * GlobalDifficultyScaler.Instance.ObjectHealthMultiplier;
                TurretBulletDamage = (int)(TurretBulletDamage / defaultProgressionTable.TurretBulletDamage[0] * defaultProgressionTable.TurretBulletDamage[Mathf.Clamp(bossDifficulty, 0, defaultProgressionTable.TurretBulletDamage.Count - 1)] * GlobalDifficultyScaler.Instance.ObjectDamageMultiplier);

                // Overrides run after the scaling, from level 1 up to
                // BossDataManager.DifficultyLevel, without adding stateDifficulty. Higher levels
                // therefore win, and an overridden value replaces the scaled one as written,
                // unscaled. Level 0 overrides are never read.
                for(int i = 1; i <= Singleton<BossDataManager>.Instance.DifficultyLevel; i++)
                {
                    LoadOverrides(m_Overrides, i);
                }
            }
        }

        /// <summary>
        /// Entity name to its unscaled attributes as read from the file; callers scale a copy.
        /// </summary>
        public System.Collections.Generic.Dictionary<String, EntityAttributesData> EntityAttributesTable { get; private set; }
        public GlobalEntityScalingData GlobalEntityScaling { get; private set; }

        public List<float> DifficultyRampsSecondsRequirements { get; private set; }

        override protected void LoadFromJsonFile(TelraTia.JsonUtilities.JSONFile jsonFile)
        {
            LoadData(jsonFile);
        }

        private void LoadData(TelraTia.JsonUtilities.JSONFile jsonFile)
        {
            // A fresh table on each load, so a reload drops entities no longer in the file.
            EntityAttributesTable = new System.Collections.Generic.Dictionary<String, EntityAttributesData>();
            // The scaling section is re-serialized to JSON and deserialized into
            // GlobalEntityScalingData, which turns its arrays into List<float> fields.
            GlobalEntityScaling = JsonConvert.Deserialize<GlobalEntityScalingData>( (jsonFile.GetObjectValue(GLOBAL_SCALING_KEY, null) as System.Collections.Hashtable).toJson(false));
            DifficultyRampsSecondsRequirements = new List<float>();

            // The file must contain this array: a missing key yields null and the foreach below
            // throws. Convert.ToSingle accepts whatever numeric type the parser boxed.
            System.Collections.ArrayList difficultyRampsList = (System.Collections.ArrayList)jsonFile.GetObjectValue(DIFFICULTY_RAMPS_SECONDS_REQUIREMENTS, null);
            foreach (var seconds in difficultyRampsList)
            {
                DifficultyRampsSecondsRequirements.Add(Convert.ToSingle(seconds));
            }

            //now every other key is an ObjectAttributes 
            var allObjectAttributeConfigs = jsonFile.GetAllKeys();
            foreach (string name in allObjectAttributeConfigs)
            {
                // Skips the two special sections and the ":hash" entry; every other key is treated
                // as an entity.
                if (name == GLOBAL_SCALING_KEY || name == DIFFICULTY_RAMPS_SECONDS_REQUIREMENTS || name == ":hash")
                {
                    continue;
                }

                var attributeSerialization = jsonFile.GetObjectValue(name, null) as System.Collections.Hashtable;

                // Values that are not objects are skipped silently.
                if (attributeSerialization != null)
                {
                    EntityAttributesData attributeData = new EntityAttributesData(attributeSerialization);
                    EntityAttributesTable.Add(name, attributeData);
                }
            }
        }

        /// <summary>
        /// Turns a CrateDrop table into pickup-to-chance pairs, passing each key through
        /// EnumExtensions.AssetNameToEnum. An empty or null result maps to ePickup.NONE, a name
        /// defined in ePickup is parsed, and any other key is dropped. Two keys that map to the
        /// same pickup make Dictionary.Add throw. Null input gives an empty dictionary.
        /// </summary>
        private static Dictionary<CarUtilities.ePickup, float> GetDropChances(System.Collections.Hashtable dropChancesConfig)
        {
            var dict = new Dictionary<CarUtilities.ePickup, float>();

            if( dropChancesConfig != null)
            {
                foreach (var key in dropChancesConfig.Keys)
                {
                    var keyd = EnumExtensions.AssetNameToEnum(Convert.ToString(key));
                    if (String.IsNullOrEmpty(keyd) || Enum.IsDefined(typeof(CarUtilities.ePickup), keyd))
                    { 
                        var type = CarUtilities.ePickup.NONE;
                        if (!String.IsNullOrEmpty(keyd))
                        {
                            type = (CarUtilities.ePickup)Enum.Parse(typeof(CarUtilities.ePickup), keyd);
                        }

                        dict.Add(type, Convert.ToSingle(dropChancesConfig[key]));
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Fallback entry matching the hashtable constructor's defaults: no damage, -1 health and
        /// near-miss radius, unit shake and score modifiers, no drops and no overrides.
        /// </summary>
        public static EntityAttributesData DefaultAttributeData()
        {
            var defaultData = new EntityAttributesData(0,
                                        DEFAULT_SHAKE_MODIFIER,
                                        false,
                                        false,
                                        DEFAULT_HEALTH,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        DEFAULT_SCORE_MODIFIER,
                                        false,
                                        DEFAULT_NEAR_MISS_RADIUS,
                                        new Dictionary<CarUtilities.ePickup, float>());
            return defaultData;
        }


        public override string Filename
        {
            get
            {
                return DATA_SERVER_CLIENT_KEY;
            }
        }
    }
}
