using System.Xml.Serialization;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// One webhook target with its display details, URI, order and optional authentication.
    /// </summary>
    public class ResendWebhookSettings_WebHooks
    {
        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string URI { get; set; }
        public int Order { get; set; }

        public WebhookAuthentication Authentication { get; set; }

        /// <summary>
        /// Derived from Authentication being non-null and never serialized. Authentication.Enabled
        /// is not checked.
        /// </summary>
        [JsonIgnore]
        public bool SecureWebhook
        {
            get { return Authentication != null; }
        }
    }
}
