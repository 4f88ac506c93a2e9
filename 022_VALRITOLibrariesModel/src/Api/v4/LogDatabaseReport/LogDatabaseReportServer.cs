/*
 * Server details for a log database report: machine, server and instance names, edition, product
 * version and level, parallelism and memory limits, CPU and memory counts, and start time.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.LogDatabaseReport
{
	public class LogDatabaseReportServer
	{
		public string MachineName { get; set; }
		public string ServerName { get; set; }
		public string InstanceName { get; set; }
		public string Edition { get; set; }
		public string ProductVersion { get; set; }
		public string ProductLevel { get; set; }
		public int MaxDegreeOfParallelism { get; set; }
		public int MaxServerMemory { get; set; }
		public int NumberOfLogicalCPU { get; set; }
		public int NumberOfHyperthreads { get; set; }
		public int NumberOfPhysicalCPU { get; set; }
		public int TotalPhysicalMemoryInMB { get; set; }
		public DateTime Started { get; set; }
	}
}
