using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Alarm handed to an alarm plug-in: the monitor views with their changed resources, and who
    /// and what sent it. ToXml gives the input of the alarm's stylesheet.
    /// </summary>
    [XmlRoot(ElementName = "Alarm")]
    [System.Serializable()]
    public class AlarmObject : AlarmPlugin.AlarmBaseClass
    {
        public string Version { get; set; }

        public string Environment { get; set; }

        public string Customer { get; set; }

        public DateTime Created { get; set; }

        public bool IsRecurring { get; set; }

        public ProductStatus ProductStatus { get; set; }

        [XmlArrayItem("MonitorView")]
        public List<LightMonitorView> MonitorViews { get; set; }
    }

    [XmlRoot(ElementName = "Category")]
    [System.Serializable()]
    public class LightCategory : AlarmPlugin.AlarmBaseClass
    {
        public int CategoryId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }

    [XmlRoot(ElementName = "Application")]
    [System.Serializable()]
    public class LightApplication : AlarmPlugin.AlarmBaseClass
    {
        public int ApplicationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }
}
