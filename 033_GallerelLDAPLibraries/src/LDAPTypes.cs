/*
 * Defines the XML shape of an LDAP adapter response and the search parameters echoed with each
 * entity. An LDAPResponse is filled from an LdapResponse model: it copies the summary, the request
 * id and the pass-through XML, then appends each batch so that batches get consecutive indexes.
 * Serialize writes the whole tree to a file with the response namespace bound to the ns0 prefix.
 * Batches hold entities, entities hold operations, and operations carry search or operation
 * results made of directory entries. DirectoryEntry and Property write their own XML, so entries
 * can nest further DirectoryEntries and a property writes its encoded flag only when set.
 */
using System;
using System.DirectoryServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Gallerel.LDAP.Libraries
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Search parameters for an entity, all written as XML attributes rather than child elements;
    /// expectedMatchCount and returnProperties are kept as plain text.
    /// </summary>
    public class With
    {
        [XmlAttribute]
        public string CN { get; set; }

        [XmlAttribute]
        public string OU { get; set; }

        [XmlAttribute]
        public string DC { get; set; }

        [XmlAttribute]
        public SearchScope searchScope { get; set; }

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

namespace Gallerel.LDAP.Libraries.Response
{
    using Newtonsoft.Json;
    using Gallerel.LDAP.Libraries.Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    // Used to create the custom response.		
    [XmlRoot("LDAP", Namespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class LDAPResponse
    {
        /// <summary>
        /// Starts with an empty Batches holding Guid.Empty and a fresh Summary, so a response
        /// serialized without being filled still has a Batches element.
        /// </summary>
        public LDAPResponse()
        {
            this.Batches = new Batches();			
            PassThruContent = null;
        }

        /// <summary>
        /// The model's PassThruContent must be an XElement or null, because any other object makes
        /// the cast throw InvalidCastException; the model's Batches must be non-null too, since it
        /// is enumerated without a check.
        /// </summary>
        public LDAPResponse(LdapResponse response)
        {
            this.Batches = new Batches();
            if (response.PassThruContent != null) {
                PassThruContent = (XElement) response.PassThruContent;
            }
            else {
                PassThruContent = null;
            }
            
            this.Batches.Summary = response.Summary;
            this.Batches.guid = response.RequestId;

            // Batches go through AddBatch rather than being assigned, so each batch's index is
            // overwritten with its position; for example, the third batch gets index 2.
            foreach (var batch in response.Batches)
            {
                this.Batches.AddBatch(batch);
            }
        }

        [XmlElement("Batches")]
	    public Batches Batches { get; set; }

	    public XElement PassThruContent { get; set; }

        /// <summary>
        /// Overwrites any existing file at path, since append is false, and declares the response
        /// namespace under the ns0 prefix so elements are written as ns0:… rather than with a
        /// default namespace.
        /// </summary>
        public void Serialize(string path)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("ns0", "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0");

            using (StreamWriter writer = new StreamWriter(path, false))
            {
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(writer, this, namespaces);
            }
        }
    }
    
    public class Batches
    {
        public Batches()
        {
            // guid stays Guid.Empty until a caller such as the LDAPResponse model constructor
            // copies in the request id.
            this.guid = Guid.Empty;
            this.Batch = new List<Batch>();
            this.Summary = new Summary();
        }

        [XmlAttribute]
        public Guid guid { get; set; }
        
        [XmlElement("Batch")]
        public List<Batch> Batch { get; set; }
                
        /// <summary>
        /// index is taken from the count before adding, so indexes run 0, 1, 2… as long as batches
        /// enter only through this method.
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
            // Child containers are created up front so callers can add entities and read the
            // summary without null checks.
            this.BatchSummary = new BatchSummary();
            this.Entities = new Entities();
        }

        [XmlAttribute]
        public int index { get; set; }

        [XmlAttribute]
        public Guid guid { get; set; }

        [XmlElement("Entities")]
	    public Entities Entities { get; set; }

	    public BatchSummary BatchSummary { get; set; }
    }

    public class Entities
    {
        public Entities()
        {
            this.Entity = new List<Entity>();
        }

        public void Add(Entity entity)
        {
            this.Entity.Add(entity);
        }

        /// <summary>
        /// Written as repeated Entity elements with no wrapping list element; an empty list writes
        /// nothing.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public List<Entity> Entity { get; set; }
    }
    
    public class Entity
    {
        public Entity()
        {
            this.Operations = new Operations();
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement(IsNullable = false)]
        public With With { get; set; }
		
		[XmlElement("Operations")]
        public Operations Operations { get; set; }
    }
	
    public class Operations
    {
        public Operations()
        {
            this.Operation = new List<Operation>();
        }

        public void Add(Operation operation)
        {
            this.Operation.Add(operation);
        }

        /// <summary>
        /// IsNullable lets null items in the list be written as xsi:nil Operation elements instead
        /// of being dropped.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public List<Operation> Operation { get; set; }
    }

    public class SearchResult
    {
        public SearchResult()
        {
            this.DirectoryEntries = new DirectoryEntries();
        }

        [XmlElement(IsNullable = true)]
        public DirectoryEntries DirectoryEntries { get; set; }
    }

    public class OperationResult
    {
        public OperationResult()
        {
            this.DirectoryEntries = new DirectoryEntries();
        }

        [XmlElement(IsNullable = true)]
	    public DirectoryEntries DirectoryEntries { get; set; }
    }    
        
    /// <summary>
    /// Writes its own XML through IXmlSerializable: attributes first, then a Properties wrapper,
    /// then any nested entries.
    /// </summary>
    [XmlRoot("DirectoryEntry", Namespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class DirectoryEntry : IXmlSerializable
    {
        public List<Property> Properties;

        /// <summary>
        /// Built once on first use and reused by every entry; it roots nested entries at a
        /// DirectoryEntries element in the response namespace.
        /// </summary>
        private static readonly Lazy<XmlSerializer> RecordsSerializer = new Lazy<XmlSerializer>(() =>
            new XmlSerializer(typeof(DirectoryEntries), new XmlRootAttribute("DirectoryEntries") { Namespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0" }));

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

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("index", index.ToString());
            writer.WriteAttributeString("schemaClassName", SchemaClassName);
            writer.WriteAttributeString("name", Name);

            // The Properties element is written even when the list is null or empty, which gives
            // an empty element.
            writer.WriteStartElement("Properties", "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0");
            if (Properties != null && Properties.Count > 0)
            {
                foreach (Property property in Properties)
                {                    
                    // A serializer is made for each property's runtime type, and that serializer
                    // writes a Property element through Property.WriteXml.
                    XmlSerializer serializer = new XmlSerializer(property.GetType());
                    serializer.Serialize(writer, property);
                }
            }
            writer.WriteEndElement();

            // Nested entries are written only when Records is set; mapping the response namespace
            // to the empty prefix makes it the default namespace there instead of adding a
            // generated prefix.
            if (this.Records != null) {
                // To fix namespace issue!
                var serializer = RecordsSerializer.Value;
                serializer.Serialize(writer, Records, new XmlSerializerNamespaces(new[] { 
                    new XmlQualifiedName(string.Empty, "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0")
                }));
            }
        }

        public void ReadXml(XmlReader reader)
        {
            
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }
	
    [XmlRoot("Property", Namespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0")]
    public class Property : IXmlSerializable
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string value { get; set; }

        [XmlAttribute]
        public bool encoded { get; set; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", name);   
            writer.WriteAttributeString("value", value);            

            // A false flag leaves the attribute out rather than writing encoded="false".
            if (encoded) {
                writer.WriteAttributeString("encoded", "true");                
            }            
        }

        /// <summary>
        /// Needs at least one attribute or it throws FormatException; encoded is true only when the
        /// attribute is present and XmlConvert reads it as true, that is "true" or "1".
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.HasAttributes)
                throw new FormatException("expected a type attribute!");
           
            string type = reader.GetAttribute("type");
            name = reader.GetAttribute("name");
            value = reader.GetAttribute("value");
            encoded = reader.GetAttribute("encoded") is string encodedAttribute && XmlConvert.ToBoolean(encodedAttribute);
            // Captured before Read, because Read moves past the start tag and IsEmptyElement would
            // then describe the next node.
            bool isEmpty = reader.IsEmptyElement;

            reader.Read();

            // An empty element has no end tag, so returning here keeps ReadEndElement from
            // failing; otherwise the end tag is consumed and the reader is left after this
            // element.
            if (type == "null" || isEmpty)
                return;

            if (type != null)
                new XmlSerializer(Type.GetType(type));
            reader.ReadEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }
    
    public class Operation
    {
        /// <summary>
        /// Init with ReturnStatus NotExecuted
        /// </summary>
        public Operation()
        {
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

        /// <summary>
        /// With IsNullable false, a null SearchResult or OperationResult is left out of the output
        /// rather than written as nil.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public SearchResult SearchResult { get; set; }

        [XmlElement("OperationResult", IsNullable = false)]
        public OperationResult OperationResult { get; set; }
    }

    /// <summary>
    /// Has no constructor, so ReturnStatus starts at default(ReturnStatusEnum), unlike Operation
    /// and Summary, which set NotExecuted.
    /// </summary>
    public class BatchSummary
    {
        public ReturnStatusEnum ReturnStatus { get; set; }

        public long ExecutionDuration { get; set; }

        public bool PartialExecution { get; set; }

        public bool UsedCustomSearchFilter { get; set; }
    }
    
    public class Summary
    {
        public Summary()
        {
            // Local time at construction; a response built from the model keeps the time the
            // model's Summary was created unless a caller sets it later.
            this.ExecutionDateTime = DateTime.Now;
            this.ReturnStatus = ReturnStatusEnum.NotExecuted;
        }
        public string LicenseInformation { get; set;  }
        public ReturnStatusEnum ReturnStatus { get; set; }
        public long ExecutionDuration { get; set; }
        public DateTime ExecutionDateTime { get; set; }
        public string DsaServerName { get; set; }
        public int DsaPort { get; set;  }
        public AuthenticationTypes AuthenticationType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionMessageExtended { get; set; }
    }
}
