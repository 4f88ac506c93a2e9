using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// Lifecycle of an audited step; values are persisted.
    /// </summary>
    [Serializable]
    public enum LogAuditStatus
    {
        Started = 0,
        Accepted = 1,
        Succeeded = 2,
        Failed = 3
    }
}
