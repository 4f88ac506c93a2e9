/*
 * Builds Azure management paths for subscriptions, resource groups and locations, and passes each
 * path with an API version constant to the inherited Get and GetList helpers. The overloads that
 * take a Subscription, or a list of them, read SubscriptionId and call the string-based methods,
 * so every request goes through those two helpers. The list overloads send one request per
 * subscription, in list order, and join the results.
 */
using System.Collections.Generic;
using Flurl;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.Subscriptions;

namespace VALRITO.Libraries.Azure.Managers
{
    public class SubscriptionsManager : _BaseManager
    {
        public SubscriptionsManager(IAzureApiConnection azureApiConnection) : base(azureApiConnection)
        {
        }

        public List<Subscription> GetSubscriptions()
        {
            return GetList<Subscription>("subscriptions", ApiVersion.V_2020_01_01);
        }

        public Subscription GetSubscription(string subscriptionId)
        {
            return Get<Subscription>("subscriptions/" + subscriptionId, ApiVersion.V_2020_01_01);
        }

        public List<ResourceGroup> GetResourceGroups(string subscriptionId)
        {
            var query = new QueryParamCollection();
            // Asks for the extra createdTime, changedTime and provisioningState properties;
            // GetResourceGroup sends the same expansion, so single and listed groups carry the
            // same fields.
            query.Add("$expand", "createdTime,changedTime,provisioningState");
            // Resource group calls use a newer API version constant than the subscription and
            // location calls.
            return GetList<ResourceGroup>("subscriptions/" + subscriptionId + "/resourceGroups", query, ApiVersion.V_2020_06_01);
        }

        public ResourceGroup GetResourceGroup(string subscriptionId, string resourceGroupName)
        {
            var query = new QueryParamCollection();
            query.Add("$expand", "createdTime,changedTime,provisioningState");
            return Get<ResourceGroup>("subscriptions/" + subscriptionId + "/resourceGroups/" + resourceGroupName, query, ApiVersion.V_2020_06_01);
        }

        public List<ResourceGroup> GetResourceGroups(Subscription subscription)
        {
            // A null subscription throws a NullReferenceException here, before any request is
            // sent.
            return GetResourceGroups(subscription.SubscriptionId);
        }

        public List<ResourceGroup> GetResourceGroups(List<Subscription> subscriptions)
        {
            var list = new List<ResourceGroup>();
            // An empty list gives an empty result and sends no requests. Results are not
            // de-duplicated, so a subscription listed twice has its groups added twice.
            foreach (var subscription in subscriptions)
            {
                list.AddRange(GetResourceGroups(subscription));
            }

            return list;
        }

        public List<Location> ListLocations(string subscriptionId)
        {
            return GetList<Location>("subscriptions/" + subscriptionId + "/locations", ApiVersion.V_2020_01_01);
        }

        public List<Location> ListLocations(Subscription subscription)
        {
            return ListLocations(subscription.SubscriptionId);
        }

        public List<Location> ListLocations(List<Subscription> subscriptions)
        {
            var list = new List<Location>();
            // Same rule as the resource group overload: one request per subscription, results
            // appended in order, with no de-duplication.
            foreach (var subscription in subscriptions)
            {
                list.AddRange(ListLocations(subscription));
            }

            return list;
        }
    }
}
