using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Api.Extensions
{
    public static class ETagCreator
    {
        /// <summary>
        /// Quoted Base64 SHA1 of the object's JSON, so objects that serialize alike share a tag.
        /// </summary>
        /// <param name="returObject">The object to hash.</param>
        /// <returns>String-hash.</returns>
        public static string CreateETag(object returObject)
        {
            byte[] byteData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(returObject));

            using (var sha1 = SHA1.Create())
            {
                return "\"" + Convert.ToBase64String(sha1.ComputeHash(byteData)) + "\"";
            }
        }
    }
}
