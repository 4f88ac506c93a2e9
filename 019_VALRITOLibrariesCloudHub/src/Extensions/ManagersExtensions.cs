/*
 * Configures a WebClientExtension before an HTTP call. The helpers set a JSON content type with
 * extra headers, an optional proxy, a timeout given in seconds, and a required text encoding. Each
 * helper changes only the client passed in, so callers apply them to a new client before sending
 * it. The proxy step also logs the address it sets.
 */
using VALRITO.Libraries.Api.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace VALRITO.Libraries.CloudHub.Extensions
{
    public static class ManagersExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger("ManagersExtensions - Lib");

        public static void AddCustomHeadersWithDefaultJsonContentType(this WebClientExtension webClient, Dictionary<string, string> headers)
        { 
            webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
            foreach (var header in headers)
            {
                // Pairs with an empty or null key or value are skipped, so a missing value in the
                // dictionary never becomes a header.
                if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value))
                {
                    webClient.Headers.Add(header.Key, header.Value);
                }
            }
        }

        public static void SetProxyIfRequired(this WebClientExtension webClient, bool useProxy, string proxyUri, int? proxyPort, ICredentials proxyCredential)
        {
            if (!useProxy)
            {
                return;
            }
            // A proxy also needs both an address and a port. If either is missing, the client
            // keeps its default proxy setting.
            if (string.IsNullOrEmpty(proxyUri) || proxyPort == null)
            {
                return;
            }
            var proxy = new WebProxy(proxyUri, (int)proxyPort);
            _log.Info($"Proxy address: {proxy?.Address}");
            if (proxyCredential != null)
            {
                proxy.Credentials = proxyCredential;
            }
            webClient.Proxy = proxy;
        }

        public static void SetTimeOutIfHasValue(this WebClientExtension webClient, int? timeout)
        { 
            if (timeout != null)
            {
                // The timeout arrives in seconds and is stored in milliseconds: 30 becomes 30000.
                webClient.Timeout = (int)timeout * 1000;
            }
        }

        public static void SetEncoding(this WebClientExtension webClient, Encoding encoding)
        { 
            if(encoding is null)
            {
                throw new Exception("Encoding for HTTP request can not be null");
            }
            webClient.Encoding = encoding; 
        }
    }
}
