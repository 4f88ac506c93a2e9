/*
 * Classic disk description with no JSON attributes; AttachedTo is a plain string here, not the
 * AttachedTo model, and CreatedTime stays DateTime.MinValue when unset.
 */
using System;

namespace VALRITO.Libraries.Azure.Models.VirtualMachinesClassic
{

	public class Disk
	{
		public string AffinityGroup { get; set; }
		public string AttachedTo { get; set; }
		public OS OS { get; set; }
		public string Location { get; set; }
		public int LogicalSizeInGB { get; set; }
		public string MediaLink { get; set; }
		public string Name { get; set; }
		public string SourceImageName { get; set; }
		public DateTime CreatedTime { get; set; }
		public string IOType { get; set; }
	}
}
