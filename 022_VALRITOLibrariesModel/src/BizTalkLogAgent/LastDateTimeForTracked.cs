/*
 * Records the last tracked-event sequence number and the last UTC times seen for tracked events
 * and tracked data, and reports the earlier of the two times.
 */
using System;

namespace VALRITO.Libraries.Model.BizTalkLogAgent
{
    /// <summary>
    /// Summary description for LastDateTimeForTracked
    /// </summary>
    public class LastDateTimeForTracked
	{
        public long LogAgentValueId { get; set; }
		public long? LastServiceInstanceSequenceNoEvent { get; set; }
		public DateTime? LastDateTimeUtcForTrackedEvent { get; set; }
		public DateTime? LastDateTimeUtcForTrackedData { get; set; }

        /// <summary>
        /// Get the minimum non-null date/time
        /// </summary>
        /// <returns></returns>
        public DateTime? GetMinDateTime()
		{
            DateTime? result = null;

			// Both set: the earlier wins, so data 10:00 and event 09:30 give 09:30; one set: that
			// one is returned; neither set: the result stays null.
			if (LastDateTimeUtcForTrackedData != null && LastDateTimeUtcForTrackedEvent != null)
				result = (LastDateTimeUtcForTrackedData < LastDateTimeUtcForTrackedEvent ? LastDateTimeUtcForTrackedData : LastDateTimeUtcForTrackedEvent);
			else if (LastDateTimeUtcForTrackedData != null)
				result = LastDateTimeUtcForTrackedData.Value;
			else if (LastDateTimeUtcForTrackedEvent != null)
				result = LastDateTimeUtcForTrackedEvent.Value;

            return result;
        }
	}
}
