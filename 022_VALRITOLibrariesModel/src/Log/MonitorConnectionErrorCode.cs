namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// Error codes the monitoring service sets on a resource it could not read from its monitoring
    /// agent; negative, so they stay apart from the codes the agents report.
    /// </summary>
    public static class MonitorConnectionErrorCode
    {
        public const int MonitorAgentNotAvailable = -1;
        public const int ResourceDuplicates = -2;
        public const int ResourceDeleted = -3;
    }
}
