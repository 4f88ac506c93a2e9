/*
 * Envelope for a VM list response, whose value array fills the list.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachines
{
    [Serializable()]
    public class VirtualMachinesApiResult
    {
        public List<VirtualMachine> value { get; set; }
    }
}
