using System;
using VALRITO.Libraries.Model.Config;

namespace Gallerel.Service.LoggingService.Exceptions
{
    /// <summary>
    /// A log database could not be created or used; LogDatabase names it when it is known.
    /// </summary>
    [Serializable]
    public class LogDatabaseException : Exception
    {
        public LogDatabaseException(string message) : base(message)
        {
        }

        public LogDatabase LogDatabase { get; set; }
    }
}
