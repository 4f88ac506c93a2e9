/*
 * Reconciles the holder's named Deposcos with the current settings in two passes. The first
 * removes names that are no longer among the usable configurations; the second adds or replaces
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers
{
    public static class DeposcoBackgroundServiceHelper
    {
        /// <summary>
        /// Makes the holder match the settings: one Deposco per enabled, valid, named configuration,
        /// built anew when its configuration was replaced; Deposcos no longer configured are dropped.
        /// </summary>
        public static void UpdateDeposcoHolderFromServiceSettings(ISettingsService<SettingsModel> settingsService, DeposcoInternalHolder deposcoInternalHolder, IHttpClientFactory httpClientFactory)
        {
            // A missing list counts as empty, which makes the loop below remove every Deposco.
            var configurations = (settingsService.CurrentValue.DeposcosConfigurations ?? new List<DeposcoConfiguration>())
                .Where(configuration => configuration.Enabled && !string.IsNullOrEmpty(configuration.Name) && configuration.Validate())
                .ToList();

            foreach (var name in deposcoInternalHolder.Deposcos.Keys.Where(name => configurations.All(configuration => configuration.Name != name)))
            {
                deposcoInternalHolder.Deposcos.TryRemove(name, out _);
            }

            foreach (var configuration in configurations)
            {
                // An entry whose configuration compares equal is kept along with its current
                // state. If two configurations share a name, the later one replaces the earlier
                // one whenever the two compare unequal.
                if (!deposcoInternalHolder.Deposcos.TryGetValue(configuration.Name, out var deposco) || deposco.Configuration != configuration)
                {
                    deposcoInternalHolder.Deposcos[configuration.Name] = DeposcoFactory.Create(configuration, settingsService, httpClientFactory);
                }
            }
        }
    }
}
