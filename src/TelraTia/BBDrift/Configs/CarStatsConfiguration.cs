/*
 * Loads car tuning from the configuration named "Cars", made of shared stats and per-car data.
 * LoadFromJsonFile reads the Stats object first, filling prices, evolution limits, speeds and a
 * set of equation point patterns. It then reads the Cars object into one CarStatConfigData per
 * enum car. Each pattern is a list of integer-keyed points sorted by key, and every reload
 * replaces all of these values.
 */
using System.Collections.Generic;
using System.Collections;
using System;

using TelraTia.BBDrift.Common;
using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using TelraTia.SeededRandom;
using TelraTia.Utilities;
namespace TelraTia.BBDrift.Configs
{
    public class CarStatsConfiguration : ABTestableConfiguration
    {
        #region Constants
        private const string DATA_SERVER_CLIENT_KEY = "Cars";
        private const string CARS = "Cars";
        private const string STATS = "Stats";

        private const string UPGRADE_PRICES = "UpgradePrices";
        private const string MAX_EVOLUTION = "MaxEvolution";
        private const string LEVEL_COUNT_PER_EVOLUTION = "LevelCountPerEvolution";
        private const string BULLET_PER_MINUTE = "BulletsPerMinute";
        private const string STARTING_CAR_SPEED = "StartingCarSpeed";
        private const string MAX_CAR_SPEED = "MaxCarSpeed";
        private const string MIN_DAMAGE_FOR_INVULNERABILITY = "MinDamageRatioForInvulnerability";

        /// <summary>
        /// Per-car values read from one entry of the Cars object; the arrays come straight from the
        /// JSON with no length checks.
        /// </summary>
        public struct CarStatConfigData
        {
            public string Name { get; set; }
            public CarUtilities.eCars CarKey { get; set; }
            public int StartLevel { get; set; }

            public int[] EvolvePrices { get; set; }

            public int[] HealthLevels { get; set; }
            public int[] BlasterLevels { get; set; }
            public int[] BoostLevels { get; set; }
        }

        #region Equation Formulas
        private const string HEALTH_EQUATION = "Health_EquationPoints";
        private const string BLASTER_DPS_EQUATION = "BlasterDamageSecond_EquationPoints";
        private const string TRI_SHOT_ARMS_DPS_EQUATION = "TriShotArmsDamageSecond_EquationPoints";
        private const string HOMMING_MISSILE_DPS_EQUATION = "HomingMissileDamageSecond_EquationPoints";
        private const string LASER_DPS_EQUATION = "LaserDamageSecond_EquationPoints";
        private const string LASER_BOOST_DURATION_EQUATION = "LaserBoostDuration_EquationPoints";
        private const string HOMMING_BOOST_DURATION_EQUATION = "HommingBoostDuration_EquationPoints";
        private const string TRI_SHOT_BOOST_DURATION_EQUATION = "TriShotBoostDuration_EquationPoints";
        private const string MAGNET_DURATION_EQUATION = "MagnetDuration_EquationPoints";
        private const string SHIELD_DURATION_EQUATION = "ShieldDuration_EquationPoints";
        private const string MAGNET_RADIUS_EQUATION = "MagnetRadius_EquationPoints";
        private const string REPAIR_EQUATION = "Repair_EquationPoints";
        #endregion

        private const string EVOLVE_PRICE = "EvolvePrices";
        private const string START_LEVEL = "StartLevel";

        private const string HEALTH_LEVELS = "HealthLevels";
        private const string BLASTER_LEVELS = "BlasterLevels";
        private const string BOOST_LEVELS = "BoostLevels";
        #endregion

