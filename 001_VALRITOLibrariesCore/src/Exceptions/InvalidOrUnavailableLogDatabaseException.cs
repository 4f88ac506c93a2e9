/*
 * Exception raised when a named log database on a given server is unavailable or missing, keeping
 * the underlying failure as its cause.
 */
using System;

namespace VALRITO.Libraries.Core.Exceptions
{
    public class InvalidOrUnavailableLogDatabaseException : Exception
    {
        public InvalidOrUnavailableLogDatabaseException(string serverName, string databaseName, Exception ex) : base($"Inaccessible, or invalid database configuration. Database '{databaseName}' on Server {serverName} is either unavailable or does not exist.", ex) 
        {
        }
    }
}
