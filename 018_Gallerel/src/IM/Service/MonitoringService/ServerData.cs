using System.Net;

namespace IM.Service.MonitoringService
{
    /// <summary>
    /// Server data
    /// </summary>
    public class ServerData
    {
        /// <summary>HTTP status code.</summary>
        public HttpStatusCode HttpStatusCode { get; set; }
        /// <summary>Exception</summary>
        public WebException Exception { get; set; }
        /// <summary>Result</summary>
        public string Result { get; set; }
    }
}
