/*
 * Generic managers for query-based config items. The base class sends filter and paging lists to a
 * DynamicDataAccess for Get and Count, and the delete variant adds Delete and Restore on a
 * DynamicDataAccessDelete. The constructor hands one object to both fields, so reads and writes
 * share a data access. After each Delete or Restore, an optional callback set through
 * SetInvalidateCache lets the owner clear its cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;

namespace VALRITO.Libraries.Core.Interfaces
{
    public abstract class QueriesBaseManager<T> : BaseManager where T : ConfigCreatedChangedItem
    {
        internal DynamicDataAccess<T> dynamicContext;

        public QueriesBaseManager(String databaseConnectionString, String currentUser,
            DynamicDataAccess<T> dynamicDataAccess)
            : base(databaseConnectionString, currentUser)
        {
            this.dynamicContext = dynamicDataAccess;
        }

        /// <summary>
        /// Both arguments are optional, and null is passed through to Select unchanged.
        /// </summary>
        public List<T> Get(List<IQueryWhere> queryWhere = null, OrderedPagedResult limitResult = null)
        {
            return this.dynamicContext.Select(queryWhere, limitResult);
        }

        public int Count(List<IQueryWhere> queryWhere)
        {
            return this.dynamicContext.Count(queryWhere);
        }
    }

    public abstract class QueriesDeleteBaseManager<T> : QueriesBaseManager<T> where T : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Hides the base field with the delete-capable type. The constructor chains the same
        /// object into the base, so both fields point to it.
        /// </summary>
        internal DynamicDataAccessDelete<T> dynamicContext;
        private InvalidateCacheCallback _invalidateCache;

        public QueriesDeleteBaseManager(String databaseConnectionString, String currentUser,
            DynamicDataAccessDelete<T> dynamicDataAccess) : base(databaseConnectionString, currentUser,
            dynamicDataAccess)
        {
            this.dynamicContext = dynamicDataAccess;
        }

        public delegate void InvalidateCacheCallback();

        internal void SetInvalidateCache(InvalidateCacheCallback invalidateCache)
        {
            _invalidateCache = invalidateCache;
        }

        public int Delete(List<IQueryWhere> queryWhere, Guid correlationId)
        {
            // The callback runs only after the write returns. If Delete throws, the cache is left
            // as it was; Restore behaves the same way.
            var result = this.dynamicContext.Delete(queryWhere, BaseManager.GetGuid(correlationId));
            _invalidateCache?.Invoke();
            return result;
        }

        public int Restore(List<IQueryWhere> queryWhere, Guid correlationId)
        {
            var result = this.dynamicContext.Restore(queryWhere, BaseManager.GetGuid(correlationId));
            _invalidateCache?.Invoke();
            return result;
        }
    }
}
