using System;
using System.Net;

namespace VALRITO.Libraries.Api.Extensions
{
    /// <summary>
    /// A WebClient whose requests time out after Timeout milliseconds (default two minutes).
    /// </summary>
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
            if (result != null)
            {
                result.Timeout = Timeout;
            }

            return result;
        }
    }
}
