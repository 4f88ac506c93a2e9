/*
 * Nested VM settings; hardwareProfile is a plain string dictionary, so its values arrive unparsed,
 * while the storage, OS and network profiles are typed objects.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class VirtualMachineProperties
    {
        public string vmId { get; set; }

        public Dictionary<string, string> hardwareProfile { get; set; }

        public StorageProfile storageProfile { get; set; }

        public OSProfile osProfile { get; set; }

        public NetworkProfile networkProfile { get; set; }

        public string provisioningState { get; set; }
    }
}
