using Flurl;
using VALRITO.Libraries.Api.Exceptions;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.EventHubs;
using VALRITO.Libraries.Azure.Models.EventHubs.Namespaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace VALRITO.Libraries.Azure.Managers
{
	public class EventHubManager : _BaseResourceManager
	{
		public EventHubManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup) : base(azureApiConnection, subscriptionId, resourceGroup)
		{
		}


		#region internal


		/// <summary>
		/// Fetches an Atom feed and returns one RuntimeMetadataRoot per PartitionDescription
		/// element found at atom:entry/atom:content. A document with no child nodes, or one with no
		/// such elements, yields an empty list.
		/// </summary>
		internal List<RuntimeMetadataRoot> GetList(Url url)
        {
            var list = new List<RuntimeMetadataRoot>();

            var response = _azureApiConnection.EventHub.HttpGet(url);

            if (response.Exception != null)
                throw new ApiResponseException(response);

            // With no resolver, LoadXml does not fetch external resources the response refers to;
            // malformed XML throws from LoadXml.
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(response.Body!);

            if (xmlDocument.HasChildNodes)
            {
                XmlNamespaceManager xnm = new XmlNamespaceManager(xmlDocument.NameTable);
                // The prefixes exist only for the XPath below and must map to the feed's namespace
                // URIs, otherwise SelectNodes finds nothing.
                xnm.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                xnm.AddNamespace("connect", "http://schemas.microsoft.com/netservices/2010/10/servicebus/connect");
                var nodes = xmlDocument.SelectNodes("//atom:entry/atom:content/connect:PartitionDescription", xnm);
                for (var i = 0; i < nodes!.Count; i++)
                {
                    // Json.NET writes the element as an object keyed by its own name, e.g.
                    // {"PartitionDescription": {...}}. That is why RuntimeMetadataRoot wraps it
                    // and GetPartitions reads its PartitionDescription property.
                    var jsonText = Newtonsoft.Json.JsonConvert.SerializeXmlNode(nodes[i]!);
                    list.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<RuntimeMetadataRoot>(jsonText)!);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads a consumer-group feed without JSON conversion. Each atom:entry becomes one
        /// ConsumerGroupDescription whose name is the title text and whose timestamps are the raw
        /// text of the first CreatedAt and UpdatedAt elements inside content.
        /// </summary>
        internal List<ConsumerGroupDescription> GetConsumerGroupsList(Url url)
        {
            var list = new List<ConsumerGroupDescription>();

            var response = _azureApiConnection.EventHub.HttpGet(url);

            if (response.Exception != null)
                throw new ApiResponseException(response);

            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(response.Body!);

            if (xmlDocument.HasChildNodes)
            {
                XmlNamespaceManager xnm = new XmlNamespaceManager(xmlDocument.NameTable);
                xnm.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                var nodes = xmlDocument.SelectNodes("//atom:entry", xnm);

                for (var i = 0; i < nodes!.Count; i++)
                {
                    // These are per-entry defaults: any part missing from an entry leaves an empty
                    // string rather than null, so every non-null entry still produces a
                    // description.
                    XmlNode? createdAtElement = null;
                    XmlNode? updatedAtElement = null;
                    string name = "";
                    string createdAt = "";
                    string updatedAt = "";


                    var node = nodes[i];
                    if (node != null)
                    {
                        var titleElement = node["title"];
                        if (titleElement != null)
                            name = titleElement.InnerText;

                        var contentElement = node["content"];
                        if (contentElement != null)
                        {
                            // Indexing an empty XmlNodeList returns null instead of throwing,
                            // which the null checks below rely on.
                            createdAtElement = contentElement.GetElementsByTagName("CreatedAt")[0];
                            updatedAtElement = contentElement.GetElementsByTagName("UpdatedAt")[0];
                        }

                        if (createdAtElement != null)
                            createdAt = createdAtElement.InnerText;

                        if (updatedAtElement != null)
                            updatedAt = updatedAtElement.InnerText;

                        list.Add(new ConsumerGroupDescription() { Name = name, CreatedAt = createdAt, UpdatedAt = updatedAt });
                    }
                }
            }

            return list;
        }

        
        #endregion


        #region NameSpaces

        /// <summary>
        /// Lists namespaces in the manager's resource group. Each filter is a regular expression,
        /// and a namespace whose name matches any of them is dropped. Because IsMatch is
        /// unanchored, the filter "dev" removes both "dev-ns" and "app-dev". With no filters or an
        /// empty result, the GetList result is returned unchanged, which may be null.
        /// </summary>
        public List<Namespace>? GetEventHubNamespaces(List<string>? excludeFilters = null)
        {
            var namespaces = GetList<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventHub/namespaces", Models.ApiVersion.V_2021_06_01_preview);

            if (namespaces != null && namespaces.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var exludedNamespaces = new List<Namespace>();
                foreach (var item in namespaces)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                        exludedNamespaces.Add(item);
                }
                return exludedNamespaces;
            }

            return namespaces;
        }


        public Namespace? GetEventHubNamespace(string eventHubNamespace) =>
            Get<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventHub/namespaces/{eventHubNamespace}", Models.ApiVersion.V_2021_06_01_preview);


        #endregion


        #region EventHub Namespaces

        /// <summary>
        /// Applies the same filtering as GetEventHubNamespaces to the event hubs inside one
        /// namespace, using a different API version.
        /// </summary>
        public List<Models.EventHubs.EventHub>? GetEventHubs(string eventHubNamespaceName, List<string>? excludeFilters = null)
        {
            //subscriptions/{subscription-id}/resourceGroups/{resource-group-name}/providers/Microsoft.EventHub/namespaces/{namespace-name}/eventhubs?api-version=2021-11-01

            var eventHubs = GetList<Models.EventHubs.EventHub>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventHub/namespaces/{eventHubNamespaceName}/eventhubs", Models.ApiVersion.V_2021_11_01);

            if(eventHubs != null && eventHubs.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var exludedEventHubs = new List<Models.EventHubs.EventHub>();
                foreach(var item in eventHubs)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                        exludedEventHubs.Add(item);
                }
                return exludedEventHubs;
            }

            return eventHubs;
        }


        public Models.EventHubs.EventHub? GetEventHub(string eventHubNamespace, string name) => 
            Get<Models.EventHubs.EventHub>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventHub/namespaces/{eventHubNamespace}/eventhubs/{name}", Models.ApiVersion.V_2021_11_01);


        #endregion

        public List<PartitionDescription> GetPartitions(string eventHubNamespace, string eventHubPath, string consumergroupName = "$Default")
        {
            //https://docs.microsoft.com/en-us/rest/api/eventhub/get-consumergroup-event-hub
            //consumergroups/$Default/partitions?timeout=60&api-version=2015-01
            var path = GetEventHubPathUrl(eventHubNamespace, eventHubPath)
                .AppendPathSegment("consumergroups")
                .AppendPathSegment(consumergroupName)
                .AppendPathSegment("partitions");

            path.QueryParams.Add("timeout", 60);
            path.QueryParams.Add("api-version", "2015-01");

            return GetList(path).Select(c => c.PartitionDescription!).ToList();

        }


        /// <summary>
        /// Lists the consumer groups of a hub from the consumergroups feed under the same base URL.
        /// </summary>
        public List<ConsumerGroupDescription> GetConsumersGroup(string eventHubNamespace, string eventHubPath)
        {
            //https://docs.microsoft.com/en-us/rest/api/eventhub/get-consumergroup-event-hub
            
            var path = GetEventHubPathUrl(eventHubNamespace, eventHubPath)
                .AppendPathSegment("consumergroups");

            path.QueryParams.Add("timeout", 60);
            path.QueryParams.Add("api-version", "2015-01");

            return GetConsumerGroupsList(path);
        }


        /// <summary>
        /// Posts body as one event to the hub's messages endpoint. It returns true on 201 or 200
        /// and throws ApiResponseException for any other status, so it never returns false.
        /// </summary>
        public bool SendToEventHub(string eventHubNamespace, string eventHubPath, string body)
        {
            //https://docs.microsoft.com/en-us/rest/api/eventhub/send-event

            //POST {baseUri}/{entityPath}/messages?timeout={timeout}&api-version={api-version}
            var path = GetEventHubPathUrl(eventHubNamespace, eventHubPath)
                .AppendPathSegment("messages");

            path.QueryParams.Add("timeout", 60);
            path.QueryParams.Add("api-version", "2014-01");

            var response = _azureApiConnection.EventHub.HttpPost(path, body);

            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
                return true;

            throw new ApiResponseException(response);
        }

        /// <summary>
        /// The namespace name becomes the host label and the hub path the first path segment.
        /// </summary>
        static Url GetEventHubPathUrl(string eventHubNamespace, string eventHubPath) => new($"https://{eventHubNamespace}.servicebus.windows.net/{eventHubPath}/");

    }
}
