/*
 * Exception for a log API failure, with message and cause.
 */
using System;

namespace VALRITO.Libraries.Core.Exceptions
{
    public class LogAPIException : Exception
    {
        public LogAPIException(string msg, Exception ex) : base(msg, ex) { }
    }
}
