/*
 * Loads event definitions and an event-variety setting from a JSON configuration and exposes them
 * keyed by numeric ID. LoadFromJsonFile copies the file's top-level values into a Hashtable and
 * hands it to ParseConfig. ParseConfig reads the optional variety block, then walks the Events
 * array and calls ParseEventEntry for each object. ParseEventEntry builds one EventData, gathers
 * every problem into one log message, and returns null so that bad entries are skipped rather than
 * stored. Each load clears the dictionary and the object list first, so a reload replaces what an
 * earlier load stored.
 */
namespace TelraTia.BBDrift.WorldWideEvents
{
	public class EventConfig : TelraTia.BBDrift.Common.GameplayABTestableConfiguration
	{
		public override string Filename { get { return "EventConfig"; } }

		/// <summary>
		/// Returns the live dictionary, not a copy, so callers see the changes made by a later
		/// reload.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, EventData> EventDatas { get { return m_EventDatas; } }

		/// <summary>
		/// ToArray builds a new array on each call, so changes to the returned array do not reach
		/// the stored list.
		/// </summary>
		public string[] VarietyObjects { get { return m_VarietyObjects.ToArray(); } }
		public float VarietyPercent { get { return m_VarietyPercent; } }
		
		/// <summary>
		/// These are the JSON key names the parser looks up, and they must match the configuration
		/// text exactly, because string keys in a default Hashtable compare case-sensitively.
		/// </summary>
		internal static class SerializationKeys
		{
			public const string FILENAME = "EventConfig";

			public const string EVENT_VARIETY = "EventVariety";
			public const string EVENT_VARIETY_PERCENTAGE = "SpawnRate";
			public const string EVENT_VARIETY_OBJECT_LIST = "ObjectList";

			public const string EVENTS_ARRAY_KEY = "Events";
			public const string EVENT_NAME_KEY = "Name";
			public const string DATA_ID = "DataID";
			public const string EVENT_DESCRIPTION_1_KEY = "Description1";
			public const string EVENT_DESCRIPTION_2_KEY = "Description2";
			public const string EVENT_TYPE_KEY = "Type";
			public const string EVENT_TARGETS_KEY = "Targets";
			public const string TIERS_KEY = "Tiers";
			public const string CRATE_NAME_KEY = "CrateName";
			public const string REQUIREMENT_DESCRIPTION_KEY = "RequirementDescription";
			public const string SCORE_REQUIREMENT_KEY = "ScoreRequirement";
			public const string HARD_CURRENCY_KEY = "HardCurrency";
			public const string SOFT_CURRENCY_KEY = "SoftCurrency";
			public const string FUEL_KEY = "Fuel";
			public const string PICKUP_UPGRADE_KEY = "PossibleUpgrade";
			public const string ICON_BACKGROUND = "IconBackground";
			public const string ICON_FOREGROUND = "IconForeground";
		}

		private System.Collections.Generic.Dictionary<int, EventData> m_EventDatas = new System.Collections.Generic.Dictionary<int, EventData>();
		private System.Collections.Generic.List<string> m_VarietyObjects = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Starts at 1.0 and is not reset by ParseConfig, so a load without SpawnRate keeps the
		/// value from the previous load.
		/// </summary>
		private float m_VarietyPercent = 1.0f;

		protected override void LoadFromJsonFile(TelraTia.JsonUtilities.JSONFile jsonFile)
		{
			if (jsonFile != null)
			{
				// A null file skips parsing entirely, which leaves all previously loaded data in
				// place.
				ParseConfig(new System.Collections.Hashtable(jsonFile.Values));
			}
		}

