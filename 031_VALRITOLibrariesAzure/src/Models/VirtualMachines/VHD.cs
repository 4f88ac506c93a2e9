/*
 * Wraps the address of a virtual hard disk as a string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class VHD
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
