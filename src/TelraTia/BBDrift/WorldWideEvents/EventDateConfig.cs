/*
 * Loads the event schedule, stored under the EventDates dynamic-configuration key, into a list of
 * EventDate entries. LoadFromJsonFile copies the top-level values into a Hashtable for
 * ParseConfig. ParseConfig clears the list, walks the Events array, and keeps each non-null result
 * of ParseEventEntry. ParseEventEntry checks fields in a fixed order and rejects an entry at its
 * first problem, logging one message per rejection.
 */
namespace TelraTia.BBDrift.WorldWideEvents
{
	public class EventDateConfig : TelraTia.Configurations.SwrveDynamicConfiguration
	{
		private System.Collections.Generic.List<EventDate> m_EventDates = new System.Collections.Generic.List<EventDate>();

		protected override string Key { get { return "EventDates"; } }

		/// <summary>
		/// Exposes the live list, so a reload clears and refills this same instance.
		/// </summary>
		public System.Collections.Generic.List<EventDate> EventDates { get { return m_EventDates; } }

		internal static class SerializationKeys
		{
			public const string FILENAME = "EventDates";

			public const string EVENTS_ARRAY_KEY = "Events";
			public const string DATA_ID_KEY = "DataID";
			public const string INSTANCE_ID_KEY = "InstanceID";
			public const string START_DATE_KEY = "StartDate";
			public const string END_DATE_KEY = "EndDate";
		}

		protected override void LoadFromJsonFile(TelraTia.JsonUtilities.JSONFile jsonFile)
		{
			if (jsonFile != null)
			{
				ParseConfig(new System.Collections.Hashtable(jsonFile.Values));
			}
		}

		private void ParseConfig(System.Collections.Hashtable hash)
		{
			m_EventDates.Clear();

			if (!hash.ContainsKey(SerializationKeys.EVENTS_ARRAY_KEY))
			{
				UnityEngine.Debug.LogError("Invalid EventDates.json root key!");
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
					continue;
				}

				EventDate eventDate = ParseEventEntry(eventHash);
				if (eventDate != null)
				{
					m_EventDates.Add(eventDate);
				}
			}
		}

		private EventDate ParseEventEntry(System.Collections.Hashtable hash)
		{
			EventDate eventDate = new EventDate();
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			// AssumeLocal treats a date string that has no zone or offset as local time. The
			// invariant culture fixes the accepted date formats regardless of the device locale.
			var dateTimeStyle = System.Globalization.DateTimeStyles.AssumeLocal;

			if (hash.ContainsKey(SerializationKeys.DATA_ID_KEY))
			{
				// Both IDs must be boxed doubles and are truncated to int.
				eventDate.DataID = (int)(double)hash[SerializationKeys.DATA_ID_KEY];
			}
			else
			{
				UnityEngine.Debug.LogError("Invalid data ID in EventDate entry");
				return null;
			}

			if (hash.ContainsKey(SerializationKeys.INSTANCE_ID_KEY))
			{
				eventDate.InstanceID = (int)(double)hash[SerializationKeys.INSTANCE_ID_KEY];
			}
			else
			{
				UnityEngine.Debug.LogError("Invalid instance ID in EventDate entry");
				return null;
			}

			// TryParse writes straight into the entry's field. The direct (string) cast throws
			// InvalidCastException when the value is not a string, instead of failing the parse
			// quietly.
			if (!(hash.ContainsKey(SerializationKeys.START_DATE_KEY) && System.DateTime.TryParse((string)hash[SerializationKeys.START_DATE_KEY], culture, dateTimeStyle, out eventDate.StartDate)))
			{
				UnityEngine.Debug.LogError("Invalid start date in EventDate entry" + (string)hash[SerializationKeys.START_DATE_KEY]);
				return null;
			}

			if (!(hash.ContainsKey(SerializationKeys.END_DATE_KEY) && System.DateTime.TryParse((string)hash[SerializationKeys.END_DATE_KEY], culture, dateTimeStyle, out eventDate.EndDate)))
			{
				UnityEngine.Debug.LogError("Invalid end date in EventDate entry" + (string)hash[SerializationKeys.END_DATE_KEY]);
				return null;
			}

			return eventDate;
		}
	}
}
