namespace Gallerel.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// One monitored item with its current status; CategoryId and ApplicationId name its category
    /// and application in the same source.
    /// </summary>
    public class Resource
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public int ApplicationId { get; set; }
        public ResourceStatusCode StatusCode { get; set; }
        public string LogText { get; set; }
    }
}