		private void ParseConfig(System.Collections.Hashtable hash)
		{
			m_EventDatas.Clear();
			m_VarietyObjects.Clear();

			if (hash.ContainsKey(SerializationKeys.EVENT_VARIETY))
			{
				// When EventVariety is present, its value must be a JSON object for the
				// ContainsKey lookups below.
				var varietyConfig = hash[SerializationKeys.EVENT_VARIETY] as System.Collections.Hashtable;
				if (varietyConfig.ContainsKey(SerializationKeys.EVENT_VARIETY_PERCENTAGE))
				{
					// The unboxing cast needs the value to be a boxed double, so SpawnRate must be
					// a JSON number; any other type throws InvalidCastException.
					m_VarietyPercent = (float)(double)varietyConfig[SerializationKeys.EVENT_VARIETY_PERCENTAGE];
				}

				if (varietyConfig.ContainsKey(SerializationKeys.EVENT_VARIETY_OBJECT_LIST))
				{
					var objectNameList = varietyConfig[SerializationKeys.EVENT_VARIETY_OBJECT_LIST] as System.Collections.ArrayList;
					for (int i = 0; i < objectNameList.Count; ++i)
					{
						// The as cast turns a non-string list item into null, and that null is
						// still added to the list.
						m_VarietyObjects.Add(objectNameList[i] as string);
					}
				}
			}
			// The Events key is required; without it the load ends with an empty dictionary, but
			// any variety settings already read are kept.
			if (!hash.ContainsKey(SerializationKeys.EVENTS_ARRAY_KEY))
			{
				UnityEngine.Debug.LogError("Invalid EventsConfig.json root key!");
				return;
			}

			var eventsArray = hash[SerializationKeys.EVENTS_ARRAY_KEY] as System.Collections.ArrayList;
			if (eventsArray == null)
			{
				UnityEngine.Debug.LogError("Invalid EventsConfig.json root format!");
				return;
			}

			foreach (var eventEntry in eventsArray)
			{
				System.Collections.Hashtable eventHash = eventEntry as System.Collections.Hashtable;
				if (eventHash == null)
				{
					UnityEngine.Debug.LogError("Invalid event entry - not a hashtable");
					// A non-object entry is skipped, and the remaining entries are still parsed.
					continue;
				}

				EventData eventData = ParseEventEntry(eventHash);
				if (eventData != null)
				{
					// Dictionary.Add throws when a DataID is already present, so IDs must be
					// unique; a repeated ID stops the rest of this parse.
					m_EventDatas.Add(eventData.DataID, eventData);
				}
			}
		}

