/*
 * Lists and fetches Container Apps managed environments in one resource group, using the base
 * manager's GetList and Get helpers with a fixed API version. Listing can drop environments whose
 * names match any of the given regular expressions.
 */
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ContainerApps;

namespace VALRITO.Libraries.Azure.Managers
{
    public class EnvironmentManager : _BaseResourceManager
    {
        public EnvironmentManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId) { }

        #region Container Apps
        public List<Models.ContainerApps.Environment> GetEnvironments(string resourceGroupName, List<string> excludeFilters = null)
        {
            var environments = GetList<Models.ContainerApps.Environment>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/managedEnvironments", ApiVersion.V_2023_05_01);

            // Filtering happens only with a non-empty result and at least one pattern; otherwise
            // the fetched list, or null, comes back unchanged. Because Regex.IsMatch is
            // unanchored, a pattern like "dev" excludes "dev-env" and "shared-dev" alike.
            if (environments != null && environments.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filtered = new List<Models.ContainerApps.Environment>();

                foreach (var environment in environments)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => System.Text.RegularExpressions.Regex.IsMatch(environment.Name, x)))
                    {
                        filtered.Add(environment);
                    }
                }

                return filtered;
            }

            return environments;
        }

        public Models.ContainerApps.Environment GetEnvironment(string resourceGroupName, string environmentName)
        {
            return Get<Models.ContainerApps.Environment>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/managedEnvironments/{environmentName}", ApiVersion.V_2023_05_01);
        }
        #endregion
    }
}
