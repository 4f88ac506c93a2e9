/*
 * Reads and writes system parameters through a SystemParameters data context. Only GetByKey goes
 * through the inherited cache.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using LazyCache;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class SystemParameterManager : Interfaces.BaseManager
    {
        private readonly SystemParameters systemParametersContext;

        public SystemParameterManager(String connectionString, String domainUser)
            : base(connectionString, domainUser)
        {
            this.systemParametersContext = new SystemParameters(connectionString, domainUser);
        }

        public IList<SystemParameter> GetAll()
        {
            return this.systemParametersContext.SelectAll();
        }

        public SystemParameter GetById(Int32 id)
        {
            return this.systemParametersContext.SelectById(id);
        }

        public SystemParameter GetByKey(String key)
        {
            // Entries live for 15 seconds from the call. For key "MaintenanceMode" the cache key
            // is "SystemParameterKeys_GetByKey_MaintenanceMode". Save and Delete do not touch the
            // cache, so a changed value can still be read in its old form until the entry expires.
            var cacheKey = "SystemParameterKeys_GetByKey_" + key;
            return _cache.GetOrAdd(cacheKey, () =>
            {
                return this.systemParametersContext.SelectByKey(key);
            }, DateTimeOffset.Now.AddSeconds(15));
        }

        public SystemParameter Save(SystemParameter systemParameter, Guid correlationId)
        {
            // A null SystemParameterId marks a new row, which is inserted; any other value updates
            // the existing row.
            if (systemParameter.SystemParameterId != null)
            {
                return this.systemParametersContext.Update(systemParameter, BaseManager.GetGuid(correlationId));
            }
            else
            {
                return this.systemParametersContext.Insert(systemParameter, BaseManager.GetGuid(correlationId));
            }
        }

        public void Delete(SystemParameter systemParameter, Guid correlationId)
        {
            this.systemParametersContext.Delete(systemParameter, BaseManager.GetGuid(correlationId));
        }
    }
}
