/*
 * Holds the search settings attached to a response Entity: name parts, search scope, filter,
 * requested properties and limits. XmlSerializer writes each of them as an XML attribute.
 */
using System.Xml.Serialization;

namespace IS.BizTalk.Adapters.LDAP
{
    public class With
    {
        [XmlAttribute]
        public string CN { get; set; }
        [XmlAttribute]
        public string OU { get; set; }
        [XmlAttribute]
        public string DC { get; set; }

        [XmlAttribute]
        public System.DirectoryServices.SearchScope searchScope { get; set; }

        [XmlAttribute]
        public string expectedMatchCount { get; set; }

        [XmlAttribute]
        public string returnProperties { get; set; }

        [XmlAttribute]
        public int sizeLimit { get; set; }

        [XmlAttribute]
        public string searchFilter { get; set; }
    }
}
