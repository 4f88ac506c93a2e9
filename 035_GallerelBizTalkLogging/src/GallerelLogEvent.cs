using VALRITO.Libraries.Contracts.LogRestApi;

using System;
using System.Collections.Generic;

namespace Gallerel.BizTalk.Logging
{
    /// <summary>
    /// Wraps a LogEvent that starts with default values for a business event.
    /// </summary>
    public class GallerelLogEvent
    {
        public LogEvent LogEvent { get; set; }

        public GallerelLogEvent()
        {
            LogEvent = CreateGallerelLogEvent();
            // Set after creation so AddContextValue and Clear always have a dictionary to work on.
            LogEvent.Context = new Dictionary<string, string>();
        }

        /// <summary>
        /// Each call builds a new event; the time is taken when it is built, so Clear restamps it.
        /// </summary>
        public LogEvent CreateGallerelLogEvent()
        {
            // These defaults stay in place unless the matching BusinessLogger setter replaces
            // them.
            var logEvent = new LogEvent
            {
                LogDateTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local),
                // Log Agent Value from Log Domain Portal (Log Agents)
                LogAgentValueId = 42,
                // Endpoint Uri
                EndPointUri = @"C:\temp\in",
                // Message Type Name
                OriginalMessageTypeName = "Gallerel.BizTalk.Logging.BusinessEvent/1.0",
                // Receive Endpoint Name
                EndPointName = "Gallerel.BizTalk.Logging.BusinessEvent",
                // Incoming or Outgoing - default Incoming
                EndPointDirection = LogEventEndPointDirection.Incoming,
                // File, SQL, Http etc.. default is File
                EndPointTypeId = LogEventEndPointType.File,
                // BizTalk InBound
                EventDirection = LogEventEventDirection.BizTalkInbound,
                // Machine name where this code is running
                ProcessingMachineName = Environment.MachineName,

                // Processing module type
                ProcessingModuleType = "Orchestration"
            };

            return logEvent;
        }
    }
}
