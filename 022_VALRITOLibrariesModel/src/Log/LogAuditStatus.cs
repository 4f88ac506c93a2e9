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
        Failed = 3,
        Warning = 4,
        Information = 5,
        Unknown = 6,

        /// <summary>
        /// Finished, but some steps failed.
        /// </summary>
        CompleteWithFailures = 7,

        /// <summary>
        /// Other names callers use for the states above.
        /// </summary>
        Pending = Started,
        Success = Succeeded,
        OK = Succeeded,
        Complete = Succeeded,
        Processed = Succeeded,
        Fail = Failed,
        Failure = Failed,
        FAILED = Failed,
        Error = Failed,
        ApplicationError = Failed,
        WARNING = Warning,
        Info = Information
    }
}
