using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Extensions;

namespace VALRITO.Libraries.Core
{
	/// <summary>
	/// Manages integrations and their landscape records. Role-based queries reduce the roles to
	/// unique item ids first.
	/// </summary>
	public class IntegrationManager : BaseManager
	{
		private readonly Integrations integrationContext;
		private readonly IntegrationLandscapes integrationLandscapesContext;

		public IntegrationManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
			integrationContext = new Integrations(databaseConnectionString, currentUser);
			integrationLandscapesContext = new IntegrationLandscapes(databaseConnectionString, currentUser);
		}
		public IList<Integration> GetAll()
		{
			// Passing true includes deleted integrations; the Active variants pass false.
			return integrationContext.SelectAll(true).ToList();
		}
		/// <summary>
		/// The -1 defaults are passed to the data layer unchanged. Calling with no arguments binds
		/// to the parameterless GetAll above, not this overload.
		/// </summary>
		public IList<Integration> GetAll(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilter = null)
		{
			return integrationContext.SelectAll(true, numberOfItems, page, filter, orderBy, customMetaDataFilter).ToList();
		}
		public IList<Integration> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilter = null)
		{
			return integrationContext.SelectAll(false, numberOfItems, page, filter, orderBy, customMetaDataFilter).ToList();
		}
		public List<Integration> GetLightInMonitorViewsByRoles(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
		{
			// Passing true includes deleted integrations. Only integrations that appear in monitor
			// views reachable through the given roles are returned, with light properties only. A
			// null roles list throws here.
			return integrationContext.SelectLightInMonitorViewsByRoles(roles.GetUniqueItemIds(), true, numberOfItems, page, filter, orderBy).ToList();
		}
		public List<Integration> GetLightInMonitorViewsByRolesActive(int numberOfItems, int page, List<Role> roles, string filter = "", string orderBy = "")
		{
			return integrationContext.SelectLightInMonitorViewsByRoles(roles.GetUniqueItemIds(), false, numberOfItems, page, filter, orderBy).ToList();
		}
		public IList<Integration> GetAllActive()
		{
			return integrationContext.SelectAll(false);
		}
		public int CountAll(string filter = "", List<CustomMetaDataFilter> customMetaDataFilter = null)
		{
			return integrationContext.CountAll(true, filter, customMetaDataFilter);
		}
		public int CountAllActive(string filter = "", List<CustomMetaDataFilter> customMetaDataFilter = null)
		{
			return integrationContext.CountAll(false, filter, customMetaDataFilter);
		}
		/// <summary>
		/// Counts over the same role-based set as GetLightInMonitorViewsByRoles, including deleted
		/// integrations.
		/// </summary>
		public int CountInMonitorViewsByRoles(List<Role> roles, string filter = "" )
		{
			var uIds = roles.GetUniqueItemIds();
			return integrationContext.CountInMonitorViewsByRoles(uIds, true, filter);
		}
		public int CountInMonitorViewsByRolesActive(List<Role> roles, string filter = "" )
		{
			return integrationContext.CountInMonitorViewsByRoles(roles.GetUniqueItemIds(), false, filter);
		}
		public Integration GetIntegrationLightByIntegrationIdAndRolesInMonitorViews(int integrationId, List<Role> roles)
		{
			return integrationContext.SelectLightByIntegrationIdAndRolesInMonitorViews(integrationId, roles.GetUniqueItemIds());
		}
		public IList<Integration> GetAllByMessageViewId(int messageViewId)
		{
			return integrationContext.SelectByMessageViewId(messageViewId, true).ToList();
		}
		public IList<Integration> GetAllActiveByMessageViewId(int messageViewId)
		{
			return integrationContext.SelectByMessageViewId(messageViewId, false).ToList();
		}
		public IList<Integration> GetAllByServiceId(int serviceId)
		{
			return integrationContext.SelectByServiceId(serviceId, true);
		}
		public Integration Save(Integration integration, System.Guid correlationId)
		{
			if (integration.IntegrationId.HasValue)
			{
				// The custom values file is compressed before it is written. The policy may retry
				// the call, which then compresses again on each attempt.
				return policy.Execute(() => integrationContext.Update(integration.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
			}
			// A null IntegrationId means a new record; the same compression and retry policy apply
			// to the insert.
			return policy.Execute(() => integrationContext.Insert(integration.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
		}
		public void Restore(Integration integration, System.Guid correlationId)
		{
			integrationContext.Restore(integration, GetGuid(correlationId));
		}
		public void Delete(Integration integration, System.Guid correlationId)
		{
			integrationContext.Delete(integration, GetGuid(correlationId));
		}

		[System.Obsolete("Use GetById")]
		public Integration GetByKey(int integrationId)
		{
			return GetById(integrationId);
		}
		/// <summary>
		/// This Integration GetById and MonitorView load data based on where I am using include of Integration relation
		/// </summary>
		public Integration GetById(int integrationId, bool includeMonitorAndLogViews = false)
		{
			// Monitor and log views are loaded only when asked for, so by default the returned
			// object leaves them unset.
			return integrationContext.SelectById(integrationId, includeMonitorAndLogViews);
		}
		public Integration GetByName(string name)
		{
			return integrationContext.SelectByName(name);
		}
		/// <summary>
		/// Get all the integrations based on ServiceId
		/// </summary>
		/// <param name="serviceId">Service id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		/// <param name="filter">The filter is applied on the Integration and can contain words of the System and Service id</param>
		public IList<Integration> GetByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
		{
			return integrationContext.SelectByServiceId(serviceId, true, numberOfItems, page, filter);
		}
		public int CountAllByServiceId(int serviceId, string filter = "")
		{
			return integrationContext.CountByServiceId(serviceId, true, filter);
		}
		/// <summary>
		/// Get all the ACTIVE integrations based on ServiceId
		/// </summary>
		/// <param name="serviceId">Service id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		/// <param name="filter">The filter is applied on the Integration and can contain words of the System and Service id</param>
		public IList<Integration> GetActiveByServiceId(int serviceId, int numberOfItems, int page, string filter = "")
		{
			return integrationContext.SelectByServiceId(serviceId, false, numberOfItems, page, filter);
		}
		public int CountActiveByServiceId(int serviceId, string filter)
		{
			return integrationContext.CountByServiceId(serviceId, false, filter);
		}
		/// <summary>
		/// Get all the integrations based on SystemId
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		public List<Integration> GetBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			return integrationContext.SelectBySystemId(systemId, true, numberOfItems, page, filter, orderBy);
		}
		/// <summary>
		/// Get all the integrations based on SystemId but only light properties
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		public List<Integration> GetLightBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			return integrationContext.SelectLightBySystemId(systemId, true, numberOfItems, page, filter, orderBy);
		}
		/// <summary>
		/// Get all the ACTIVE integrations based on SystemId
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		public IList<Integration> GetActiveBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			return integrationContext.SelectBySystemId(systemId, false, numberOfItems, page, filter, orderBy);
		}
		/// <summary>
		/// Get all the ACTIVE integrations based on SystemId but only light properties
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		/// <param name="numberOfItems">Number of the items in a single returned page, used along with pagination</param>
		/// <param name="page">Page number, used along with pagination</param>
		public List<Integration> GetActiveLightBySystemId(int systemId, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			return integrationContext.SelectLightBySystemId(systemId, false, numberOfItems, page, filter, orderBy);
		}
		/// <summary>
		/// Count how many integrations exists based on SystemId
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		public int CountAllBySystemId(int systemId, string filter = "")
		{
			return integrationContext.CountBySystemId(systemId, true, filter);
		}
		/// <summary>
		/// Count how many ACTIVE integrations exists based on SystemId
		/// </summary>
		/// <param name="systemId">System id that will be used to filter the integrations</param>
		public int CountActiveBySystemId(int systemId, string filter)
		{
			return integrationContext.CountBySystemId(systemId, false, filter);
		}
		public List<Integration> GetByContract(int contractId)
		{
			return integrationContext.SelectByContractId(contractId, true);
		}
		public List<IntegrationMonitorStatus> GetIntegrationMonitorStatus(List<Role> roles)
		{
			var list = new List<IntegrationMonitorStatus>();
			// An empty roles list returns an empty list without querying the database; a null list
			// throws.
			if (roles.Count > 0)
			{
				list = integrationContext.SelectStatusByRoles(roles.GetUniqueItemIds());
			}
			// Always returns a new list, so callers cannot change a list held elsewhere.
			return list.ToList();
		}

		public IntegrationLandscape Landscape_Save(IntegrationLandscape integrationLandscapes, System.Guid correlationId)
		{
			// Upsert by key: a set IntegrationLandscapeId updates, otherwise a new landscape is
			// inserted. Unlike Save, no retry policy is used here.
			if (integrationLandscapes.IntegrationLandscapeId.HasValue)
				return integrationLandscapesContext.Update(integrationLandscapes, GetGuid(correlationId));
			return integrationLandscapesContext.Insert(integrationLandscapes, GetGuid(correlationId));
		}
		public IntegrationLandscape Landscape_GetByIntegrationAndDisplayMode(int integrationId, IntegrationLandscapeDisplayMode displayMode)
		{
			// Looks up the one landscape stored for this integration and display mode.
			return integrationLandscapesContext.SelectByIntegrationIdAndDisplayMode(integrationId, displayMode);
		}
		public bool IsNameAvailable(string name)
		{
			var i = integrationContext.SelectByName(name);
			return i == null;
		}
	}
}
