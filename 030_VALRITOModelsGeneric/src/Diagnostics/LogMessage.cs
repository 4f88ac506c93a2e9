/*
 * Log entry and paged result models. The lowercase property names are written as they are, so
 * serialized JSON uses those exact keys.
 */
using System.Collections.Generic;
using System;

namespace VALRITO.Models.Generic.Diagnostics
{
    public class LogMessage
    {
        public DateTime date { get; set; }

        public string level { get; set; }

        public string appname { get; set; }

        public string logger { get; set; }

        public int thread { get; set; }

        public string ndc { get; set; }

        public string message { get; set; }

        public string? exception { get; set; }
    }

    public class LogMessages
    {
        /// <summary>
        /// Starts with an empty list and zero totals. Nothing here keeps TotalNumberOfItems or
        /// TotalNumberOfPages in step with Messages.
        /// </summary>
        public LogMessages()
        {
            Messages = new List<LogMessage>();
            TotalNumberOfItems = 0;
            TotalNumberOfPages = 0;
        }

        public List<LogMessage> Messages { get; set; }

        public int TotalNumberOfItems { get; set; }

        public int TotalNumberOfPages { get; set; }
    }
}
