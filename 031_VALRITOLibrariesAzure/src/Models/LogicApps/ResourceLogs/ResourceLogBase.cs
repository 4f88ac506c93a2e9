/*
 * Abstract base for Logic Apps resource log entries. It maps the common time, resource id,
 * category, level, location and operation name fields from lowercase JSON keys.
 */
namespace VALRITO.Libraries.Azure.Models.LogicApps.ResourceLogs
{
    using Newtonsoft.Json;
    using System;

    public abstract class ResourceLogBase : IResourceLogBase
    {
        #region Properties

        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }

        [JsonProperty(PropertyName = "resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "level")]
        public string Level { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "operationName")]
        public string OperationName { get; set; }

        /// <summary>
        /// Type has no JsonProperty attribute, so Json.NET binds it by case-insensitive name on
        /// read and writes it as Type.
        /// </summary>
        public string Type { get; set; }

        #endregion
    }
}
