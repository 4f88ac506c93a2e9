using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Config {
    public class TimeIntervalConfigurations : DataAccess {

        public TimeIntervalConfigurations(string connectionString, string currentUser) : base(connectionString, currentUser) {
        }

        [Obsolete("Use SelectById", true)]
        public TimeIntervalConfig SelectByKey(int timeIntervalConfigId) {
            return SelectById(timeIntervalConfigId);
        }

        public TimeIntervalConfig SelectById(int timeIntervalConfigId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfigId);

            return Query(p, "cnfg_TimeIntervalConfigs_SelectByKey").FirstOrDefault();
        }

        public TimeIntervalConfig SelectByName(string name) {
            var p = new DynamicParameters();
            p.Add("@name", name);

            return Query(p, "cnfg_TimeIntervalConfigs_SelectByName").FirstOrDefault();
        }

        public IEnumerable<TimeIntervalConfig> SelectAll(bool? includeDeleted) {
            // A null includeDeleted counts as false. Passing -1 for page size and page number asks
            // for every row with no paging.
            return SelectAll(includeDeleted.HasValue && includeDeleted.Value, -1, -1);
        }

        /// <summary>
        /// Select all configurations from the DB
        /// Use numberOfItems and page to paginate the database call
        /// </summary>
        /// <param name="includeDeleted">If true, deleted items are returned too</param>
        /// <param name="numberOfItems">Size of page</param>
        /// <param name="page">Page number</param>
        /// <param name="filter"></param>
        /// <param name="orderBy">String that specifies by which column and in what order should the results be ordered.</param>
        /// <returns></returns>
        public IList<TimeIntervalConfig> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "") {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // The filter and order parameters are sent only when given, so the procedure's own
            // defaults apply otherwise. An empty filter is omitted, but an all-whitespace filter
            // is still sent.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_TimeIntervalConfigs_SelectAll").ToList();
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

            return Count(p, "cnfg_TimeIntervalConfigs_CountAll");
        }

        public TimeIntervalConfig SelectByMessageView(int messageViewId, bool includeDeleted) {
            var p = new DynamicParameters();
            p.Add("@messageViewId", messageViewId);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_TimeIntervalConfigs_SelectByMessageViewId").FirstOrDefault();
        }

        /// <summary>
        /// Insert TimeIntervalConfig. Also insert TimeIntervals associated with that config.
        /// </summary>
        /// <param name="timeIntervalConfig"></param>
        /// <param name="correlationId"></param>
        /// <returns>Return TimeIntervalConfig object from the database</returns>
        public TimeIntervalConfig Insert(TimeIntervalConfig timeIntervalConfig, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@name", timeIntervalConfig.Name);
            p.Add("@description", timeIntervalConfig.Description);
            p.Add("@allowDetailedTimeSearch", timeIntervalConfig.AllowDetailedTimeSearch);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // The config row and its interval links commit or roll back together. If any link
            // insert throws, Complete is never reached and the new config is discarded as well.
            using (var ts = new TransactionScope(TransactionScopeOption.Required)) {
                // The procedure must return the inserted row. If it returns nothing, tic is null
                // and reading its id throws inside the scope.
                TimeIntervalConfig tic = Query(p, "cnfg_TimeIntervalConfigs_Insert").FirstOrDefault();

                // The generated id is copied onto the caller's object, so the link inserts below
                // refer to the new config. The caller's object is then returned with its own
                // interval list, not a reloaded copy.
                timeIntervalConfig.TimeIntervalConfigId = tic.TimeIntervalConfigId;

                if (timeIntervalConfig.TimeIntervals != null && timeIntervalConfig.TimeIntervals.Count > 0) {
                    InsertTimeIntervalsInTimeIntervalConfig(timeIntervalConfig, correlationId);
                }

                ts.Complete();
            }

            return timeIntervalConfig;
        }

        public TimeIntervalConfig Update(TimeIntervalConfig timeIntervalConfig, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfig.TimeIntervalConfigId);
            p.Add("@name", timeIntervalConfig.Name);
            p.Add("@description", timeIntervalConfig.Description);
            p.Add("@allowDetailedTimeSearch", timeIntervalConfig.AllowDetailedTimeSearch);
            p.Add("@isDeleted", timeIntervalConfig.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var ts = new TransactionScope(TransactionScopeOption.Required)) {
                // Membership is replaced rather than merged. All existing links are deleted first
                // and then the given intervals are re-added, so a null or empty list leaves the
                // config with no intervals.
                DeleteTimeIntervalsFromTimeIntervalConfig(timeIntervalConfig, correlationId);

                if (timeIntervalConfig.TimeIntervals != null && timeIntervalConfig.TimeIntervals.Count > 0) {
                    InsertTimeIntervalsInTimeIntervalConfig(timeIntervalConfig, correlationId);
                }

                // The result is reloaded after the links change. The returned config therefore
                // reflects the new membership. It is null if the procedure returns no row.
                timeIntervalConfig = Query(p, "cnfg_TimeIntervalConfigs_Update").FirstOrDefault();
                ts.Complete();
            }

            return timeIntervalConfig;
        }

        public void Delete(TimeIntervalConfig timeIntervalConfig, Guid correlationId) {
            var p = new DynamicParameters();
            p.Add("@timeIntervalConfigId", timeIntervalConfig.TimeIntervalConfigId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_TimeIntervalConfigs_Delete");
        }

        /// <summary>
        /// Insert the TimeIntervals into the TimeIntervalConfig.
        /// This method will not check if the execution of it's logic, was called already insido a TransactionScope.
        /// It's the responsibility of the caller to ensure this method is called inside the context of a transaction scope,
        /// exactly because this method doesn't have any "new TransactionScope" to prevent, but rather expects it was already
        /// created by the caller
        /// </summary>
        private void InsertTimeIntervalsInTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig, Guid correlationId) {
            // Each interval is linked by its own procedure call on a new connection. Those
            // connections enlist in the caller's ambient transaction.
            var ps = new List<SqlParameter>();

            foreach (var timeInterval in timeIntervalConfig.TimeIntervals) {
                var timeIntervalConfigIdParam = new SqlParameter("@timeIntervalConfigId", SqlDbType.Int) { Value = timeIntervalConfig.TimeIntervalConfigId };
                var timeIntervalIdParam = new SqlParameter("@timeIntervalId", SqlDbType.Int) { Value = timeInterval.TimeIntervalId };
                var currentUserParam = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };
                var correlationIdParam = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

                // The list is reused for each interval, so it is cleared first. The parameters are
                // created new each time so that none is attached to two commands.
                ps.Clear();
                ps.Add(timeIntervalConfigIdParam);
                ps.Add(timeIntervalIdParam);
                ps.Add(currentUserParam);
                ps.Add(correlationIdParam);

                using (SqlConnection connection = GetSqlConnection()) {
                    using (SqlCommand cmd = GetSqlCommand(connection, "cnfg_TimeIntervalsInTimeIntervalConfigs_Insert", ps)) {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        private void DeleteTimeIntervalsFromTimeIntervalConfig(TimeIntervalConfig timeIntervalConfig, Guid correlationId) {
            var parameters = new List<SqlParameter> {
                new SqlParameter("@timeIntervalConfigId", SqlDbType.Int) { Value = timeIntervalConfig.TimeIntervalConfigId },
                new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser },
                new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
            };

            using (SqlConnection connection = GetSqlConnection())
            using (SqlCommand cmd = GetSqlCommand(connection, "cnfg_TimeIntervalsInTimeIntervalConfigs_DeleteByTimeIntervalConfigKey", parameters)) {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Query the DB for TimeIntervalConfig. Also include the TimeIntervals associated with that config.
        /// Procedure must return rows that include all columns from TimeIntervalConfigs and all columns from the TimeIntervals that belongs to that TimeIntervalConfig.
        /// Example: cnfg_TimeIntervalConfigs_SelectAll
        /// </summary>
        private IEnumerable<TimeIntervalConfig> Query(DynamicParameters p, string procedureName) {
            // Rows arrive one per config and interval pair, so consecutive rows with the same
            // TimeIntervalConfigId belong to one config. This grouping relies on the procedure
            // returning rows ordered by config id. If a config's rows are split apart, it is added
            // twice.
            TimeIntervalConfig prev = null;
            var timeIntervalConfigs = new List<TimeIntervalConfig>();

            using (SqlConnection c = GetSqlConnection()) {
                var objs = c.Query<TimeIntervalConfig, TimeInterval, TimeIntervalConfig>(
                procedureName,
                 (tic, ti) => {
                     // The first row of each new config id starts a fresh TimeIntervals collection
                     // and becomes the config that later rows fill. The tic objects from later
                     // rows of the same config are discarded.
                     if (prev == null || prev.TimeIntervalConfigId != tic.TimeIntervalConfigId) {
                         tic.TimeIntervals = new Collection<TimeInterval>();
                         timeIntervalConfigs.Add(tic);
                         prev = tic;
                     }

                     // ti is null when a config has no intervals, as from a left join. The Any
                     // check skips an interval id that was already added, so joined duplicates
                     // appear once.
                     if (ti != null && !prev.TimeIntervals.Any(timeInterval => timeInterval.TimeIntervalId == ti.TimeIntervalId)) {
                         prev.TimeIntervals.Add(ti);
                     }

                     return tic;
                 },
                 p,
                 splitOn: "TimeIntervalConfigId,TimeIntervalId",
                 commandType: CommandType.StoredProcedure);
            }

            // Only the grouped list is returned, not Dapper's per-row results. For example, rows
            // (1,A), (1,B), (2,null) give two configs, the first holding A and B and the second
            // holding none.
            return timeIntervalConfigs;
        }
    }
}
