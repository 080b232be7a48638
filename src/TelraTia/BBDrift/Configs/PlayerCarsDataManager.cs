/*
 * Tracks each car's unlock state, per-stat upgrade levels and evolution tier in SaveManager keys.
 * Prices, eligibility checks and stat snapshots are derived from these against the loaded
 * CarStatsConfiguration. Each stat has one running level index, and every block of
 * LevelCountPerEvolution levels forms one evolution tier. StatLevel is the single read path and
 * clamps saved values to the car's level arrays. Most queries also have an overload taking eCars,
 * which resolves the data through GetCarData. Initialize must run first, because it registers the
 * cloud keys and loads Config.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using System;
using UnityEngine;

namespace TelraTia.BBDrift.Configs
{
	public class PlayerCarsDataManager : SingletonComponent<PlayerCarsDataManager> 
	{
		#region Const Vars
		// SAVE KEYS
		private const string CHARACTER_LOCK_SAVE_KEY = "{0}_IsLocked";
		/// <summary>
		/// Stat levels are saved under "{car}_{stat}_CurrentLevel" and the per-car upgrade total
		/// under "{car}_UpgradeCount".
		/// </summary>
		private const string UPGRADE_COUNT_SAVE_KEY = "UpgradeCount";
		private const string CURRENT_LEVEL_SAVE_KEY = "CurrentLevel";
		private const string UPGRADE_EVENT_DISPATCH_FORMAT = "{0}_UPGRADED";
		// MECHANICS
		public const float DEFAULT_START_CAR_SPEED = 15.0f;
		/// <summary>
		/// CarSpeeds falls back to these when the config gives a speed of zero or less.
		/// </summary>
		public const float DEFAULT_MAX_CAR_SPEED = 32.0f;
		#endregion

		#region Private Vars
		/// <summary>
		/// Shared placeholder that GetCarData returns for unknown cars. Its empty level arrays make
		/// StatLevel return -1, which the data builders treat as out of range.
		/// </summary>
		private CarStatsConfiguration.CarStatConfigData m_NullCarStat = new CarStatsConfiguration.CarStatConfigData()
		{
			BlasterLevels = new int[0],
			BoostLevels = new int[0],
			EvolvePrices = new int[0],
			HealthLevels = new int[0],
			StartLevel = 1
		};
		#endregion
		
		#region Properties
		public CarStatsConfiguration Config { get; private set; }

		/// <summary>
		/// Example: a config of (0, 40) yields (15, 40), because only the non-positive start speed
		/// is replaced.
		/// </summary>
		public MinMaxFloat CarSpeeds
		{
			get
			{
				MinMaxFloat speeds = new MinMaxFloat(Config.StartingCarSpeed, Config.MaxCarSpeed);

				if (speeds.Min <= 0.0f) speeds.Min = DEFAULT_START_CAR_SPEED;
				if (speeds.Max <= 0.0f) speeds.Max = DEFAULT_MAX_CAR_SPEED;

				return speeds;
			}
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Raises one stat by a single level. With spendFund, the price is capped at the player's
		/// soft currency, so a price of 50 with 30 owned spends 30. Nothing is spent when the price
		/// is 0 or -1. Statistics, telemetry and the mission event fire only when spendFund is set.
		/// The upgrade count and the stat level are saved in every case.
		/// </summary>
		public void UpgradeStat(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat, bool spendFund)
		{
			int num = NumberOfUpgrades(carConfigData);
			int num2 = StatLevel(carConfigData, stat);
			if (spendFund)
			{
				int amount = PlayerFunds.GetAmount<SoftCurrency>();
				int num3 = NextUpgradePrice(carConfigData, stat);
				if (amount < num3)
				{
					num3 = amount;
				}
				if (num3 > 0)
				{
					PlayerFunds.SpendCurrency<SoftCurrency>("Upgraded_" + carConfigData.Name + "_" + stat, num3, 1);
				}
				Singleton<GameStatistics>.Instance.LoopsSinceStatUpgrade = 0;
				Singleton<GameStatistics>.Instance.StatUpgradesSinceLastHardCurrencySpawn++;
				TelemetryStatUpgrade(carConfigData.Name, stat);
				string objectID = string.Format(UPGRADE_EVENT_DISPATCH_FORMAT, stat.ToString());
				GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object>
				{
					{ "OBJECT_ID_KEY", objectID },
					{ "ADDED_VALUE_KEY", 1 }
				}));
			}
			// The prefix increments save the old count and old level plus one. The level comes
			// from StatLevel, so it is the clamped value, and for a locked car it is the
			// start-tier value.
			SaveManager.Instance.Save(string.Format("{0}_{1}", carConfigData.Name, UPGRADE_COUNT_SAVE_KEY), ++num);
			SaveManager.Instance.Save(string.Format("{0}_{1}_{2}", carConfigData.Name, stat.ToString(), CURRENT_LEVEL_SAVE_KEY), ++num2);
		}
		
		public void UpgradeStat(CarUtilities.eCars car, CarUtilities.eStat stat, bool spendFund)
		{
			UpgradeStat(GetCarData(car), stat, spendFund);
		}
		
		/// <summary>
		/// Writes 0 both to the car-wide upgrade count and to the given stat's level.
		/// </summary>
		public void ResetCarStat(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat)
		{
			SaveManager.Instance.Save(string.Format("{0}_{1}", carConfigData.Name, UPGRADE_COUNT_SAVE_KEY), 0);
			SaveManager.Instance.Save(string.Format("{0}_{1}_{2}", carConfigData.Name, stat.ToString(), CURRENT_LEVEL_SAVE_KEY), 0);
		}
		
		/// <summary>
		/// An upgrade needs all of these: the car is not at max evolution, the player can pay the
		/// next price, the stat is not at the end of its tier, the car is not waiting to evolve,
		/// and the stat is not at its absolute cap. A price of -1 counts as affordable, so the
		/// other checks decide.
		/// </summary>
		public bool CanUpgradeStat(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat)
		{
			if (HasMaxedCharacter(carConfigData))
			{
				return false;
			}
			
			bool flag = PlayerFunds.GetAmount<SoftCurrency>() >= NextUpgradePrice(carConfigData, stat);
			return flag && !HasMaxedStatInEvolution(carConfigData, stat) && !CanEvolve(carConfigData) && !HasMaxedStat(carConfigData, stat);
		}
		
		public bool CanUpgradeStat(CarUtilities.eCars car, CarUtilities.eStat stat)
		{
			return CanUpgradeStat(GetCarData(car), stat);
		}
		
		/// <summary>
		/// Reads the flag that UnlockCar saves under the car's name; a car never unlocked reads the
		/// default false.
		/// </summary>
		public bool HasUnlockedCharacter(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			return SaveManager.Instance.Load(string.Format(CHARACTER_LOCK_SAVE_KEY, carConfigData.Name), false);
		}
		
		/// <summary>
		/// Only Config.Cars is checked here; GetCarData then also requires the car in the
		/// purchasing config.
		/// </summary>
		public bool HasUnlockedCharacter(CarUtilities.eCars car)
		{
			if (Config.Cars.ContainsKey(car))
			{
				return HasUnlockedCharacter(GetCarData(car));
			}
			Debudge.LogError(string.Format("PlayerCarsDataManager.HasUnlockedCharacter, Car {0} was missing from config.", car));
			return false;
		}
		
		/// <summary>
		/// Walks every eCars value, so any car missing from config logs an error and makes the
		/// result false.
		/// </summary>
		public bool HasUnlockedAll()
		{
			Array allValues = Enum.GetValues(typeof(CarUtilities.eCars));
			for (int i = 0; i < allValues.Length; i++)
			{
				CarUtilities.eCars car = (CarUtilities.eCars) allValues.GetValue(i);
				if (!HasUnlockedCharacter(car))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same per-value check as HasUnlockedAll and keeps enum order in the list.
		/// </summary>
		public List<CarUtilities.eCars> GetAllUnlockedCars()
		{
			List<CarUtilities.eCars> unlockedCars = new List<CarUtilities.eCars>();
			Array allValues = Enum.GetValues(typeof(CarUtilities.eCars));

			for (int index = 0; index < allValues.Length; index++)
			{
				var currentValue = (CarUtilities.eCars)allValues.GetValue(index);
				if (!HasUnlockedCharacter(currentValue))
					continue;

				unlockedCars.Add(currentValue);
			}
			return unlockedCars;
		}

		public int NumberOfCharactersUnlocked()
		{
			int unlockedChars = 0;
			Array allValues = Enum.GetValues(typeof(CarUtilities.eCars));
			for (int index = 0; index < allValues.Length; index++)
			{
				var currentValue = (CarUtilities.eCars)allValues.GetValue(index);
				if (!HasUnlockedCharacter(currentValue))
					continue;

				unlockedChars++;
			}
			return unlockedChars;
		}
		
		/// <summary>
		/// True on the last level of a tier. With LevelCountPerEvolution 5, levels 4, 9 and 14
		/// match, because level + 1 is then a multiple of 5.
		/// </summary>
		public bool HasMaxedStatInEvolution(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat)
		{
			int num = StatLevel(carConfigData, stat);
			return (num + 1) % Config.LevelCountPerEvolution == 0;
		}
		
		public bool HasMaxedStatInEvolution(CarUtilities.eCars car, CarUtilities.eStat stat)
		{
			return HasMaxedStatInEvolution(GetCarData(car), stat);
		}
		
		/// <summary>
		/// Only BLASTER and HEALTH gate evolution; BOOST is never checked here.
		/// </summary>
		public bool HasMaxedAllStatsInEvolution(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			CarUtilities.eStat[] array = new CarUtilities.eStat[]
			{
				CarUtilities.eStat.BLASTER,
				CarUtilities.eStat.HEALTH
			};
			for (int i = 0; i < array.Length; i++)
			{
				CarUtilities.eStat stat = array[i];
				if (!HasMaxedStatInEvolution(carConfigData, stat))
				{
					return false;
				}
			}
			return true;
		}
		
		public bool HasMaxedAllStatsInEvolution(CarUtilities.eCars car)
		{
			return HasMaxedAllStatsInEvolution(GetCarData(car));
		}
		
		/// <summary>
		/// The absolute cap is the last level of the last tier. MaxEvolution 3 with 5 levels per
		/// tier gives level 14.
		/// </summary>
		public bool HasMaxedStat(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat)
		{
			return StatLevel(carConfigData, stat) == Config.MaxEvolution * Config.LevelCountPerEvolution - 1;
		}
		
		public bool HasMaxedStat(CarUtilities.eCars car, CarUtilities.eStat stat)
		{
			return HasMaxedStat(GetCarData(car), stat);
		}
		
		public bool HasMaxedCharacter(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			return CurrentEvolutionLevel(carConfigData) == Config.MaxEvolution;
		}
		
		public bool HasMaxedCharacter(CarUtilities.eCars car)
		{
			return HasMaxedCharacter(GetCarData(car));
		}
		
		/// <summary>
		/// Evolving needs a tier still left to reach and both gating stats at the end of their
		/// current tier.
		/// </summary>
		public bool CanEvolve(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			return !HasMaxedCharacter(carConfigData) && HasMaxedAllStatsInEvolution(carConfigData);
		}
		
		public bool CanEvolve(CarUtilities.eCars car)
		{
			return CanEvolve(GetCarData(car));
		}
		
		/// <summary>
		/// EVOLVE compares the car's next evolve price with hard currency. UNLOCK asks
		/// CharacterPurchasingDataManager for the price and the currency type; a null type means no
		/// charge, so it returns true. Any other purchase type returns false.
		/// </summary>
		public bool HasRequiredCurrencyForPurchase(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eCars carType, HardCurrency.eHardCurrencyPurchaseType type)
		{
			int cost = 0;
			switch (type)
			{
			case HardCurrency.eHardCurrencyPurchaseType.EVOLVE:
				cost = NextEvolvePrice(carConfigData);
				return cost <= PlayerFunds.GetAmount<HardCurrency>();
			case HardCurrency.eHardCurrencyPurchaseType.UNLOCK:
			{
				Type currencyType;
				cost = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(carType, out currencyType);
				if (currencyType == null)
				{
					return true;
				}
				return cost <= PlayerFunds.GetAmount(currencyType);
			}
			}
			return false;
		}
		
		public bool HasRequiredHardCurrency(CarUtilities.eCars car, HardCurrency.eHardCurrencyPurchaseType type)
		{
			return HasRequiredCurrencyForPurchase(GetCarData(car), car, type);
		}
		
		/// <summary>
		/// An unlocked car returns false. Otherwise the price check resolves the car again from
		/// carType, not from carConfigData.
		/// </summary>
		public bool CanUnlock(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eCars carType)
		{
			if (HasUnlockedCharacter(carConfigData))
			{
				return false;
			}
			return HasRequiredHardCurrency(carType, HardCurrency.eHardCurrencyPurchaseType.UNLOCK);
		}
		
		public bool CanUnlock(CarUtilities.eCars car)
		{
			return CanUnlock(GetCarData(car), car);
		}
		
		/// <summary>
		/// Charges the hard currency evolve price, then raises every stat by one level without
		/// spending soft currency. Each stat moves from the last level of one tier to the first
		/// level of the next. The evolution level sent to tracking is read after those upgrades.
		/// </summary>
		public void Evolve(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			//	CHARGE TO EVOLVE.
			PlayerFunds.SpendCurrency<HardCurrency>("Evolve_" + carConfigData.Name, NextEvolvePrice(carConfigData), 1);
			//	INCREASE THEIR STAT LVLs
			Array carStats = Enum.GetValues(typeof(CarUtilities.eStat));
			for (int index = 0; index < carStats.Length; index++)
			{
				CarUtilities.eStat eStat = (CarUtilities.eStat)carStats.GetValue(index);
				UpgradeStat(carConfigData, eStat, false);
			}

			//	TRACK EVOLVE
			global::Telemetry.Character_Evolved (carConfigData.Name);
			Singleton<UserPropertyTracking>.Instance.CharacterEvolved(carConfigData.Name, CurrentEvolutionLevel(carConfigData) + 1);
		}
		
		/// <summary>
		/// Only this overload dispatches the CHARACTER_EVOLVED mission event, and it does so after
		/// the evolve completes.
		/// </summary>
		public void Evolve(CarUtilities.eCars car)
		{
			Evolve(GetCarData(car));
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("OBJECT_ID_KEY", "CHARACTER_EVOLVED");
			dictionary.Add("ADDED_VALUE_KEY", 1);
			GameEventDispatcher.DispatchEvent(new MissionEvent(dictionary));
		}
		
		/// <summary>
		/// BLASTER and HEALTH each add their level divided by LevelCountPerEvolution, and the sum
		/// is halved with integer division. Example with 5 levels per tier: blaster 9 gives 1,
		/// health 10 gives 2, and (1 + 2) / 2 = 1.
		/// </summary>
		public int CurrentEvolutionLevel(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			CarUtilities.eStat[] array = new CarUtilities.eStat[]
			{
				CarUtilities.eStat.BLASTER,
				CarUtilities.eStat.HEALTH
			};
			int num = 0;
			for (int i = 0; i < array.Length; i++)
			{
				CarUtilities.eStat stat = array[i];
				int num2 = StatLevel(carConfigData, stat);
				num += num2 / Config.LevelCountPerEvolution;
			}
			return num / array.Length;
		}
		
		public int CurrentEvolutionLevel(CarUtilities.eCars car)
		{
			return CurrentEvolutionLevel(GetCarData(car));
		}
		
		/// <summary>
		/// Sums the clamped level of every eStat value, BOOST included.
		/// </summary>
		public int StatLevelSum(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			int num = 0;
			Array carStats = Enum.GetValues(typeof(CarUtilities.eStat));
			for (int index = 0; index < carStats.Length; index++)
			{
				CarUtilities.eStat eStat = (CarUtilities.eStat)carStats.GetValue(index);
				int num2 = StatLevel(carConfigData, eStat);
				num += num2;
			}
			return num;
		}
		
		/// <summary>
		/// UpgradePrices is shared by all cars and indexed by the stat's current level; past its
		/// end the price is -1.
		/// </summary>
		public int NextUpgradePrice(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eStat stat)
		{
			int num = StatLevel(carConfigData, stat);
			if (num < Config.UpgradePrices.Length)
			{
				return Config.UpgradePrices[num];
			}
			return -1;
		}
		
		public int NextUpgradePrice(CarUtilities.eCars car, CarUtilities.eStat stat)
		{
			return NextUpgradePrice(GetCarData(car), stat);
		}
		
		/// <summary>
		/// Evolve prices are set per car and indexed by the current evolution level; past the array
		/// the price is -1.
		/// </summary>
		public int NextEvolvePrice(CarStatsConfiguration.CarStatConfigData carConfigData)
		{
			if (CurrentEvolutionLevel(carConfigData) < carConfigData.EvolvePrices.Length)
			{
				return carConfigData.EvolvePrices[CurrentEvolutionLevel(carConfigData)];
			}
			return -1;
		}
		
		public int NextEvolvePrice(CarUtilities.eCars car)
		{
			return NextEvolvePrice(GetCarData(car));
		}
		
		public int NumberOfUpgrades(CarStatsConfiguration.CarStatConfigData carData)
		{
			return SaveManager.Instance.Load(string.Format("{0}_{1}", carData.Name, UPGRADE_COUNT_SAVE_KEY), 0);
		}
		
		public int NumberOfUpgrades(CarUtilities.eCars car)
		{
			return NumberOfUpgrades(GetCarData(car));
		}
		
		/// <summary>
		/// Adds up the saved upgrade counts of the cars present in Config.
		/// </summary>
		public int TotalNumberOfUpgrades()
		{
			int num = 0;
			foreach (CarStatsConfiguration.CarStatConfigData carStatConfigData in Config.Cars.Values)
			{
				num += NumberOfUpgrades(carStatConfigData);
			}
			return num;
		}
		
		/// <summary>
		/// The score is the evolution level times LevelCountPerEvolution plus the sum of all stat
		/// levels. Example: tier 1 with 5 levels per tier and stats at 5, 5 and 3 gives 5 + 13 =
		/// 18.
		/// </summary>
		public int RankingScore(CarUtilities.eCars character)
		{
			CarStatsConfiguration.CarStatConfigData carData = GetCarData(character);
			
			int num = CurrentEvolutionLevel(carData);
			int num2 = num * Config.LevelCountPerEvolution;
			CarUtilities.eStat[] array = (CarUtilities.eStat[])Enum.GetValues(typeof(CarUtilities.eStat));
			for (int i = 0; i < array.Length; i++)
			{
				num2 += StatLevel(GetCarData(character), array[i]);
			}
			return num2;
		}
		
		/// <summary>
		/// Unlocked cars read their saved level, defaulting to 0. Locked cars report the first
		/// level of their start tier, (StartLevel - 1) * LevelCountPerEvolution. The result is
		/// clamped to the last index of the stat's array. So StartLevel 3 with 5 levels per tier
		/// gives 10, which drops to 7 for an 8-entry array and to -1 for an empty one.
		/// </summary>
		public int StatLevel(CarStatsConfiguration.CarStatConfigData carData, CarUtilities.eStat stat)
		{
			int num;
			if (HasUnlockedCharacter(carData))
			{
				num = SaveManager.Instance.Load(string.Format("{0}_{1}_{2}", carData.Name, stat.ToString(), CURRENT_LEVEL_SAVE_KEY), 0);
			}
			else
			{
				num = (carData.StartLevel - 1) * Config.LevelCountPerEvolution;
			}
			// Every stat other than BLASTER and BOOST reads HealthLevels.
			int[] levels = stat == CarUtilities.eStat.BLASTER ? carData.BlasterLevels : stat == CarUtilities.eStat.BOOST ? carData.BoostLevels : carData.HealthLevels;
			return Mathf.Min(num, levels.Length - 1);
		}
		
		public int StatLevel(CarUtilities.eCars car, CarUtilities.eStat stat)
		{
			return StatLevel(GetCarData(car), stat);
		}
		
		public CarStats GetCarStats(CarUtilities.eCars car)
		{
			CarStats result = default(CarStats);
			CarStatsConfiguration.CarStatConfigData carData = GetCarData(car);
			result.HealthData = CurrentHealthData(carData);
			result.WeaponData = CurrentBlasterData(carData);
			result.BoostData = CurrentBoostData(carData);
			return result;
		}

		/// <summary>
		/// Starts from the current data and replaces only each Level with the next entry of its
		/// array, or -1 at the end. Health, DPS and durations keep their current values.
		/// </summary>
		public CarStats GetNextLevelCarStats(CarUtilities.eCars car)
		{
			CarStats result = default(CarStats);
			CarStatsConfiguration.CarStatConfigData carData = GetCarData(car);
			PlayerCarsDataManager.HealthData newHealthData = CurrentHealthData(carData);
			int nextIndex = StatLevel(carData, CarUtilities.eStat.HEALTH) + 1;
			
			// nextIndex is 0 when StatLevel returned -1 for an empty array, and the Length test
			// then rejects it.
			if (nextIndex < carData.HealthLevels.Length && nextIndex >= 0)
			{
				newHealthData.Level = (float)carData.HealthLevels[nextIndex];
			} else {
				newHealthData.Level = -1;
			}
			result.HealthData = newHealthData;

			PlayerCarsDataManager.WeaponData newWeaponData = CurrentBlasterData(carData);
			nextIndex = StatLevel(carData, CarUtilities.eStat.BLASTER) + 1;
			if (nextIndex < carData.BlasterLevels.Length && nextIndex >= 0)
			{
				newWeaponData.Level = (float)carData.BlasterLevels[nextIndex];
			}
			else
			{
				newWeaponData.Level = -1;
			}
			result.WeaponData = newWeaponData;

			PlayerCarsDataManager.BoostData newBoostData = CurrentBoostData(carData);
			nextIndex = StatLevel(carData, CarUtilities.eStat.BOOST) + 1;
			if (nextIndex < carData.BoostLevels.Length && nextIndex >= 0)
			{
				newBoostData.Level = (float)carData.BoostLevels[nextIndex];
			}
			else
			{
				newBoostData.Level = -1;
			}
			result.BoostData = newBoostData;
			
			return result;
		}
		
		/// <summary>
		/// The price is charged only when spendCurrency is set and a currency type comes back. The
		/// unlock date and the loop counter reset only on such a paid unlock.
		/// </summary>
		public void UnlockCar(CarStatsConfiguration.CarStatConfigData carConfigData, CarUtilities.eCars carType, bool spendCurrency)
		{
			if (spendCurrency)
			{
				Type type;
				int purchasingPriceForCharacter = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(carType, out type);
				if (type != null)
				{
					PlayerFunds.SpendCurrency(type, "Purchased_" + carConfigData.Name, purchasingPriceForCharacter, 1);
					Singleton<UpsellController>.Instance.LastCharacterUnlockDate = DateTime.Now;
					Singleton<GameStatistics>.Instance.LoopsSinceLastCharacterUnlock = 0;
				}
			}
			// The flag is saved before the tier check, so CurrentEvolutionLevel below reads saved
			// levels rather than the locked start-tier value.
			SaveManager.Instance.Save(string.Format(CHARACTER_LOCK_SAVE_KEY, carConfigData.Name), true);
			// A car other than the FTUX starting character has every stat raised to the first
			// level of tier StartLevel - 1 when it is below that tier. Example: StartLevel 3 with
			// 5 levels per tier saves 10 for each stat.
			if (carConfigData.StartLevel > 0 && SingletonComponent<FTUXManager>.Instance.StartingCharacter != carConfigData.CarKey)
			{
				int num = carConfigData.StartLevel - 1;
				if (SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(carConfigData) < num)
				{
					Array carStats = Enum.GetValues(typeof(CarUtilities.eStat));
					for (int index = 0; index < carStats.Length; index++)
					{
						CarUtilities.eStat stat = (CarUtilities.eStat)carStats.GetValue(index);
						SaveCarStatLevel(carConfigData.Name, stat, num);
					}
				}
			}
		}

		/// <summary>
		/// Takes an evolution tier, not a stat level, and saves that tier's first level; tier 2
		/// with 5 levels per tier stores 10.
		/// </summary>
		public void SaveCarStatLevel(string carName, CarUtilities.eStat stat, int evolutionLevel)
		{
			SaveManager.Instance.Save(string.Format("{0}_{1}_{2}", carName, stat.ToString(), CURRENT_LEVEL_SAVE_KEY), evolutionLevel * SingletonComponent<PlayerCarsDataManager>.Instance.Config.LevelCountPerEvolution);
		}
		
		public void UnlockCar(CarUtilities.eCars car, bool spendCurrency)
		{
			UnlockCar(GetCarData(car), car, spendCurrency);
		}

		/// <summary>
		/// Parses the saved enum name and throws if it matches no eCars member; with nothing saved
		/// it returns BUMBLEBEE.
		/// </summary>
		public CarUtilities.eCars PreviouslySelectedCharacter()
		{
			string prevSelectedChar = SaveManager.Instance.Load("PREVIOUS_SELECTED_CHARACTER", string.Empty);
			if(!string.IsNullOrEmpty(prevSelectedChar))
			{
				return (CarUtilities.eCars)Enum.Parse((typeof(CarUtilities.eCars)), prevSelectedChar);
			}
			return CarUtilities.eCars.BUMBLEBEE;
		}
		
		/// <summary>
		/// Marks every configured car locked and sets each stat level to 0; upgrade counts are not
		/// written.
		/// </summary>
		public void ResetCloudKeys()
		{
			foreach (CarStatsConfiguration.CarStatConfigData carStatConfigData in Config.Cars.Values)
			{
				SaveManager.Instance.Save(string.Format(CHARACTER_LOCK_SAVE_KEY, carStatConfigData.Name), false);
				Array carStats = Enum.GetValues(typeof(CarUtilities.eStat));
				for (int index = 0; index < carStats.Length; index++)
				{
					CarUtilities.eStat stat = (CarUtilities.eStat)carStats.GetValue(index);
					SaveManager.Instance.Save(string.Format("{0}_{1}_{2}", carStatConfigData.Name, stat, CURRENT_LEVEL_SAVE_KEY), 0);
				}
			}
		}
		
		/// <summary>
		/// A car must appear both in Config.Cars and in the purchasing config's Characters list.
		/// Otherwise an error is logged and the shared m_NullCarStat is returned instead of null.
		/// </summary>
		public CarStatsConfiguration.CarStatConfigData GetCarData(CarUtilities.eCars carKey)
		{
			if (Config.Cars.ContainsKey(carKey) && Singleton<CharacterPurchasingDataManager>.Instance.Config.Data.Characters.Exists((CharacterPurchasingConfig.CharacterPurchaseData x) => x.Car == carKey))
			{
				return Config.Cars[carKey];
			}
			Debudge.LogError(string.Format("Car {0} was missing from config.", carKey));
			return m_NullCarStat;
		}
		#endregion
		
		#region Initialization
		/// <summary>
		/// Registers the unlock flag and every stat level key of each eCars value as cloud keys,
		/// then creates and loads Config.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			foreach (object obj in Enum.GetValues(typeof(CarUtilities.eCars)))
			{
				SaveManager.Instance.AddCloudKey(string.Format(CHARACTER_LOCK_SAVE_KEY, obj.ToString()), true);
				Array carStats = Enum.GetValues(typeof(CarUtilities.eStat));
				for (int index = 0; index < carStats.Length; index++)
				{
					CarUtilities.eStat stat = (CarUtilities.eStat)carStats.GetValue(index);
					SaveManager.Instance.AddCloudKey(string.Format("{0}_{1}_{2}", obj.ToString(), stat, CURRENT_LEVEL_SAVE_KEY), true);
				}
			}
			Config = ScriptableObject.CreateInstance<CarStatsConfiguration>();
			Config.Load();
		}
		#endregion


		#region Private Methods
		/// <summary>
		/// Health comes from HealthPattern, keyed by the HealthLevels value at the current level.
		/// An out-of-range level, such as -1 from an empty array, yields Health -1 and Level 0.
		/// </summary>
		private HealthData CurrentHealthData(CarStatsConfiguration.CarStatConfigData carConfig)
		{
			HealthData result = default(HealthData);
			int num = StatLevel(carConfig, CarUtilities.eStat.HEALTH);
			if (num >= 0 && num < carConfig.HealthLevels.Length)
			{
				result.Level = (float)carConfig.HealthLevels[num];
				result.Health = CarUtilities.GetStatValueInPattern(Config.HealthPattern, carConfig.HealthLevels[num]);
			}
			else
			{
				result.Health = -1f;
			}
			return result;
		}
		
		/// <summary>
		/// Damage values come from the config patterns, keyed by the blaster level value. Durations
		/// come from BoostConfig arrays indexed by each pickup's level in BoostDataManager. When
		/// the level is out of range, every field stays 0.
		/// </summary>
		private WeaponData CurrentBlasterData(CarStatsConfiguration.CarStatConfigData carConfig)
		{
			WeaponData result = default(WeaponData);
			int num = StatLevel(carConfig, CarUtilities.eStat.BLASTER);
			BoostConfig boostConfig = ConfigLoader.Instance.BoostConfig;
			if (num >= 0 && num < carConfig.BlasterLevels.Length)
			{
				result.Level = (float)carConfig.BlasterLevels[num];
				result.BlasterDPS = CarUtilities.GetStatValueInPattern(Config.BlasterDamagePattern, carConfig.BlasterLevels[num]);
				result.TriShotArmsDPS = CarUtilities.GetStatValueInPattern(Config.TriShotArmsDamagePattern, carConfig.BlasterLevels[num]);
				result.TriShotDuration = boostConfig.ActiveConfig.TriShotDuration[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.TRI_SHOT_PICKUP)];
				result.HommingMissileDPS = CarUtilities.GetStatValueInPattern(Config.HommingDamagePattern, carConfig.BlasterLevels[num]);
				result.HommingMissileDuration = boostConfig.ActiveConfig.HomingDuration[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.HOMING_PICKUP)];
				result.LaserDPS = CarUtilities.GetStatValueInPattern(Config.LaserDamagePattern, carConfig.BlasterLevels[num]);
				result.LaserDuration = boostConfig.ActiveConfig.LaserDuration[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.LASER_PICKUP)];
			}
			return result;
		}
		
		/// <summary>
		/// Follows the CurrentBlasterData scheme: Level comes from BoostLevels, and the magnet,
		/// shield and repair values come from BoostConfig at each pickup's level. All fields stay 0
		/// when the level is out of range.
		/// </summary>
		private BoostData CurrentBoostData(CarStatsConfiguration.CarStatConfigData carConfig)
		{
			BoostData result = default(BoostData);
			int num = StatLevel(carConfig, CarUtilities.eStat.BOOST);
			BoostConfig boostConfig = ConfigLoader.Instance.BoostConfig;
			if (num >= 0 && num < carConfig.BoostLevels.Length)
			{
				result.Level = (float)carConfig.BoostLevels[num];
				result.MagnetDuration = boostConfig.ActiveConfig.MagnetDuration[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.MAGNET_PICKUP)];
				result.MagnetRadius = boostConfig.ActiveConfig.MagnetRadius[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.MAGNET_PICKUP)];
				result.ShieldDuration = boostConfig.ActiveConfig.ShieldDuration[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.SHIELD_PICKUP)];
				result.Repair = boostConfig.ActiveConfig.RepairValue[Singleton<BoostDataManager>.Instance.PickupLevel(CarUtilities.ePickup.REPAIR_PICKUP)];
			}
			return result;
		}
		
		/// <summary>
		/// Only BLASTER and HEALTH are reported, with HEALTH sent as the armour event; other stats
		/// send nothing.
		/// </summary>
		private void TelemetryStatUpgrade(string characterName, CarUtilities.eStat stat)
		{
			switch (stat)
			{
			case CarUtilities.eStat.BLASTER:
				global::Telemetry.Character_Blaster_Upgraded(characterName);
				return;
			case CarUtilities.eStat.HEALTH:
				global::Telemetry.Character_Armour_Upgraded(characterName);
				return;
			default:
				return;
			}
		}
		#endregion
		#region Structs
			/// <summary>
			/// Filled by GetCarStats and GetNextLevelCarStats. Each Level holds the entry from the
			/// car's level array, not the index.
			/// </summary>
			public struct CarStats
			{
				public PlayerCarsDataManager.HealthData HealthData { get; set; }

				public PlayerCarsDataManager.WeaponData WeaponData { get; set; }

				public PlayerCarsDataManager.BoostData BoostData { get; set; }
			}

			public struct HealthData
			{
				public float Level { get; set; }

				public float Health { get; set; }

				public override string ToString()
				{
					return string.Format("[Health: HP={0}]", this.Health);
				}
			}

			public struct WeaponData
			{
				public float Level { get; set; }

				public float BlasterDPS { get; set; }

				public float TriShotArmsDPS { get; set; }

				public float TriShotDuration { get; set; }

				public float HommingMissileDPS { get; set; }

				public float HommingMissileDuration { get; set; }

				public float LaserDPS { get; set; }

				public float LaserDuration { get; set; }

				public override string ToString()
				{
					return string.Format("[WeaponData: BlasterDPS={0}, TriShotArmsDPS={1}, TriShotDuration={2}, HommingMissileDPS={3}, HommingMissileDuration={4}, LaserDPS={5}, LaserDuration={6}]", new object[]
					{
						this.BlasterDPS,
						this.TriShotArmsDPS,
						this.TriShotDuration,
						this.HommingMissileDPS,
						this.HommingMissileDuration,
						this.LaserDPS,
						this.LaserDuration
					});
				}
			}

			public struct BoostData
			{
				public float Level { get; set; }

				public float MagnetDuration { get; set; }

				public float MagnetRadius { get; set; }

				public float ShieldDuration { get; set; }

				public float Repair { get; set; }

				public override string ToString()
				{
					return string.Format("[BoostData: MagnetDuration={0}, MagnetRadius={1}, ShieldDuration={2}, Repair={3}]", new object[]
					{
						this.MagnetDuration,
						this.MagnetRadius,
						this.ShieldDuration,
						this.Repair
					});
				}
			}
			#endregion
	}
}
