/*
 * Wraps a TimeIntervalConfigurations data context to read, page, count, save, delete and restore
 * time interval configurations. Most methods pass straight through. Each GetAll/GetAllActive and
 * CountAll/CountAllActive pair differs only in the flag it sends: true for the plain form, false
 * for the Active one. Restore and IsNameAvailable are built from GetById, Save and SelectByName,
 * and nothing here uses the inherited cache or retry policy.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class TimeIntervalConfigManager : Interfaces.BaseManager
    {
        private readonly TimeIntervalConfigurations timeIntervalConfigContext;

        public TimeIntervalConfigManager(String connectionString, String domainUser)
            : base(connectionString, domainUser)
        {
            this.timeIntervalConfigContext = new TimeIntervalConfigurations(connectionString, domainUser);
        }

        public TimeIntervalConfig GetById(Int32 timeIntervalConfigId)
        {
            return this.timeIntervalConfigContext.SelectById(timeIntervalConfigId);
        }

        public TimeIntervalConfig GetByName(String name)
        {
            return this.timeIntervalConfigContext.SelectByName(name);
        }

        public IEnumerable<TimeIntervalConfig> GetAll()
        {
            // ToList copies the result into a new list, so the caller gets a finished list whether
            // or not SelectAll defers its query.
            return this.timeIntervalConfigContext.SelectAll(true).ToList();
        }

        public IEnumerable<TimeIntervalConfig> GetAllActive()
        {
            return this.timeIntervalConfigContext.SelectAll(false).ToList();
        }

        /// <summary>
        /// s and orderBy default to empty strings and are passed on unchanged together with the
        /// paging values.
        /// </summary>
        public IList<TimeIntervalConfig> GetAll(Int32 numberOfItems, Int32 page, String s = "", String orderBy = "")
        {
            return this.timeIntervalConfigContext.SelectAll(true, numberOfItems, page, s, orderBy).ToList();
        }

        public IList<TimeIntervalConfig> GetAllActive(Int32 numberOfItems, Int32 page, String s = "", String orderBy = "")
        {
            return this.timeIntervalConfigContext.SelectAll(false, numberOfItems, page, s, orderBy).ToList();
        }

        public Int32 CountAll(String filter = "")
        {
            return this.timeIntervalConfigContext.CountAll(true, filter);
        }

        public Int32 CountAllActive(String filter = "")
        {
            return this.timeIntervalConfigContext.CountAll(false, filter);
        }

        public TimeIntervalConfig GetByMessageView(Int32 logViewId)
        {
            // Sends the same false flag that the Active methods use.
            return this.timeIntervalConfigContext.SelectByMessageView(logViewId, false);
        }

        public TimeIntervalConfig Save(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            // A null TimeIntervalConfigId marks a new item to insert; any id means update.
            if (timeIntervalConfig.TimeIntervalConfigId != null)
            {
                return this.timeIntervalConfigContext.Update(timeIntervalConfig, BaseManager.GetGuid(correlationId));
            }
            else
            {
                return this.timeIntervalConfigContext.Insert(timeIntervalConfig, BaseManager.GetGuid(correlationId));
            }
        }

        public TimeIntervalConfig Restore(Int32 key, Guid correlationId)
        {
            // Returns null when no config has this key. Otherwise it clears IsDeleted and saves
            // through Save, which updates when the loaded item carries its id.
            var o = GetById(key);
            if (o != null)
            {
                o.IsDeleted = false;
                return this.Save(o, correlationId);
            }
            else
            {
                return null;
            }
        }

        public void Delete(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
        {
            this.timeIntervalConfigContext.Delete(timeIntervalConfig, BaseManager.GetGuid(correlationId));
        }

        public bool IsNameAvailable(String timeIntervalConfigName)
        {
            // True only when SelectByName finds no config with this name.
            if (this.timeIntervalConfigContext.SelectByName(timeIntervalConfigName) == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
