/*
 * Exception for an invalid search field expression, with message and cause.
 */
using System;

namespace VALRITO.Libraries.Core.Exceptions
{
    public class InvalidSearchFieldExpressionException : Exception
    {
        public InvalidSearchFieldExpressionException(string msg, Exception ex) : base(msg, ex) { }
    }
}
