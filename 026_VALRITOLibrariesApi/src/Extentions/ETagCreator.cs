/*
 * Builds a quoted ETag string by serializing an object to JSON with Json.NET, hashing the UTF-8
 * bytes with SHA-1 and Base64-encoding the digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Api.Extentions
{
    [Obsolete("Namespace VALRITO.Libraries.Api.Extentions is deprecated use VALRITO.Libraries.Api.Extensions instead.", true)]
    public static class ETagCreator
    {
        /// <summary>
        /// Creates SHA1 ETag hash.
        /// </summary>
        /// <param name="returObject">The object to hash.</param>
        /// <returns>String-hash.</returns>
        public static string CreateETag(object returObject)
        {
            // Objects with the same JSON text get the same tag, including objects that differ only
            // in members that are not serialized.
            string json = JsonConvert.SerializeObject(returObject);

            byte[] byteData = Encoding.UTF8.GetBytes(json);
            var sha1 = new SHA1CryptoServiceProvider();
            string result = string.Empty;
            using (new MemoryStream())
            {
                sha1.ComputeHash(byteData);
                // The 20-byte SHA-1 digest encodes to 28 Base64 characters.
                result = Convert.ToBase64String(sha1.Hash);
            }

            // HTTP ETags are quoted strings, so the result is 30 characters long.
            result = "\"" + result + "\"";
            return result;
        }
    }
}
