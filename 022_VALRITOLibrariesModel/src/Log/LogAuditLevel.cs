/*
 * Audit levels Debug 0 through Critical 4, plus DeleteInformation at 99, with alias names sharing
 * those values, so converting a value to text yields just one name.
 */
using System;

namespace VALRITO.Libraries.Model.Log
{
    [Serializable]
    public enum LogAuditLevel
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        /// <summary>
        /// At 99 it sorts above Critical, so a test such as level &gt;= Error also matches it.
        /// </summary>
        DeleteInformation = 99,

        /// <summary>
        /// Other names callers use for the levels above.
        /// </summary>
        Verbose = Debug,
        Info = Information,
        Informational = Information,
        INFORMATION = Information,
        Normal = Information,
        Audit = Information,
        Warn = Warning,
        WARNING = Warning,
        ErrorSystem = Error,
        ElevatedError = Error,
        Failures = Error,
        Fatal = Critical,
        High = Critical,
        ElevatedCritical = Critical
    }
}