        #region Sub-Types
        /// <summary>
        /// Each pattern holds (key, value) points from one equation object in Stats, sorted by
        /// ascending integer key in DeserializePattern.
        /// </summary>
        public List<KeyValuePair<int, float>> HealthPattern { get; private set; }
        public List<KeyValuePair<int, float>> BlasterDamagePattern { get; private set; }
        public List<KeyValuePair<int, float>> LaserDamagePattern { get; private set; }
        public List<KeyValuePair<int, float>> HommingDamagePattern { get; private set; }
        public List<KeyValuePair<int, float>> TriShotArmsDamagePattern { get; private set; }
        public List<KeyValuePair<int, float>> LaserBoostDurationPattern { get; private set; }
        public List<KeyValuePair<int, float>> HommingBoostDurationPattern { get; private set; }
        public List<KeyValuePair<int, float>> TriShotBoostDurationPattern { get; private set; }
        public List<KeyValuePair<int, float>> MagnetDurationPattern { get; private set; }
        public List<KeyValuePair<int, float>> ShieldDurationPattern { get; private set; }
        public List<KeyValuePair<int, float>> MagnetRadiusPattern { get; private set; }
        public List<KeyValuePair<int, float>> RepairPattern { get; private set; }

        /// <summary>
        /// Holds only cars that had an entry in the JSON; absent cars are logged and left out, so
        /// readers should check for a missing key.
        /// </summary>
        public Dictionary<CarUtilities.eCars, CarStatConfigData> Cars { get; private set; }
        #endregion

        #region Data that will be loaded
        public int[] UpgradePrices { get; private set; }

        /// <summary>
        /// LevelCountPerEvolution and MaxEvolution are read as plain integers from Stats; nothing
        /// here checks that they agree with the lengths of the price arrays.
        /// </summary>
        public int LevelCountPerEvolution { get; private set; }
        public int MaxEvolution { get; private set; }

        /// <summary>
        /// Unlike the other loaded values these have public setters, so other code can change them
        /// until the next load overwrites them.
        /// </summary>
        public int BulletPerMinute { get; set; }
        public float StartingCarSpeed { get; set; }
        public float MaxCarSpeed { get; set; }
        public float MinDamageRatioForInvulnerability { get; set; }
        #endregion

        public override string Filename {
            get {
                // Returns the same text as DATA_SERVER_CLIENT_KEY, written out as a literal.
                return "Cars";
            }
        }
        protected override bool CanRefresh {
            get {
                return true;
            }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile) {
            // Statistics load before cars; if LoadStatistics throws, LoadCars does not run and
            // Cars keeps its previous contents.
            LoadStatistics(jsonFile);
            LoadCars(jsonFile);
        }

