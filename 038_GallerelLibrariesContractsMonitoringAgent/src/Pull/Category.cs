namespace Gallerel.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// A kind of resource the agent monitors; resources point to it by CategoryId.
    /// </summary>
    public class Category
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
