/*
 * Wraps a TimeIntervals data context for time intervals, found by id or by a quantity and unit
 * pair. It does not derive from BaseManager, so it has no cache and passes correlation ids
 * straight to the data context. The GetAll/GetAllActive, CountAll/CountAllActive and by-config
 * pairs differ only in the true or false flag they send. Restore and IsAvailable reuse GetById,
 * Save and SelectByQuantityUnit.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class TimeIntervalManager
    {
        private readonly TimeIntervals timeIntervalContext;

        public TimeIntervalManager(String connectionString, String domainUser)
        {
            this.timeIntervalContext = new TimeIntervals(connectionString, domainUser);
        }

        /// <summary>
        /// Forwards to GetById; the Obsolete attribute makes each call site raise a compiler
        /// warning.
        /// </summary>
        [Obsolete("Use GetById")]
        public TimeInterval GetByKey(Int32 timeIntervalId) => GetById(timeIntervalId);

        public TimeInterval GetById(Int32 timeIntervalId)
        {
            return this.timeIntervalContext.SelectById(timeIntervalId);
        }

        /// <summary>
        /// Looks up one interval by its quantity and unit values, the same query that IsAvailable
        /// uses.
        /// </summary>
        public TimeInterval GetByQuantityUnit(int quantity, int unit)
        {
            return this.timeIntervalContext.SelectByQuantityUnit(quantity, unit);
        }

        public IEnumerable<TimeInterval> GetAll()
        {
            return this.timeIntervalContext.SelectAll(true).ToList();
        }

        public IEnumerable<TimeInterval> GetAllActive()
        {
            return this.timeIntervalContext.SelectAll(false).ToList();
        }

        public IList<TimeInterval> GetAll(Int32 numberOfItems, Int32 page, String s = "", String orderBy = "")
        {
            return this.timeIntervalContext.SelectAll(true, numberOfItems, page, s, orderBy).ToList();
        }

        public IList<TimeInterval> GetAllActive(Int32 numberOfItems, Int32 page, String s = "", String orderBy = "")
        {
            return this.timeIntervalContext.SelectAll(false, numberOfItems, page, s, orderBy).ToList();
        }

        public Int32 CountAll(String s = "")
        {
            return this.timeIntervalContext.CountAll(true, s);
        }

        public Int32 CountAllActive(String s = "")
        {
            return this.timeIntervalContext.CountAll(false, s);
        }

        public IEnumerable<TimeInterval> GetAllByTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig)
        {
            // Passes the config object as given; the flag is true here and false in the Active
            // form.
            return this.timeIntervalContext.SelectByTimeIntervalConfig(timeIntervalConfig, true).ToList();
        }

        public IEnumerable<TimeInterval> GetAllActiveByTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig)
        {
            return this.timeIntervalContext.SelectByTimeIntervalConfig(timeIntervalConfig, false).ToList();
        }

        /// <summary>
        /// A null TimeIntervalId selects insert and any other id selects update. correlationId is
        /// used as given, with no GetGuid step.
        /// </summary>
        public TimeInterval Save(TimeInterval timeInterval, Guid correlationId)
        {
            if (timeInterval.TimeIntervalId != null)
            {
                return this.timeIntervalContext.Update(timeInterval, correlationId);
            }
            else
            {
                return this.timeIntervalContext.Insert(timeInterval, correlationId);
            }
        }

        public TimeInterval Restore(Int32 key, Guid correlationId)
        {
            // The key must name an existing interval, because IsDeleted is set on the loaded
            // object straight away. Saving through Save then takes the update branch when the
            // loaded item has its id.
            var o = GetById(key);
            o.IsDeleted = false;
            return this.Save(o, correlationId);
        }

        public void Delete(TimeInterval timeInterval, Guid correlationId)
        {
            this.timeIntervalContext.Delete(timeInterval, correlationId);
        }

        public bool IsAvailable(Int32 quantity, Int32 unit)
        {
            // An interval that already has the same quantity and unit, found by
            // SelectByQuantityUnit, makes the pair unavailable.
            if (this.timeIntervalContext.SelectByQuantityUnit(quantity, unit) == null)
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
