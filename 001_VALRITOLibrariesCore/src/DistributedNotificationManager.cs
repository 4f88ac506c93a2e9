/*
 * Stores distributed notifications and searches them by handing each call to one
 * DistributedNotifications data context, built from the same connection string and user that are
 * passed to the base manager. The search and its count take the same search parameter type, so one
 * parameter object can serve both calls.
 */
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Api.v4.NotificationSearchResult;
using VALRITO.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using NotificationSearchInput = VALRITO.Libraries.Model.Log.NotificationSearch;
using VALRITO.Libraries.Core.Interfaces;

namespace VALRITO.Libraries.Core
{
  public class DistributedNotificationManager : BaseManager
  {
    private readonly DistributedNotifications _distributedNotificationContext;
    public DistributedNotificationManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      _distributedNotificationContext = new DistributedNotifications(connectionString, domainUser);
    }

    /// <summary>
    /// Only Insert carries a correlation id, which goes through GetGuid before it reaches the data
    /// context; the returned id is nullable.
    /// </summary>
    public Guid? Insert(DistributedNotification distributedNotification, Guid correlationId)
    {
      return _distributedNotificationContext.Insert(distributedNotification, GetGuid(correlationId));
    }

    public NotificationSearchCount NotificationSearchCount(NotificationSearchInput.SearchParameters searchParameters)
    {
      return _distributedNotificationContext.NotificationSearchCount(searchParameters);
    }
    public List<NotificationSearchResultDistributedNotification> NotificationSearch(NotificationSearchInput.SearchParameters searchParameters)
    {
      return _distributedNotificationContext.NotificationSearch(searchParameters);
    }
  }
}
