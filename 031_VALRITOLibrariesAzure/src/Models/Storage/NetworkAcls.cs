/*
 * Network access rules: a bypass setting, lists of virtual network and IP rules, and the default
 * action.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class NetworkAcls
    {
        [JsonProperty("bypass")]
        public string Bypass { get; set; }

        /// <summary>
        /// Each list is null when its key is missing, so check before iterating.
        /// </summary>
        [JsonProperty("virtualNetworkRules")]
        public List<VirtualNetworkRule> VirtualNetworkRules { get; set; }

        [JsonProperty("ipRules")]
        public List<IpRule> IpRules { get; set; }

        [JsonProperty("defaultAction")]
        public string DefaultAction { get; set; }
    }
}
