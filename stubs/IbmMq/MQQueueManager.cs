// Stand-in for the IBM MQ .NET client's MQQueueManager, MQC and MQEnvironment (IBM's client package is not
// served); written from ConnectionParameters.GetConnection in VALRITO.Libraries.IBM.MQ.Models. No queue manager
// can be reached here, so opening a connection to one throws.
using System;
using System.Collections;

namespace IBM.WMQ
{
    /// <summary>A connection to a queue manager.</summary>
    public class MQQueueManager
    {
        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            throw new NotSupportedException($"No IBM MQ client is installed: queue manager '{queueManagerName}' cannot be reached.");
        }
    }

    /// <summary>Names of connection properties and their transport values.</summary>
    public static class MQC
    {
        public const string TRANSPORT_PROPERTY = "transport";
        public const string HOST_NAME_PROPERTY = "hostname";
        public const string PORT_PROPERTY = "port";
        public const string CHANNEL_PROPERTY = "channel";
        public const string USER_ID_PROPERTY = "userID";
        public const string PASSWORD_PROPERTY = "password";
        public const string TRANSPORT_MQSERIES_BINDINGS = "MQSeries Bindings";
        public const string TRANSPORT_MQSERIES_CLIENT = "MQSeries Client";
        public const string TRANSPORT_MQSERIES_XACLIENT = "MQSeries XA Client";
        public const string TRANSPORT_MQSERIES_MANAGED = "MQSeries Managed Client";
    }

    /// <summary>Process-wide client settings.</summary>
    public static class MQEnvironment
    {
        public static string Channel { get; set; }

        public static string Hostname { get; set; }

        public static int SharingConversations { get; set; }
    }
}
