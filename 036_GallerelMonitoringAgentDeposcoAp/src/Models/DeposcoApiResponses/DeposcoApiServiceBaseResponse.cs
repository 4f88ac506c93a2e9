/*
 * Base for API results that carry a caught exception instead of throwing it; HasException depends
 * only on Exception, not on ExceptionMessage.
 */
using System;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses
{
    public class DeposcoApiServiceBaseResponse
    {
        public Exception Exception { get; set; }
        public string ExceptionMessage { get; set; }
        public bool HasException => this.Exception != null;

    }
}
