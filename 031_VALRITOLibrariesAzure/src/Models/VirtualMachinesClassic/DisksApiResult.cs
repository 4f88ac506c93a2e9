/*
 * Wraps the list of classic disks returned in one response.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.VirtualMachinesClassic
{
	public class DisksApiResult
	{
		public List<Disk> Disks { get; set; }
	}
}
