/*
 * Describes one API connection in the form shown to users as a JSON Quick Add snippet.
 */
using System;
using VALRITO.Libraries.Models.Generic.Artifacts;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Agents.Models
{
    public class SourceInformationConnection
    {
        public string Name { get; set; }

        public string Uri { get; set; }

        public string XApiKey { get; set; }

        public string Description { get; set; }

        public Int32? PollingInterval { get; set; }

        public string GenerateQuickAdd()
        {
            // Serializes every public property with Newtonsoft's default settings, so null
            // properties such as an unset `Description` appear as null.
            return JsonConvert.SerializeObject(this);
        }


        public SourceInformationConnection() { }



        /// <summary>
        /// Copies the five matching fields from a quick-connect artifact.
        /// </summary>
        public SourceInformationConnection(ArtifactQuickConnect aqc)
        {
            this.Name = aqc.Name;
            this.Description = aqc.Description;
            this.XApiKey = aqc.XApiKey;
            this.PollingInterval = aqc.PollingInterval;
            this.Uri = aqc.Uri;
        }
    }
}
