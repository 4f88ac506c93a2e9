/*
 * Lists the VM's network interface references; the list is null when the key is absent.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class NetworkProfile
    {
        public List<NetworkInterface> networkInterfaces { get; set; }
    }
}
