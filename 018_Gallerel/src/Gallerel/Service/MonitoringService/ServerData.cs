/*
 * Carries an HTTP status code, any WebException and a result string.
 */
using System.Net;

namespace Gallerel.Service.MonitoringService;

public class ServerData
{
    public HttpStatusCode HttpStatusCode { get; set; }
    public WebException Exception { get; set; }
    public string Result { get; set; }
}
