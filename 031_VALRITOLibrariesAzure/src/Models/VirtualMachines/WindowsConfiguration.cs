/*
 * A VM's Windows settings: VM agent provisioning, automatic updates and time zone; missing flags
 * read as false.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class WindowsConfiguration
    {
        [JsonProperty("provisionVMAgent")]
        public bool ProvisionVMAgent { get; set; }

        [JsonProperty("enableAutomaticUpdates")]
        public bool EnableAutomaticUpdates { get; set; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }
    }
}
