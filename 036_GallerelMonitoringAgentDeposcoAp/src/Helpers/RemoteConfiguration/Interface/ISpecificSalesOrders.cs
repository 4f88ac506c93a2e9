using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration.Interface
{
    /// <summary>
    /// Warning and error time spans of one trading partner's sales orders.
    /// </summary>
    public interface ISpecificSalesOrders : ITimeSpanThreshold
    {
        string PartnerName { get; set; }
    }
}
