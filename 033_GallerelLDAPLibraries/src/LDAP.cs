namespace Gallerel.LDAP.Libraries
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Transactions;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Common;
    using Models;
    using Response;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using VALRITO.Libraries.Common.Generic;
    using VALRITO.Libraries.Common.ProductSecurity;
    using VALRITO.Libraries.Models.Generic.ProductSecurity;

    /// <summary>
    /// Runs the batches of one LDAP request against the directory named by <see cref="LDAPHelper.ConnectionInfo" />
    /// and returns the LDAP response document.
    /// </summary>
    /// <remarks>
    /// XML requests: root <c>LDAP</c> (attribute <c>ReturnResponseOnExceptions</c>) holding <c>Batches</c> (attribute <c>guid</c>, the request id),
    /// <c>Batch</c> elements (attributes <c>guid</c>, <c>transactionScopeOption</c>, <c>continueOnError</c>) with <c>User</c>, <c>Group</c>,
    /// <c>OrganizationalUnit</c> (each a <c>With</c> and an <c>Operations</c> element), <c>Schema</c> and <c>AD</c> (an <c>Operations</c> element),
    /// and an optional <c>PassThruContent</c>. JSON requests are an <see cref="LdapRequest" />.
    /// </remarks>
    public class LDAP : LDAPHelper
    {
        private const string ResponseNamespace = "http://vendor.example/BizTalk/Adapters/LDAP/Response/1.0";

        /// <summary>
        /// Reads the request, checks the product key, runs every batch and writes the response in the request's format.
        /// </summary>
        /// <param name="customerName">The customer the product key was issued to.</param>
        /// <param name="key">The product key.</param>
        /// <param name="request">The request document.</param>
        /// <param name="isJson"><c>true</c> for a JSON request and response, else XML.</param>
        /// <returns>The response document, positioned at its start.</returns>
        /// <exception cref="UnauthorizedAccessException">The product key is not valid for the LDAP Adapter.</exception>
        public Stream Execute(string customerName, string key, Stream request, bool isJson)
        {
            var stopWatch = Stopwatch.StartNew();
            var ldapRequest = isJson ? ReadJsonRequest(request) : ReadXmlRequest(request);

            var response = new LdapResponse
            {
                RequestId = ldapRequest.RequestId,
                Batches = new List<Response.Batch>(),
                PassThruContent = ldapRequest.PassThruContent,
                Summary = new Summary
                {
                    DsaServerName = ConnectionInfo.DSAServer,
                    DsaPort = ConnectionInfo.DSAServerPort,
                    AuthenticationType = ConnectionInfo.AuthenticationType
                }
            };

            try
            {
                if (!SerialKeyVerification.KeyIsValid((int)ProductName.LDAPAdapter, customerName, key))
                {
                    response.Summary.LicenseInformation = "Invalid product key";
                    throw new UnauthorizedAccessException($"The product key for customer '{customerName}' is not valid for the LDAP Adapter.");
                }

                var serialKey = SerialKeyVerification.VerifyKey((int)ProductName.LDAPAdapter, customerName, key);
                response.Summary.LicenseInformation = serialKey.Type == SerialKeyType.Full
                    ? $"{serialKey.Type} licence, {customerName}"
                    : $"{serialKey.Type} licence, {customerName}, expires {serialKey.ExpirationDate:yyyy-MM-dd}";

                foreach (var batch in ldapRequest.Batches ?? new List<Batch>())
                {
                    var batchResponse = new Response.Batch { guid = batch.guid };
                    response.Batches.Add(batchResponse);

                    ExecuteBatch(batch, batchResponse, response.Summary);
                }

                response.Summary.ReturnStatus = WorstStatus(response.Batches.Select(b => b.BatchSummary.ReturnStatus));
            }
            catch (Exception ex)
            {
                response.Summary.ReturnStatus = ReturnStatusEnum.Failed;
                response.Summary.ExceptionMessage = ex.Message;
                response.Summary.ExceptionMessageExtended = ex.ToString();

                if (!ldapRequest.ReturnResponseOnExceptions)
                {
                    throw;
                }
            }
            finally
            {
                response.Summary.ExecutionDuration = stopWatch.ElapsedMilliseconds;
            }

            return WriteResponse(new LDAPResponse(response), isJson);
        }

        #region Batches

        /// <summary>
        /// Runs each directory area of the batch in one transaction scope. A failing area stops the batch unless
        /// <see cref="Batch.continueOnError" /> is set.
        /// </summary>
        private void ExecuteBatch(Batch batch, Response.Batch batchResponse, Summary summary)
        {
            var stopWatch = Stopwatch.StartNew();

            try
            {
                using (var scope = new TransactionScope(batch.transactionScopeOption))
                {
                    ExecuteEntity(batch, batchResponse, summary, EntitiesEnum.User, batch.User, batch.User?.With, (e, h) => batch.User.Execute(e, h));
                    ExecuteEntity(batch, batchResponse, summary, EntitiesEnum.Group, batch.Group, batch.Group?.With, (e, h) => batch.Group.Execute(e, h));
                    ExecuteEntity(batch, batchResponse, summary, EntitiesEnum.OrganizationalUnit, batch.OrganizationalUnit, batch.OrganizationalUnit?.With, (e, h) => batch.OrganizationalUnit.Execute(e, h));
                    ExecuteEntity(batch, batchResponse, summary, EntitiesEnum.Schema, batch.Schema, null, (e, h) => batch.Schema.Execute(e, h));
                    ExecuteEntity(batch, batchResponse, summary, EntitiesEnum.AD, batch.AD, null, (e, h) => batch.AD.Execute(e, h));

                    scope.Complete();
                }
            }
            finally
            {
                batchResponse.BatchSummary.ExecutionDuration = stopWatch.ElapsedMilliseconds;
                batchResponse.BatchSummary.ReturnStatus = batchResponse.BatchSummary.PartialExecution
                    ? ReturnStatusEnum.Failed
                    : WorstStatus(batchResponse.Entities.Entity.SelectMany(e => e.Operations.Operation).Select(o => o.ReturnStatus));
            }
        }

        /// <summary>
        /// Runs one directory area of a batch with a helper bound to its With path, recording it as an entity of the batch response.
        /// </summary>
        private void ExecuteEntity(Batch batch, Response.Batch batchResponse, Summary summary, EntitiesEnum name, LDAPHelper helper, With with, Action<Entity, ActiveDirectoryHelper> execute)
        {
            if (helper == null)
            {
                return;
            }

            var entity = new Entity { Name = name.ToString(), With = with };
            batchResponse.Entities.Add(entity);

            helper.ConnectionInfo = ConnectionInfo;
            var adHelper = new ActiveDirectoryHelper(ConnectionInfo, with?.CN, with?.OU, with?.DC);

            // Reading DsaServer contacts the server and tells Active Directory from other directories.
            summary.DsaServerName = adHelper.DsaServer;
            summary.DsaPort = adHelper.ConnectionInfo.DSAServerPort;

            if (!string.IsNullOrEmpty(with?.searchFilter))
            {
                batchResponse.BatchSummary.UsedCustomSearchFilter = true;
            }

            try
            {
                execute(entity, adHelper);
            }
            catch (Exception)
            {
                batchResponse.BatchSummary.PartialExecution = true;

                if (!batch.continueOnError)
                {
                    throw;
                }
            }
        }

        private static ReturnStatusEnum WorstStatus(IEnumerable<ReturnStatusEnum> statuses)
        {
            var list = statuses.ToList();

            return list.Contains(ReturnStatusEnum.Failed) ? ReturnStatusEnum.Failed
                : list.Contains(ReturnStatusEnum.Warning) ? ReturnStatusEnum.Warning
                : ReturnStatusEnum.Success;
        }

        #endregion

        #region Request and response documents

        private LdapRequest ReadJsonRequest(Stream request)
        {
            using (var reader = new StreamReader(request))
            {
                var ldapRequest = JsonConvert.DeserializeObject<LdapRequest>(reader.ReadToEnd()) ?? new LdapRequest();

                // Pass-through content travels in the XML response as an element.
                if (ldapRequest.PassThruContent is JObject passThru)
                {
                    ldapRequest.PassThruContent = JsonConvert.DeserializeXNode(passThru.ToString(), "PassThruContent").Root;
                }

                return ldapRequest;
            }
        }

        private LdapRequest ReadXmlRequest(Stream request)
        {
            var root = XDocument.Load(request).Root;
            var batches = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Batches") ?? new XElement("Batches");

            // The operation code reads unqualified names.
            foreach (var element in batches.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
            }

            return new LdapRequest
            {
                RequestId = ToGuid(batches.AttributeValueNull("guid")),
                ReturnResponseOnExceptions = root.AttributeValueNull("ReturnResponseOnExceptions", false),
                PassThruContent = root.Elements().FirstOrDefault(e => e.Name.LocalName == "PassThruContent")?.Elements().FirstOrDefault(),
                Batches = batches.Elements("Batch").Select(b => new Batch
                {
                    guid = ToGuid(b.AttributeValueNull("guid")),
                    transactionScopeOption = b.AttributeValueNull("transactionScopeOption", TransactionScopeOption.Required),
                    continueOnError = b.AttributeValueNull("continueOnError", false),
                    User = b.Element("User") == null ? null : new User { With = CreateWithObject(b.Element("User").Element("With")), Operations = b.Element("User").Element("Operations") },
                    Group = b.Element("Group") == null ? null : new Group { With = CreateWithObject(b.Element("Group").Element("With")), Operations = b.Element("Group").Element("Operations") },
                    OrganizationalUnit = b.Element("OrganizationalUnit") == null ? null : new OrganizationalUnit { With = CreateWithObject(b.Element("OrganizationalUnit").Element("With")), Operations = b.Element("OrganizationalUnit").Element("Operations") },
                    Schema = b.Element("Schema") == null ? null : new Schema { Operations = b.Element("Schema").Element("Operations") },
                    AD = b.Element("AD") == null ? null : new AD { Operations = b.Element("AD").Element("Operations") }
                }).ToList()
            };
        }

        private static Guid ToGuid(string value)
        {
            return Guid.TryParse(value, out var guid) ? guid : Guid.Empty;
        }

        private static Stream WriteResponse(LDAPResponse response, bool isJson)
        {
            if (isJson)
            {
                // The pass-through element is named PassThruContent already, so its own name is left
                // out and the JSON answer carries the content once, as the request did.
                return Strings.GenerateStreamFromString(JsonConvert.SerializeObject(response, new XmlNodeConverter { OmitRootObject = true }));
            }

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("ns0", ResponseNamespace);

            var stream = new MemoryStream();
            new XmlSerializer(typeof(LDAPResponse)).Serialize(stream, response, namespaces);
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        #endregion
    }
}
