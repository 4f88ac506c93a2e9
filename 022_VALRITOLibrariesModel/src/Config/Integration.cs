/*
 * Models an integration as a repository item that owns lists of its services, contracts,
 * landscapes, monitor views and log views. New instances start active, and the type reports itself
 * as ConfigItemTypes.Integration.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("IntegrationId")]
    public class Integration : RepositoryItem
    {
        public Integration()
        {
            IsActive = true;
        }

        public int? IntegrationId { get; set; }
        public List<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<IntegrationLandscape> IntegrationLandscapes { get; set; }
        public List<MonitorView> MonitorViews { get; set; }
        public List<LogView> LogViews { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Integration;
        }
    }
}
