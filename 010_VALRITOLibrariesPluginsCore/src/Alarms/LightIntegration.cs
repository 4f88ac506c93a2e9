using System.Collections.Generic;
using System.Xml.Serialization;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Modell eines Integrationsobjekt. 
    /// </summary>
    [XmlRoot(ElementName = "Integration")]
    [System.Serializable()]
    public class LightIntegration : AlarmPlugin.AlarmBaseClass
    {
        #region Konstruktoren

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public LightIntegration() { }

        #endregion

        #region Properties

        /// <summary>
        /// IntegrationId
        /// </summary>
        public int IntegrationId { get; set; }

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
        /// Liste der Datenfelder.
        /// </summary>
        [XmlArrayItem("CustomField")]
        public List<LightCustomField> CustomFields { get; set; }

        /// <summary>
        /// Liste der Metadaten.
        /// </summary>
        [XmlArrayItem("CustomMetaData")]
        public List<LightCustomMetaData> CustomMetaDatas { get; set; }
        #endregion
    }
}
