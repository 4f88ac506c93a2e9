using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Api.v4.MonitorSearchResult;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MonitorSearch;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Monitor events are spread over several log databases covering time intervals; counts and
    /// pages are combined across them here.
    /// </summary>
    public class MonitorEventManager : BaseManager
    {
        private readonly MonitorEvents monitorEventsContext;

        public MonitorEventManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            monitorEventsContext = new MonitorEvents(connectionString, domainUser);
        }

        /// <summary>
        /// Counts all MonitorEvents for a monitorView over all LogDatabases in a timespan
        /// </summary>
        /// <param name="monitorView">monitorView to count for</param>
        /// <param name="fromDate">time to start counting</param>
        /// <param name="toDate">time to end counting</param>
        /// <returns>number of MonitorEvents</returns>
        public int CountByMonitorView(MonitorView monitorView, DateTime fromDate, DateTime toDate)
        {
            // The log databases are looked up per call, so databases added between calls are
            // included.
            LogDatabasesManager logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            int totalNumberOfMonitorEvents = 0;
            // Each database is counted over the same full range; the true flag is passed unchanged
            // to the interval lookup.
            foreach (LogDatabase logDatabase in logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true))
            {
                totalNumberOfMonitorEvents += monitorEventsContext.CountByMonitorViewId(monitorView.MonitorViewId.Value, fromDate, toDate, logDatabase.Server, logDatabase.Database);
            }
            return totalNumberOfMonitorEvents;
        }

        public void DeleteOldMonitorEvents(LogDatabase logDatabase, Guid correlationId)
        {
            monitorEventsContext.DeleteOldMonitorEvents(logDatabase.Server, logDatabase.Database, GetGuid(correlationId));
        }

        public void DeleteDeletedResources(Guid correlationId)
        {
            monitorEventsContext.DeleteDeletedResources(GetGuid(correlationId));
        }

        public void Save(MonitorEvent monitorEvent)
        {
            monitorEventsContext.InsertEvent(monitorEvent);
        }

        /// <summary>
        /// Logs the resource's current state as an event at UTC now; the resource must have a
        /// positive ResourceId.
        /// </summary>
        public void SaveNowFromResource(Resource resource)
        {
            if (resource == null)
            {
                throw new NullReferenceException("Resource must not be null to allow logging of Monitor Event!");
            }
            if (resource.ResourceId == null || resource.ResourceId.Value <= 0)
            {
                throw new Exception("Resource must have a ResourceId set to allow logging of Monitor Event!");
            }

            MonitorEvent monitorEvent = new MonitorEvent
            {
                LogDateTime = DateTime.UtcNow,
                Resource = resource,
                StatusCode = resource.StatusCode,
                ErrorCode = resource.ErrorCode
            };

            if (resource.LogText == null)
            {
                // A null LogText on the resource is replaced in place with an empty string, which
                // changes the caller's object.
                resource.LogText = string.Empty;
            }
            
            monitorEvent.LogText = resource.LogText;

            // The expected status is stored only on a mismatch, so a null value marks an event
            // that met its expectation.
            if (resource.StatusCode != resource.ExpectedStatusCode)
            {
                monitorEvent.ExpectedStatusCode = resource.ExpectedStatusCode;
            }
            else
            {
                monitorEvent.ExpectedStatusCode = null;
            }

            monitorEventsContext.InsertEvent(monitorEvent);
        }

        /// <summary>
        /// Get all MonitorEvents of a resource from the different LogDatabases
        /// </summary>
        /// <param name="resourceId">resourceId to get the MonitorEvents for</param>
        /// <param name="fromDate">UTC date time to start to get the MonitorEvents from</param>
        /// <param name="toDate">UTC date time until we want to get the MonitorEvents for</param>
        /// <param name="numberOfItems">number of items to get - per Page</param>
        /// <param name="page">page to return</param>
        /// <param name="totalNumberOfMonitorEvents">total Events in the given Interval</param>
        /// <returns>List of MonitorEvents from the supplied page</returns>
        public List<MonitorEvent> GetByResourceId(int resourceId, DateTime fromDate, DateTime toDate, int numberOfItems, int page, out int totalNumberOfMonitorEvents)
        {
            // Walks the databases in the returned order, keeping a running total and fetching only
            // those needed for the requested page (page is 1-based).
            totalNumberOfMonitorEvents = 0;
            LogDatabasesManager logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            List<LogDatabase> logDatabases = logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true);
            List<MonitorEvent> monitorEvents = new List<MonitorEvent>();

            // Example: 10 per page, page 3 means 20 events come before the page.
            int totalNumberOfLogsBeforeTheSelectedPage = numberOfItems * (page - 1);
            int pageSize = numberOfItems;
            int requestedPage = page;
            int numberOfLogsToDecreaseOnTheNewLogDatabase = 0;
            foreach (LogDatabase logDatabase in logDatabases)
            {
                int eventsInLogDb = monitorEventsContext.CountByResourceId(resourceId, fromDate, toDate, logDatabase.Server,
                    logDatabase.Database);

                if (totalNumberOfMonitorEvents > 0)
                {
                    // When the page starts in the previous database and ends in this one, the
                    // offset tells this database how many rows the previous one already filled.
                    // Example: 10 per page, 25 events before, gives 10 - 5 = 5.
                    if (totalNumberOfMonitorEvents < totalNumberOfLogsBeforeTheSelectedPage
                        && totalNumberOfLogsBeforeTheSelectedPage < totalNumberOfMonitorEvents + eventsInLogDb
                        && totalNumberOfMonitorEvents % numberOfItems > 0)
                    {
                        //We're in a gap between LogDatabases we need to be able to select a page over multiple LogDatabases
                        numberOfLogsToDecreaseOnTheNewLogDatabase = numberOfItems - (totalNumberOfMonitorEvents % numberOfItems);
                    }
                    // Turns the page number into one relative to this database. Example: 25 prior
                    // events fill ceil(25/10) = 3 pages, so page 4 becomes page 1; any smaller
                    // page also falls to 1.
                    int pageInPreviousLogDatabase = (int)Math.Ceiling(totalNumberOfMonitorEvents / (float)pageSize);
                    if (requestedPage - pageInPreviousLogDatabase > 0)
                    {
                        page = requestedPage - pageInPreviousLogDatabase;
                    }
                    else
                    {
                        page = 1;
                    }

                }

                // The total is raised before the fetch check, so the out count still covers every
                // database even after the page is full.
                totalNumberOfMonitorEvents += eventsInLogDb;
                // Fetches only while the page is not full and this database holds events past the
                // skipped ones.
                if (monitorEvents.Count < pageSize && eventsInLogDb > 0 && totalNumberOfMonitorEvents > totalNumberOfLogsBeforeTheSelectedPage)
                {
                    if (numberOfItems > 0)
                    {
                        // Shrinks the request to the rows still missing. Example: 5 rows collected
                        // of 10 asks for 5 more. From here on numberOfItems is the remaining
                        // count, not the page size.
                        numberOfItems = pageSize - monitorEvents.Count;
                    }
                    List<MonitorEvent> monitorEventsInLogDatabase = monitorEventsContext.SelectByResourceId(resourceId, fromDate, toDate, logDatabase.Server, logDatabase.Database, numberOfItems, page, numberOfLogsToDecreaseOnTheNewLogDatabase);

                    // A null result from a database adds nothing but does not stop the walk.
                    if (monitorEventsInLogDatabase != null)
                    {
                        monitorEvents.AddRange(monitorEventsInLogDatabase);
                    }
                }
            }

            return monitorEvents;
        }

        /// <summary>
        /// Count all MonitorEvents of a resource from the different LogDatabases
        /// </summary>
        /// <param name="resourceId">resourceId to get the MonitorEvents for</param>
        /// <param name="fromDate">UTC date time to start to get the MonitorEvents from</param>
        /// <param name="toDate">UTC date time until we want to get the MonitorEvents for</param>
        /// <returns>total number of MonitorEvents for the Resource in the given timeframe</returns>
        public int CountByResourceId(int resourceId, DateTime fromDate, DateTime toDate)
        {
            LogDatabasesManager logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            int totalNumberOfMonitorEvents = 0;
            foreach (LogDatabase logDatabase in logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true))
            {
                totalNumberOfMonitorEvents += monitorEventsContext.CountByResourceId(resourceId, fromDate, toDate, logDatabase.Server, logDatabase.Database);
            }
            return totalNumberOfMonitorEvents;
        }

        /// <summary>
        /// Search, count and time-span queries go straight to the context, with no per-database
        /// walk done here.
        /// </summary>
        public List<SearchResources> MonitorSearchResources(SearchParameters searchParameters, int monitorViewId)
        {
            return monitorEventsContext.MonitorSearchResources(searchParameters, monitorViewId);
        }

        public MonitorSearchCount MonitorSearchCount(SearchParameters searchParameters)
        {
            return monitorEventsContext.MonitorSearchCount(searchParameters);
        }

        public List<MonitorSearchResultEvent> MonitorSearch(SearchParameters searchParameters, int monitorViewId)
        {
            return monitorEventsContext.MonitorSearch(searchParameters, monitorViewId);
        }

        /// <summary>
        /// Get all ResourceEvents in between the provided times, and - possibly - for a given monitorView
        /// </summary>
        /// <param name="logDatabases">List of Databases to query</param>
        /// <param name="from">First date to include</param>
        /// <param name="to">Last date to include</param>
        /// <param name="resourceId">Choose all ResourceEvents for a specific resource</param>
        /// <param name="monitorViewId">Choose all ResourceEvents for a specific View</param>
        /// <returns>monitorEvents</returns>
        public List<MonitorEventInTimeSpan> GetAllBetweenTimes(List<LogDatabase> logDatabases, DateTime from, DateTime to, int? resourceId = null, int? monitorViewId = null, string resourceName = null)
        {
            return monitorEventsContext.SelectAllBetweenTimes(logDatabases, from, to, resourceId, monitorViewId, resourceName);
        }
    }
}
