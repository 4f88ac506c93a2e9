using System;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses
{
    /// <summary>
    /// A sales order as the Deposco API returns it.
    /// </summary>
    public class Order
    {
        public string Number { get; set; }
        public string TradingPartner { get; set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        public DateTimeOffset? PlannedShipDate { get; set; }

        /// <summary>
        /// Not sent by Deposco: set by EvaluationHelper from the order's age and the thresholds.
        /// </summary>
        public ResourceStatusCode StatusCode { get; set; }
    }
}
