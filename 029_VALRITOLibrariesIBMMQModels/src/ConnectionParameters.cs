/*
 * Holds the settings for one queue manager connection and turns them into an open IBM.WMQ
 * MQQueueManager. A caller fills the public fields directly, keeps the constructor defaults, or
 * parses a slash-separated short string, and then calls GetConnection. GetConnection gathers
 * credentials, TLS settings and transport choices into a Hashtable keyed by MQC property names. It
 * also writes static MQEnvironment values, so those values are process-wide rather than per
 * instance. Clone gives a separate copy that can be edited.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class ConnectionParameters : ICloneable
    {
        /// <summary>
        /// ReadOnly only marks the field as read-only for designers such as property grids; code
        /// can still assign it.
        /// </summary>
        [ReadOnly(true)]
        [DataMember]
        public bool UseSSL;

        [ReadOnly(true)]
        [DataMember]
        public string SSLCipherKey;

        [ReadOnly(true)]
        [DataMember]
        public string SSLKeyRepository;

        [ReadOnly(true)]
        [DataMember]
        public string SSLPeerNameProperty;

        /// <summary>
        /// Used for Mutual TLS
        /// </summary>
        [ReadOnly(true)]
        [DataMember]
        public string SSLCertificateLabel;

        [ReadOnly(true)]
        [DataMember]
        public ConnectionType ConnectionType;

        [ReadOnly(true)]
        [DataMember]
        public string QueueManager;

        [ReadOnly(true)]
        [DataMember]
        public string ChannelName;

        [ReadOnly(true)]
        [DataMember]
        public int Port;

        [ReadOnly(true)]
        [DataMember]
        public string ConnectionName;

        [ReadOnly(true)]
        [DataMember]
        public int Options;

        /// <summary>
        /// Unlike the other fields it has no ReadOnly attribute, so a property grid lets users edit
        /// it; GetConnection copies it into the static MQEnvironment.
        /// </summary>
        [DataMember]
        public int SharingConversations;

        [ReadOnly(true)]
        [DataMember]
        public string Username;

        /// <summary>
        /// Browsable(false) hides the password from property grids, and GetConnection sends it only
        /// when Username is also non-empty.
        /// </summary>
        [ReadOnly(true)]
        [DataMember]
        [Browsable(false)]
        public string Password;
        
        [ReadOnly(true)]
        [DataMember]
        public string Description;

        [ReadOnly(true)]
        [DataMember]
        public DateTime LastUsed;

        /// <summary>
        /// The SSL strings start as null while the other text fields start empty; GetConnection
        /// tests the certificate label and peer name with IsNullOrWhiteSpace, so both states count
        /// as unset there.
        /// </summary>
        public ConnectionParameters()
        {
            ConnectionType = ConnectionType.Server; // default connection type
            QueueManager = "";
            ChannelName = "";
            ConnectionName = "";
            Options = 0;
            SharingConversations = 1;

            SSLCipherKey = null;
            SSLKeyRepository = null;
            SSLCertificateLabel = null;
            SSLPeerNameProperty = null;

            Username = "";
            Password = "";

            Description = "";

            LastUsed = DateTime.MinValue;

            Port = 1414; // default port
            UseSSL = false;
        }

        /// <summary>
        /// Splits on '/' and drops empty pieces, so "Client//QM1" yields the same segments as
        /// "Client/QM1". The first segment must be a ConnectionType name or number, because
        /// Enum.Parse is case-sensitive here and throws on anything else. The second segment is the
        /// queue manager name.
        /// </summary>
        public static ConnectionParameters BuildFromShortString(string shortString)
        {
            ConnectionParameters returnValue = new ConnectionParameters();
            string[] segments = shortString.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            returnValue.ConnectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), segments[0]);
            returnValue.QueueManager = segments[1];

            // Channel and connection name are read only for non-Server types, and only when a
            // third segment exists. For example, "Client/QM1/CH1/host1" sets channel CH1 and
            // connection name host1, while the extra segments in "Server/QM1/CH1/host1" are
            // ignored.
            if (segments.Length > 2 && returnValue.ConnectionType != ConnectionType.Server)
            {
                returnValue.ChannelName = segments[2];
                returnValue.ConnectionName = segments[3];
            }

            return returnValue;
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone makes a shallow copy; every field is a value type or an immutable
        /// string, so changes to the copy never reach the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        public global::IBM.WMQ.MQQueueManager GetConnection()
        {
            global::IBM.WMQ.MQQueueManager connection;
            // Hashtable.Add throws on a duplicate key, so each key below is added at most once on
            // any path.
            Hashtable connectionProperties = new Hashtable();

            if (!string.IsNullOrEmpty(this.Username))
            {
                connectionProperties.Add(global::IBM.WMQ.MQC.USER_ID_PROPERTY, this.Username);

                if (!string.IsNullOrEmpty(this.Password))
                {
                    connectionProperties.Add(global::IBM.WMQ.MQC.PASSWORD_PROPERTY, this.Password);
                }
            }

            // MQEnvironment is static, so this value applies to the whole process and is
            // overwritten on every call.
            global::IBM.WMQ.MQEnvironment.SharingConversations = this.SharingConversations;

            if (this.UseSSL)
            {
                // Both SSL entries are added whenever UseSSL is true, even if the fields still
                // hold null.
                connectionProperties.Add("SSL CertStores", this.SSLKeyRepository);
                connectionProperties.Add("SSL Cipher Spec", this.SSLCipherKey);

                // The certificate label goes in under a numeric key, and only when it contains
                // visible characters.
                if (!string.IsNullOrWhiteSpace(this.SSLCertificateLabel))
                {
                    connectionProperties.Add(2121, this.SSLCertificateLabel);
                }

                if (!string.IsNullOrWhiteSpace(this.SSLPeerNameProperty))
                {
                    connectionProperties.Add("SSL Peer Name", this.SSLPeerNameProperty);
                }
            }

            // Each branch picks one transport. None, DefaultClientXA and ManagedServer have no
            // branch, reach the final else and throw.
            if (this.ConnectionType == ConnectionType.Server)
            {
                // Clears the static Channel and Hostname before a bindings connection, so no
                // client endpoint stays set in MQEnvironment.
                global::IBM.WMQ.MQEnvironment.Channel = null;
                global::IBM.WMQ.MQEnvironment.Hostname = null;
                connectionProperties.Add(global::IBM.WMQ.MQC.TRANSPORT_PROPERTY, global::IBM.WMQ.MQC.TRANSPORT_MQSERIES_BINDINGS);
                connection = new global::IBM.WMQ.MQQueueManager(this.QueueManager, connectionProperties);
            }
            else if (this.ConnectionType == ConnectionType.DefaultClient)
            {
                connectionProperties.Add(global::IBM.WMQ.MQC.TRANSPORT_PROPERTY, global::IBM.WMQ.MQC.TRANSPORT_MQSERIES_CLIENT);
                global::IBM.WMQ.MQEnvironment.Channel = null;
                global::IBM.WMQ.MQEnvironment.Hostname = null;
                // Passes an empty queue manager name and adds no channel, host or port, unlike the
                // Client branch.
                connection = new global::IBM.WMQ.MQQueueManager("", connectionProperties);
            }
            else if (this.ConnectionType == ConnectionType.Client)
            {
                connectionProperties.Add(global::IBM.WMQ.MQC.TRANSPORT_PROPERTY, global::IBM.WMQ.MQC.TRANSPORT_MQSERIES_CLIENT);
                // Host and channel come from these settings, not from the shared MQEnvironment.
                connectionProperties.Add(global::IBM.WMQ.MQC.CHANNEL_PROPERTY, this.ChannelName);
                connectionProperties.Add(global::IBM.WMQ.MQC.HOST_NAME_PROPERTY, this.ConnectionName);
                // Port is added only in this branch; the ManagedClient and ClientXA branches send
                // a channel and host but no port.
                connectionProperties.Add(global::IBM.WMQ.MQC.PORT_PROPERTY, this.Port);
                connection = new global::IBM.WMQ.MQQueueManager(this.QueueManager, connectionProperties);
            }
            else if (this.ConnectionType == ConnectionType.ManagedClient)
            {
                connectionProperties.Add(global::IBM.WMQ.MQC.TRANSPORT_PROPERTY, global::IBM.WMQ.MQC.TRANSPORT_MQSERIES_MANAGED);
                connectionProperties.Add(global::IBM.WMQ.MQC.CHANNEL_PROPERTY, this.ChannelName);
                connectionProperties.Add(global::IBM.WMQ.MQC.HOST_NAME_PROPERTY, this.ConnectionName);
                connection = new global::IBM.WMQ.MQQueueManager(this.QueueManager, connectionProperties);
            }
            else if (this.ConnectionType == ConnectionType.ClientXA)
            {
                connectionProperties.Add(global::IBM.WMQ.MQC.TRANSPORT_PROPERTY, global::IBM.WMQ.MQC.TRANSPORT_MQSERIES_XACLIENT);
                connectionProperties.Add(global::IBM.WMQ.MQC.CHANNEL_PROPERTY, this.ChannelName);
                connectionProperties.Add(global::IBM.WMQ.MQC.HOST_NAME_PROPERTY, this.ConnectionName);
                connection = new global::IBM.WMQ.MQQueueManager(this.QueueManager, connectionProperties);
            }
            else
            {
                throw new Exception("Unknown connection type specified.");
            }

            return connection;
        }
    }
}
