/*
 * Turns an LDAP result into an XML response document and writes it to a file. The LDAPResponse
 * constructor copies an LdapResponse: the summary and request id go onto Batches, and each batch
 * is appended through AddBatch, which numbers batches by position. The tree runs Batches, Batch,
 * Entities, Entity, Operations, Operation, then SearchResult or OperationResult holding
 * DirectoryEntries. Most types are written by XmlSerializer from their attributes, but
 * DirectoryEntry and Property write their own XML. Serialize writes the whole tree under the ns0
 * prefix.
 */
using VALRITO.LDAPAdapter.Libraries.LDAP.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace IS.BizTalk.Adapters.LDAP.Response
{
    [XmlRoot("LDAP", Namespace = "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class LDAPResponse
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build this type.
        /// </summary>
        public LDAPResponse()
        {
            Batches = new Batches();
            PassThruContent = null;
        }

        /// <summary>
        /// Both response and response.Batches must be non-null. A non-null PassThruContent must be
        /// an XElement, or the cast throws InvalidCastException.
        /// </summary>
        public LDAPResponse(LdapResponse response)
        {
            Batches = new Batches();

            if (response.PassThruContent != null)
                this.PassThruContent = (XElement)response.PassThruContent;
            else
                this.PassThruContent = null;

            // The summary object is shared, not copied. If it is null, the Summary element is left
            // out of the output.
            Batches.Summary = response.Summary;
            Batches.guid = response.RequestId;
            // Batches are added in list order, so they get index 0, 1, 2 and so on.
            foreach (var batch in response.Batches)
                Batches.AddBatch(batch);
        }

        [XmlElement("Batches")]
        public Batches Batches { get; set; }

        /// <summary>
        /// With no XmlElement attribute, this is written as a PassThruContent element, and it is
        /// left out when null.
        /// </summary>
        public XElement PassThruContent { get; set; }

        /// <summary>
        /// StreamWriter with append set to false overwrites any file already at path.
        /// </summary>
        public void Serialize(string path)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Binding ns0 to the response namespace makes the root come out as ns0:LDAP rather
            // than with a generated prefix.
            ns.Add("ns0", "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0");

            using (StreamWriter myWriter = new StreamWriter(path, false))
            {
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(myWriter, this, ns);
            }
        }
    }

    public class Batches
    {
        public Batches()
        {
            guid = System.Guid.Empty;
            Batch = new List<Batch>();
            Summary = new Summary();
        }

        [XmlAttribute]
        public System.Guid guid { get; set; }

        [XmlElement("Batch")]
        public List<Batch> Batch { get; set; }

        /// <summary>
        /// This overwrites the batch's own index with the current count, so a fourth batch gets
        /// index 3. Adding to the Batch list directly skips this numbering.
        /// </summary>
        public void AddBatch(Batch batch)
        {
            batch.index = this.Batch.Count;
            this.Batch.Add(batch);
        }

        public Summary Summary { get; set; }
    }

    public class Batch
    {
        public Batch()
        {
            BatchSummary = new BatchSummary();
            Entities = new Entities();
        }

        [XmlAttribute]
        public int index { get; set; }
        [XmlAttribute]
        public System.Guid guid { get; set; }

        [XmlElement("Entities")]
        public Entities Entities { get; set; }

        public BatchSummary BatchSummary { get; set; }
    }

    public class Entities
    {
        public Entities()
        {
            Entity = new List<Entity>();
        }

        public void Add(Entity entity)
        {
            Entity.Add(entity);
        }

        /// <summary>
        /// XmlElement on the list writes each item as a repeated Entity element directly under
        /// Entities, with no extra wrapper element.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public List<Entity> Entity { get; set; }
    }

    public class Entity
    {
        public Entity()
        {
            Operations = new Operations();
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement(IsNullable = false)]
        public LDAP.With With { get; set; }

        [XmlElement("Operations")]
        public Operations Operations { get; set; }
    }

    public class Operations
    {
        public Operations()
        {
            Operation = new List<Operation>();
        }

        public void Add(Operation operation)
        {
            Operation.Add(operation);
        }

        /// <summary>
        /// IsNullable true makes a null entry in the list come out as an Operation element marked
        /// xsi:nil rather than being dropped.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public List<Operation> Operation { get; set; }
    }

    public class SearchResult
    {
        public SearchResult()
        {
            DirectoryEntries = new DirectoryEntries();
        }

        [XmlElement(IsNullable = true)]
        public DirectoryEntries DirectoryEntries { get; set; }
    }

    public class OperationResult
    {
        public OperationResult()
        {
            DirectoryEntries = new DirectoryEntries();
        }

        [XmlElement(IsNullable = true)]
        public DirectoryEntries DirectoryEntries { get; set; }
    }

    [XmlRoot("DirectoryEntry", Namespace = "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class DirectoryEntry : IXmlSerializable
    {
        public List<Property> Properties;

        /// <summary>
        /// This serializer is built once and shared by every instance. It gives nested
        /// DirectoryEntries a root element of that name in the response namespace.
        /// </summary>
        private static readonly XmlSerializer RecordsSerializerCache = new XmlSerializer(typeof(DirectoryEntries), new XmlRootAttribute("DirectoryEntries") { Namespace = "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0" });

        public DirectoryEntry()
        {
            Properties = new List<Property>();
        }

        [XmlAttribute]
        public int index { get; set; }

        [XmlAttribute("schemaClassName")]
        public string SchemaClassName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("DirectoryEntries", IsNullable = false)]
        public DirectoryEntries Records { get; set; }

        /// <summary>
        /// Because the type implements IXmlSerializable, the serializer calls this method and
        /// ignores the member attributes above. The writer is already inside the DirectoryEntry
        /// start tag, so the attributes must be written before any child element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {

            writer.WriteAttributeString("index", index.ToString());
            writer.WriteAttributeString("schemaClassName", SchemaClassName);
            writer.WriteAttributeString("name", Name);

            // The Properties wrapper is always written, so an entry with no properties still gets
            // an empty Properties element.
            writer.WriteStartElement("Properties", "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0");

            if (Properties != null && Properties.Count > 0)
            {
                foreach (var property in Properties)
                {
                    // Each property goes through its own WriteXml under a Property root.
                    var propertySerializer = new XmlSerializer(property.GetType());
                    propertySerializer.Serialize(writer, property );
                }
            }
            writer.WriteEndElement();

            // When Records is null, no nested DirectoryEntries element is written.
            if (Records != null)
            {
                XmlSerializer recordsSerializer = RecordsSerializerCache;
                // Mapping the empty prefix to the response namespace makes it the default
                // namespace on the nested element.
                recordsSerializer.Serialize(writer, Records, new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0") }));
            }
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
    }

    [XmlRoot("Property", Namespace = "http://adapters.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class Property : IXmlSerializable
    {
        [XmlAttribute]
        public string name { get; set; }
        [XmlAttribute]
        public string value { get; set; }
        [XmlAttribute]
        public bool encoded { get; set; }

        /// <summary>
        /// The encoded attribute is written only when true. ReadXml treats its absence as false, so
        /// the two stay consistent.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", name);
            writer.WriteAttributeString("value", value);

            if (encoded == true)
                writer.WriteAttributeString("encoded", "true");
        }

        public void ReadXml(XmlReader reader)
        {
            // An element with no attributes at all is rejected with FormatException.
            if (!reader.HasAttributes)
                throw new System.FormatException("expected a type attribute!");
            string type = reader.GetAttribute("type"); // read the type attribute
            name = reader.GetAttribute("name");
            value = reader.GetAttribute("value");
            string encodedAttribute = reader.GetAttribute("encoded");
            // A missing attribute gives false, and "true" or "1" gives true. Any other text makes
            // XmlConvert throw FormatException.
            encoded = encodedAttribute != null && XmlConvert.ToBoolean(encodedAttribute);
            // This must be captured before Read, because afterwards the reader sits on the next
            // node.
            bool isEmpty = reader.IsEmptyElement;
            // Advance to the next element; otherwise, you stay on the current node
            reader.Read();

            // An empty element has no end tag to consume, so the method returns once it has moved
            // past the start tag.
            if (type == "null" || isEmpty)
                return;
            if (type != null)
            {
                XmlSerializer valueSerializer = new XmlSerializer(System.Type.GetType(type));
            }

            // Read the closing tag for the current element of the child wrapper
            reader.ReadEndElement();
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
    }

    public class Operation
    {
        public Operation()
        {
            // Every operation starts as NotExecuted until a status is set.
            ReturnStatus = ReturnStatusEnum.NotExecuted;
        }

        [XmlAttribute]
        public int index { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }

        public ReturnStatusEnum ReturnStatus { get; set; }
        public long ExecutionDuration { get; set; }
        public int RecordsFoundCount { get; set; }

        public string ExceptionMessage { get; set; }
        public string ExceptionMessageExtended { get; set; }
        public string Warnings { get; set; }

        [XmlElement(IsNullable = false)]
        public SearchResult SearchResult { get; set; }

        [XmlElement("OperationResult", IsNullable = false)]
        public OperationResult OperationResult { get; set; }
    }

    public class BatchSummary
    {
        /// <summary>
        /// With no constructor, ReturnStatus starts at the enum's zero value, unlike Summary and
        /// Operation, which set NotExecuted.
        /// </summary>
        public ReturnStatusEnum ReturnStatus { get; set; }
        public long ExecutionDuration { get; set; }
        public bool PartialExecution { get; set; }
        public bool UsedCustomSearchFilter { get; set; }
    }

    public class Summary
    {
        public Summary()
        {
            // This is the local time when the Summary object is built, not when execution
            // finishes.
            this.ExecutionDateTime = System.DateTime.Now;
            this.ReturnStatus = ReturnStatusEnum.NotExecuted;
        }
        public string LicenseInformation { get; set; }
        public ReturnStatusEnum ReturnStatus { get; set; }
        public long ExecutionDuration { get; set; }
        public System.DateTime ExecutionDateTime { get; set; }

        public string DsaServerName { get; set; }
        public int DsaPort { get; set; }
        public System.DirectoryServices.AuthenticationTypes AuthenticationType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionMessageExtended { get; set; }
    }
}
