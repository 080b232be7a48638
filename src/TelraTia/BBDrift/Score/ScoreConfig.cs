using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraTia.JsonUtilities;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.Score
{
	/// <summary>
	/// Starts from the defaults below; ParseConfig overwrites them from the file named by Filename.
	/// </summary>
	public class ScoreConfig : GameplayABTestableConfiguration
	{
		internal static class Defaults
		{
			public static readonly List<int> MULTIPLIERS = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
			/// <summary>
			/// Entry i is the fill needed to leave multiplier index i, so this list needs an entry
			/// for every index of Multipliers.
			/// </summary>
			public static readonly List<int> SCORE_PER_MULTIPLIER_INCREMENT = new List<int>() { 10, 20, 30, 40, 50, 60, 70, 80, 90, SCORE_FACTOR };
			public const int SCORE_FACTOR = 100;
			public const float DISTANCE_SCORE_INCREMENT = 10.0f;
			public static readonly Dictionary<ScoreController.eScoreType, int> SCORE_LOOKUP = new Dictionary<ScoreController.eScoreType, int>()
			{
				{ ScoreController.eScoreType.DISTANCE, 1 },
				{ ScoreController.eScoreType.NEAR_MISS, 1 },
				{ ScoreController.eScoreType.ENTITY_HIT, 1 },
				{ ScoreController.eScoreType.ENTITY_AVOID, 1 },
				{ ScoreController.eScoreType.ENTITY_DESTROY, 1 },
				{ ScoreController.eScoreType.RAMMER_HIT, 1 },
				{ ScoreController.eScoreType.RAMMER_DESTROY, 1 },
				{ ScoreController.eScoreType.BASE_DESTROY, 1 },
			};
			public static readonly List<CharacterLevelMultiplierInfo> CHARACTER_MULTIPLIER_LOOKUP = new List<CharacterLevelMultiplierInfo>() { new CharacterLevelMultiplierInfo() };
		}

		public class CharacterLevelMultiplierInfo
		{
			public int ScoreMultiplier = 1;
			public int SoftCurrencyMultiplier = 1;
		}

		internal static class SerializationKeys
		{
			public const string FILENAME = "ScoreConfig";
			public const string MULTIPLIERS = "Multipliers";
			public const string SCORE_PER_MULTIPLIER_INCREMENT = "ScorePerMultiplierIncrement";
			public const string SCORE_FACTOR = "ScoreFactor";
			public const string DISTANCE_SCORE_INCREMENT = "DistanceScoreIncrement";
			public const string SCORE_LOOKUP_TABLE = "ScoreLookup";
			public const string CHARACTER_MULTIPLIER_LOOKUP_TABLE = "CharacterLevelMultipliers";
			public const string CHARACTER_SCORE_MULTIPLIER = "ScoreMultiplier";
			public const string CHARACTER_SOFT_CURRENCY_MULTIPLIER = "SoftCurrencyMultiplier";
		}

		public List<int> Multipliers = new List<int>(Defaults.MULTIPLIERS);
		public List<int> ScorePerMultiplierIncrement = new List<int>(Defaults.SCORE_PER_MULTIPLIER_INCREMENT);
		public int ScoreFactor = 100;
		public float DistanceScoreIncrement = 10.0f;
		public Dictionary<ScoreController.eScoreType, int> ScoreLookup = new Dictionary<ScoreController.eScoreType, int>(Defaults.SCORE_LOOKUP);
		public List<CharacterLevelMultiplierInfo> CharacterLevelMultipliers = new List<CharacterLevelMultiplierInfo>(Defaults.CHARACTER_MULTIPLIER_LOOKUP);

		public override string Filename { get { return SerializationKeys.FILENAME; } }

		/// <summary>
		/// Gets the character's score multiplier. This is based on their current evolution level,
		/// one being the base, not their raw level
		/// </summary>
		/// <returns>The character score multiplier.</returns>
		/// <param name="characterLevel">Character level.</param>
		public int GetCharacterScoreMultiplier(int characterLevel)
		{
			if (CharacterLevelMultipliers != null)
			{
				// Levels past the last entry use the last entry; characterLevel must not be
				// negative.
				int clampedLevel = Mathf.Min(characterLevel, CharacterLevelMultipliers.Count - 1);
				return CharacterLevelMultipliers[clampedLevel].ScoreMultiplier;
			}

			return 1;
		}

		/// <summary>
		/// Gets the character's soft currency multiplier. This is based on their current evolution level,
		/// one being the base, not their raw level
		/// </summary>
		/// <returns>The character soft currency multiplier.</returns>
		/// <param name="characterLevel">Character level.</param>
		public int GetCharacterSoftCurrencyMultiplier(int characterLevel)
		{
			if (CharacterLevelMultipliers != null)
			{
				int clampedLevel = Mathf.Min(characterLevel, CharacterLevelMultipliers.Count - 1);
				return CharacterLevelMultipliers[clampedLevel].SoftCurrencyMultiplier;
			}

			return 1;
		}

		protected override void LoadFromJsonFile(JSONFile jsonFile)
		{
			if (jsonFile != null)
			{
				ParseConfig(new Hashtable(jsonFile.Values));
			}
		}

		private void ParseConfig(Hashtable hash)
		{
			// Each list is cleared and refilled, and a missing key falls back to the defaults;
			// int.Parse throws on an entry that is not an integer.
			Multipliers.Clear();
			ArrayList multipliers = hash.GetValue<ArrayList>(SerializationKeys.MULTIPLIERS,
												new ArrayList(Defaults.MULTIPLIERS));
			for (int i = 0; i < multipliers.Count; i++)
			{
				Multipliers.Add(int.Parse(multipliers[i].ToString()));
			}

			ScorePerMultiplierIncrement.Clear();
			ArrayList scorePerMultiplierIncrement = hash.GetValue<ArrayList>(SerializationKeys.SCORE_PER_MULTIPLIER_INCREMENT,
												new ArrayList(Defaults.SCORE_PER_MULTIPLIER_INCREMENT));
			for (int i = 0; i < scorePerMultiplierIncrement.Count; i++)
			{
				ScorePerMultiplierIncrement.Add(int.Parse(scorePerMultiplierIncrement[i].ToString()));
			}

			// A missing key keeps the current value.
			ScoreFactor = hash.GetValue<int>(SerializationKeys.SCORE_FACTOR, ScoreFactor);
			DistanceScoreIncrement = hash.GetValue<float>(SerializationKeys.DISTANCE_SCORE_INCREMENT, DistanceScoreIncrement);

			// Only types named in the file are kept, so a partial table leaves the other types
			// absent and GetScoreForType returns 0 for them.
			ScoreLookup.Clear();
			Hashtable lookup = hash.GetValue<Hashtable>(SerializationKeys.SCORE_LOOKUP_TABLE, new Hashtable(Defaults.SCORE_LOOKUP));
			foreach (object key in lookup.Keys)
			{
				// Enum.Parse throws on a key that is not an eScoreType name.
				ScoreController.eScoreType type = (ScoreController.eScoreType)System.Enum.Parse(typeof(ScoreController.eScoreType), key.ToString());

				int score = 1;
				// On failure TryParse overwrites the 1 and stores 0.
				int.TryParse(lookup[key].ToString(), out score);

				ScoreLookup[type] = score;
			}

			// A missing table passes null, which ends in the single default entry below.
			ArrayList characterLevelMultipliers = hash.GetValue<ArrayList>(SerializationKeys.CHARACTER_MULTIPLIER_LOOKUP_TABLE, null);
			ParseCharacterLevelMultipliers(characterLevelMultipliers);
		}

		private void ParseCharacterLevelMultipliers(ArrayList characterLevelMultipliers)
		{
			CharacterLevelMultipliers.Clear();
			if (characterLevelMultipliers != null)
			{
				// Here we parse the character level multipliers, but rather than storing hte true values, we store the composite
				// values for each level, so at run-time, we don't have to the calculate the product of multipliers every time
				int scoreMultiplier = 1;
				// Example: per-level values 2, 3 and 1 are stored as 2, 6 and 6. Entries that are
				// not tables are skipped, so later entries move down a level.
				for (int i = 0; i < characterLevelMultipliers.Count; i++)
				{
					Hashtable multiplierInfoTable = characterLevelMultipliers[i] as Hashtable;
					if (multiplierInfoTable != null)
					{
						CharacterLevelMultiplierInfo multiplierInfo = new CharacterLevelMultiplierInfo();

						// Multiply this level's score multiplier by the score multiplier of the previous level, thereby storing the composite multiplier for this level
						scoreMultiplier *= multiplierInfoTable.GetValue<int>(SerializationKeys.CHARACTER_SCORE_MULTIPLIER, 1);
						multiplierInfo.ScoreMultiplier = scoreMultiplier;

						// We don't need to store the composite value here, since the soft currency multiplier is used only to multiply the soft currency from the current run
						multiplierInfo.SoftCurrencyMultiplier = multiplierInfoTable.GetValue<int>(SerializationKeys.CHARACTER_SOFT_CURRENCY_MULTIPLIER, 1);

						CharacterLevelMultipliers.Add(multiplierInfo);
					}
				}
			}

			// If somehow my parsing goes awry, revert to the default set of level multipliers
			if (CharacterLevelMultipliers.Count == 0)
			{
				// Guarantees at least one entry, so the level lookups never index an empty list.
				CharacterLevelMultipliers = new List<CharacterLevelMultiplierInfo>(Defaults.CHARACTER_MULTIPLIER_LOOKUP);
			}
		}
	}
}
