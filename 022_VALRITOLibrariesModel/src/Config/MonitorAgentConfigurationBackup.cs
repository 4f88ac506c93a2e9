/*
 * Records one saved configuration of a monitor agent as raw bytes together with a hash, size,
 * version, comment and pinned flag, linked to its agent. Its overrides report the backup id and
 * the MonitorAgentConfigurationBackup item type to base-class code.
 */
using System;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MonitorAgentConfigurationBackupId")]
    public class MonitorAgentConfigurationBackup : ConfigCreatedChangedItem
    {
        public int? MonitorAgentConfigurationBackupId { get; set; }

        public byte[] Configuration { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }

        public MonitorAgent MonitorAgent { get; set; }
        public string Version { get; set; }

        public string Comment { get; set; }
        public bool Pinned { get; set; }

        public override int? GetItemId()
        {
            return this.MonitorAgentConfigurationBackupId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorAgentConfigurationBackup;
        }
    }
}
