/*
 * Table storage entity mapping a workflow's FlowId to its FlowName; its key and name strings
 * default to empty, not null.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard.AzureStorageTableEntities
{
	public class WorkflowIdNameMap : ITableEntity
	{
		public string PartitionKey { get; set; } = "";

		public string RowKey { get; set; } = "";

		public string FlowId { get; set; } = "";

		public string FlowName { get; set; } = "";

		public DateTimeOffset? Timestamp { get; set; }
		public ETag ETag { get; set; }
	}
}
