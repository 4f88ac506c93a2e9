/*
 * Shared settings fields; Debug also turns on the extra debug logging in DeposcoBackgroundService.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public class SettingsModelBase
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
    }
}
