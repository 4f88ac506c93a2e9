using LazyCache;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The comment manager class
    /// </summary>
    public class CommentManager : BaseManager
    {
        private readonly Comments commentContext;
        private readonly LogDatabasesManager logDatabasesManager;

        /// <summary>
        /// Initialises a new instance of <see cref="CommentManager"/>.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="domainUser">Current user</param>
        public CommentManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            commentContext = new Comments(connectionString, domainUser);
            logDatabasesManager = new LogDatabasesManager(connectionString, domainUser);
        }

        /// <summary>
        /// Get comments by event id and log database.
        /// </summary>
        /// <param name="eventId">The Event Id</param>
        /// <param name="logDatabaseId">The LogDatabase Id</param>
        public List<Comment> SelectAllByEventId(Guid eventId, int logDatabaseId)
        {
            string cacheName = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{eventId}";
            // Comments for one event in one log database are cached for 60 seconds. The key holds
            // both ids, so the same event id in two databases is cached separately.
            return _cache.GetOrAdd(cacheName, () => SelectAllByEventIdFromDatabase(eventId, logDatabaseId), DateTimeOffset.Now.AddSeconds(60));
        }

        private List<Comment> SelectAllByEventIdFromDatabase(Guid eventId, int logDatabaseId)
        {
            // An unknown logDatabaseId makes database null, so the next line throws
            // NullReferenceException.
            var database = logDatabasesManager.GetById(logDatabaseId);
            return commentContext.SelectAllByEventId(eventId, database.Server, database.Database);
        }

        /// <summary>
        /// Insert a new comment
        /// </summary>
        /// <param name="comment">The Comment</param>
        /// <param name="logDatabaseId">The LogDatabase Id</param>
        /// <param name="correlationId">The CorrelationId</param>
        public Comment Insert(Comment comment, int logDatabaseId, Guid? correlationId)
        {
            // Makes sure a correlation id is set, so .Value below does not fail on null.
            correlationId = GetGuid(correlationId);

            LogDatabase logDatabase = logDatabasesManager.GetById(logDatabaseId);

            // The insert is retried by the policy and runs before the cache entry is removed, so a
            // failed insert leaves the cached list unchanged.
            policy.Execute(() => commentContext.Insert(comment, logDatabase.Server, logDatabase.Database, correlationId.Value));

            string cacheName = $"CommentManager_SelectAllByEventId_{logDatabaseId}_{comment.EventId}";
            // Removing the entry makes the next read reload the event's comments, including the
            // new one.
            _cache.Remove(cacheName);

            return comment;
        }

        /// <summary>
        /// Insert bulk comments
        /// </summary>
        /// <param name="bulkComments">The bulk comments object</param>
        /// <param name="correlationId">The CorrelationId</param>
        public void BulkInsert(BulkComments bulkComments, Guid? correlationId)
        {
            correlationId = GetGuid(correlationId);

            //Check if bulkComments object is valid
            bulkComments.DatabaseEventIds = bulkComments.DatabaseEventIds.Where(item =>
            {
                if (item.Database == null)
                {
                    // Entries that only carry an id get their database filled in here; the filter
                    // changes the original items as a side effect.
                    item.Database = logDatabasesManager.GetById(item.LogDatabaseId);
                }

                // Entries with an unknown database or no event ids are dropped without an error.
                if (item.Database == null || item.EventIds == null || item.EventIds.Count == 0)
                {
                    return false;
                }

                return true;
            }).ToList(); ;

            policy.Execute(() => commentContext.BulkInsert(bulkComments, correlationId.Value));

            //Flush cache
            foreach (var databaseWithEvents in bulkComments.DatabaseEventIds)
            {
                foreach (var eventId in databaseWithEvents.EventIds)
                {
                    // The key must match the one built in SelectAllByEventId, or stale comments
                    // stay cached for up to 60 seconds.
                    string cacheName = $"CommentManager_SelectAllByEventId_{databaseWithEvents.Database.LogDatabaseId}_{eventId}";
                    _cache.Remove(cacheName);
                }
            }
        }
    }
}
