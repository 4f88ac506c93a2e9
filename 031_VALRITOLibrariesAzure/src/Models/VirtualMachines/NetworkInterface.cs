/*
 * Points to one network interface by its id.
 */
namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class NetworkInterface 
    {
            public string id { get; set; }
    }
}
