/*
 * Disk entry in a VM storage profile; the lowercase property names match the JSON keys without
 * attributes.
 */
namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    public class Disk
    {
        public string osType { get; set; }

        public string name { get; set; }

        public string createOption { get; set; }

        public VHD vhd { get; set; }

        public string caching { get; set; }
    }
}
