/*
 * Root settings model: one DeposcoConfiguration per configured account, plus the background
 * service's timer interval in seconds.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public class SettingsModel : SettingsModelBase
    {
        public List<DeposcoConfiguration> DeposcosConfigurations { get; set; }
        public double DeposcoBackgroundServiceRateInSeconds { get; set; }
    }
}
