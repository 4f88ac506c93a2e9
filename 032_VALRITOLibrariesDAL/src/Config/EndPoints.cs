/*
 * Reads and writes endpoint records through stored procedures using Dapper, mapping joined rows
 * into EndPoint objects with their endpoint type, log agent and default message type. Paged list
 * queries go through the base class's multi-result reader, using read methods built once and
 * cached per instance. Insert and Update run the endpoint procedure and the custom field and
 * metadata writes inside one ambient transaction, then re-read the endpoint by id after the scope
 * has ended. Delete, Restore and the BizTalk sync only execute a procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Config
{
	public class EndPoints : DataAccess
	{
		public EndPoints(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// Built on the first SelectAll call by GetDataToFetch and reused by later calls on the
		/// same instance.
		/// </summary>
		List<QueryMultiSelectData<EndPoint>> _dataToFetch;

		public List<EndPoint> SelectAll(bool includeDeleted)
		{
			// Delegates with -1 for both numberOfItems and page and leaves every optional filter
			// unset.
			return SelectAll(includeDeleted, -1, -1);
		}

		public List<EndPoint> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
		{
			// Each optional filter below is added only when supplied, so an omitted one is not
			// sent and the procedure falls back on its own parameter default.
			var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

			if (direction.HasValue)
				parameters.Add("@direction", direction.Value);

			if (endPointType != null)
				parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);

			if (logAgent != null)
				parameters.Add("@logAgentId", logAgent.LogAgentId);

			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");
			// The key selector reads EndPointId.Value, so every endpoint row returned must carry
			// an id; that key is how later result sets find their endpoint.
			return QueryMultiSelect(parameters, "cnfg_EndPoints_SelectAll", GetDataToFetch(), ep => ep.EndPointId.Value);
		}
		/// <summary>
		/// Takes the same filters as SelectAll but no paging or ordering, and sends filter only
		/// when non-empty.
		/// </summary>
		public int CountAll(bool includeDeleted, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@includeDeleted", includeDeleted);
			if (!string.IsNullOrEmpty(filter))
				parameters.Add("@filter", filter);

			if (direction.HasValue)
				parameters.Add("@direction", direction.Value);

			if (endPointType != null)
				parameters.Add("@endPointTypeId", endPointType.EndPointTypeId);

			if (logAgent != null)
				parameters.Add("@logAgentId", logAgent.LogAgentId);

			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");
			return Count(parameters, "cnfg_EndPoints_CountAll");
		}

		public List<EndPoint> SelectByMessageViewId(int messageViewId, bool includeDeleted)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@messageViewId", messageViewId);
			parameters.Add("@includeDeleted", includeDeleted);
			return Query(parameters, "cnfg_EndPoints_SelectByMessageViewId");
		}

		public List<EndPoint> SelectByServiceId(int serviceId, bool includeDeleted)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@serviceId", serviceId);
			parameters.Add("@includeDeleted", includeDeleted);
			return Query(parameters, "cnfg_EndPoints_SelectByServiceId");
		}

		public List<EndPoint> SelectByIntegrationId(int integrationId, bool includeDeleted)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@integrationId", integrationId);
			parameters.Add("@includeDeleted", includeDeleted);
			return Query(parameters, "cnfg_EndPoints_SelectByIntegrationId");
		}

		public EndPoint Insert(EndPoint endpoint, Guid correlationId)
		{
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetadata = new CustomMetaDatas(connectionString, currentUser);

			// Passing false leaves isActive and isDeleted out of the insert parameters.
			var parameters = CreateDefaultInsertUpdateParameters(endpoint, correlationId, false);
			EndPoint key;
			// Required joins an existing ambient transaction or starts one; if anything throws
			// before Complete, disposing the scope rolls back the endpoint row and the custom data
			// together.
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// Single throws unless the procedure returns exactly one row; that row supplies
				// the new id.
				key = Query(parameters, "cnfg_EndPoints_Insert").Single();

				// The custom field and metadata writers receive the endpoint itself, so it needs
				// its new id before they run.
				endpoint.EndPointId = key.EndPointId;
				// Null is passed as the existing list because a newly inserted endpoint has none
				// yet.
				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint, null, correlationId);
				customMetadata.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint, null, correlationId);

				scope.Complete();
			}
			// Re-read after the scope ends so the caller gets the stored state, including the
			// joined type, agent and default message type.
			return SelectById(key.EndPointId.Value);
		}

		public EndPoint Update(EndPoint endpoint, Guid correlationId)
		{
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetadata = new CustomMetaDatas(connectionString, currentUser);

			var parameters = CreateDefaultInsertUpdateParameters(endpoint, correlationId);
			parameters.Add("@endPointId", endpoint.EndPointId);
			parameters.Add("@isActive", endpoint.IsActive);
			parameters.Add("@isDeleted", endpoint.IsDeleted);

			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// Existing custom fields and metadata are loaded once, before any change, and the
				// same snapshot is handed to both the delete and the insert-or-update calls.
				var existingCustomFields = customFields.SelectByEndPointId(endpoint.EndPointId.Value);
				var existingCustomMetadata = customMetadata.SelectByEndPointId(endpoint.EndPointId.Value);
				customFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(endpoint, existingCustomFields, correlationId);
				customMetadata.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(endpoint, existingCustomMetadata, correlationId);

				// The row is discarded, but Single still throws when the procedure does not return
				// exactly one row, which aborts the scope.
				Query(parameters, "cnfg_EndPoints_Update").Single();

				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(endpoint, existingCustomFields, correlationId);
				customMetadata.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(endpoint, existingCustomMetadata, correlationId);
				scope.Complete();
			}
			return SelectById(endpoint.EndPointId.Value);
		}

		/// <summary>
		/// Shared by Insert and Update. A missing log agent or default message type is sent as an
		/// explicit null, so those parameters are always present; EndPointType is dereferenced and
		/// must not be null.
		/// </summary>
		private DynamicParameters CreateDefaultInsertUpdateParameters(EndPoint endPoint, Guid correlationId, bool includeIsActiveAndDeleted = true)
		{
			var parameters = GetDefaultInsertUpdateParameters(endPoint, correlationId, includeIsActiveAndDeleted);
			if (endPoint.LogAgent != null)
				parameters.Add("@logAgentId", endPoint.LogAgent.LogAgentId);
			else
				parameters.Add("@logAgentId", null);

			parameters.Add("@uri", endPoint.URI);

			if (!string.IsNullOrWhiteSpace(endPoint.DynamicURI))
				parameters.Add("@dynamicURI", endPoint.DynamicURI);

			parameters.Add("@endPointTypeId", endPoint.EndPointType.EndPointTypeId);
			// The Direction enum is sent as its integer value.
			parameters.Add("@direction", (int)endPoint.DirectionId);
			parameters.Add("@logText", endPoint.LogText);
			if (endPoint.DefaultMessageType != null)
				parameters.Add("@defaultMessageTypeId", endPoint.DefaultMessageType.MessageTypeId);
			else
				parameters.Add("@defaultMessageTypeId", null);

			return parameters;
		}

		/// <summary>
		/// The true flag makes any call to this method a compile error.
		/// </summary>
		[Obsolete("Use SelectById", true)]
		public EndPoint SelectByKey(int? endPointId)
		{
			return SelectById(endPointId.Value);
		}

		public EndPoint SelectById(int endPointId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@endPointId", endPointId);

			// SingleOrDefault yields null when no row matches.
			return QueryWithDefaultMessageType(parameters, "cnfg_EndPoints_SelectByKey").SingleOrDefault();
		}

		public EndPoint SelectByNameUriDirectionTypeAgent(string name, string uri, Direction directionId, int endPointTypeId, int? logAgentId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@name", name);
			parameters.Add("@uri", uri);
			parameters.Add("@directionId", directionId);
			parameters.Add("@endPointTypeId", endPointTypeId);
			// A null agent id is still added as a null parameter rather than omitted.
			if (logAgentId != null)
				parameters.Add("@logAgentId", logAgentId.Value);
			else
				parameters.Add("@logAgentId", null);

			return QueryWithDefaultMessageType(parameters, "cnfg_EndPoints_SelectByNameUriDirectionTypeAgent").SingleOrDefault();
		}

		/// <summary>
		/// Only EndPointId is read from the endpoint; the current user and correlation id go along
		/// with it.
		/// </summary>
		public void Delete(EndPoint endPoint, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@endPointId", endPoint.EndPointId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);
			Execute(parameters, "cnfg_EndPoints_Delete");
		}

		public void Restore(EndPoint endPoint, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@endPointId", endPoint.EndPointId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);
			Execute(parameters, "cnfg_EndPoints_Restore");
		}

		public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@autoEnableTracking", autoEnableTracking);
			parameters.Add("@logAgentId", logAgentId);
			Execute(parameters, "cnfg_EndPoints_SyncWithBizTalk");
		}


		/// <summary>
		/// Dapper splits each row at the EndPointTypeId and LogAgentId columns. Consecutive rows
		/// sharing an EndPointId are merged into one endpoint, so the procedure must return them
		/// grouped: ids 5, 5, 7 give two endpoints, while 5, 7, 5 would give three.
		/// </summary>
		List<EndPoint> Query(DynamicParameters p, string procedureName)
		{
			EndPoint current = null;
			var endPoints = new List<EndPoint>();
			using (var con = GetSqlConnection())
			{
				con.Query<EndPoint, EndPointType, LogAgent, EndPoint>
					(
					procedureName,
					(ep, ept, las) =>
					{
						if (current == null || current.EndPointId != ep.EndPointId)
						{
							endPoints.Add(ep);
							current = ep;
						}
						// A null part leaves whatever an earlier row for the same endpoint already
						// set.
						if (ept != null)
							current.EndPointType = ept;

						if (las != null)
							current.LogAgent = las;
						return current;
					},
					p,
					splitOn: "EndPointTypeId,LogAgentId",
					commandType: CommandType.StoredProcedure
				);
			}
			// Returns the merged list rather than Dapper's result, which has one entry per row.
			return endPoints;
		}

		/// <summary>
		/// Same merge as Query, with a further split at MessageTypeId for the default message type.
		/// </summary>
		List<EndPoint> QueryWithDefaultMessageType(DynamicParameters p, string procedureName)
		{
			EndPoint current = null;
			var endPoints = new List<EndPoint>();
			using (var con = GetSqlConnection())
			{
				con.Query<EndPoint, EndPointType, LogAgent, MessageType, EndPoint>
					(
					procedureName,
					(ep, ept, las, dmt) =>
					{
						if (current == null || current.EndPointId != ep.EndPointId)
						{
							endPoints.Add(ep);
							current = ep;
						}
						if (ept != null)
							current.EndPointType = ept;

						if (las != null)
							current.LogAgent = las;

						if (dmt != null)
							current.DefaultMessageType = dmt;

						return current;
					},
					p,
					splitOn: "EndPointTypeId,LogAgentId,MessageTypeId",
					commandType: CommandType.StoredProcedure
				);
			}
			return endPoints;
		}


		/// <summary>
		/// Each row starts with an endpoint id followed by type, agent and message type. The id is
		/// looked up among endpoints already read, and a missing one throws KeyNotFoundException.
		/// Unlike Query, a null part overwrites the property. The returned 1 is thrown away, since
		/// only the assignments matter.
		/// </summary>
		void EndPointTypeReader(QueryMultiSelectData<EndPoint> tpl, Dictionary<int, EndPoint> iD, SqlMapper.GridReader g)
		{
			g.Read<int, EndPointType, LogAgent, MessageType, int>
				((endPointId, ept, la, mt) =>
				{
					var k = iD[endPointId];
					k.EndPointType = ept;
					k.LogAgent = la;
					k.DefaultMessageType = mt;
					return 1;
				},
					"EndPointTypeId,LogAgentId,MessageTypeId"
				).ToList();
		}

		/// <summary>
		/// Pairs a reader that attaches type, agent and message type with the base class's custom
		/// metadata reader; how they line up with result sets is decided by MakeReadMethods and
		/// QueryMultiSelect.
		/// </summary>
		private List<QueryMultiSelectData<EndPoint>> GetDataToFetch()
		{
			if (_dataToFetch == null)
			{
				_dataToFetch = MakeReadMethods<EndPoint, EndPointType, CustomMetaData>(
					(tpl, iD, g) => EndPointTypeReader(tpl, iD, g),
					(tpl, iD, g) => DefaultReadMethod_CustomMetaDataFilterResult(tpl, iD, g)
					);
			}

			return _dataToFetch;
		}
	}
}
