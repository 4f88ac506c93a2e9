/*
 * XML-serializable shapes of a custom field and its values as alarm plug-ins receive them. The
 * field carries its value type and the list of values, and each value repeats the value type and
 * its own description and web site.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms.Models
{
    /// <summary>
    /// XmlRoot names the element CustomField when this object is the document root.
    /// </summary>
    [System.Serializable()]
    [XmlRoot(ElementName = "CustomField")]
    public class LightCustomField : AlarmBaseClass
    {
        public int CustomFieldId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public LightCustomFieldType ValueType { get; set; }

        /// <summary>
        /// Each list entry is written as a CustomValue element inside the CustomValues element.
        /// </summary>
        [XmlArrayItem("CustomValue")]
        public List<LightCustomValue> CustomValues { get; set; }
    }

    [System.Serializable()]
    [XmlRoot(ElementName = "CustomValue")]
    public class LightCustomValue : AlarmBaseClass
    {
        public int CustomValueId { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public LightCustomFieldType ValueType { get; set; }
    }
}
