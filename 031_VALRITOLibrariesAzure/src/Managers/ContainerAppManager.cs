/*
 * Lists, fetches, starts and stops container apps in one resource group of the subscription this
 * manager was built with, using the shared API connection from the base class. Reads go through
 * the base GetList and Get helpers with a fixed API version, while start and stop post straight to
 * the management connection. Listing can drop apps whose names match any of the given regular
 * expressions.
 */
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ContainerApps;

namespace VALRITO.Libraries.Azure.Managers
{
    public class ContainerAppManager : _BaseResourceManager
    {
        public ContainerAppManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId) { }

        #region Container Apps
        public List<ContainerApp> GetContainerApps(string resourceGroupName, List<string> excludeFilters = null)
        {
            var containerApps = GetList<ContainerApp>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps", ApiVersion.V_2023_05_01);

            // Filtering runs only when there are apps and at least one pattern; otherwise the list
            // from GetList comes back as is, null included. Regex.IsMatch matches anywhere in the
            // name, so the pattern "test" drops both "test-api" and "my-test" unless it is
            // anchored with ^ or $.
            if (containerApps != null && containerApps.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filtered = new List<ContainerApp>();

                foreach (var container in containerApps)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => System.Text.RegularExpressions.Regex.IsMatch(container.Name, x)))
                    {
                        filtered.Add(container);
                    }
                }

                return filtered;
            }

            return containerApps;
        }

        public ContainerApp GetContainerApp(string resourceGroupName, string containerAppName)
        {
            return Get<ContainerApp>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps/{containerAppName}", ApiVersion.V_2023_05_01);
        }

        public bool Start(string resourceGroupName, string containerAppName)
        {
            return StartStop(resourceGroupName, containerAppName, true);
        }

        public bool Stop(string resourceGroupName, string containerAppName)
        {
            return StartStop(resourceGroupName, containerAppName, false);
        }

        private bool StartStop(string resourceGroupName, string containerAppName, bool enable)
        {
            var function = enable ? "start" : "stop";

            var response = _azureApiConnection.Managment.HttpPost($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps/{containerAppName}/{function}", apiVersion: ApiVersion.V_2023_05_01);

            // Only a 200 status counts as success; any other status, such as 202, gives false
            // rather than an exception.
            return response.StatusCode == System.Net.HttpStatusCode.OK;
        }
        #endregion
    }
}
