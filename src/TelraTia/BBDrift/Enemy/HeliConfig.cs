/*
 * Holds ten-entry tuning lists for bullet, missile and laser attacks and for health, read from the
 * JSON file named by Filename. Each list starts as a shared Defaults list. When LoadFromJsonFile
 * receives a file, ParseConfig replaces every list with a new one read under its key, with the
 * matching default passed as the fallback value.
 */
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class HeliConfig : GameplayABTestableConfiguration
    {
        #region Constants

        /// <summary>
        /// JSON keys read by ParseConfig. The speed keys are plural while the damage keys are not,
        /// so the strings have to match the file exactly.
        /// </summary>
        internal static class SerializationKeys
        {
            // File name
            public const string FILENAME = "HeliConfig";

            // Attack keys
            public const string BULLET_DAMAGE  = "BulletDamage";
            public const string BULLET_SPEED   = "BulletSpeeds";
            public const string MISSILE_DAMAGE = "MissileDamage";
            public const string MISSILE_SPEED  = "MissileSpeeds";
            public const string LASER_DAMAGE   = "LaserDamage";

            // Health key
            public const string HEALTH = "Health";
        }

        /// <summary>
        /// Fallback values. Until ParseConfig runs, the public fields point at these same list
        /// instances rather than copies.
        /// </summary>
        internal static class Defaults
        {
            // Attack defaults
            public static readonly List<float> BULLET_DAMAGE  = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<float> BULLET_SPEED   = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<float> MISSILE_DAMAGE = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<float> MISSILE_SPEED  = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<float> LASER_DAMAGE   = new List<float> { 15f, 15f, 15f, 20f, 20f, 20f, 25f, 25f, 25f, 25f };
            public static readonly List<float> HEALTH         = new List<float> { 300f, 300f, 300f, 300f, 300f, 300f, 300f, 300f, 300f, 300f };
        }
        #endregion

        #region Member Variables
        public List<float> BulletSpeeds = Defaults.BULLET_SPEED;
        public List<float> BulletDamage = Defaults.BULLET_DAMAGE;

        public List<float> MissileSpeeds = Defaults.MISSILE_SPEED;
        public List<float> MissileDamage = Defaults.MISSILE_DAMAGE;

        public List<float> LaserDamage = Defaults.LASER_DAMAGE;

        public List<float> Health = Defaults.HEALTH;

        public override string Filename { get { return SerializationKeys.FILENAME; } }

        #endregion
        #region Protected Methods

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            // A null file leaves every list at its current value.
            if (jsonFile != null)
            {
                // Works on a Hashtable copy of the parsed values.
                ParseConfig(new Hashtable(jsonFile.Values));
            }
        }

        #endregion
        #region Private Methods

        private void ParseConfig(Hashtable hash)
        {
            BulletSpeeds = ParseList(hash, SerializationKeys.BULLET_SPEED, Defaults.BULLET_SPEED);
            BulletDamage = ParseList(hash, SerializationKeys.BULLET_DAMAGE, Defaults.BULLET_DAMAGE);

            MissileSpeeds = ParseList(hash, SerializationKeys.MISSILE_SPEED, Defaults.MISSILE_SPEED);
            MissileDamage = ParseList(hash, SerializationKeys.MISSILE_DAMAGE, Defaults.MISSILE_DAMAGE);

            LaserDamage = ParseList(hash, SerializationKeys.LASER_DAMAGE, Defaults.LASER_DAMAGE);

            Health = ParseList(hash, SerializationKeys.HEALTH, Defaults.HEALTH);
        }

        /// <summary>
        /// Each entry goes through ToString and Convert.ChangeType, so JSON integers, decimals or
        /// numeric strings all become T, for example 15 and "20.5" become 15f and 20.5f. A present
        /// but empty array gives an empty list, not the defaults. A non-numeric entry makes
        /// ChangeType throw.
        /// </summary>
        private List<T> ParseList<T>(Hashtable hash, string listKey, List<T> defaultList)
        {
            List<T>  returnList = new List<T>();
            // The default list is copied into an ArrayList so it has the same shape as a parsed
            // JSON array.
            ArrayList list      = hash.GetValue(listKey, new ArrayList(defaultList));
            for(int i = 0; i < list.Count; ++i)
            {
                returnList.Add((T)System.Convert.ChangeType(list[i].ToString(), typeof(T)));
            }

            return returnList;
        }

        #endregion
    }
}
