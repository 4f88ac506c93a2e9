using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Data;
using VALRITO.Libraries.Common.EDI;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.LogApi.Data;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.Config.Microsoft.BizTalk.MGMT;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Packager;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Loggers;
using LazyCache;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Gallerel.Service.LoggingService.BizTalk.Helpers
{
    /// <summary>
    /// Message Processing BizTalk Helper Class.
    /// </summary>
    public class MessageProcessingBizTalkHelper : Log4NetLogger
    {
        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// The domain user.
        /// </summary>
        private readonly string domainUser;

        /// <summary>
        /// The cache.
        /// </summary>
        internal IAppCache _cache;

        /// <summary>
        /// The end point manager
        /// </summary>
        private EndPointManager _endPointManager;

        /// <summary>
        /// The log search manager
        /// </summary>
        private LogSearchManager _logSearchManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageProcessingBizTalkHelper" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="domainUser">The domain user.</param>
        public MessageProcessingBizTalkHelper(ref IServiceSettings settings, string domainUser)
            : base(ref settings, "Message Processing BizTalk")
        {
            connectionString = settings.ConnectionString;
            this.domainUser = domainUser;
            // The lazy cache wraps the shared cache obtained for this connection string.
            this._cache = new CachingService(VALRITO.Libraries.Common.Cache.CacheManager.Instance.GetCache(connectionString));
        }

        /// <summary>
        /// Resolves the message type from biz talk.
        /// </summary>
        /// <param name="contextProperties">The process data.</param>
        /// <param name="messageToProcess">The message to process.</param>
        /// <param name="originalMessageTypeName">The original message type name.</param>
        /// <param name="messageTypeName">Name of the message type.</param>
        /// <param name="messageTypeNameFromcontext">The message type nameFromcontext.</param>
        /// <returns>System.String.</returns>
        public string ResolveMessageTypeFromBizTalk(IDictionary<string, object> contextProperties, ref EventToProcess messageToProcess, string originalMessageTypeName, string messageTypeName, ref string messageTypeNameFromcontext)
        {
            /*
             MessageType for Serialized Interchange is the Following: http://schemas.microsoft.com/BizTalk/2003/Any#Root
            
            http://www.microsoft.com/en-us/download/details.aspx?id=164
            For batch messages, the Batching pipeline component (such as the Custom Batcher pipeline component) 
            generates an empty binary stream as the composite message that gets posted to MessageBox Direct Port. 
            The stream gets routed to the Batching Adapter for further batch processing. 
            Thus the actual data content or message type is not available until the batch is released. 
            The stream is drained by the Batch Adapter and subscribers for that batch will receive the complete batch. 
            In such cases, the EventSource and MessageType in the application event log will be 
            "BizTalk Server Batch Runtime Audit" and "http://schemas.microsoft.com/BizTalk/2003/Any#Root".
             */
            if (Strings.Compare(originalMessageTypeName, "Unparsed Interchange") ||
                Strings.Compare(originalMessageTypeName, "Serialized Interchange") ||
                Strings.Compare(originalMessageTypeName, "http://schemas.microsoft.com/BizTalk/2003/Any#Root"))
            {
                // Get MessageType from the BodyToProcess.Body string.
                if (GetMessageTypeName(ref messageToProcess, out string messageTypeNameFromBodyValue))
                {
                    // A type read from the body takes precedence over both the endpoint default
                    // and the context properties.
                    messageTypeName = messageTypeNameFromBodyValue;
                    return messageTypeName;
                }

                // If we cant find any MessageType, maybe we can get it from Endpoint!?
                if (GetMessageTypeNameFromEndPoint(messageToProcess, out messageTypeNameFromBodyValue))
                {
                    messageTypeName = messageTypeNameFromBodyValue;
                    return messageTypeName;
                }
            }

            // Context properties are consulted when the original type is not an interchange type,
            // or when neither the body nor the endpoint gave a name.
            if (contextProperties != null)
            {
                // Gjør mye på pga av tungvint implementasjon med headere som kan settes både i global MetaData hos en Endepunkt og i selve Pipene
                // Dette fordi 'Subscribing system' har litt forskjllige behov for headerinformasjon.
                
                // Sjekk om SPName ikke er tom.
                string spName = DataDictionary.GetStringValueFromDictionary(contextProperties, "http://schemas.microsoft.com/BizTalk/2003/system-properties#SPName");
                
                // Mulige Aktører som sender i en fil som kan inneholde mer enn en message.
                bool hasPartyName = contextProperties.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties#PartyName");
                // Either a tracked party name or an EDI interchange control number marks a sender
                // whose file may contain more than one message.
                if (!hasPartyName) hasPartyName = contextProperties.ContainsKey("http://schemas.microsoft.com/BizTalk/2006/edi-properties#InterchangeControlNo");
                
                // The body is only probed when both a send port name and one of those markers are
                // present.
                if (!string.IsNullOrEmpty(spName) && hasPartyName)
                {
                    try
                    {
                        // Do we have the Body?
                        if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0)
                        {
                            // KAN BØR IKKE VÆRE MER ENN EN BODY I DENNE SAMMENHENGEN, FRA BIZTALK!
                            BodyToProcess body = messageToProcess.BodiesToProcess.First();

                            // Parse out message namespace
                            using (XmlTextReader xmlReader = new XmlTextReader(new DTASpyDecompressor().DecompressMessageStreamReader(body.Body.Value)))
                            {
                                xmlReader.DtdProcessing = DtdProcessing.Ignore;
                                xmlReader.MoveToContent();
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // Prøver å finne i bodytoProcess
                        if (GetMessageTypeName(ref messageToProcess, out string messageTypeNameFromBodyValue))
                        {
                            messageTypeName = messageTypeNameFromBodyValue;
                            return messageTypeName;
                        }
                    }
                }

                // Record message type from context
                messageTypeNameFromcontext = DataDictionary.GetStringValueFromDictionary(contextProperties, VALRITO.Libraries.Contracts.LogRestApi.DefaultContextProperties.MessageTypeNameFromBizTalk);

                // The context type is only taken when it is non-blank and differs from the
                // original type. Otherwise the caller's messageTypeName is returned unchanged.
                if (!string.IsNullOrWhiteSpace(messageTypeNameFromcontext) && messageTypeNameFromcontext != originalMessageTypeName)
                {
                    messageTypeName = messageTypeNameFromcontext;
                    return messageTypeName;
                }
            }

            // If nothing was found, this is simply the messageTypeName the caller passed in.
            return messageTypeName;
        }

        /// <summary>
        /// Gets the message type name from end point.
        /// </summary>
        /// <param name="messageToProcess">The message to process.</param>
        /// <param name="messageTypeName">Name of the message type.</param>
        /// <returns>System.String.</returns>
        private bool GetMessageTypeNameFromEndPoint(EventToProcess messageToProcess, out string messageTypeName)
        {
            messageTypeName = null;

            // Without an endpoint id there is nothing to look up, so the method returns false.
            if (messageToProcess.EndPointId.HasValue)
            {
                // Created on first use and then reused by later lookups on this instance.
                this._endPointManager = this._endPointManager ?? new EndPointManager(this.connectionString, this.domainUser);

                // Endpoint lookups are cached per endpoint id with an absolute expiry one minute
                // from now, so changes to an endpoint's default type show up within about a
                // minute.
                EndPoint endPoint = this._cache.GetOrAdd(
                        string.Format($"GetMessageTypeNameFromEndPoint_EndpointId_{messageToProcess.EndPointId.Value}"), () =>
                        {
                            return _endPointManager.GetById(messageToProcess.EndPointId.Value);
                        }, DateTimeOffset.Now.AddMinutes(1)
                    );

                // An endpoint that is missing or has no default type means there is no result from
                // this source.
                if (endPoint != null && endPoint.DefaultMessageType != null)
                {
                    // Besides returning the name, this also writes the default type's id onto the
                    // event, and it needs MessageTypeId to have a value.
                    messageToProcess.MessageTypeId = endPoint.DefaultMessageType.MessageTypeId.Value;
                    messageTypeName = endPoint.DefaultMessageType.Name;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the name of the message type.
        /// </summary>
        /// <param name="messageToProcess">The message to process.</param>
        /// <param name="messageTypeName">Name of the message type.</param>
        /// <returns>System.String.</returns>
        private bool GetMessageTypeName(ref EventToProcess messageToProcess, out string messageTypeName)
        {
            messageTypeName = null;

            try
            {
                // Vi har en Body
                if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0)
                {
                    // Kan bare være en Body i vår metode
                    var body = messageToProcess.BodiesToProcess.First();

                    #region "Try Parse XML"

                    try
                    {
                        using (XmlTextReader xmlReader = new XmlTextReader(new DTASpyDecompressor().DecompressMessageStreamReader(body.Body.Value)))
                        {
                            xmlReader.DtdProcessing = DtdProcessing.Ignore;
                            // Only the first content node is read, so a body that is well-formed
                            // up to its root start tag counts as XML even if it is broken later
                            // on.
                            xmlReader.MoveToContent();
                            // Builds "namespace#root". A root of <Order xmlns="urn:x"> gives
                            // "urn:x#Order", and a root with no namespace gives just "Order", with
                            // no leading "#".
                            messageTypeName = xmlReader.NamespaceURI + (string.IsNullOrEmpty(xmlReader.NamespaceURI) ? string.Empty : "#") + xmlReader.LocalName;
                            messageToProcess.IsProbablyXML = true;
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        //// Ikke Xml...
                    }
                    #endregion

                    // Not Xml, then Try Parse JSON
                    #region "Try Parse JSON"
                    var bodyUncompressed = new DTASpyDecompressor().DecompressMessage(body.Body.Value);
                    try
                    {
                        // Try parse to JToken
                        JToken x = JToken.Parse(bodyUncompressed);
                        // The body is marked as JSON as soon as it parses, even when no "$schema"
                        // is found and the EDI step still runs.
                        messageToProcess.IsProbablyJSON = true;

                        // Try find the key/value of Property $schema, could be located anywhere!
                        string messageTypeNameFromJSON = x.SelectTokens(".$schema").Select(s => ((string)s).Trim()).Distinct().FirstOrDefault();

                        if (!string.IsNullOrEmpty(messageTypeNameFromJSON))
                        {
                            messageTypeName = messageTypeNameFromJSON;

                            return true;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    #endregion

                    // Not Xml, Not Json - Then Try Parse EDI
                    try
                    {
                        #region "Read the Edifact UNH Header and extract information"

                        try
                        {
                            string delimiters = "";

                            // A UNA service string advice is nine characters, so shorter bodies
                            // and bodies without UNA pass empty delimiters to the parser.
                            if (bodyUncompressed.Length >= 9)
                            {
                                // Is this an UNA Delimiter?
                                if (Strings.Compare(bodyUncompressed.Substring(0, 3), "UNA"))
                                {
                                    if (bodyUncompressed.Substring(0, 9).Length == 9)
                                    {
                                        delimiters = bodyUncompressed.Substring(0, 9);
                                    }
                                }
                            }

                            EDIParser parser = new EDIParser(delimiters);
                            var parameters = parser.ParseEdifactUNHHeader(bodyUncompressed);

                            // A null result means the body was not recognised as an EDIFACT
                            // message with a UNH header.
                            if (parameters != null)
                            {
                                SystemParameters systemParameterDAL = new SystemParameters(this.connectionString, this.domainUser);
                                string parseString = ((Parameter)systemParameterDAL.SelectByKey(SystemParameterKeys.EDIMessageTypeParseString))
                                    .Value;
                                // Turns the stored parse string's field names into format indexes
                                // that match the argument order below. For example
                                // "{MessageType}:{MessageVersionNumber}" becomes "{1}:{2}", which
                                // yields "ORDERS:D" for an ORDERS D header.
                                parseString = parseString
                                    .Replace("MessageReferenceNumber", "0")
                                    .Replace("MessageTypeSubFunctionIdentification", "7")
                                    .Replace("MessageType", "1")
                                    .Replace("MessageVersionNumber", "2")
                                    .Replace("MessageReleaseNumber", "3")
                                    .Replace("ControllingAgencyCoded", "4")
                                    .Replace("AssociationAssignedCode", "5")
                                    .Replace("CodeListDirectoryVersionNumber", "6");
                                // A parse string that is not a valid format string, or a header
                                // without one of these keys, throws here, and the inner catch
                                // falls through to the address resolver.
                                messageTypeName = string.Format(
                                    parseString,
                                    parameters["MessageReferenceNumber"],
                                    parameters["MessageType"],
                                    parameters["MessageVersionNumber"],
                                    parameters["MessageReleaseNumber"],
                                    parameters["ControllingAgencyCoded"],
                                    parameters["AssociationAssignedCode"],
                                    parameters["CodeListDirectoryVersionNumber"],
                                    parameters["MessageTypeSubFunctionIdentification"]);
                                // An empty formatted name is treated as no match, so the address
                                // resolver gets its chance.
                                if (!string.IsNullOrEmpty(messageTypeName))
                                {
                                    return true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        #endregion

                        // Last resort!
                        if (string.IsNullOrEmpty(messageTypeName))
                        {
                            #region "Message Type Internal BizTalk Address Resolver"

                            if (_logSearchManager == null)
                            {
                                _logSearchManager = new LogSearchManager(connectionString, domainUser);
                            }

                            // Last resort, which reads the stored flow event from the log
                            // database. It only runs when XML, JSON-schema and EDI detection all
                            // gave no name.
                            var theevent = this._logSearchManager.FlowEvent(messageToProcess.EventId, messageToProcess.LogDatabase, 0);

                            if (theevent != null)
                            {
                                var agentId = messageToProcess.LogAgentValueId;
                                // Derives the name from the event's address for the event's log
                                // agent. An empty result falls through to return false.
                                messageTypeName = new Admin(this.connectionString).GetMessageTypeNameFromURI(theevent, agentId);
                                if (!string.IsNullOrEmpty(messageTypeName))
                                {
                                    return true;
                                }
                            }
                            #endregion

                        }
                    }
                    catch (Exception ex)
                    {
                        // Only failures in the EDI and address steps are logged. The outer catch
                        // below silently swallows anything else.
                        base.LogError($"GetMessageTypeName: Failed to find Message Type. OriginalMessageType='{messageToProcess.OriginalMessageTypeName}', IsFragmented='{body.IsFragmented}', EventId='{messageToProcess.EventId}'.", ex);
                    }

                }
            }
            catch
            {
                // Do nothing(!)
            }

            // Returned when no source produced a name. Callers should ignore messageTypeName in
            // that case.
            return false;
        }
    }
}
