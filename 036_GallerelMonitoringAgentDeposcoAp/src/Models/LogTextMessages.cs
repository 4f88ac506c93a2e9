/*
 * Fixed log texts for when trading partner details or configuration details cannot be fetched;
 * both tell the reader to check the diagnostics files.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models
{
    public static class LogTextMessages
    {
        public static readonly string TradingPartnersUnavailable = "Could not get any Trading partner's details. For more details please download and investigate the diagnostics files.";
        public static readonly string DeposcoConfigurationUnavailable = "Failed to get Details for Deposco Configuration. For more details please download and investigate the diagnostics files.";
    }

}