        private void LoadStatistics(JSONFile jsonFile) {
            Hashtable jsonStatistics = (Hashtable)jsonFile.GetObjectValue(STATS);
            UpgradePrices = TelraTia.BBDrift.Common.ConversionUtility.ObjectToArray<int>(jsonStatistics[UPGRADE_PRICES]);
            // Convert.ToInt32 and Convert.ToSingle turn a missing key, which the Hashtable returns
            // as null, into 0 rather than throwing; a value that is not numeric does throw.
            MaxEvolution = Convert.ToInt32(jsonStatistics[MAX_EVOLUTION]);
            LevelCountPerEvolution = Convert.ToInt32(jsonStatistics[LEVEL_COUNT_PER_EVOLUTION]);

            BulletPerMinute = Convert.ToInt32(jsonStatistics[BULLET_PER_MINUTE]);
            StartingCarSpeed = Convert.ToSingle(jsonStatistics[STARTING_CAR_SPEED]);
            MaxCarSpeed = Convert.ToSingle(jsonStatistics[MAX_CAR_SPEED]);
            MinDamageRatioForInvulnerability = Convert.ToSingle(jsonStatistics[MIN_DAMAGE_FOR_INVULNERABILITY]);

            // Each equation object must be present: a missing key casts to null, and
            // DeserializePattern then throws when it enumerates it, which stops the load.
            HealthPattern = DeserializePattern<float>((Hashtable)jsonStatistics[HEALTH_EQUATION]);

            BlasterDamagePattern = DeserializePattern<float>((Hashtable)jsonStatistics[BLASTER_DPS_EQUATION]);
            LaserDamagePattern = DeserializePattern<float>((Hashtable)jsonStatistics[LASER_DPS_EQUATION]);
            HommingDamagePattern = DeserializePattern<float>((Hashtable)jsonStatistics[HOMMING_MISSILE_DPS_EQUATION]);
            TriShotArmsDamagePattern = DeserializePattern<float>((Hashtable)jsonStatistics[TRI_SHOT_ARMS_DPS_EQUATION]);

            LaserBoostDurationPattern = DeserializePattern<float>((Hashtable)jsonStatistics[LASER_BOOST_DURATION_EQUATION]);
            HommingBoostDurationPattern = DeserializePattern<float>((Hashtable)jsonStatistics[HOMMING_BOOST_DURATION_EQUATION]);
            TriShotBoostDurationPattern = DeserializePattern<float>((Hashtable)jsonStatistics[TRI_SHOT_BOOST_DURATION_EQUATION]);
            MagnetDurationPattern = DeserializePattern<float>((Hashtable)jsonStatistics[MAGNET_DURATION_EQUATION]);
            ShieldDurationPattern = DeserializePattern<float>((Hashtable)jsonStatistics[SHIELD_DURATION_EQUATION]);

            MagnetRadiusPattern = DeserializePattern<float>((Hashtable)jsonStatistics[MAGNET_RADIUS_EQUATION]);
            RepairPattern = DeserializePattern<float>((Hashtable)jsonStatistics[REPAIR_EQUATION]);
        }
        private void LoadCars(JSONFile jsonFile) {
            // A fresh dictionary is built on each load, so code still holding the old dictionary
            // keeps the old data.
            Cars = new Dictionary<CarUtilities.eCars, CarStatConfigData>();
            Hashtable jsonCars = (Hashtable)jsonFile.GetObjectValue(CARS);
            // Iterates the enum rather than the JSON, so JSON entries whose names match no enum
            // member are ignored.
            foreach (CarUtilities.eCars car in Enum.GetValues(typeof(CarUtilities.eCars))) {
                // The lookup uses the enum member's name as the JSON key, for example BUMBLEBEE.
                Hashtable jsonCar = jsonCars.GetValue<Hashtable>(car.ToString());
                if (jsonCar != null) {
                    // StartLevel falls back to 0 when absent, since Convert.ToInt32 maps null to
                    // 0; the four arrays come from ConversionUtility.ObjectToArray.
                    var info = new CarStatConfigData {
                        Name = car.ToString(),
                        CarKey = car,
                        StartLevel = Convert.ToInt32(jsonCar[START_LEVEL]),
                        EvolvePrices = ConversionUtility.ObjectToArray<int>(jsonCar[EVOLVE_PRICE]),
                        HealthLevels = ConversionUtility.ObjectToArray<int>(jsonCar[HEALTH_LEVELS]),
                        BlasterLevels = ConversionUtility.ObjectToArray<int>(jsonCar[BLASTER_LEVELS]),
                        BoostLevels = ConversionUtility.ObjectToArray<int>(jsonCar[BOOST_LEVELS])
                    };

                    Cars.Add(car, info);
                } else {
                    Debudge.LogError(string.Format("CarStatsConfiguration, Car {0} was missing from config.", car));
                }
            }
        }
        /// <summary>
        /// Turns an equation object into points: each key is converted to int and each value to T
        /// with Convert.ChangeType, then the list is sorted by key. Example: {"10": 4.5, "2": 1}
        /// gives [(2, 1), (10, 4.5)], in numeric order rather than text order. Keys such as "2" and
        /// "02" both become 2 and are both kept, in an unspecified order because List.Sort is not
        /// stable.
        /// </summary>
        private List<KeyValuePair<int, T>> DeserializePattern<T>(Hashtable equationPoints) {
            var list = new List<KeyValuePair<int, T>>();
            foreach (DictionaryEntry data in equationPoints) {
                list.Add(new KeyValuePair<int, T>(Convert.ToInt32(data.Key), (T)Convert.ChangeType(data.Value, typeof(T))));
            }
            list.Sort((x, y) => x.Key.CompareTo(y.Key));
            return list;
        }
    }
}
