/*
 * Holds one scheduled occurrence of an event, identified by DataID and InstanceID.
 */
using System;

namespace TelraTia.BBDrift.WorldWideEvents
{
	public class EventDate
	{
		public int DataID;
		public int InstanceID;
		public DateTime StartDate;
		public DateTime EndDate;
	}
}
