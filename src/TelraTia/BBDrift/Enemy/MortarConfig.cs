/*
 * Holds the mortar enemy's tunable values; each one starts from a Defaults entry and is
 * overwritten from the JSON file named by Filename. LoadFromJsonFile copies the file's values into
 * a Hashtable, and ParseConfig reads each field by its SerializationKeys string, passing the
 * matching Defaults entry as the fallback. A file that omits a key therefore leaves that field at
 * its default. A null file skips parsing and leaves every field as it was. Most values are lists,
 * and MortarCoordinator reads Health by difficulty level, clamped to the last entry, so a
 * single-entry list gives the same value at every level.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Serialization;
using TelraTia.JsonUtilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarConfig : GameplayABTestableConfiguration
    {
        /// <summary>
        /// These fallback values serve both as field initializers and as ParseConfig fallbacks;
        /// being static readonly lists, the fields start out referring to these same instances.
        /// </summary>
        internal static class Defaults
        {
            /// <summary>
            /// Three weights that sum to 100 (10 + 20 + 70).
            /// </summary>
            public static readonly List<float> DIFFICULTY_WEIGHTS = new List<float> { 10f, 20f, 70f };

            public const int MIN_SHOT_PATTERNS = 4;
            public static readonly List<int> NUM_CAR_TARGET_SHOTS = new List<int> { 1 };
            /// <summary>
            /// Ten entries, rising in steps of 5 from 15 to 25.
            /// </summary>
            public static readonly List<float> AIM_SPEEDS = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<Vector2> AIM_TIME_RANGE = new List<Vector2> { new Vector2(1f, 3f) };
            public static readonly List<Vector2> SHOT_INTERVAL_RANGE = new List<Vector2> { new Vector2(0.5f, 1.0f) };
            public static readonly List<Vector2> RANDOM_SPEED_RANGE = new List<Vector2> { new Vector2(1f, 3f) };
            public static readonly List<float> CONTINUOUS_FIRE_AIM_TIME = new List<float> { 1.0f };

            public static readonly List<float> MISSILE_DAMAGE = new List<float> { 25f };
            public static readonly List<float> MISSILE_SPEED = new List<float> { 30f };
            public static readonly List<float> MISSILE_DELAY = new List<float> { 0.4f };
            public static readonly List<int> NUM_MISSILES = new List<int> { 4 };

            public static readonly List<float> LASER_DAMAGE = new List<float> { 3f };
            public static readonly List<float> LASER_DURATION = new List<float> { 1.5f };

            /// <summary>
            /// A single entry, so the coordinator's clamped lookup gives 12 health at any
            /// difficulty unless the file supplies more entries.
            /// </summary>
            public static readonly List<int> HEALTH = new List<int> { 12 };
        }

        /// <summary>
        /// JSON key names, which must match the file's keys exactly; FILENAME is also what Filename
        /// returns.
        /// </summary>
        internal static class SerializationKeys
        {
            public const string FILENAME = "MortarConfig";
            public const string DIFFICULTY_WEIGHTS = "DifficultyWeights";
            public const string MIN_SHOT_PATTERNS = "MinShotPatterns";
            public const string NUM_CAR_TARGET_SHOTS = "NumCarTargetShots";
            public const string AIM_SPEEDS = "AimSpeeds";
            public const string AIM_TIME_RANGE = "AimTimeRange";
            public const string SHOT_INTERVAL_RANGE = "ShotIntervalRange";
            public const string RANDOM_SPEED_RANGE = "RandomSpeedRange";
            public const string CONTINUOUS_FIRE_AIM_TIME = "ContinuousFireAimTime";
            public const string MISSILE_DAMAGE = "MissileDamage";
            public const string MISSILE_SPEED = "MissileSpeed";
            public const string MISSILE_DELAY = "MissileDelay";
            public const string NUM_MISSILES = "NumMissiles";
            public const string LASER_DAMAGE = "LaserDamage";
            public const string LASER_DURATION = "LaserDuration";
            public const string HEALTH = "Health";
        }

        public override string Filename { get { return SerializationKeys.FILENAME; } }

        public List<float> DifficultyWeights = Defaults.DIFFICULTY_WEIGHTS;

        /// <summary>
        /// The only scalar setting, so it is read with GetValue rather than ParseList.
        /// </summary>
        public int MinShotPatterns = Defaults.MIN_SHOT_PATTERNS;
        public List<int> NumCarTargetShots = Defaults.NUM_CAR_TARGET_SHOTS;
        public List<float> AimSpeeds = Defaults.AIM_SPEEDS;
        public List<Vector2> AimTimeRange = Defaults.AIM_TIME_RANGE;
        public List<Vector2> ShotIntervalRange = Defaults.SHOT_INTERVAL_RANGE;
        public List<Vector2> RandomSpeedRange = Defaults.RANDOM_SPEED_RANGE;
        /// <summary>
        /// The plural field name differs from its singular key and default; ParseConfig makes the
        /// mapping.
        /// </summary>
        public List<float> ContinuousFireAimTimes = Defaults.CONTINUOUS_FIRE_AIM_TIME;

        public List<float> MissileDamage = Defaults.MISSILE_DAMAGE;
        public List<float> MissileSpeed = Defaults.MISSILE_SPEED;
        public List<float> MissileDelay = Defaults.MISSILE_DELAY;
        public List<int> NumMissiles = Defaults.NUM_MISSILES;

        public List<float> LaserDamage = Defaults.LASER_DAMAGE;
        public List<float> LaserDuration = Defaults.LASER_DURATION;

        public List<int> Health = Defaults.HEALTH;

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                // A new Hashtable is built over the file's values, and parsing reads only from
                // that table.
                ParseConfig(new Hashtable(jsonFile.Values));
            }
        }

        private void ParseConfig(Hashtable hash)
        {
            // Each assignment replaces the whole field, so a value from an earlier load does not
            // survive a later load that omits the key; the field reverts to its default.
            DifficultyWeights = hash.ParseList(SerializationKeys.DIFFICULTY_WEIGHTS, Defaults.DIFFICULTY_WEIGHTS);

            MinShotPatterns = hash.GetValue(SerializationKeys.MIN_SHOT_PATTERNS, Defaults.MIN_SHOT_PATTERNS);
            NumCarTargetShots = hash.ParseList(SerializationKeys.NUM_CAR_TARGET_SHOTS, Defaults.NUM_CAR_TARGET_SHOTS);
            AimSpeeds = hash.ParseList(SerializationKeys.AIM_SPEEDS, Defaults.AIM_SPEEDS);
            AimTimeRange = hash.ParseVector2List(SerializationKeys.AIM_TIME_RANGE, Defaults.AIM_TIME_RANGE);
            ShotIntervalRange = hash.ParseVector2List(SerializationKeys.SHOT_INTERVAL_RANGE, Defaults.SHOT_INTERVAL_RANGE);
            RandomSpeedRange = hash.ParseVector2List(SerializationKeys.RANDOM_SPEED_RANGE, Defaults.RANDOM_SPEED_RANGE);
            ContinuousFireAimTimes = hash.ParseList(SerializationKeys.CONTINUOUS_FIRE_AIM_TIME, Defaults.CONTINUOUS_FIRE_AIM_TIME);

            MissileDamage = hash.ParseList(SerializationKeys.MISSILE_DAMAGE, Defaults.MISSILE_DAMAGE);
            MissileSpeed = hash.ParseList(SerializationKeys.MISSILE_SPEED, Defaults.MISSILE_SPEED);
            MissileDelay = hash.ParseList(SerializationKeys.MISSILE_DELAY, Defaults.MISSILE_DELAY);
            NumMissiles = hash.ParseList(SerializationKeys.NUM_MISSILES, Defaults.NUM_MISSILES);

            LaserDamage = hash.ParseList(SerializationKeys.LASER_DAMAGE, Defaults.LASER_DAMAGE);
            LaserDuration = hash.ParseList(SerializationKeys.LASER_DURATION, Defaults.LASER_DURATION);

            Health = hash.ParseList(SerializationKeys.HEALTH, Defaults.HEALTH);
        }
    }
}
