using System.Collections;
using System.Collections.Generic;
using TelraTia.BBDrift.Serialization;
using TelraTia.JsonUtilities;
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
	/// <summary>
	/// Tuning for hard-currency rewards, read from the JSON file named by Filename. Each key
	/// missing from the file keeps its default.
	/// </summary>
	public class DynamicHardCurrencyConfig :
		GameplayABTestableConfiguration
	{
		public int SegmentGroupCount = Defaults.SEGMENT_GROUP_COUNT;

		public float BackupExtraHardCurrencyChance = Defaults.CALL_FOR_BACKUP_EXTRA_HC_CHANCE;
		
		/// <summary>
		/// How much extra HC the player receives when they call for backup.
		/// </summary>
		public int BackupExtraHardCurrencyAmount = Defaults.CALL_FOR_BACKUP_EXTRA_HC_AMOUNT;
		
		/// <summary>
		/// After X amount of progressions in a level, the player wil receive either HC or XP. Currently equates
		/// to the amount of speed upgrades the player would receive.
		/// </summary>
		public int StatUpgradeCount = Defaults.STAT_UPGRADE_COUNT;

		/// <summary>
		/// When waiting for a character purchase, this is the amount of times we will refresh
		/// our estimated average character price. This is used to drive the dynamic HC table.
		/// </summary>
		public int CharacterPurchaseLoopCount = Defaults.LOOP_COUNT_CHARACTER_PURCHASE;

		/// <summary>
		/// When waiting for a HC purchase, this is the amount of times we will refresh
		/// our estimated average character price. This is used to drive the dynamic HC table.
		/// </summary>
		public int HardCurrencyPurchaseLoopCount = Defaults.LOOP_COUNT_HC_PURCHASE;
		
		/// <summary>
		/// Similar to the above but for ad watches.
		/// </summary>
		public int AdWatchLoopCount = Defaults.LOOP_COUNT_AD_WATCH;

		/// <summary>
		/// This is the basic table of weights that determine how much HC the player is rewarded if they die early in a level before the player
		/// would receive speed upgrades (is less than the Stat Upgrade Count segment groups).
		/// </summary>
		public Dictionary<int, float> BasicHardCurrencyWeights = Defaults.BASIC_HC_WEIGHTS;
		
		/// <summary>
		/// If the player receives a speed upgrade, we'll award their HC on another weighted table. This is the dictionary that
		/// determines how that weighed list will look. It's more favorable towards the player.
		/// </summary>
		public Dictionary<int, float> MadeStatUpgradeCurrencyWeights = Defaults.MADE_STAT_UPGRADE_HC_WEIGHTS;

		/// <summary>
		/// Same idea as the one above, but for if the player has just purchased a new character or some amount of HC from the Shop.
		/// </summary>
		public Dictionary<int, float> MadePurchaseCurrencyWeights = Defaults.MADE_PURCHASE_HC_WEIGHTS;

		/// <summary>
		/// This weighted list is only used when the player agrees to watching an ad, and it determines how much HC the player will get.
		/// </summary>
		public Dictionary<int, float> AdWatchCurrencyWeights = Defaults.WATCHED_AD_HC_WEIGHTS;

		/// <summary>
		/// Has no initializer, so it stays 0 until a file is loaded, while the other fields start
		/// at their defaults.
		/// </summary>
		public float MaxHoursSinceLastCrystal;

		public override string Filename => SerializationKeys.FILENAME;

		protected override void LoadFromJsonFile(JSONFile jsonFile)
		{
			// With no file, every field keeps its current value.
			if (jsonFile != null)
			{
				// The file's values are copied into a Hashtable so the GetValue and
				// ParseDictionary helpers can read them.
				ParseConfig(new Hashtable(jsonFile.Values));
			}
		}

		private void ParseConfig(Hashtable hash)
		{
			SegmentGroupCount = hash.GetValue(SerializationKeys.SEGMENT_GROUP_COUNT, Defaults.SEGMENT_GROUP_COUNT);
			BackupExtraHardCurrencyChance = hash.GetValue(SerializationKeys.CALL_FOR_BACKUP_EXTRA_HC_CHANCE, Defaults.CALL_FOR_BACKUP_EXTRA_HC_CHANCE);
			BackupExtraHardCurrencyAmount = hash.GetValue(SerializationKeys.CALL_FOR_BACKUP_EXTRA_HC_AMOUNT, Defaults.CALL_FOR_BACKUP_EXTRA_HC_AMOUNT);
			StatUpgradeCount = hash.GetValue(SerializationKeys.STAT_UPGRADE_COUNT, Defaults.STAT_UPGRADE_COUNT);
			
			CharacterPurchaseLoopCount = hash.GetValue(SerializationKeys.LOOP_COUNT_CHARACTER_PURCHASE, Defaults.LOOP_COUNT_CHARACTER_PURCHASE);
			HardCurrencyPurchaseLoopCount = hash.GetValue(SerializationKeys.LOOP_COUNT_HC_PURCHASE, Defaults.LOOP_COUNT_HC_PURCHASE);
			AdWatchLoopCount = hash.GetValue(SerializationKeys.LOOP_COUNT_AD_WATCH, Defaults.LOOP_COUNT_AD_WATCH);
			
			MaxHoursSinceLastCrystal = hash.GetValue(SerializationKeys.MAX_HOURS_SINCE_LAST_CRYSTAL, Defaults.MAX_HOURS_SINCE_LAST_CRYSTAL);
			// Keys are converted to int and weights to float.
			BasicHardCurrencyWeights = hash.ParseDictionary(SerializationKeys.BASIC_HC_WEIGHTS, Defaults.BASIC_HC_WEIGHTS, SerializationUtilities.ConvertToInt, SerializationUtilities.ConvertToFloat);
			MadeStatUpgradeCurrencyWeights = hash.ParseDictionary(SerializationKeys.MADE_STAT_UPGRADE_HC_WEIGHTS, Defaults.MADE_STAT_UPGRADE_HC_WEIGHTS, SerializationUtilities.ConvertToInt, SerializationUtilities.ConvertToFloat);
			MadePurchaseCurrencyWeights = hash.ParseDictionary(SerializationKeys.MADE_PURCHASE_HC_WEIGHTS, Defaults.MADE_PURCHASE_HC_WEIGHTS, SerializationUtilities.ConvertToInt, SerializationUtilities.ConvertToFloat);
			AdWatchCurrencyWeights = hash.ParseDictionary(SerializationKeys.WATCHED_AD_HC_WEIGHTS, Defaults.WATCHED_AD_HC_WEIGHTS, SerializationUtilities.ConvertToInt, SerializationUtilities.ConvertToFloat);
		}

		/// <summary>
		/// These strings must match the keys in the JSON file. Several differ from the field names;
		/// BasicHardCurrencyWeights is read from "BasicWeights".
		/// </summary>
		internal static class SerializationKeys
		{
			public const string FILENAME = "DynamicHardCurrencyConfig";
			public const string SEGMENT_GROUP_COUNT = "SegmentGroupCount";
			public const string CALL_FOR_BACKUP_EXTRA_HC_CHANCE = "CallForBackupHardCurrencyChance";
			public const string CALL_FOR_BACKUP_EXTRA_HC_AMOUNT = "CallForBackupHardCurrencyAmount";
			public const string STAT_UPGRADE_COUNT = "StatUpgradeCount";
			
			public const string LOOP_COUNT_CHARACTER_PURCHASE = "CharacterPurchaseLoopCount";
			public const string LOOP_COUNT_HC_PURCHASE = "HardCurrencyPurchaseLoopCount";
			public const string LOOP_COUNT_AD_WATCH = "AdWatchLoopCount";

			public const string MAX_HOURS_SINCE_LAST_CRYSTAL = "MaxHoursSinceLastCrystal";
			public const string BASIC_HC_WEIGHTS = "BasicWeights";
			public const string MADE_STAT_UPGRADE_HC_WEIGHTS = "StatUpgradeWeights";
			public const string MADE_PURCHASE_HC_WEIGHTS = "PurchaseWeights";
			public const string WATCHED_AD_HC_WEIGHTS = "AdWatchWeights";

		}

		internal static class Defaults
		{
			/// <summary>
			/// These are static and not readonly, so a change here affects every instance created
			/// afterwards.
			/// </summary>
			public static int SEGMENT_GROUP_COUNT = 100;
			public static float CALL_FOR_BACKUP_EXTRA_HC_CHANCE = 0.75f;
			public static int CALL_FOR_BACKUP_EXTRA_HC_AMOUNT = 1;
			public static int STAT_UPGRADE_COUNT = 3;
			
			public static int LOOP_COUNT_CHARACTER_PURCHASE = 5;
			public static int LOOP_COUNT_HC_PURCHASE = 5;
			public static int LOOP_COUNT_AD_WATCH = 10;

			public static float MAX_HOURS_SINCE_LAST_CRYSTAL = 5f;
			/// <summary>
			/// Field initializers hand out these same dictionary instances, so editing a weight
			/// table in place before a load also changes the defaults.
			/// </summary>
			public static readonly
			Dictionary<int, float> BASIC_HC_WEIGHTS = new Dictionary<int, float>
			{
				{1, 15},
				{2, 40},
				{3, 30},
				{4, 10},
				{5,  5}
			};
			/// <summary>
			/// The stat-upgrade and purchase tables hold the same weights and sum to 105; the basic
			/// and ad-watch tables sum to 100.
			/// </summary>
			public static readonly
			Dictionary<int, float> MADE_STAT_UPGRADE_HC_WEIGHTS = new Dictionary<int, float>
			{
				{2, 10},
				{3, 50},
				{4, 35},
				{5, 10},
			};
			public static readonly
			Dictionary<int, float> MADE_PURCHASE_HC_WEIGHTS = new Dictionary<int, float>
			{
				{2, 10},
				{3, 50},
				{4, 35},
				{5, 10},
			};
			/// <summary>
			/// Only this table has a 0 entry.
			/// </summary>
			public static readonly
			Dictionary<int, float> WATCHED_AD_HC_WEIGHTS = new Dictionary<int, float>
			{
				{0, 10},
				{1, 45},
				{2, 30},
				{3, 15},
			};
		}
	}
}
