/*
 * A VM's OS settings: computer name, admin user name, and a Windows configuration that stays null
 * when the JSON has none.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class OSProfile
    {
        [JsonProperty("computerName")]
        public string ComputerName { get; set; }

        [JsonProperty("adminUsername")]
        public string AdminUsername { get; set; }

        [JsonProperty("windowsConfiguration")]
        public WindowsConfiguration WindowsConfiguration { get; set; }
    }
}
