using System;

namespace VALRITO.Libraries.Service.Models
{
    /// <summary>
    /// Enum representing known log levels
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Intended for debugging issues
        /// </summary>
        DEBUG = 0,

        /// <summary>
        /// Informative message
        /// </summary>
        INFO = 1,

        /// <summary>
        /// Something happened that may need attention, but
        ///     does not necessarily mean that the application
        ///     failed in any way.
        /// </summary>
        WARNING = 2,

        /// <summary>
        /// Something happened that halted execution, or otherwise
        ///     disrupted the flow of execution.
        /// </summary>
        ERROR = 3,

        /// <summary>
        /// A state has occurred that should terminate the application,
        ///     and if possible shut it down gracefully to limit further
        ///     damage to the system.
        /// </summary>
        FATAL = 4
    }
}
