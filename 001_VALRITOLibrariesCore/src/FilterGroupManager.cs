/*
 * Reads the filter groups of one log view by forwarding its id to a FilterGroups context built
 * from the base class's connection string and user.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
	public class FilterGroupManager : BaseManager
	{
		private readonly FilterGroups filterGroupsContext;
		public FilterGroupManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
			filterGroupsContext = new FilterGroups(_connectionString, _currentUser);
		}

		public List<FilterGroup> GetByLogViewId(int logViewId)
		{
			return filterGroupsContext.SelectByLogView(logViewId);
		}
	}
}
