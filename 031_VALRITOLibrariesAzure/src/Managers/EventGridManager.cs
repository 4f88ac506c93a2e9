/*
 * Lists and reads Event Grid topics and their event subscriptions in the subscription and resource
 * group given at construction. Each method builds a management path from those two values and
 * passes it, with the same ApiVersion value, to the base class's Get or GetList. GetTopics can
 * also drop any topic whose name matches one of the given exclusion patterns.
 */
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using VALRITO.Libraries.Azure.Models.EventGrids.Topics;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VALRITO.Libraries.Azure.Managers;

public class EventGridManager : _BaseResourceManager
{
    #region Constructors

    /// <summary>
    /// The subscription id and resource group passed on to the base class form the start of every
    /// path built here.
    /// </summary>
    public EventGridManager(IAzureApiConnection azureConnectionManager,
                            string subscriptionId, string resourceGroup) : base(azureConnectionManager, subscriptionId,
                                                                                resourceGroup)
    {
    }

    #endregion

    #region Methods

    public List<EventGridTopic> GetTopics(List<string> excludeFilters = null)
    {
        var topics = GetList<EventGridTopic>(
                                             $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventGrid/topics",
                                             ApiVersion.V_2022_06_15);

        // Filtering happens only when both lists have items, so null or empty filters return the
        // list unchanged. With filters ["^test-"] and topics "test-a" and "prod-b", only "prod-b"
        // is kept. Patterns are not anchored, so "test" would match anywhere in a name.
        if (topics is { Count: > 0 } && excludeFilters is { Count: > 0 })
        {
            var tmp = new List<EventGridTopic>();

            foreach (var item in topics)
            {
// ReSharper disable once AccessToModifiedClosure
                if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                {
                    tmp.Add(item);
                }
            }

            return tmp;
        }

        return topics;
    }

    public EventGridTopic GetTopic(string name)
    {
        return Get<EventGridTopic>(
                                   $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventGrid/topics/{name}",
                                   ApiVersion.V_2022_06_15);
    }

    public List<EventSubscription> GetEventSubscriptions(string resourceName)
    {
        // Reads the subscriptions nested under the named topic; resourceName is placed into the
        // path as given.
        return GetList<EventSubscription>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.EventGrid/topics/{resourceName}/providers/Microsoft.EventGrid/eventSubscriptions",
                                          ApiVersion.V_2022_06_15);
    }

    #endregion
}
