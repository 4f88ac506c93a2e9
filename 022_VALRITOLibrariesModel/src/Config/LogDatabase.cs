/*
 * Describes a SQL Server log database: where it lives, what time span it covers, extra name-value
 * properties and how to connect to it. The Server property and GetFullServerName read the same
 * stored name but differ for cloud servers. GetConnectionString always builds on the stored name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("LogDatabaseId")]
    public class LogDatabase : ConfigActiveDeletedItem
    {
        private string _server;

        /// <summary>
        /// Starts as a non-remote server with an empty, non-null property list.
        /// </summary>
        public LogDatabase()
        {
            IsRemoteServer = false;
            DatabaseProperties = new List<KeyValuePair<string, string>>();
        }

        public int? LogDatabaseId { get; set; }

        [Required]
        [StringLength(255)]
        public string Server
        {
            // When IsCloudServer is true the getter returns Host, and null or false returns the
            // stored name. For example, IsCloudServer true, Host "h" and stored name "s" give
            // Server "h" but GetFullServerName "s".
            get
            {
                // use host instead
                if (IsCloudServer.HasValue && IsCloudServer.Value) return Host;

                return _server;
            }
            // Writes the stored name even for cloud servers, so setting Server does not change
            // what the getter returns while IsCloudServer is true.
            set
            {
                _server = value;
            }
        }

        public string GetFullServerName()
        {
            return _server;
        }

        [StringLength(255)]
        public string Host { get; set; }

        public bool IsRemoteServer { get; set; }
        public bool? IsCloudServer { get; set; }
        public bool IsReadOnly { get; set; }

        [Required]
        [StringLength(255)]
        public string Database { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool IsAvailable { get; set; }

        public List<KeyValuePair<string, string>> DatabaseProperties { get; set; }

        public string DatabaseOnServerToString()
        {
            return $"database: '{Database}' on server : '{GetFullServerName()}'";
        }

        public bool ColumnEncryptionSetting { get; set; }

        /// <summary>
        /// Uses Windows integrated security with encryption on and server certificate validation.
        /// Only the Column Encryption Setting keyword changes with ColumnEncryptionSetting.
        /// </summary>
        public string GetConnectionString()
        {
            if (ColumnEncryptionSetting) return $"Data Source={GetFullServerName()};Initial Catalog={Database};Integrated Security=True;Column Encryption Setting=enabled;Encrypt=True;TrustServerCertificate=False";
            return $"Data Source={GetFullServerName()};Initial Catalog={Database};Integrated Security=True;Column Encryption Setting=disabled;Encrypt=True;TrustServerCertificate=False";
        }

        public override int? GetItemId()
        {
            return LogDatabaseId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogDatabase;
        }
    }
}
