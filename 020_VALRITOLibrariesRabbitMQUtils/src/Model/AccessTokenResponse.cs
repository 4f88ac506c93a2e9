/*
 * Holds a token reply as Json.NET maps it. Each property binds to an explicit JSON name,
 * snake_case except redirectUrl. Null values are left out when the object is serialized and
 * ignored when it is read.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    public class AccessTokenResponse
    {
        [JsonProperty(
            PropertyName = "access_token",
            NullValueHandling = NullValueHandling.Ignore)]
        public string AccessToken { get; set; }
		
        [JsonProperty(
            PropertyName = "token_type",
            NullValueHandling = NullValueHandling.Ignore)]
        public string TokenType { get; set; }

        [JsonProperty(
            PropertyName = "redirectUrl",
            NullValueHandling = NullValueHandling.Ignore)]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Nullable, so a missing expires_in stays null instead of 0.
        /// </summary>
        [JsonProperty(
            PropertyName = "expires_in",
            NullValueHandling = NullValueHandling.Ignore)]
        public long? ExpiresIn { get; set; }

        [JsonProperty(
            PropertyName = "refresh_token",
            NullValueHandling = NullValueHandling.Ignore)]
        public string RefreshToken { get; set; }
    }
}
