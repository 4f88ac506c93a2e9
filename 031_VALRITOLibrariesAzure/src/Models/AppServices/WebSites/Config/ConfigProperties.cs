using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites.Config
{
    using VALRITO.Libraries.Azure.Attributes.KeyVault;

    /// <summary>
    /// Property name is kept in setting-key form so Newtonsoft.Json reads and writes that exact
    /// key.
    /// </summary>
    public class ConfigProperties
    {
        /// <summary>
        /// Gets or sets appinsights instrumentation key, required for additional app logging and tracing using Application Insights
        /// </summary>
        public string APPINSIGHTS_INSTRUMENTATIONKEY { get; set; }
    }

}
