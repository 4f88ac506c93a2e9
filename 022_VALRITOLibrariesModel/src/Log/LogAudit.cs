using System;
using VALRITO.Libraries.Model.Log.Interfaces;
using VALRITO.Libraries.Model.Log.Types;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// One audited operation: what was done, by which source and function, how it ended and how
    /// long it took.
    /// </summary>
    [Serializable]
    public class LogAudit : LogCreatedItem
    {
        public Guid LogAuditId { get; set; }
        public Guid CorrelationId { get; set; }
        public string Source { get; set; }
        public string Function { get; set; }

        /// <summary>
        /// Who initiated the request.
        /// </summary>
        public string RequestSource { get; set; }
        public string Operation { get; set; }
        public LogAuditLevel Level { get; set; }
        public LogAuditStatus Status { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Same value as <see cref="Level"/>.
        /// </summary>
        public LogAuditLevel LogAuditLevel
        {
            get { return Level; }
            set { Level = value; }
        }

        /// <summary>
        /// Same value as <see cref="Status"/>.
        /// </summary>
        public LogAuditStatus LogAuditStatus
        {
            get { return Status; }
            set { Status = value; }
        }

        public override Guid? GetItemId()
        {
            return LogAuditId;
        }

        public override LogItemTypes GetLogItemType()
        {
            return LogItemTypes.LogAudit;
        }

        public override string ToString()
        {
            return string.Format("Level='{0}', Status='{1}', Source='{2}', Function='{3}', Operation='{4}', correlationId='{5}'", Level, Status, Source, Function, Operation, CorrelationId);
        }
    }
}
