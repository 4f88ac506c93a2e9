/*
 * Base for the manager classes. It stores the connection string and current user, wraps the cache
 * that CacheManager returns for that connection string in a LazyCache service, and builds a retry
 * policy for SQL Server deadlocks. GetGuid supplies correlation ids.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using LazyCache;
using Microsoft.Data.SqlClient;
using Polly;

namespace VALRITO.Libraries.Core.Interfaces
{
    public abstract class BaseManager
    {
        protected readonly String _connectionString;
        protected readonly String _currentUser;
        protected readonly LazyCache.IAppCache _cache;
        protected readonly Polly.Retry.RetryPolicy policy;

        public BaseManager(String connectionString, String currentUser)
        {
            this._connectionString = connectionString;
            this._currentUser = currentUser;
            this._cache = new CachingService(CacheManager.Instance.GetCache(connectionString));
            // Retries only SqlException number 1205, up to ten times, waiting 1, 1, 1, 1, 1, 2, 3,
            // 5, 10 and 15 seconds. That adds up to 40 seconds of waiting before the last failure
            // is rethrown.
            policy =
                Policy.Handle<SqlException>(e => e.Number == 1205 /*dead lock*/ )
                      .WaitAndRetry(new List<TimeSpan>()
                      {
                        TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2),
                        TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10),
                        TimeSpan.FromSeconds(15)
                      });
        }

        /// <summary>
        /// Returns the given id unchanged, or a new sequential Guid when none is passed.
        /// </summary>
        protected static Guid GetGuid(Guid? correlationId = null)
        {
            if (correlationId == null) correlationId = SequentialGuid.NewSequentialGuid();

            return correlationId.Value;
        }
    }
}
