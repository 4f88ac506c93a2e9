using System;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Indicates what type of view the event should be opened on
    /// </summary>
    [Serializable()]
    public enum MessageViewType
    {
        /// <summary>
        /// Indicates that the Event Id, if passed, should be looked up in the Events-tables (IntegrationLog)
        /// </summary>
        LogView,

        /// <summary>
        /// Indicates that the Event Id, if passed, should be looked up in the Errors-tables (IntegrationError-database), and not in the IntegrationLog
        /// </summary>
        ErrorView,

        /// <summary>
        /// Indicates that the Event Id, if passed, should be looked up in the Monitor-tables (IntegrationGateway-database), and not in the IntegrationLog
        /// </summary>
        MonitorView
    }
}
