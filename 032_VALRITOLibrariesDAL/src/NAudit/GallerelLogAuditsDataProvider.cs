/*
 * Audit.NET data provider that maps each AuditEvent to a LogAudit and inserts it through
 * LogAudits. Only CorrelatedAuditEvent instances supply a correlation id and item; other events
 * get Guid.Empty. The level starts at Info, becomes Error when the environment holds an exception,
 * and a LogAuditLevel custom field overrides both. The event's comments, followed by the item as
 * JSON, become the Operation text.
 */
using Audit.Core;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.Interfaces;
using Newtonsoft.Json;
using System;
using System.Text;

namespace VALRITO.Libraries.DAL.NAudit
{
	public class GallerelLogAuditsDataProvider : AuditDataProvider
	{
		Log.LogAudits _logAudits;
		string _currentUser;
		public GallerelLogAuditsDataProvider(string connectionString, string currentUser)
		{
			_currentUser = currentUser;
			_logAudits = new Log.LogAudits(connectionString, currentUser);
		}

		public override object InsertEvent(AuditEvent auditEvent)
		{
			Guid correlationId = Guid.Empty;
			Model.Transfigures.AuditingItem transfigureItem = null;

			var customAuditEvent = auditEvent as CorrelatedAuditEvent;
			if (customAuditEvent != null)
			{
				correlationId = customAuditEvent.CorrelationId;
				transfigureItem = customAuditEvent.Item;
			}

			string source = null;
			LogAuditLevel logAuditLevel = LogAuditLevel.Info;
			if (auditEvent.Environment.Exception != null)
				logAuditLevel = LogAuditLevel.Error;

			if (auditEvent.CustomFields != null)
			{
				// The cast throws InvalidCastException if the Source field holds something other
				// than a string or null.
				if (auditEvent.CustomFields.TryGetValue("Source", out object sourceObj))
					source = (string)sourceObj;

				if (auditEvent.CustomFields.TryGetValue("LogAuditLevel", out object logAuditLevelObj))
				{
					// Only a real LogAuditLevel value counts here; a string such as "Error" is
					// ignored, and the earlier level is kept.
					if (logAuditLevelObj is LogAuditLevel)
					{
						var auditLevel = (LogAuditLevel)logAuditLevelObj;
						logAuditLevel = auditLevel;
					}
				}
			}

			//Parse comments
			var operationsString = new StringBuilder();
			if (auditEvent.Comments != null)
			{
				foreach (string comment in auditEvent.Comments)
				{
					operationsString.AppendLine(comment);
				}
			}

			//Parse Transfigures
			if (transfigureItem != null)
			{
				operationsString.AppendLine(JsonConvert.SerializeObject(transfigureItem, JsonSettings));
			}

			var logAudit = new LogAudit()
			{
				CorrelationId = correlationId,
				Duration = auditEvent.Duration,
			};
			((LogCreatedItem)logAudit).CreatedBy = _currentUser;
			((LogCreatedItem)logAudit).Created = auditEvent.StartDate;
			logAudit.Function = auditEvent.EventType;
			logAudit.LogAuditLevel = logAuditLevel;
			logAudit.Source = source;
			// TrimEnd removes the final line break that AppendLine adds. Comments "a" and "b" with
			// no item give "a", a newline, "b".
			logAudit.Operation = operationsString.ToString().TrimEnd();

			_logAudits.Insert(logAudit);

			// The event object itself is returned as the id the audit library keeps for this
			// insert.
			return auditEvent;
		}

		/// <summary>
		/// Ignoring reference loops stops a cyclic item graph from throwing during serialization,
		/// and null members are left out of the JSON.
		/// </summary>
		private static JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			NullValueHandling = NullValueHandling.Ignore,
		};
	}
}
