namespace Gallerel.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// Status a monitoring agent reports for one resource. Success is 0, the default.
    /// </summary>
    public enum ResourceStatusCode
    {
        Success,
        Warning,
        Error
    }
}
