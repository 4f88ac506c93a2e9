/*
 * Plain holder for a name, a state and a UTC last-modified time.
 */
using System;

namespace VALRITO.Libraries.Azure.Models
{
	public class Properties
	{
		public DateTime LastModifiedTimeUtc { get; set; }
		public string Name { get; set; }
		public string State { get; set; }
	}
}
