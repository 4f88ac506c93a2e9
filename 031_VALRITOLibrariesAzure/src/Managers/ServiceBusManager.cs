/*
 * Reads Azure Service Bus resources through Azure Resource Manager REST paths scoped to one
 * subscription and resource group. Each method builds a relative resource path from the base
 * class's _subscriptionId and _resourceGroup plus the given namespace and child names. It then
 * passes that path and an API version to the inherited Get, GetList or Post helper, which performs
 * the call and maps the response to the named model.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.ServiceBus.AuthorizationRules;
using VALRITO.Libraries.Azure.Models.ServiceBus.Namespaces;
using VALRITO.Libraries.Azure.Models.ServiceBus.Queues;
using VALRITO.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies;
using VALRITO.Libraries.Azure.Models.ServiceBus.Topics;
using log4net;

namespace VALRITO.Libraries.Azure.Managers
{
    public class ServiceBusManager : _BaseResourceManager
    {
        /// <summary>
        /// The connection, subscription and resource group all go to the base class, which holds
        /// the last two for the paths built below.
        /// </summary>
        public ServiceBusManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup) : base(azureConnectionManager, subscriptionId, resourceGroup) { }
        public List<AuthorizationRule> GetAuthorizationRules(string namespaceName)
        {
            return this.GetList<AuthorizationRule>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/authorizationRules", ApiVersion.V_2021_11_01);
        }
        /// <summary>
        /// Listing keys is an ARM action, so it uses POST; only the rule's Name is read from the
        /// AuthorizationRule argument.
        /// </summary>
        public AccessKeys GetAccessKeys(string namespaceName, AuthorizationRule authorizationRule)
        {
            return this.Post<AccessKeys>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}/AuthorizationRules/{authorizationRule.Name}/listKeys", ApiVersion.V_2021_11_01);
        }
        public List<Namespace> GetAllNamespaces()
        {
            return this.GetList<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces", ApiVersion.V_2021_11_01);
        }
        public Namespace GetNamespace(string @namespace)
        {
            return this.Get<Namespace>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}", ApiVersion.V_2021_11_01);
        }
        /// <summary>
        /// Uses the same listKeys endpoint as GetAccessKeys, but takes the policy name as a string
        /// and maps the result to ServiceBusPolicy.
        /// </summary>
        public ServiceBusPolicy GetServiceBusPolicyKeyList(string @namespace, string policyName)
        {
            return this.Post<ServiceBusPolicy>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/AuthorizationRules/{policyName}/listKeys", ApiVersion.V_2021_11_01);
        }
        /// <summary>
        /// Overlaps GetAuthorizationRules but pins the older API version. The lowercase
        /// resourcegroups segment still resolves because ARM matches path segments without regard
        /// to case.
        /// </summary>
        public List<AuthorizationRule> GetServiceBusAuthorizationRules(string @namespace)
        {
            return this.GetList<AuthorizationRule>($"subscriptions/{_subscriptionId}/resourcegroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/AuthorizationRules", ApiVersion.V_2017_04_01);
        }
        /// <summary>
        /// Lists every queue in the namespace; GetQueue fetches a single queue by name under the
        /// same path.
        /// </summary>
        public List<Queue> GetQueues(string @namespace)
        {
            return this.GetList<Queue>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/queues", ApiVersion.V_2021_11_01);
        }
        public Queue GetQueue(string @namespace, string queueName)
        {
            return this.Get<Queue>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/queues/{queueName}", ApiVersion.V_2021_11_01);
        }
        /// <summary>
        /// Topics follow the queue pattern, with the collection segment written as Topics.
        /// </summary>
        public List<Topic> GetTopics(string @namespace)
        {
            return this.GetList<Topic>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/Topics", ApiVersion.V_2021_11_01);
        }
        public Topic GetTopic(string @namespace, string topicName)
        {
            return this.Get<Topic>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.ServiceBus/namespaces/{@namespace}/Topics/{topicName}", ApiVersion.V_2021_11_01);
        }
        /// <summary>
        /// A static logger shared by all instances, named by a fixed string rather than by the
        /// type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Service Bus Manager");
    }
}
