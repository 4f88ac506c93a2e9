/*
 * Describes a monitoring agent: connection settings, timeout and retry values, liveness from the
 * last ping, server, environment and version text, and capability flags. ConnectionType is
 * computed from the authentication settings rather than stored. The applications, categories,
 * resources and configuration backup lists are held in memory only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MonitorAgentId")]
    public class MonitorAgent : MonitorItem
    {
        public int? MonitorAgentId { get; set; }

		public ConnectionType ConnectionType 
        { 
            get 
            {
                // Relay is chosen only when authentication is on and the key contains the text
                // AuthenticationKey, ignoring case; with authentication on, AuthenticationKey must
                // be non-null or IndexOf throws.
                if(this.AuthenticationEnabled && this.AuthenticationKey.IndexOf("AuthenticationKey", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return ConnectionType.ServiceBusRelay;
                else return ConnectionType.Default;
            } 
        }
        public bool AuthenticationEnabled { get; set; }
        public string AuthenticationKey { get; set; }


        public int? Timeout { get; set; }
        public int? RetryCount { get; set; }
        public int? RetryInterval { get; set; }

        public bool IsAlive { get; set; }
        public DateTime LastPing { get; set; }


        public string ServiceURL { get; set; }

        /// <summary>
        /// The minimum of 30 is data-annotation metadata checked only where a validator reads it;
        /// the int default of 0 lies outside it.
        /// </summary>
        [Range(30, int.MaxValue)]
        public int PollingInterval { get; set; }

        public string Server { get; set; }
        public string Environment { get; set; }
        public string Version { get; set; }
        public string AgentType { get; set; }

        public bool IsSupportingMetrics { get; set; }
		public bool IsSupportingDynamicValues { get; set; }

		public string LogText { get; set; }

        #region Memory Only

        public List<Application> Applications { get; set; }
        public List<Category> Categories { get; set; }
        public List<Resource> Resources { get; set; }
        public List<MonitorAgentConfigurationBackup> ConfigurationBackups { get; set; }

        #endregion

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorAgent;
        }
    }
}
