using System;

namespace VALRITO.Libraries.Contracts.LogApi
{
    /// <summary>
    /// The answer of the WCF Log API contracts. It stands beside them rather than in .Data, where
    /// callers that import both .Data and LogRestApi would find two receipts.
    /// </summary>
    public class LogReceipt
    {
        public Guid EventId { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
