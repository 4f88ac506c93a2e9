/*
 * Adds a trading partner name to what TimeSpanThreshold carries, for settings that belong to one
 * partner.
 */
using Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration.Interface;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration
{
    public class SpecificSalesOrders : TimeSpanThreshold, ISpecificSalesOrders
    {
        public string PartnerName { get; set; }
    }
}
