/*
 * Runs a mission tied to one car, stored per mission key. On load it restores the saved car, or
 * else picks the unlocked car with the lowest total stat level and saves it. Events count only
 * when their CHARACTER_KEY value matches that car. Description and IconLayers fall back to
 * BUMBLEBEE while no car is assigned, and Completed clears the car so a new one is picked later.
 */
using System;
using System.Linq;
using TelraTia.BBDrift.Configs;

using TelraTia.Extensions;

using UnityEngine;

namespace TelraTia.BBDrift
{
	/// <summary>
	/// Roadie Missions.
	/// </summary>
	public class MissionRoadie : BaseMission
	{
		/// <summary>
		/// Formatted with ConfigData.Key; for example, key R2 gives R2_CurrentCar.
		/// </summary>
		private const string CURRENT_CHARACTER_SAVE_KEY = "{0}_CurrentCar";
		public const string CHARACTER_KEY = "CHARACTER_KEY";

		private CarUtilities.eCars? m_CurrentCar;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionRoadie(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }


		public override string Description => string.Format(
						LocalizationManager.Instance.GetLocalizedString(ConfigData.DescriptionFormat),
						this.NumericalObjectives,
						LocalizationManager.Instance.GetLocalizedString(LocalizationUtilities.CAR_TYPE_TOSTRING[m_CurrentCar.GetValueOrDefault(CarUtilities.eCars.BUMBLEBEE)]));

		public override string[] IconLayers
		{
			get
			{
                if (m_CurrentCar.HasValue)
                {
					return new string[] { m_CurrentCar.Value.ToString().EnumToAssetName() };
				}
                else
                {
					Debudge.LogError("Roadie mission doesn't have a character assigned");
					return new string[] { CarUtilities.eCars.BUMBLEBEE.ToString().EnumToAssetName() };
                }
			}
		}

		public override void SaveProgress()
		{
			base.SaveProgress();

			SaveManager.Instance.Save(String.Format(CURRENT_CHARACTER_SAVE_KEY, ConfigData.Key), m_CurrentCar.ToString());
		}

		public override void LoadProgress()
		{
			base.LoadProgress();

			string savedCharacter = SaveManager.Instance.Load(String.Format(CURRENT_CHARACTER_SAVE_KEY, ConfigData.Key), null);
			if (string.IsNullOrEmpty(savedCharacter))
			{
				// When nothing is saved, a car is chosen and stored now so it stays fixed across
				// sessions.
				ChooseWeakestCharacter();
				SaveProgress();
			}
			else
			{
				// Convert string to enum
				m_CurrentCar = (CarUtilities.eCars)Enum.Parse(typeof(CarUtilities.eCars), savedCharacter);
			}
		}

		public override void Completed()
		{
			base.Completed();

			m_CurrentCar = null;
		}

		public override bool ShouldHandleEvent(MissionEvent missionEvent)
		{
			// While no car is assigned, comparing the event's car with the empty nullable gives
			// false, so no event is handled.
			return base.ShouldHandleEvent(missionEvent) && missionEvent != null && missionEvent.Values.ContainsKey(CHARACTER_KEY)
                                                        && (CarUtilities.eCars)missionEvent.Values[CHARACTER_KEY] == m_CurrentCar;
		}

		private void ChooseWeakestCharacter()
		{
			CarStatsConfiguration.CarStatConfigData? lowestCharacter = null;

            // Only unlocked cars compete. The smallest StatLevelSum wins, and ties keep the
            // earlier enum value; for example, sums 12, 9, 9 choose the second car.
            foreach (CarUtilities.eCars carEnum in Enum.GetValues(typeof(CarUtilities.eCars)))
			{
				CarStatsConfiguration.CarStatConfigData carData = SingletonComponent<PlayerCarsDataManager>.Instance.GetCarData(carEnum);
				if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(carData))
				{
                    if (!lowestCharacter.HasValue)
                    {
						lowestCharacter = carData;
					}else
                    {
						int currentCharacterStatLevelSum = SingletonComponent<PlayerCarsDataManager>.Instance.StatLevelSum(carData);
						int idealCharacterStatLevelSum = SingletonComponent<PlayerCarsDataManager>.Instance.StatLevelSum(lowestCharacter.Value);
						if(currentCharacterStatLevelSum < idealCharacterStatLevelSum)
                        {
							lowestCharacter = carData;
                        }
					}
				}
			}

			// Maps the winning stat data back to its enum key by matching Name in the configured
			// car table.
			m_CurrentCar = SingletonComponent<PlayerCarsDataManager>.Instance.Config.Cars.FirstOrDefault(x => x.Value.Name == lowestCharacter.Value.Name).Key;
		}

	}
}
