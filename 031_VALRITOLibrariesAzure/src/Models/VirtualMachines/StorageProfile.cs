/*
 * Groups a VM's image reference, OS disk and data disks; the OS disk and the data disks share the
 * same Disk type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class StorageProfile
    {
        [JsonProperty("imageReference")]
        public ImageReference ImageReference { get; set; }

        [JsonProperty("osDisk")]
        public Disk OSDisk { get; set; }

        [JsonProperty("dataDisks")]
        public List<Disk> DataDisks { get; set; }
    }
}
