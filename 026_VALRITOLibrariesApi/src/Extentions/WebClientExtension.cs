/*
 * A WebClient subclass that sets a timeout in milliseconds on every request it creates, with the
 * parameterless constructor using 120000 ms, which is two minutes.
 */
using System;
using System.Net;

namespace VALRITO.Libraries.Api.Extentions
{
    [Obsolete("Namespace VALRITO.Libraries.Api.Extentions is deprecated use VALRITO.Libraries.Api.Extensions instead.", true)]
    public class WebClientExtension : WebClient
    {
        public int Timeout { get; set; }

        public WebClientExtension()
            : this(120000)
        {
            
        }

        public WebClientExtension(int timeout)
        {
            Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            // Timeout is read for each request, so changing it affects only later requests.
            if (result != null)
            {
                result.Timeout = Timeout;
            }

            return result;
        }
    }
}
