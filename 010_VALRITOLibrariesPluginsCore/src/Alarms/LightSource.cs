using System.Xml.Serialization;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Modell eines Überwachungsquellsystems. 
    /// </summary>
    [XmlRoot(ElementName = "Source")]
    [System.Serializable()]
    public class LightSource : AlarmPlugin.AlarmBaseClass
    {
        #region Konstruktoren

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public LightSource() { }

        #endregion

        #region Properties

        /// <summary>
        /// SourceId
        /// </summary>
        public int SourceId { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Beschreibung
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Umgebung
        /// </summary>
        public string Environment { get; set; }
        
        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// WebSite
        /// </summary>
        public string WebSite { get; set; }
        #endregion
    }

}
