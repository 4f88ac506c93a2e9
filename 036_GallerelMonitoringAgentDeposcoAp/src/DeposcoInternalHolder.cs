using System.Collections.Concurrent;

namespace Gallerel.MonitoringAgent.Deposco.App
{
    /// <summary>
    /// The Deposco instances the agent watches, by configuration name; kept in step with the
    /// settings by DeposcoBackgroundService.
    /// </summary>
    public class DeposcoInternalHolder
    {
        public ConcurrentDictionary<string, DeposcoInternal> Deposcos { get; } = new ConcurrentDictionary<string, DeposcoInternal>();
    }
}
