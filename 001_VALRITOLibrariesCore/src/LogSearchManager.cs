/*
 * Runs flow event searches against log databases by forwarding each call to a LogSearch data
 * context, without caching. Queries come in pairs: FlowSearchFieldValues with
 * FlowSearchFieldValuesCount, FlowSearch with FlowSearchCount, and FlowSearch_GroupBy with
 * FlowSearchCount_GroupBy. In each pair the count call takes the same parameter type as its list
 * call. FlowEvent loads one event from a given log database.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Api.v4.FlowEventDetails;
using VALRITO.Libraries.Model.Api.v4.FlowSearchResult;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.Search;

namespace VALRITO.Libraries.Core
{
	public class LogSearchManager : BaseManager
	{
		private readonly LogSearch logSearchContext;

        public LogSearchManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
			// Uses the base class's _connectionString and _currentUser instead of the constructor
			// arguments; they are read only after base(...) has received the same values.
			logSearchContext = new LogSearch(_connectionString, _currentUser);
		}

        public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase, int numberOfSearchFieldValues)
        {
            return logSearchContext.FlowEvent(eventId, logDatabase, numberOfSearchFieldValues);
        }

        public List<FlowEventDetailsSearchFieldValue> FlowSearchFieldValues(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
        {
            return logSearchContext.FlowSearchFieldValues(queryParameters);
        }

        public int FlowSearchFieldValuesCount(FlowEventDetailsSearchFieldValueQueryParameters queryParameters)
        {
            return logSearchContext.FlowSearchFieldValuesCount(queryParameters);
        }


        public List<FlowSearchResultEvent> FlowSearch(SearchParameters searchParameters)
        {
			return logSearchContext.FlowSearch(searchParameters);
        }

        public FlowSearchCount FlowSearchCount(SearchParameters searchParameters)
        {
	        return logSearchContext.FlowSearchCount(searchParameters);
        }

        public FlowSearchCountGroupBy FlowSearchCount_GroupBy(SearchParameters searchParameters)
        {
	        return logSearchContext.FlowSearchCount_GroupBy(searchParameters);
        }

        public List<FlowSearchResultGroupBy> FlowSearch_GroupBy(SearchParameters searchParameters)
        {
	        return logSearchContext.FlowSearch_GroupBy(searchParameters);
        }

        public List<FlowSearchResultLazyGroupBy> FlowSearch_LazyGroupBy(SearchParameters searchParameters)
        {
	        return logSearchContext.FlowSearch_LazyGroupBy(searchParameters);
        }
    }
}
