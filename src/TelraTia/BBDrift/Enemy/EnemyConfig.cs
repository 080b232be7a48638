/*
 * Holds the tunable enemy settings (timings, speeds, unit and health counts, attack chance and
 * per-boss-level chase limits) and fills them from a JSON config whose name Filename supplies.
 * LoadFromJsonFile copies the file's values into a Hashtable and passes it to ParseConfig.
 * ParseConfig first applies the top-level keys, then applies the numbered progression overrides in
 * ascending order, so a later override wins over an earlier one and over the base values. A field
 * keeps its initializer default unless some applied table contains its key. Both the chase-limit
 * table and the number of overrides applied depend on the BossDataManager singleton, so that
 * manager must be available whenever a config is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Enemy
{
    /// <summary>
    /// Public members are read-only getters; only the parsing methods below ever write the fields.
    /// </summary>
    public class EnemyConfig : GameplayABTestableConfiguration
    {
        /// <summary>
        /// Config name returned by Filename.
        /// </summary>
        private const string DATA_SERVER_ENEMY_CONFIG_FILENAME = "EnemyConfig";

        /// <summary>
        /// Keys are matched exactly as written against the JSON object's keys; the constants
        /// without a _KEY suffix are used the same way.
        /// </summary>
        private const string INVULNERABILITY_TIME_KEY                    = "InvulnerabilityTime";
        private const string MAX_VELOCITY_X_KEY                          = "MaxVelocityX";
        private const string MORTAR_ACCELERATION_X_KEY                   = "MortarAccelerationX";
        private const string ACCELERATION_X_KEY                          = "AccelerationX";
        private const string ATTACKER_DISTANCE_TO_PLAYER_Y_KEY           = "AttackerDistanceToPlayerY";
        private const string ATTACK_CHARGE_TIME_KEY                      = "AttackChargeTime";
        private const string ATTACK_INTERVAL_KEY                         = "AttackInterval";
        private const string ATTACK_WARNING_TIME_KEY                     = "AttackWarningTime";
        private const string ATTACK_VELOCITY_DELTA_Y_KEY                 = "AttackVelocityDeltaY";
        private const string ATTACK_END_DISTANCE_TO_PLAYER_Y_KEY         = "AttackEndDistanceToPlayerY";
        private const string CATCH_UP_VELOCITY_DELTA_Y_KEY               = "CatchUpVelocityDeltaY";
        private const string MAX_TOTAL_UNITS_KEY                         = "MaxTotalUnits";
        private const string MAX_HEALTH_PER_UNIT_KEY                     = "MaxHealthPerUnit";
        private const string TOTAL_HEALTH_KEY                            = "TotalHealth";
        private const string MIN_UNITS_PER_WAVE_KEY                      = "MinUnitsPerWave";
        private const string MAX_UNITS_PER_WAVE_KEY                      = "MaxUnitsPerWave";
        private const string ATTACK_END_DELAY                            = "AttackEndDelay";
        private const string ATTACK_PLAYER_CHANCE                        = "AttackPlayerChance";
        private const string MAX_CHASE_SECONDS                           = "ChaseStateMaxSecondsPerBossLevel";

        /// <summary>
        /// Chase limit given to every boss level that comes before the first level listed in the
        /// chase table.
        /// </summary>
        public const float DEFAULT_MAX_CHASE_TIME_VALUE = 10f;

        private const string PROGRESSION_OVERRIDES                       = "ProgressionOverrides";

        private float m_InvulnerabilityTime = 1f;
        private float m_MaxVelocityX = 20f;
        /// <summary>
        /// These two accelerations have no initializer, so they stay 0 unless the config sets them.
        /// </summary>
        private float m_MortarAccelerationX;
        private float m_AccelerationX;
        private float m_AttackerDistanceToPlayerY = 1f;
        private float m_AttackChargeTime = 1f;
        private float m_AttackInterval = 1f;
        private float m_AttackWarningTime = 1f;
        private float m_AttackEndDelay = 0.5f;
        private float m_AttackVelocityDeltaY = 1.5f;
        private float m_AttackEndDistanceToPlayerY = -3f;
        private float m_CatchUpVelocityDeltaY = 10f;
        private int m_MaxTotalUnits = 4;
        private int m_MaxHealthPerUnit = 2;
        private int m_TotalHealth = 4;
        private int m_MinUnitsPerWave = 2;
        private int m_MaxUnitsPerWave = 3;
        private float m_AttackPlayerChance = 0.5f;

        public EnemyConfig() : base() { }

        public override string Filename { get { return DATA_SERVER_ENEMY_CONFIG_FILENAME; } }

        public float InvulnerabilityTime { get { return m_InvulnerabilityTime; } }
        public float MaxVelocityX { get { return m_MaxVelocityX; } }
        public float MortarAccelerationX { get { return m_MortarAccelerationX; } }
        public float AccelerationX { get { return m_AccelerationX; } }
        public float AttackerDistanceToPlayerY { get { return m_AttackerDistanceToPlayerY; } }
        public float AttackChargeTime { get { return m_AttackChargeTime; } }
        public float AttackInterval { get { return m_AttackInterval; } }
        public float AttackWarningTime { get { return m_AttackWarningTime; } }
        public float AttackEndDelay { get { return m_AttackEndDelay; } }
        public float AttackVelocityDeltaY { get { return m_AttackVelocityDeltaY; } }
        public float AttackEndDistanceToPlayerY { get { return m_AttackEndDistanceToPlayerY; } }
        public float CatchUpVelocityDeltaY { get { return m_CatchUpVelocityDeltaY; } }
        public int MaxTotalUnits { get { return m_MaxTotalUnits; } }
        public int MaxHealthPerUnit { get { return m_MaxHealthPerUnit; } }
        public int TotalHealth { get { return m_TotalHealth; } }
        public int MinUnitsPerWave { get { return m_MinUnitsPerWave; } }
        public int MaxUnitsPerWave { get { return m_MaxUnitsPerWave; } }
        public float AttackPlayerChance { get { return m_AttackPlayerChance; } }
        /// <summary>
        /// Stays null until a parsed table contains the chase key; once filled, its keys run from 1
        /// to FinalBossDifficulty.
        /// </summary>
        public Dictionary<int, float> ChaseStateMaxSecondsPerBossLevel { get; private set; }

        protected void ParseConfig(Hashtable hash)
        {
            // Overrides must come after the base attributes, otherwise the base values would
            // overwrite them.
            ParseAttribtues(hash);
            LoadProgressionOverrides(hash);
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                // A null file leaves every field at its default and the chase table null.
                ParseConfig(new Hashtable(jsonFile.Values));
            }
        }

        /// <summary>
        /// Each key that is present overwrites its field and missing keys are skipped, which lets
        /// an override table change only a subset of settings. The direct (float)(double) and
        /// (int)(double) casts need the value to be boxed as a double; any other boxed type throws
        /// InvalidCastException.
        /// </summary>
        private void ParseAttribtues(Hashtable hash)
        {
            if (hash.ContainsKey(INVULNERABILITY_TIME_KEY))
            {
                m_InvulnerabilityTime = (float)(double)hash[INVULNERABILITY_TIME_KEY];
            }
            if (hash.ContainsKey(MAX_VELOCITY_X_KEY))
            {
                m_MaxVelocityX = (float)(double)hash[MAX_VELOCITY_X_KEY];
            }
            if (hash.ContainsKey(MORTAR_ACCELERATION_X_KEY))
            {
                m_MortarAccelerationX = (float)(double)hash[MORTAR_ACCELERATION_X_KEY];
            }
            if (hash.ContainsKey(ACCELERATION_X_KEY))
            {
                m_AccelerationX = (float)(double)hash[ACCELERATION_X_KEY];
            }
            if (hash.ContainsKey(ATTACKER_DISTANCE_TO_PLAYER_Y_KEY))
            {
                m_AttackerDistanceToPlayerY = (float)(double)hash[ATTACKER_DISTANCE_TO_PLAYER_Y_KEY];
            }
            if (hash.ContainsKey(ATTACK_CHARGE_TIME_KEY))
            {
                m_AttackChargeTime = (float)(double)hash[ATTACK_CHARGE_TIME_KEY];
            }
            if (hash.ContainsKey(ATTACK_INTERVAL_KEY))
            {
                m_AttackInterval = (float)(double)hash[ATTACK_INTERVAL_KEY];
            }
            if (hash.ContainsKey(ATTACK_WARNING_TIME_KEY))
            {
                m_AttackWarningTime = (float)(double)hash[ATTACK_WARNING_TIME_KEY];
            }
            if (hash.ContainsKey(ATTACK_VELOCITY_DELTA_Y_KEY))
            {
                m_AttackVelocityDeltaY = (float)(double)hash[ATTACK_VELOCITY_DELTA_Y_KEY];
            }
            if (hash.ContainsKey(ATTACK_END_DISTANCE_TO_PLAYER_Y_KEY))
            {
                m_AttackEndDistanceToPlayerY = (float)(double)hash[ATTACK_END_DISTANCE_TO_PLAYER_Y_KEY];
            }
            if (hash.ContainsKey(CATCH_UP_VELOCITY_DELTA_Y_KEY))
            {
                m_CatchUpVelocityDeltaY = (float)(double)hash[CATCH_UP_VELOCITY_DELTA_Y_KEY];
            }
            if (hash.ContainsKey(MAX_TOTAL_UNITS_KEY))
            {
                // Integer settings truncate toward zero, so 2.7 in the JSON becomes 2.
                m_MaxTotalUnits = (int)(double)hash[MAX_TOTAL_UNITS_KEY];
            }
            if (hash.ContainsKey(MAX_HEALTH_PER_UNIT_KEY))
            {
                m_MaxHealthPerUnit = (int)(double)hash[MAX_HEALTH_PER_UNIT_KEY];
            }
            if (hash.ContainsKey(TOTAL_HEALTH_KEY))
            {
                m_TotalHealth = (int)(double)hash[TOTAL_HEALTH_KEY];
            }
            if (hash.ContainsKey(MIN_UNITS_PER_WAVE_KEY))
            {
                m_MinUnitsPerWave = (int)(double)hash[MIN_UNITS_PER_WAVE_KEY];
            }
            if (hash.ContainsKey(MAX_UNITS_PER_WAVE_KEY))
            {
                m_MaxUnitsPerWave = (int)(double)hash[MAX_UNITS_PER_WAVE_KEY];
            }
            if (hash.ContainsKey(ATTACK_END_DELAY))
            {
                m_AttackEndDelay = (float)(double)hash[ATTACK_END_DELAY];
            }
            if (hash.ContainsKey(ATTACK_PLAYER_CHANCE))
            {
                m_AttackPlayerChance = (float)(double)hash[ATTACK_PLAYER_CHANCE];
            }
            if (hash.ContainsKey(MAX_CHASE_SECONDS))
            {
                // A new dictionary is built each time the key appears, so an override that
                // contains this table replaces the whole table instead of merging with it.
                ChaseStateMaxSecondsPerBossLevel = new Dictionary<int, float>();
                // Entries are keyed by the boss level written as a string, such as "1" or "2".
                Hashtable maxSecondsDict = hash[MAX_CHASE_SECONDS] as Hashtable;
                // The value carries forward between iterations. With FinalBossDifficulty 4 and
                // entries {"1": 8, "3": 12}, the loop produces 1→8, 2→8, 3→12, 4→12. If "1" is
                // absent, the levels before the first listed one get 10.
                float currentTimeRead = DEFAULT_MAX_CHASE_TIME_VALUE;
                for (int bossLevelIterator = 1; bossLevelIterator <= Singleton<BossDataManager>.Instance.FinalBossDifficulty; bossLevelIterator++)
                {
                    if (maxSecondsDict.ContainsKey(bossLevelIterator.ToString()))
                    {
                        // Convert.ToSingle accepts integer, double and numeric-string values,
                        // unlike the casts used for the scalar fields.
                        currentTimeRead = Convert.ToSingle(maxSecondsDict[bossLevelIterator.ToString()]);
                    }
                    // Each level is added once, because the loop visits each index once on a fresh
                    // dictionary.
                    ChaseStateMaxSecondsPerBossLevel.Add(bossLevelIterator, currentTimeRead);
                }
            }
        }

        private void LoadProgressionOverrides(Hashtable serialization)
        {
            // An empty table is given as the fallback value, so a config without overrides applies
            // none.
            Hashtable progressionOverrides = serialization.GetValue(PROGRESSION_OVERRIDES, new Hashtable());

            // The count returned by UpdateDifficultyLevel sets how many overrides are applied. A
            // count of 2 applies "0" and then "1", and "1" wins where both set a key. A count of
            // zero or less applies nothing.
            int currentLoopCount = Singleton<BossDataManager>.Instance.UpdateDifficultyLevel();
            for (int index = 0; index < currentLoopCount; index++)
            {
                // A missing index falls back to an empty table, which changes nothing, so gaps in
                // the numbering are harmless.
                Hashtable progressionOverride = progressionOverrides.GetValue(index.ToString(), new Hashtable());
                ParseAttribtues(progressionOverride);
            }
        }
    }
}
