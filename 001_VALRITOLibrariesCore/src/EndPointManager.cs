using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using EndPointConstants = VALRITO.Libraries.DAL.Config.EndPoints;

using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Core.Interfaces;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// Endpoints are looked up, created or restored here. CreateIfNotExists also caches its results
  /// per key for 15 minutes.
  /// </summary>
  public class EndPointManager : BaseManager
  {
    readonly DAL.Config.EndPoints endPointContext;

    public EndPointManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
      this.endPointContext = new DAL.Config.EndPoints(connectionString, currentUser);
    }

    /// <summary>
    /// Gets all end points
    /// </summary>
    public IList<EndPoint> GetAll()
    {
      // Passing true includes deleted endpoints. GetAllActive passes false.
      return endPointContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// Gets all end points
    /// </summary>
    /// <param name="numberOfItems">The number of items to fetch.</param>
    /// <param name="page">The page number</param>
    /// <param name="filter">Filter the information</param>
    /// <param name="direction">The direction to filter with</param>
    /// <param name="endPointType">The endpoint type to filter with</param>
    /// <param name="logAgent">The integration to filter with</param>
    /// <param name="customMetaDataFilters">The custom meta data filters</param>
    /// <param name="orderBy">Property that will be used to order by</param>
    public IList<EndPoint> GetAll(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
    {
      return endPointContext.SelectAll(true, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy).ToList();
    }

    /// <summary>
    /// The first argument true makes this count include deleted endpoints, matching GetAll.
    /// CountAllActive passes false to match GetAllActive.
    /// </summary>
    public int CountAll(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
      return endPointContext.CountAll(true, filter, direction, endPointType, logAgent, customMetaDataFilters);
    }

    public int CountAllActive(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
    {
      return endPointContext.CountAll(false, filter, direction, endPointType, logAgent, customMetaDataFilters);
    }

    /// <summary>
    /// Gets All Active
    /// </summary>
    public IList<EndPoint> GetAllActive()
    {
      return endPointContext.SelectAll(false).ToList();
    }
    /// <summary>
    /// Gets All Active
    /// </summary>
    /// <param name="numberOfItems">The number of items to fetch.</param>
    /// <param name="page">The page number</param>
    /// <param name="filter">Filter the information</param>
    /// <param name="direction">The direction to filter with</param>
    /// <param name="endPointType">The endpoint type to filter with</param>
    /// <param name="logAgent">The integration to filter with</param>
    /// <param name="customMetaDataFilters">The custom meta data filters</param>
    /// <param name="orderBy">Property that will be used to order by</param>

    public IList<EndPoint> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
    {
      return endPointContext.SelectAll(false, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy).ToList();
    }

    /// <summary>
    /// Gets all end points by service id
    /// </summary>
    public IList<EndPoint> GetByServiceId(int serviceId)
    {
      // This is the same call as GetAllByServiceId, so both return deleted endpoints too.
      return endPointContext.SelectByServiceId(serviceId, true).ToList();
    }

    /// <summary>
    /// Gets all end points by integration id
    /// </summary>
    public IList<EndPoint> GetByIntegrationId(int integrationId)
    {
      return endPointContext.SelectByIntegrationId(integrationId, true).ToList();
    }
    
    /// <summary>
    /// Create endpoint if it not exists in database
    /// or restore the existing one if it is flagged as deleted
    /// </summary>
    /// <param name="endPointName">End point name</param>
    /// <param name="endPointUri">End point URI</param>
    /// <param name="endPointDirection">End point direction</param>
    /// <param name="endPointType">End point type</param>
    /// <param name="logAgent">Integration</param>
    /// <param name="correlationId">Correlation ID</param>
    public EndPoint CreateIfNotExists(string endPointName, string endPointUri, Direction endPointDirection, 
      EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
      // The cache key combines name, URI, direction, type id and agent id. Any field that changes
      // the lookup in CreateIfNotExistsInternal has to be part of this key, or a cached endpoint
      // for other inputs is returned.
      string key = $"EndPointManager_CreateIfNotExists_{endPointName ?? "".ToLower()}_{endPointUri ?? "".ToLower()}_{(int)endPointDirection}_{endPointType.EndPointTypeId}_{logAgent.LogAgentId}";
      // The result is cached for 15 minutes. Repeated calls with the same key skip the database,
      // so an endpoint deleted in that window is not restored again until the entry expires.
      return _cache.GetOrAdd(key, () => CreateIfNotExistsInternal(endPointName ?? "", endPointUri ?? "", endPointDirection, endPointType, logAgent, GetGuid(correlationId)), DateTimeOffset.Now.AddMinutes(15));
    }
    
    /// <summary>
    /// Create endpoint if it not exists in database
    /// or restore the existing one if it is flagged as deleted
    /// </summary>
    /// <param name="endPointName">End point name</param>
    /// <param name="endPointUri">End point URI</param>
    /// <param name="endPointDirection">End point direction</param>
    /// <param name="endPointType">End point type</param>
    /// <param name="logAgent">Integration</param>
    /// <param name="correlationId">Correlation ID</param>
    internal EndPoint CreateIfNotExistsInternal(string endPointName, string endPointUri, Direction endPointDirection, 
      EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
      // The lookup uses all five identifying values. Only when no row matches on all of them is a
      // new endpoint inserted.
      EndPoint endPoint = endPointContext.SelectByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirection, endPointType.EndPointTypeId, logAgent.LogAgentId);
      if (endPoint == null)
      {
        endPoint = endPointContext.Insert(new EndPoint()
        {
          Name = endPointName,
          URI = endPointUri,
          DirectionId = endPointDirection,
          EndPointType = endPointType,
          LogAgent = logAgent
        }, GetGuid(correlationId));
        // LogAgent is set again on the object returned from Insert, so callers always get the
        // agent they passed in.
        endPoint.LogAgent = logAgent;
      }
      else if (endPoint.IsDeleted)
      {
        // A soft-deleted match is reused rather than duplicated. The flag is cleared before
        // Restore so the returned object shows the restored state.
        endPoint.LogAgent = logAgent;
        endPoint.IsDeleted = false;
        endPointContext.Restore(endPoint, GetGuid(correlationId));
      }
      return endPoint;
    }

    /// <summary>
    /// Gets all end points by message view id
    /// </summary>
    public IList<EndPoint> GetAllByMessageViewId(int messageViewId)
    {
      return endPointContext.SelectByMessageViewId(messageViewId, true).ToList();
    }

    /// <summary>
    /// Gets all active end points by message view id
    /// </summary>
    public IList<EndPoint> GetAllActiveByMessageViewId(int messageViewId)
    {
      return endPointContext.SelectByMessageViewId(messageViewId, false).ToList();
    }

    /// <summary>
    /// Gets all end points by service id
    /// </summary>
    public IList<EndPoint> GetAllByServiceId(int serviceId)
    {
      return endPointContext.SelectByServiceId(serviceId, true).ToList();
    }

    /// <summary>
    /// Gets all active end points by service id
    /// </summary>
    public IList<EndPoint> GetAllActiveByServiceId(int serviceId)
    {
      return endPointContext.SelectByServiceId(serviceId, false).ToList();
    }

    /// <summary>
    /// Selects End Point by key.
    /// </summary>
    /// <param name="endPointId">The end point key.</param>
    /// <returns>The end point.</returns>
    [Obsolete("Use GetById")]
    public EndPoint GetByKey(int endPointId)
    {
      return GetById(endPointId);
    }

    /// <summary>
    /// Selects End Point by id.
    /// </summary>
    /// <param name="endPointId">The end point identifier.</param>
    /// <returns>The end point.</returns>
    public EndPoint GetById(int endPointId)
    {
      return endPointContext.SelectById(endPointId);
    }

    public EndPoint GetByNameUriDirectionTypeAgent(string name, string uri, Direction directionId, int endPointTypeId, int? logAgentId)
    {
      return endPointContext.SelectByNameUriDirectionTypeAgent(name, uri, directionId, endPointTypeId, logAgentId);
    }

    /// <summary>
    /// Saves the specified endpoint.
    /// </summary>
    /// <param name="endPoint">The endpoint.</param>
    /// <returns>The saved endpoint</returns>
    public EndPoint Save(EndPoint endPoint, Guid correlationId)
    {
      if (endPoint.EndPointId != null)
      {
        // CompressNewCustomValuesFileBase64 runs inside the policy lambda, so it runs again on
        // every attempt.
        return policy.Execute<EndPoint>(() => endPointContext.Update((EndPoint)endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
      }
      else
      {
        // A null EndPointId means insert, exactly as in DomainManager.Save. The compression step
        // runs here too.
        return policy.Execute<EndPoint>(() => endPointContext.Insert((EndPoint)endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
      }
    }

    /// <summary>
    /// Delete an End Point
    /// </summary>
    /// <param name="endPoint">The End Point to delete</param>
    public void Delete(EndPoint endPoint, Guid correlationId)
    {
      // Delete is not wrapped in the policy, while Restore is. A failed delete is not retried
      // here.
      endPointContext.Delete(endPoint, GetGuid(correlationId));
    }

    /// <summary>
    /// Restore an End Point
    /// </summary>
    /// <param name="endPoint">The End Point to restore</param>
    public void Restore(EndPoint endPoint, Guid correlationId)
    {
      policy.Execute(() => endPointContext.Restore(endPoint, GetGuid(correlationId)));
    }
    /// <summary>
    /// Sync EndPoints with BizTalk
    /// </summary>
    /// <param name="autoEnableTracking">Flag to Auto enable tracking on found Endpoints</param>
    /// <param name="logAgentId">Log Agent to assign</param>
    public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
    {
      endPointContext.SyncEndPointsWithBizTalk(autoEnableTracking, logAgentId);
    }
  }
}
