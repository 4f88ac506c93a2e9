// Stand-in for Audit.NET's AuditEvent (the Audit.NET package is not served); written from the callers in
// VALRITO.Libraries.DAL (NAudit, DynamicDataAccess).
using System;
using System.Collections.Generic;

namespace Audit.Core
{
    /// <summary>Where an audit event happened; the exception text is set by whoever saw one.</summary>
    public class AuditEventEnvironment
    {
        public string Exception { get; set; }
    }

    /// <summary>One audited operation: its type, comments, custom fields and timing.</summary>
    public class AuditEvent
    {
        public string EventType { get; set; }
        public AuditEventEnvironment Environment { get; set; } = new AuditEventEnvironment();
        public Dictionary<string, object> CustomFields { get; set; } = new Dictionary<string, object>();
        public List<string> Comments { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>Milliseconds from <see cref="StartDate"/> to the end of the scope.</summary>
        public int Duration { get; set; }
    }
}
