/*
 * A page of tags read from JSON. The "value" array fills TagContracts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class TagCollection
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Count is read from its own "count" key and is not taken from this list.
        /// </summary>
        [JsonProperty("value")]
        public List<TagContract> TagContracts { get; set; }
    }
}
