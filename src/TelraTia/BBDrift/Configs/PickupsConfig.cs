/*
 * Holds the pickup tuning values read from the "Pickups" config entry: currency given per pickup,
 * a bundle respawn drop rate and per-type bundle drop ranges, all deserialized into
 * PickupsConfigData.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using TelraTia.Extensions;
using TelraTia.JsonUtilities;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.Configs
{
	public class PickupsConfig : GameplayABTestableConfiguration
	{
		private const string DATA_SERVER_CLIENT_KEY = "Pickups";

		#region Config Properties
		public override string Filename { get { return DATA_SERVER_CLIENT_KEY; } }

		public PickupsConfigData Data { get; private set; }

		[Serializable]
		public class PickupsConfigData
		{
			#region Public Vars
			public int HardCurrencyPickupAmount;
			public int SoftCurrencyPickupAmount;
			public float BundleRespawnDropRate;
			public BundleInfo[] BundleDropRates;
			#endregion
		}

		[Serializable]
		public class BundleInfo
		{
			#region Public Vars
			public string PickupType;
			public int Min;
			public int Max;
			#endregion

			#region Properties
			/// <summary>
			/// Parsed again on every read: the string goes through AssetNameToEnum and then
			/// Enum.Parse, which throws when no ePickup member matches.
			/// </summary>
			public CarUtilities.ePickup PickupEnumType { get { return (CarUtilities.ePickup)Enum.Parse(typeof(CarUtilities.ePickup), EnumExtensions.AssetNameToEnum(PickupType.ToString())); } }
			#endregion
		}
		#endregion

		#region Methods
		/// <summary>
		/// Turns the JSONFile back into text so that JsonUtility can fill the serializable fields
		/// by name.
		/// </summary>
		protected override void LoadFromJsonFile(JSONFile jsonFile) { Data = JsonUtility.FromJson<PickupsConfigData>(jsonFile.ToJson(false)); }
		#endregion
	}
}
