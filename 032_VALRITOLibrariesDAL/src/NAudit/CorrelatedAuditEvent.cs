/*
 * Extends the audit library's event with a correlation id and an optional auditing item. When no
 * id is given, the id is a new sequential Guid. The log data provider copies both the id and the
 * item into the stored audit.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Transfigures;
using System;

namespace VALRITO.Libraries.DAL.NAudit
{
	public class CorrelatedAuditEvent : Audit.Core.AuditEvent
	{
		public Guid CorrelationId { get; set; } = SequentialGuid.NewSequentialGuid();

		public CorrelatedAuditEvent() { }
		public CorrelatedAuditEvent(Guid correlationId) : this()
		{
			CorrelationId = correlationId;
		}

		public CorrelatedAuditEvent(Guid correlationId, AuditingItem item) : this(correlationId)
		{
			Item = item;
		}

		public AuditingItem Item { get; set; }
	}
}
