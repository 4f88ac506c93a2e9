using System;

namespace Gallerel.LogApiHost.ApiControllers.Exceptions
{
    /// <summary>
    /// Thrown when a posted body cannot be read as Log Events; its message is returned to the
    /// client in the receipt.
    /// </summary>
    public class LogEventJsonException : Exception
    {
        public LogEventJsonException(string message) : base(message)
        {
        }
    }
}
