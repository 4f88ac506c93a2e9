/*
 * Builds a Shared Access Signature token for a resource URI. It signs the URL-encoded URI and an
 * expiry one week ahead with HMAC-SHA256, keyed by the UTF-8 bytes of the key, then formats sr,
 * sig, se and skn into the token string.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace VALRITO.Libraries.Utils.Helpers
{
    public static class ServiceBusRelayHelper
    {
        /// <summary>
        /// Creates the token.
        /// </summary>
        /// <param name="resourceUri">The resource URI.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="key">The key.</param>
        /// <returns>Return the SAS Token</returns>
        public static string CreateToken(string resourceUri, string keyName, string key)
        {
            // Seconds since the Unix epoch in UTC; the int cast below drops the fractional
            // seconds.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);

            // One week is 604,800 seconds.
            int week = 60 * 60 * 24 * 7;

            var expiry = Convert.ToString((int) sinceEpoch.TotalSeconds + week);

            // The signed text is the encoded URI, a newline and the expiry digits. sr and se in
            // the token must carry exactly these values, or the signature will not match.
            string stringToSign = HttpUtility.UrlEncode(resourceUri) + "\n" + expiry;

            var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));

            var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));

            // sig is URL-encoded because base64 can contain '+', '/' and '='.
            var token = String.Format(CultureInfo.InvariantCulture,
                                      "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                                      HttpUtility.UrlEncode(resourceUri), HttpUtility.UrlEncode(signature), expiry,
                                      keyName);

            return token;
        }
    }
}
