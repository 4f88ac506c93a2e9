using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Modell der Überwachunsobjektes. 
    /// </summary>
    [XmlRoot(ElementName = "Resource")]
    [System.Serializable()]
    public class LightResource : AlarmPlugin.AlarmBaseClass
    {
        #region Konstruktoren

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public LightResource() { }
        #endregion

        #region Properties

        /// <summary>
        /// ResourceId
        /// </summary>
        public int ResourceId { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Beschreibung
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// WebSite
        /// </summary>
        public string WebSite { get; set; }

        /// <summary>
        /// Quellsystem
        /// </summary>
        public LightSource Source { get; set; }

        /// <summary>
        /// Kategorie
        /// </summary>
        public LightCategory Category { get; set; }

        /// <summary>
        /// Benutzeranwendung
        /// </summary>
        public LightApplication Application { get; set; }

        /// <summary>
        /// Statue
        /// </summary>
        public LightMonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// Status Text
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Liste der Metadaten
        /// </summary>
        [XmlArrayItem("CustomMetaData")]
        public List<LightCustomMetaData> CustomMetaDatas { get; set; }
        #endregion
    }
}
