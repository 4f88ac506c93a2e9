/*
 * Shared base for the database cleanup work items. The constructor stores settings, builds a
 * caching service over the cache for the connection string and reads two integer system
 * parameters, throwing when either is missing or not an integer. Derived Run methods call
 * GetMaxWaitTime to bound how long they wait for sibling items to pause, measured from a time of
 * day they capture once.
 */
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.CoreServices;
using VALRITO.Libraries.Service.Contracts;
using LazyCache;
using log4net;
using System;

namespace Gallerel.Service.LoggingService.WorkItems
{
    internal abstract class CleanDatabaseWorkItemBase : CoreServiceWorkItem
    {
        protected readonly int missingEventsDays;
        protected readonly int daysToKeepLogAudits;
        protected static readonly ILog _log = LogManager.GetLogger(nameof(CleanDatabaseWorkItemBase));
        protected readonly IServiceSettings _settings;
        protected readonly IAppCache _cache;
        /// <summary>
        /// Length of the pause window in hours added to the captured start time; the active cleanup
        /// passes 1.
        /// </summary>
        private readonly int hours;

        internal CleanDatabaseWorkItemBase(double interval, string currentUser, ref IServiceSettings settings, string workItemName, int hours) : base(interval, currentUser, ref settings)
        {
            WorkItemName = workItemName;
            _settings = settings;
            this.hours = hours;

            _cache = new CachingService(CacheManager.Instance.GetCache(_settings.ConnectionString));
            // Must follow the cache setup because GetSystemParameters reads through _cache.
            GetSystemParameters(systemParameterManager, out missingEventsDays, out daysToKeepLogAudits);
        }

        protected TimeSpan GetMaxWaitTime(TimeSpan now)
        {
            if (now < TimeSpan.FromHours(23))
            {
                // Example: hours=1 and start 02:00 give a deadline of 03:00; called at 02:10 it
                // returns 50 minutes, and at 03:05 it throws.
                TimeSpan maxWaitTime = now.Add(TimeSpan.FromHours(hours));
                if (DateTime.Now.TimeOfDay >= maxWaitTime)
                    throw new TimeoutException("Time to pause threads has reached it's max time");

                return maxWaitTime - DateTime.Now.TimeOfDay;
            }

            // Start times at or after 23:00 get a flat one-hour wait with no deadline check.
            return TimeSpan.FromHours(1);
        }

        private void GetSystemParameters(SystemParameterManager systemParameterManager, out int missingEventsDays, out int daysToKeepLogAudits)
        {
            // GetOrAdd caches each lookup under a fixed key for five minutes, so the parameter
            // store is queried only when no unexpired entry exists.
            var missingEventsDaysVariable = _cache.GetOrAdd("MissingEventsDays", () => systemParameterManager.GetByKey(SystemParameterKeys.MissingEventsDays), DateTimeOffset.Now.AddMinutes(5));
            var daysToKeepLogAuditsVariable = _cache.GetOrAdd("DaysToKeepLogAudits", () => systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepLogAudits), DateTimeOffset.Now.AddMinutes(5));

            // A null parameter or a non-integer Value both throw, which aborts construction of the
            // work item.
            if (missingEventsDaysVariable == null || !int.TryParse(missingEventsDaysVariable.Value, out missingEventsDays))
                throw new ArgumentException($"Gallerel Logging Service: MissingEventsDays is not of a valid integer data type");

            if (daysToKeepLogAuditsVariable == null || !int.TryParse(daysToKeepLogAuditsVariable.Value, out daysToKeepLogAudits))
                throw new ArgumentException($"Gallerel Logging Service: DaysToKeepLogAudits is not of a valid integer data type");
        }
    }
}
