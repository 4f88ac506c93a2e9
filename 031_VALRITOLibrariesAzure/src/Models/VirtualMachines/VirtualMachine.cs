/*
 * One VM as returned in a list: identifiers, location, tags and nested properties, with lowercase
 * names that bind to JSON keys directly.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    [Serializable()]
    public class VirtualMachine
    {
        public string id { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public string location { get; set; }

        public Dictionary<string, string> tags { get; set; }

        public VirtualMachineProperties properties { get; set; }
    }
}
