using System.Collections.Generic;
using System.Xml.Serialization;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Models
{
    /// <summary>
    /// Light Model eines benutzerdefinierten Metadatums
    /// </summary>
    [System.Serializable()]
    [XmlRoot(ElementName = "CustomField")]
    public class LightCustomMetaData : AlarmBaseClass
    {
        /// <summary>
        /// ID des Metadatums aus der Datenbank
        /// </summary>
        public int CustomMetaDataId { get; set; }

        /// <summary>
        /// Name des Metadatums
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Beschreibung des Metadatums
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Website des Metadatums
        /// </summary>
        public string WebSite { get; set; }

        /// <summary>
        /// Datentyp des Metadatums
        /// </summary>
        public LightCustomMetaDataType DataType { get; set; }

        /// <summary>
        /// Wertliste des Metadatums
        /// </summary>
        [XmlArrayItem("CustomValue")]
        public List<LightCustomValue> CustomValues { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public LightCustomMetaData() { }
    }

    /// <summary>
    /// The numbers are fixed explicitly so stored values keep their meaning; append new types
    /// rather than renumbering.
    /// </summary>
    public enum LightCustomMetaDataType
    {
        TextField = 0,
        TextArea = 1,
        Link = 2,
        Select = 3,
        MultiSelect = 4,
        CheckBox = 5,
        Table = 6,
        Attachment = 7,
        DateTime = 8,
        Date = 9,
        Markdown = 10,
        MermaidDiagram = 11
    }
}
