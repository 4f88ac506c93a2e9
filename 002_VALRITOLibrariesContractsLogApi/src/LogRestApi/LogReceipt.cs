using System;

namespace VALRITO.Libraries.Contracts.LogRestApi
{
    /// <summary>
    /// The answer for one posted log event; EventNumber echoes the event's.
    /// </summary>
    public class LogReceipt
    {
        public Guid EventId { get; set; }
        public LogReceiptStatus Status { get; set; }
        public long EventNumber { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Callers use several names for the same two outcomes.
    /// </summary>
    public enum LogReceiptStatus
    {
        OK = 0,
        Ok = OK,
        Succeed = OK,
        Error = 1,
        Failure = Error
    }
}
