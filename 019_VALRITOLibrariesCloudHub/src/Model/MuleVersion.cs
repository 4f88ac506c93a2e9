/*
 * Wraps the version string found under an application's muleVersion key.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class MuleVersion
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
