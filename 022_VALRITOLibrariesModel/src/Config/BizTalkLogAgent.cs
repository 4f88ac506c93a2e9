/*
 * Holds the settings for a BizTalk log agent. It names the management and DTA servers and
 * databases, each required and at most 128 characters. It also holds polling intervals, a tracking
 * flag and row limits for syncing endpoints and copying tracked events and data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [global::System.Data.Services.Common.DataServiceKey("BizTalkLogAgentId")]
    public class BizTalkLogAgent: ConfigActiveDeletedItem {

        public int? BizTalkLogAgentId { get; set; }
        public LogAgent LogAgent { get; set; }
        [Required]
        [StringLength(128)]
        public String MgmtDatabaseName { get; set; }
        [Required]
        [StringLength(128)]
        public String MgmtServerName { get; set; }
        [Required]
        [StringLength(128)]
        public String DTADatabaseName { get; set; }
        [Required]
        [StringLength(128)]
        public String DTAServerName { get; set; }

        public int SyncEndPointsPollingInterval { get; set; }
        public bool SyncEndPointsTracking { get; set; }

        public int CopyTrackedEventsAndDataPollingInterval { get; set; }
        public int MaxNumberOfEvents { get; set; }
        public int MaxNumberOfDataRows { get; set; }
        
        public override int? GetItemId()
        {
            return BizTalkLogAgentId;
        }

        /// <summary>
        /// Returns ConfigItemTypes.Unkown, so this item has no dedicated config item type.
        /// </summary>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Unkown;
        }
    }
}
