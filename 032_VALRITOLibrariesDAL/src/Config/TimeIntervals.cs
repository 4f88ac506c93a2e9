/*
 * Provides data access for time interval records. Each public method builds Dapper parameters and
 * runs one named stored procedure through the inherited connection helpers. Reads, inserts and
 * updates go through the private Query, which maps every returned row to a TimeInterval. Delete
 * uses the base Execute, and CountAll uses the base Count. Insert, Update and Delete all pass the
 * constructor's currentUser as @domainUser, along with a correlation id supplied by the caller.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config {
    public class TimeIntervals : DataAccess {

        public TimeIntervals(string connectionString, string currentUser) : base(connectionString, currentUser) {
        }

        /// <summary>
        /// Because the error flag is true, any call to this method fails to compile. The body only
        /// forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public TimeInterval SelectByKey(int timeIntervalId) {
            return SelectById(timeIntervalId);
        }

        public TimeInterval SelectById(int timeIntervalId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeIntervalId);

            // FirstOrDefault yields null when the procedure returns no row, so callers must check
            // for a missing id.
            return Query(p, "cnfg_TimeIntervals_SelectByKey").FirstOrDefault();
        }

        public TimeInterval SelectByQuantityUnit(int quantity, int unit) {
            var p = new DynamicParameters();
            p.Add("@quantity", quantity);
            p.Add("@unit", unit);

            return Query(p, "cnfg_TimeIntervals_SelectByQuantityUnit").FirstOrDefault();
        }

        public IEnumerable<TimeInterval> SelectAll(bool? includeDeleted) {
            var p = new DynamicParameters();
            // This overload sends only @includeDeleted, with no paging, filter or ordering
            // parameters. A null value is sent as a database null rather than being turned into
            // false.
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_TimeIntervals_SelectAll");
        }

        /// <summary>
        /// Select all TimeIntervals from the DB
        /// Use numberOfItems and page to paginate the database call
        /// </summary>
        /// <param name="includeDeleted">If true, deleted items are returned too</param>
        /// <param name="numberOfItems">Size of page</param>
        /// <param name="page">Page number</param>
        /// <param name="filter"></param>
        /// <param name="orderBy">String that specifies by which column and in what order should the results be ordered.</param>
        /// <returns></returns>
        public IList<TimeInterval> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "") {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // The two optional values are tested differently. A filter of "  " is not empty, so it
            // is sent as @s. An orderBy of "  " is whitespace, so it is left out.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            // ToList returns a concrete list to match the IList return type.
            return Query(p, "cnfg_TimeIntervals_SelectAll").ToList();
        }

        /// <summary>
        /// Counts all records in the datasource
        /// </summary>
        /// <param name="includeDeleted">If true, deleted items are counted too</param>
        /// <param name="filter">Filter string that will apply the SQL LIKE statement to the data reading procedure</param>
        public int CountAll(bool includeDeleted, string filter = "") {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Count(p, "cnfg_TimeIntervals_CountAll");
        }

        public IEnumerable<TimeInterval> SelectByTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig, bool includeDeleted) {
            var p = new DynamicParameters();
            // The id is read straight from the argument, so timeIntervalConfig must not be null.
            p.Add("@timeIntervalConfigId", timeIntervalConfig.TimeIntervalConfigId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_TimeIntervals_SelectByTimeIntervalConfig");
        }

        public TimeInterval Insert(TimeInterval timeInterval, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@quantity", timeInterval.Quantity);
            p.Add("@unit", timeInterval.Unit);
            p.Add("@description", timeInterval.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // The result is the row the procedure returns, such as one carrying the new id, not
            // the object passed in. It is null if the procedure returns nothing.
            return Query(p, "cnfg_TimeIntervals_Insert").FirstOrDefault();
        }

        public TimeInterval Update(TimeInterval timeInterval, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeInterval.TimeIntervalId);
            p.Add("@quantity", timeInterval.Quantity);
            p.Add("@unit", timeInterval.Unit);
            p.Add("@description", timeInterval.Description);
            p.Add("@isDeleted", timeInterval.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // As with Insert, the caller gets back the procedure's row rather than the updated
            // argument.
            return Query(p, "cnfg_TimeIntervals_Update").FirstOrDefault();
        }

        public void Delete(TimeInterval timeInterval, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalId", timeInterval.TimeIntervalId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_TimeIntervals_Delete");
        }

        /// <summary>
        /// Query the DB for TimeIntervals.
        /// Procedure must return TimeIntervals.
        /// Example: cnfg_TimeIntervals_SelectByTimeIntervalConfig
        /// </summary>
        private IEnumerable<TimeInterval> Query(DynamicParameters p, string procedureName) {
            // Dapper's Query buffers rows by default, so all rows are read before the using block
            // disposes the connection, and the returned sequence can still be enumerated
            // afterwards.
            using (SqlConnection c = GetSqlConnection())
                return c.Query<TimeInterval>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
