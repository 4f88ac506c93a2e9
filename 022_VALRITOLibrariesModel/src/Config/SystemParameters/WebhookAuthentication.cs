/*
 * Two authentication shapes, client credentials and basic, share an abstract base. A read-only
 * Json.NET converter picks the concrete class from the JSON "Type" property. Writing is left to
 * the serializer's default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public abstract class WebhookAuthentication
    {
        public bool Enabled { get; set; }
        public string Type { get; set; }
        public bool Protected { get; set; }
    }

    public class ClientCredentialsAuth : WebhookAuthentication
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string OpenIdEndpointConfiguration { get; set; }
    }

    public class BasicAuth : WebhookAuthentication
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class WebhookAuthenticationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only the exact abstract type matches. Subclasses deserialize normally, so the
            // ToObject calls below use the same serializer without re-entering this converter.
            return (objectType == typeof(WebhookAuthentication));
        }

        public override object ReadJson(JsonReader reader,
                                        Type objectType,
                             object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject jsonObject = JObject.Load(reader);

            JToken tokenType;
            // A missing or null "Type" makes the whole authentication object null rather than
            // raising an error.
            if (!jsonObject.TryGetValue("Type", out tokenType) || tokenType.Type == JTokenType.Null)
            {
                return null;
            }

            // The match is exact and case-sensitive, so "Basic" or "client-credentials" fall
            // through to the throw.
            switch (jsonObject["Type"].Value<string>())
            {
                case "client_credentials": return jsonObject.ToObject<ClientCredentialsAuth>(serializer);
                case "basic": return jsonObject.ToObject<BasicAuth>(serializer);

            }
            throw new Exception("Unknown authentication type.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning false means Json.NET never calls WriteJson and serializes with its default
        /// behavior.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
