using System.Xml.Serialization;

namespace VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models
{
    /// <summary>
    /// Light Model der CustomFieldTypes.
    /// </summary>
    [XmlRoot(ElementName = "CustomFieldType")]
    [System.Serializable()]
    public class LightCustomFieldType
    {
        /// <summary>
        /// CustomFieldTypeId
        /// </summary>
        public int CustomFieldTypeId { get; set; }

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
    }
}
