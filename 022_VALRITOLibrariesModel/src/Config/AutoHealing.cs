/*
 * Records an automatic recovery step for one resource. It holds an action GUID and display name
 * tied to a status code, attempt counts, an interval, the last attempt time, and a filter. It also
 * tracks the current state and result message, and whether alerts are postponed.
 */
using System;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("AutoHealingId")]
    public class AutoHealing: StandardItem {
        
        public int? AutoHealingId { get; set; }
        public int ResourceId { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
        public Guid Action { get; set; }
        public string ActionDisplayName { get; set; }
        public int Attempts { get; set; }
        public int TimeInterval { get; set; }
        public DateTime? LastAttempt { get; set; }
        public int UsedAttempts { get; set; }
        public string Filter { get; set; }

        public AutoHealingState State { get; set; }
        public string ResultMessage { get; set; }

        public override int? GetItemId()
        {
            return AutoHealingId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.AutoHealing;
        }
        public bool PostponeAlerts { get; set; }
    }
}
