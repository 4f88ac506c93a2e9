/*
 * Table storage row for one workflow run: its ids, status fields, trigger and resource group
 * names, and creation and change times. String members start empty; Timestamp and ETag are the
 * ITableEntity members.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace VALRITO.Libraries.Azure.Models.LogicApps.Standard.AzureStorageTableEntities
{
	public class WorkflowRunTableEntity : ITableEntity
	{
		public string PartitionKey { get; set; } = "";
		public string RowKey { get; set; } = "";
		public string ClientTrackingId { get; set; } = "";
		/// <summary>
		/// Non-nullable, so an unset time is DateTime.MinValue.
		/// </summary>
		public DateTime ChangedTime { get; set; }
		public string Code { get; set; } = "";
		public string CorrelationId { get; set; } = "";
		public DateTime CreatedTime { get; set; }
		public string FlowId { get; set; } = "";
		public string FlowName { get; set; } = "";
		public string ResourceGroupName { get; set; } = "";
		public string Status { get; set; } = "";
		public string SystemCompletionState { get; set; } = "";
		public string TriggerName { get; set; } = "";

		public DateTimeOffset? Timestamp { get; set; }
		public ETag ETag { get; set; }
	}
}
