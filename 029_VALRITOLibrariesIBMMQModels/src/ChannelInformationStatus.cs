namespace VALRITO.Libraries.IBM.MQ.Models
{
    /// <summary>
    /// Channel states using the MQCHS numeric codes, plus NA for when status could not be read.
    /// Values 9 to 12 have no member, so casting those codes gives an unnamed value.
    /// </summary>
    public enum ChannelInformationStatus
    {
        /// <summary>
        /// Express this when channel status could not be retrieved
        /// </summary>
        NA = -1,
        /// <summary>
        /// Channel is binding - MQCHS_BINDING												
        /// </summary>
        Binding = 1,
        /// <summary>
        /// Channel is starting - MQCHS_STARTING												
        /// </summary>
        Starting = 2,
        /// <summary>
        /// Channel is running - MQCHS_RUNNING												
        /// </summary>
        Running = 3,
        /// <summary>
        /// Channel is stopping - MQCHS_STOPPING												
        /// </summary>
        Stopping = 4,
        /// <summary>
        /// Retrying - MQCHS_RETRYING													
        /// </summary>
        Retrying = 5,
        /// <summary>
        /// Channel stopped - MQCHS_STOPPED												
        /// </summary>
        Stopped = 6,
        /// <summary>
        /// Requesting - MQCHS_REQUESTING												
        /// </summary>
        Requesting = 7,
        /// <summary>
        /// Paused - MQCHS_PAUSED													
        /// </summary>
        Paused = 8,
        /// <summary>
        /// Initializing - MQCHS_INITIALIZING												
        /// </summary>
        Initializing = 13,
        /// <summary>
        /// Switching - MQCHS_SWITCHING													
        /// </summary>
        Switching = 14,
    }
}
