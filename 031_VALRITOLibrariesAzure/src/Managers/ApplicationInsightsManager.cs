using System.Collections.Generic;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ApplicationInsights.Components;

namespace VALRITO.Libraries.Azure.Managers
{
    /// <summary>
    /// Reads Application Insights components and their API keys. Every call here uses the
    /// 2015-05-01 API version.
    /// </summary>
    public class ApplicationInsightsManager : _BaseResourceManager
    {
        public ApplicationInsightsManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
        {
        }

        /// <summary>
        /// Returns a list of Application Insights instances
        /// </summary>
        /// <returns>List of all Application Insights instances</returns>
        public List<Component> GetComponents()
        {
            // Lists the components of the whole subscription across all resource groups, with no
            // filtering.
            return GetList<Component>($"subscriptions/{_subscriptionId}/providers/Microsoft.Insights/components", ApiVersion.V_2015_05_01);
        }


        /// <summary>
        /// Returns a single Application Insight instance
        /// </summary>
        /// <param name="resourceGroupName"></param>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public Component GetComponent(string resourceGroupName, string resourceName)
        {
            return Get<Component>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Insights/components/{resourceName}", ApiVersion.V_2015_05_01);
        }

        /// <summary>
        /// Returns a list of APIKeys for an Application Insights instance
        /// </summary>
        /// <param name="resourceGroupName"></param>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public List<APIKey> GetApiKeys(string resourceGroupName, string resourceName)
        {
            // The segment is "ApiKeys" with that casing. The result is a list of key entries for
            // the named component, and GetList may return null.
            return GetList<APIKey>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Insights/components/{resourceName}/ApiKeys", ApiVersion.V_2015_05_01);
        }


    }
}
