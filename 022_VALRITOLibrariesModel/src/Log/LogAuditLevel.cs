using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// Ordered by severity from Debug 0 to Critical 4; DeleteInformation at 99 lies outside that
    /// range.
    /// </summary>
    [Serializable]
    public enum LogAuditLevel
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        DeleteInformation = 99
    }
}
