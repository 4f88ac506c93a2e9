using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    /// <summary>
    /// The ResourceGroup Link to Azure API References
    /// GET: https://docs.microsoft.com/en-us/rest/api/resources/resourcegroups/list
    /// GET: https://docs.microsoft.com/en-us/rest/api/resources/resourcegroups/get
    /// POST: https://docs.microsoft.com/en-us/rest/api/resources/resourcegroups/createorupdate
    /// PATCH: https://docs.microsoft.com/en-us/rest/api/resources/resourcegroups/update
    /// DELETE: https://docs.microsoft.com/en-us/rest/api/resources/resourcegroups/delete
    /// </summary>
    public class ResourceGroup : AzureResourceExpanded
    {
        /// <summary>
        /// Properties inherits its shape from ProvisioningStateProperties.
        /// </summary>
        [JsonProperty("properties")]
        public ResourceGroupProperties Properties { get; set; }

        /// <summary>
        /// Reads a top-level provisioningState key, separate from any value inside Properties.
        /// </summary>
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }
    }
}
