using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    /// <summary>
    /// The StorageAccount Link to Azure API References
    /// GET: https://docs.microsoft.com/en-us/rest/api/storagerp/storageaccounts
    /// POST: https://docs.microsoft.com/en-us/rest/api/storagerp/storageaccounts/create
    /// POST: https://docs.microsoft.com/en-us/rest/api/storagerp/storageaccounts/update
    /// DELETE: https://docs.microsoft.com/en-us/rest/api/storagerp/storageaccounts/delete
    /// </summary>
    public class StorageAccount : AzureResource
    {
        /// <summary>
        /// SKU and the other properties bind from the storage account response body.
        /// </summary>
        [JsonProperty("sku")]
        public SKU SKU { get; set; }
        [JsonProperty("properties")]
        public AccountProperties Properties { get; set; }

        /// <summary>
        /// Takes the fifth segment of the resource id, e.g.
        /// "/subscriptions/s1/resourceGroups/rg1/providers/..." gives "rg1". Throws
        /// NullReferenceException when Id is null and IndexOutOfRangeException when Id has fewer
        /// than five segments.
        /// </summary>
        public string ResourceGroup => Id.Split('/')[4];
    }
}
