using System.Collections.Generic;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.Extensions;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The characters, their stats and the pickups, with their display data, and the combat and camera-space
    /// functions that go with them, and those that read the game scene (the camera rectangle, the boss progression).
    /// Configs and saves name the enum values by their names.
    /// </summary>
    public static class CarUtilities
    {
        #region Enums

        public enum eCars
        {
            BUMBLEBEE,
            CAMARO,
            OPTIMUS_PRIME,
            ARCEE,
            SIDESWIPE,
            JAZZ,
            RATCHET,
            MOONRACER,
            MIRAGE,
            NOVASTAR,
            PROWL
        }

        public enum ePickup
        {
            NONE,
            NULL,
            SOFT_CURRENCY_PICKUP,
            HARD_CURRENCY_PICKUP,
            SCORE_PICKUP,
            MAGNET_PICKUP,
            REPAIR_PICKUP,
            DAMAGE_PICKUP,
            TRI_SHOT_PICKUP,
            LASER_PICKUP,
            SHIELD_PICKUP,
            HOMING_PICKUP
        }

        public enum eStat
        {
            BLASTER,
            HEALTH,
            BOOST
        }

        public enum eCharacterDifficulty
        {
            EASY,
            MEDIUM,
            HARD
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// How a character's stats are shown for a difficulty.
        /// </summary>
        public struct sCharacterDifficultyStyle
        {
            public eCharacterDifficulty Difficulty;
            public string HighlightSpriteID;
            public Color StatBackgroundTextColor;
            public Color StatIconColor;
            public string LevelIconRampProfile;
        }

        /// <summary>
        /// Where a character's name sprite is: the CharacterTitles atlas index and the sprite in it.
        /// </summary>
        public struct CharacterNameData
        {
            public int AtlasIndex;
            public int SpriteID;

            public CharacterNameData(int atlasIndex, int spriteID)
            {
                AtlasIndex = atlasIndex;
                SpriteID = spriteID;
            }
        }

        #endregion

        #region Constants

        private const string PICKUP_PATH_FORMAT = "Prefabs/Pickups/{0}";

        /// <summary>
        /// The name sprites, in character order in the first title atlas.
        /// </summary>
        public static readonly Dictionary<eCars, CharacterNameData> CAR_NAME_DATA = new Dictionary<eCars, CharacterNameData>
        {
            { eCars.BUMBLEBEE, new CharacterNameData(0, 0) },
            { eCars.CAMARO, new CharacterNameData(0, 1) },
            { eCars.OPTIMUS_PRIME, new CharacterNameData(0, 2) },
            { eCars.ARCEE, new CharacterNameData(0, 3) },
            { eCars.SIDESWIPE, new CharacterNameData(0, 4) },
            { eCars.JAZZ, new CharacterNameData(0, 5) },
            { eCars.RATCHET, new CharacterNameData(0, 6) },
            { eCars.MOONRACER, new CharacterNameData(0, 7) },
            { eCars.MIRAGE, new CharacterNameData(0, 8) },
            { eCars.NOVASTAR, new CharacterNameData(0, 9) },
            { eCars.PROWL, new CharacterNameData(0, 10) }
        };

        /// <summary>
        /// The colour-ramp profile of each character's level visuals.
        /// </summary>
        public static readonly IDictionary<eCars, string> CAR_TO_COLORAMP = new Dictionary<eCars, string>
        {
            { eCars.BUMBLEBEE, "Bumblebee" },
            { eCars.CAMARO, "Camaro" },
            { eCars.OPTIMUS_PRIME, "OptimusPrime" },
            { eCars.ARCEE, "Arcee" },
            { eCars.SIDESWIPE, "Sideswipe" },
            { eCars.JAZZ, "Jazz" },
            { eCars.RATCHET, "Ratchet" },
            { eCars.MOONRACER, "Moonracer" },
            { eCars.MIRAGE, "Mirage" },
            { eCars.NOVASTAR, "Novastar" },
            { eCars.PROWL, "Prowl" }
        };

        /// <summary>
        /// The back sprite of a character panel per evolution level.
        /// </summary>
        public static readonly string[] EVOLVE_BACK_SPRITE_NAMES =
        {
            "LV1_Back",
            "LV2_Back",
            "LV3_Back",
            "LV4_Back",
            "LV5_Back"
        };

        /// <summary>
        /// The boosts, whose effect grows with their upgrade level.
        /// </summary>
        public static readonly List<ePickup> UPGRADABLE_PICKUPS = new List<ePickup>
        {
            ePickup.MAGNET_PICKUP,
            ePickup.REPAIR_PICKUP,
            ePickup.DAMAGE_PICKUP,
            ePickup.SCORE_PICKUP,
            ePickup.TRI_SHOT_PICKUP,
            ePickup.LASER_PICKUP,
            ePickup.SHIELD_PICKUP,
            ePickup.HOMING_PICKUP
        };

        /// <summary>
        /// Highest gap between the boss difficulty and the character's level still EASY, then MEDIUM.
        /// </summary>
        private const int MAX_EASY_DIFFICULTY_GAP = 1;
        private const int MAX_MEDIUM_DIFFICULTY_GAP = 2;

        private static readonly Dictionary<eCharacterDifficulty, sCharacterDifficultyStyle> DIFFICULTY_STYLES = new Dictionary<eCharacterDifficulty, sCharacterDifficultyStyle>
        {
            {
                eCharacterDifficulty.EASY, new sCharacterDifficultyStyle
                {
                    Difficulty = eCharacterDifficulty.EASY,
                    HighlightSpriteID = "LevelHighlight_Easy",
                    StatBackgroundTextColor = new Color(0.2f, 0.8f, 0.2f, 1f),
                    StatIconColor = new Color(0.2f, 0.8f, 0.2f, 1f),
                    LevelIconRampProfile = "Difficulty_Easy"
                }
            },
            {
                eCharacterDifficulty.MEDIUM, new sCharacterDifficultyStyle
                {
                    Difficulty = eCharacterDifficulty.MEDIUM,
                    HighlightSpriteID = "LevelHighlight_Medium",
                    StatBackgroundTextColor = new Color(1f, 0.8f, 0.1f, 1f),
                    StatIconColor = new Color(1f, 0.8f, 0.1f, 1f),
                    LevelIconRampProfile = "Difficulty_Medium"
                }
            },
            {
                eCharacterDifficulty.HARD, new sCharacterDifficultyStyle
                {
                    Difficulty = eCharacterDifficulty.HARD,
                    HighlightSpriteID = "LevelHighlight_Hard",
                    StatBackgroundTextColor = new Color(0.9f, 0.2f, 0.2f, 1f),
                    StatIconColor = new Color(0.9f, 0.2f, 0.2f, 1f),
                    LevelIconRampProfile = "Difficulty_Hard"
                }
            }
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// The health of the object a collider belongs to.
        /// </summary>
        public static HealthComponent GetHealthComponent(Collider2D collider)
        {
            return collider.GetComponentInParent<HealthComponent>();
        }

        /// <summary>
        /// A stat's value at a level, from the (level, value) points of its equation sorted by level: linear
        /// between two points, the first or last value outside them.
        /// </summary>
        public static float GetStatValueInPattern(List<KeyValuePair<int, float>> pattern, int level)
        {
            if (level <= pattern[0].Key)
            {
                return pattern[0].Value;
            }

            for (int i = 1; i < pattern.Count; i++)
            {
                if (level <= pattern[i].Key)
                {
                    KeyValuePair<int, float> from = pattern[i - 1];
                    KeyValuePair<int, float> to = pattern[i];
                    return Mathf.Lerp(from.Value, to.Value, (float)(level - from.Key) / (to.Key - from.Key));
                }
            }

            return pattern[pattern.Count - 1].Value;
        }

        /// <summary>
        /// The pool name (loaded prefab path) of a pickup: Prefabs/Pickups/MagnetPickup for MAGNET_PICKUP.
        /// </summary>
        public static string GetPickupPath(ePickup pickup)
        {
            return string.Format(PICKUP_PATH_FORMAT, pickup.ToString().EnumToAssetName());
        }

        /// <summary>
        /// Where a projectile fired now from the shooter at the given speed meets a target moving at constant
        /// velocity; the target's position when it cannot be reached.
        /// </summary>
        public static Vector2 CalculateInterception(Vector2 shooterPosition, float projectileSpeed, Vector2 targetPosition, Vector2 targetVelocity)
        {
            // |toTarget + velocity * t| = speed * t, i.e. a t^2 + b t + c = 0.
            Vector2 toTarget = targetPosition - shooterPosition;
            float a = Vector2.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
            float b = 2f * Vector2.Dot(toTarget, targetVelocity);
            float c = Vector2.Dot(toTarget, toTarget);

            float time = -1f;
            if (Mathf.Abs(a) < Mathf.Epsilon)
            {
                if (Mathf.Abs(b) > Mathf.Epsilon)
                {
                    time = -c / b;
                }
            }
            else
            {
                float discriminant = b * b - 4f * a * c;
                if (discriminant >= 0f)
                {
                    float root = Mathf.Sqrt(discriminant);
                    float first = (-b - root) / (2f * a);
                    float second = (-b + root) / (2f * a);

                    time = Mathf.Min(first, second);
                    if (time < 0f)
                    {
                        time = Mathf.Max(first, second);
                    }
                }
            }

            if (time < 0f)
            {
                return targetPosition;
            }

            return targetPosition + targetVelocity * time;
        }

        /// <summary>
        /// How hard the current boss is for a character: the boss difficulty level less the character's
        /// evolution level (both from 1), graded EASY, MEDIUM or HARD.
        /// </summary>
        public static sCharacterDifficultyStyle GetDifficulty(eCars car)
        {
            int characterLevel = SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(car) + 1;
            int gap = Singleton<BossDataManager>.Instance.DifficultyLevel - characterLevel;

            eCharacterDifficulty difficulty = eCharacterDifficulty.HARD;
            if (gap <= MAX_EASY_DIFFICULTY_GAP)
            {
                difficulty = eCharacterDifficulty.EASY;
            }
            else if (gap <= MAX_MEDIUM_DIFFICULTY_GAP)
            {
                difficulty = eCharacterDifficulty.MEDIUM;
            }

            return DIFFICULTY_STYLES[difficulty];
        }

        /// <summary>
        /// A world position in the viewport of the game camera, measured on the camera rectangle of the
        /// controller (<see cref="CamerasController.GetScreenEdges"/>), which leaves out the shake's roll.
        /// </summary>
        public static Vector2 WorldToViewportPoint(Camera camera, CamerasController camerasController, Vector3 worldPosition)
        {
            Vector4 edges = camerasController.GetScreenEdges();

            return new Vector2((worldPosition.x - edges.x) / (edges.y - edges.x),
                               (worldPosition.y - edges.w) / (edges.z - edges.w));
        }

        /// <summary>
        /// The world position of a viewport point of the game camera, on the same rectangle as
        /// <see cref="WorldToViewportPoint"/>.
        /// </summary>
        public static Vector2 ViewportToWorldPoint(Camera camera, CamerasController camerasController, Vector2 viewportPosition)
        {
            Vector4 edges = camerasController.GetScreenEdges();

            return new Vector2(Mathf.LerpUnclamped(edges.x, edges.y, viewportPosition.x),
                               Mathf.LerpUnclamped(edges.w, edges.z, viewportPosition.y));
        }

        #endregion
    }
}
