/*
 * Game event payloads that carry a boss name. BossTriggeredEvent and BossDefeatedEvent add nothing
 * to the base, so they are told apart only by their type.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public class BossEvent : IGameEvent
	{
		public string BossName;

		public string Key { get; set; }

		/// <summary>
		/// The parameterless constructor leaves BossName empty rather than null.
		/// </summary>
		public BossEvent()
		{
			BossName = string.Empty;
		}

		public BossEvent(string name)
		{
			BossName = name;
		}
	}

	public class BossTriggeredEvent : BossEvent
	{
		public BossTriggeredEvent(string name) : base(name)
		{

		}
	}

	public class BossDefeatedEvent : BossEvent
	{
		public BossDefeatedEvent(string name) : base(name)
		{

		}
	}
}
