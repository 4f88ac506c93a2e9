using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.LDAP.Libraries.Response
{
    /// <summary>
    /// The directory entries an operation found or changed, written as DirectoryEntry elements in
    /// the order they were added.
    /// </summary>
    [XmlRoot("DirectoryEntries", Namespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class DirectoryEntries
    {
        public DirectoryEntries()
        {
            Entries = new List<DirectoryEntry>();
        }

        [XmlElement("DirectoryEntry")]
        public List<DirectoryEntry> Entries { get; set; }

        public void Add(DirectoryEntry entry)
        {
            Entries.Add(entry);
        }
    }
}
