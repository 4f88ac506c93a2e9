namespace VALRITO.Libraries.Models.Generic.Diagnostics
{
	/// <summary>
	/// Ordered by severity, so numeric comparison filters by level.
	/// </summary>
	public enum LogLevel
    {
        DEBUG, // Troubleshooting
        INFO, // Warning to predict future issues
        WARNING, // Indication there WILL be a problem, don't care about it for now
        ERROR, // Oops something happened
        FATAL // Critical issue/failure, you might panic about it now
    }
}
