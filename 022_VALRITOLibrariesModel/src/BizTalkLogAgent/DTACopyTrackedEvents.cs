using System;

namespace VALRITO.Libraries.Model.BizTalkLogAgent
{
    /// <summary>
    /// Summary description for DTACopyTrackedEvents
    /// </summary>
    public class DTACopyTrackedEvents
	{
        /// <summary>
        /// How many rows were inserted
        /// </summary>
        public int InsertedEvents { get; set; }

        /// <summary>
        /// Sequence number of the last copied event; null when there is none.
        /// </summary>
        public long? LastServiceInstanceSequenceNo { get; set; }

        /// <summary>
        /// Return the DateTime for the last event we processed
        /// </summary>
        public DateTime? LastCreated { get; set; }
	}
}
