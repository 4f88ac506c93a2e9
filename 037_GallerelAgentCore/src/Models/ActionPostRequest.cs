namespace Gallerel.Agent.Core.Models
{
    /// <summary>
    /// Body of an action posted from a resource's view: which resource, category and application
    /// it is for, and the form data as a JSON string.
    /// </summary>
    public class ActionPostRequest
    {
        public string ResourceName { get; set; }
        public string CategoryName { get; set; }
        public string ApplicationName { get; set; }
        public string Data { get; set; }
    }
}