		private EventData ParseEventEntry(System.Collections.Hashtable hash)
		{
			EventData eventData = new EventData();

			// Each check below appends a line here instead of returning early, so a single log
			// shows all of an entry's problems.
			string errorString = string.Empty;
			if (hash.ContainsKey(SerializationKeys.EVENT_NAME_KEY))
			{
				eventData.EventName = hash[SerializationKeys.EVENT_NAME_KEY] as string;
			}

			if (hash.ContainsKey(SerializationKeys.EVENT_DESCRIPTION_1_KEY))
			{
				eventData.EventDescription1 = hash[SerializationKeys.EVENT_DESCRIPTION_1_KEY] as string;
			}

			if (hash.ContainsKey(SerializationKeys.EVENT_DESCRIPTION_2_KEY))
			{
				eventData.EventDescription2 = hash[SerializationKeys.EVENT_DESCRIPTION_2_KEY] as string;
			}

			if (hash.ContainsKey(SerializationKeys.DATA_ID))
			{
				// DataID is required and must be a boxed double. The int cast truncates toward
				// zero, so 3.7 becomes 3.
				eventData.DataID = (int)(double)hash[SerializationKeys.DATA_ID];
			}
			else
			{
				errorString += "Invalid Data ID key\n";
			}
			
			if (hash.ContainsKey(SerializationKeys.ICON_BACKGROUND))
			{
				eventData.IconBackground = hash[SerializationKeys.ICON_BACKGROUND] as string;
			}
			
			if (hash.ContainsKey(SerializationKeys.ICON_FOREGROUND))
			{
				eventData.IconForeground = hash[SerializationKeys.ICON_FOREGROUND] as string;
			}
			
			if (hash.ContainsKey(SerializationKeys.EVENT_TYPE_KEY))
			{
				string eventTypeName = hash[SerializationKeys.EVENT_TYPE_KEY] as string;
				object eventType = null;
				if (eventTypeName != null)
				{
					// Enum.Parse accepts a member name or a numeric string. It throws on unknown
					// names and out-of-range numbers; those exceptions are caught here so the case
					// reaches the error branch below.
					try { eventType = System.Enum.Parse(typeof(EventManager.eEventType), eventTypeName); }
					catch (System.ArgumentException) { }
					catch (System.OverflowException) { }
				}
				// IsDefined rejects numeric strings that parse but match no member, for example a
				// Type of "99" when no member has that value.
				if (eventType != null && System.Enum.IsDefined(typeof(EventManager.eEventType), eventType))
				{
					eventData.EventType = (EventManager.eEventType)eventType;
				}
				else
				{
					errorString += "Invalid Event Type Data\n";
				}
			}
			else
			{
				errorString += "Missing Event Type Key\n";
			}

			if (hash.ContainsKey(SerializationKeys.EVENT_TARGETS_KEY))
			{
				System.Collections.ArrayList targetsArray = hash[SerializationKeys.EVENT_TARGETS_KEY] as System.Collections.ArrayList;
				if (targetsArray != null)
				{
					System.Collections.Generic.List<string> targets = new System.Collections.Generic.List<string>();

					foreach (var target in targetsArray)
					{
						targets.Add(target as string);
					}

					// Null and empty strings are dropped. A Targets array such as ["", 5]
					// therefore ends up empty (5 becomes null through the as cast), and the final
					// check rejects the entry.
					targets.RemoveAll(string.IsNullOrEmpty);

					eventData.EventTargets = targets.ToArray();
				}
				else
				{
					errorString += "Invalid Targets Data\n";
				}
			}
			else
			{
				errorString += "Missing Targets Key\n";
			}

			if (hash.ContainsKey(SerializationKeys.TIERS_KEY))
			{
				System.Collections.ArrayList tiersArray = hash[SerializationKeys.TIERS_KEY] as System.Collections.ArrayList;
				if (tiersArray != null)
				{
					System.Collections.Generic.List<EventData.TierInfo> tiers = new System.Collections.Generic.List<EventData.TierInfo>();

					foreach (var tierEntry in tiersArray)
					{
						System.Collections.Hashtable tierHash = tierEntry as System.Collections.Hashtable;
						// A tier missing any of these four keys is skipped silently and adds
						// nothing to errorString.
						if (tierHash != null
							&& tierHash.ContainsKey(SerializationKeys.SCORE_REQUIREMENT_KEY)
							&& tierHash.ContainsKey(SerializationKeys.HARD_CURRENCY_KEY)
							&& tierHash.ContainsKey(SerializationKeys.SOFT_CURRENCY_KEY)
							&& tierHash.ContainsKey(SerializationKeys.FUEL_KEY))
						{
							EventData.TierInfo tierInfo = new EventData.TierInfo();

							if (tierHash.ContainsKey(SerializationKeys.CRATE_NAME_KEY))
							{
								tierInfo.CrateName = tierHash[SerializationKeys.CRATE_NAME_KEY] as string;
							}

							// These numbers are also unboxed as double and truncated to int, just
							// like DataID.
							tierInfo.ScoreRequirement = (int)(double)tierHash[SerializationKeys.SCORE_REQUIREMENT_KEY];
							tierInfo.HardCurrencyReward = (int)(double)tierHash[SerializationKeys.HARD_CURRENCY_KEY];
							tierInfo.SoftCurrencyReward = (int)(double)tierHash[SerializationKeys.SOFT_CURRENCY_KEY];
							tierInfo.FuelReward = (int)(double)tierHash[SerializationKeys.FUEL_KEY];

							if (tierHash.ContainsKey(SerializationKeys.PICKUP_UPGRADE_KEY))
							{
								// Reads PossibleUpgrade as a list of ePickup values, with an empty
								// list as the fallback, and stores the single value that
								// BoostDataManager.PickUpgrade returns for that list.
								var pickupUpgrades = TelraTia.BBDrift.Serialization.SerializationUtilities.ParseEnumList<CarUtilities.ePickup>(tierHash, SerializationKeys.PICKUP_UPGRADE_KEY, new System.Collections.Generic.List<CarUtilities.ePickup>());
								tierInfo.PickupUpgrade = Singleton<BoostDataManager>.Instance.PickUpgrade(pickupUpgrades);
							}
							
							// Tiers keep the order they have in the JSON array.
							tiers.Add(tierInfo);
						}
					}

					eventData.Tiers = tiers.ToArray();
				}
				else
				{
					errorString += "Invalid Tiers Data\n";
				}
			}
			else
			{
				errorString += "Missing Tiers Key\n";
			}

			if (hash.ContainsKey(SerializationKeys.REQUIREMENT_DESCRIPTION_KEY))
			{
				eventData.RequirementDescription = hash[SerializationKeys.REQUIREMENT_DESCRIPTION_KEY] as string;
			}

			// Any collected problem rejects the whole entry, after all of its lines are logged
			// together.
			if (!string.IsNullOrEmpty(errorString))
			{
				UnityEngine.Debug.LogError(errorString);
				return null;
			}

			// Even with no logged problems, an entry needs at least one usable target and one
			// complete tier. For example, a Tiers array whose only element lacks Fuel yields zero
			// tiers and fails here.
			if (eventData.EventTargets == null || eventData.EventTargets.Length == 0 ||
				eventData.Tiers == null || eventData.Tiers.Length == 0)
			{
				UnityEngine.Debug.LogError("Invalid Targets or Tiers Data");
				return null;
			}

			return eventData;
		}
	}
}
