/*
 * Model that holds a map of names to protected string values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Base.Data
{
    public class ProtectedModel : IProtectedModel
    {
        /// <summary>
        /// Left out of JSON when null and written after all other properties.
        /// </summary>
        [JsonProperty("ProtectedValues", NullValueHandling = NullValueHandling.Ignore, Order = int.MaxValue)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
