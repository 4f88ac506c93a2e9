using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Light Model eines Ereignisprotokolleintrages.
    /// </summary>
    [XmlRoot(ElementName = "MonitorView")]
    [System.Serializable()]
    public class LightMonitorView : AlarmPlugin.AlarmBaseClass
    {
        /// <summary>
        /// MonitorViewId
        /// </summary>
        public int MonitorViewId { get; set; }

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
        /// Statuscode des aktuellsten Ereignisproztokolleintragen
        /// </summary>
        public LightMonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// Anzahl der überwachten Ressourcen.
        /// </summary>
        public int NumberOfMonitoredResources { get; set; }

        /// <summary>
        /// Liste der Integrationen.
        /// </summary>
        [XmlArrayItem("Integration")]
        public List<LightIntegration> Integrations { get; set; }

        /// <summary>
        /// Ressourcen die sich im Status, Text, Konfiguration usw. verändert haben
        /// </summary>
        [XmlArrayItem("Resource")]
        public List<LightResource> ChangedResources { get; set; }

        /// <summary>
        /// Benutzer
        /// </summary>
        [XmlIgnore]
        public List<LightUser> Users { get; set; }
        
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public LightMonitorView()
        {
            // The list starts empty rather than null, so callers can add changed resources at once
            // and the serializer writes an empty element. Integrations and Users stay null until
            // someone assigns them.
            ChangedResources = new List<LightResource>();
        }
    }
}
