using System.Collections.Generic;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameScene.Cameras;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The part of <see cref="CarUtilities"/> that reads the game scene: the camera rectangle and the boss
    /// progression. It builds once those classes do.
    /// </summary>
    public static partial class CarUtilities
    {
        #region Constants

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
