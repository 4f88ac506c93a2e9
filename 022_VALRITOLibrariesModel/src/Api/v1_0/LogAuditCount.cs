/*
 * Pairs a count with an audit level usable as enum or int.
 */
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class LogAuditCount
    {
        public int Level
        {
            get { return (int)LogAuditLevel; }
            // Parses the digits, so 2 maps to value 2.
            set { LogAuditLevel = (LogAuditLevel)System.Enum.Parse(typeof(LogAuditLevel), value.ToString()); }
        }

        public LogAuditLevel LogAuditLevel { get; set; }

        public int Count { get; set; }
    }
}
