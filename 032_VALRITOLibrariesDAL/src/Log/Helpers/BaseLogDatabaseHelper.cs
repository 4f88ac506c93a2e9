/*
 * Builds the T-SQL pieces of a log search: a table reference into a log database and extra WHERE
 * conditions from a tree of filter groups. The constructor reads the configuration server from the
 * connection string, and FormatLogDatabaseString compares it with each log database's server.
 * AddWhereClauseFilters walks the tree through FiltersRecursive, which asks the overridable
 * CreateSQLFromFilter for each filter's SQL. Filter values enter the SQL only as @valueN names
 * added to one parameter list shared by all calls.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Sql;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.Search;
using VALRITO.Libraries.Models.Generic.Base.SQL;
using VALRITO.Libraries.Models.Update.Base;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.DAL.Log.Helpers
{
    internal class BaseLogDatabaseHelper
    {
        #region Fields

        /// <summary>
        /// Server named by the connection string's data source, used to tell whether a log database
        /// can be addressed without a server prefix.
        /// </summary>
        internal ServerInstance gallerelConfigDatabaseServer;
        internal string _connectionString;
        internal MathematicalOperators _mathematicalOperatorsContext;
        internal List<MathematicalOperator> _mathematicalOperators;

        #endregion

        #region Constructors
        internal BaseLogDatabaseHelper(string connectionString, string currentUser)
        {
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            this.gallerelConfigDatabaseServer = (ServerInstance)sqlConnectionStringBuilder.DataSource;

            this._mathematicalOperatorsContext = new MathematicalOperators(connectionString, currentUser);
            this._mathematicalOperators = this._mathematicalOperatorsContext.SelectAll();
            this._connectionString = connectionString;
        }
        #endregion

        /// <summary>
        /// Returns a NOLOCK table reference, bracketing server and database with any ] doubled;
        /// tableAs is inserted as given. The server part is dropped when an availability group
        /// exists and the port-less configuration server matches the log server, when the log
        /// server is a plain localhost host, or when it is localhost\X with X the configuration
        /// server's instance. For server SRV, database Log and tableAs "Events e" the result is
        /// [SRV].[Log].[dbo].Events e WITH (NOLOCK).
        /// </summary>
        internal string FormatLogDatabaseString(LogDatabase logDatabase, string tableAs)
        {
            var databaseServer = (ServerInstance)logDatabase.Server;
            var ag = new MicrosoftSqlServerManager(this._connectionString).GetAvailabilityGroup();

            var hasAg = false;

            if (ag != null)
            {
                hasAg = this.gallerelConfigDatabaseServer.ToStringWithoutPortConfig().Compare((string)databaseServer, true);
            }

            var database = logDatabase.Database?.Replace("]", "]]");

            if (hasAg || (!databaseServer.HasInstance() && databaseServer.GetHost().Compare("localhost", true)) || (databaseServer.HasInstance() && this.gallerelConfigDatabaseServer.HasInstance() && ((string)databaseServer).Compare("localhost\\" + this.gallerelConfigDatabaseServer.GetInstance(), true)))
            {
                return $"[{database}].[dbo].{tableAs} WITH (NOLOCK)";
            }
            else
            {
                return $"[{logDatabase.Server?.Replace("]", "]]")}].[{database}].[dbo].{tableAs} WITH (NOLOCK)";
            }
        }

        /// <summary>
        /// Doubles each single quote for use inside a T-SQL string literal; a null value throws.
        /// </summary>
        internal static string MakeStringSafeForTSql(string searchValue)
        {
            return searchValue.Replace("'", "''");
        }

        /// <summary>
        /// Prefixes the filter SQL with a line break and AND so it can follow an existing WHERE
        /// condition; returns empty when no filter produced text.
        /// </summary>
        internal string AddWhereClauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters)
        {
            var filtersValue = this.FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters);

            if (!string.IsNullOrWhiteSpace(filtersValue))
            {
                return $"\r\nAND ({filtersValue})";
            }

            return string.Empty;
        }
        /// <summary>
        /// The base version throws, so FiltersRecursive only works through a type that overrides
        /// this.
        /// </summary>
        internal virtual string CreateSQLFromFilter(Filter f, LogDatabase logDatabase, List<string> parameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the outermost call creates the builder and returns its text; nested calls write
        /// into the same builder and return empty. Groups with no filter anywhere below them are
        /// skipped and do not count as first. The connector before a group uses that group's
        /// LogicalOperatorId, before a filter that filter's, and before nested groups the first
        /// nested group's; 1 gives AND, anything else OR. Filters f1, f2 (operator 2) plus a nested
        /// group holding g1 (operator 1) give (f1 OR f2) AND ((g1)).
        /// </summary>
        internal string FiltersRecursive(List<FilterGroup> filterGroups, LogDatabase logDatabase, List<string> parameters, StringBuilder result = null)
        {
            void AppendLogicalOperator(int logicalOperatorId)
            {
                result.Append(logicalOperatorId == 1 ? " AND " : " OR ");
            }

            if (filterGroups == null || filterGroups.Count == 0)
            {
                return string.Empty;
            }

            var calledFromBase = false;

            if (result == null)
            {
                result = new StringBuilder();
                calledFromBase = true;
            }

            var firstFilterGroup = true;

            foreach (var filterGroup in filterGroups)
            {
                var filtersFilled = filterGroup.Filters is not null && filterGroup.Filters.Count > 0;
                var filterGroupsFilled = this.RecursiveContains(filterGroup.FilterGroups, f => true);
                if (filtersFilled || filterGroupsFilled)
                {
                    if (!firstFilterGroup)
                    {
                        AppendLogicalOperator(filterGroup.LogicalOperatorId);
                    }

                    firstFilterGroup = false;
                }

                if (filtersFilled)
                {
                    result.Append("(");
                    var first = true;
                    foreach (var f in filterGroup.Filters)
                    {
                        if (!first)
                        {
                            AppendLogicalOperator(f.LogicalOperatorId);
                        }

                        first = false;

                        result.Append(this.CreateSQLFromFilter(f, logDatabase, parameters));
                    }

                    result.Append(")");
                }

                if (filterGroupsFilled)
                {
                    if (filtersFilled)
                    {
                        AppendLogicalOperator(filterGroup.FilterGroups.First().LogicalOperatorId);
                    }

                    result.Append("(");
                    this.FiltersRecursive(filterGroup.FilterGroups, logDatabase, parameters, result);
                    result.Append(")");
                }
            }

            if (calledFromBase)
            {
                return result.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        internal string Parameterize(Filter f, MathematicalOperator op, List<string> parameters)
        {
            //In case of IN we need to expand it into separate parameters

            if (op.Operator.IndexOf(" IN (") > -1)
            {
                var list = JsonConvert.DeserializeObject<List<string>>(f.Value);

                for (var i = 0; i < list.Count(); i++)
                {
                    parameters.Add(list[i]);
                    list[i] = $"@value{parameters.Count}";
                }

                return string.Join(",", list);
            }
            else
            {
                return Parameterize(f.Value, parameters);
            }
        }

        /// <summary>
        /// Names are 1-based list positions, so earlier entries must not be removed or reordered.
        /// </summary>
        internal string Parameterize(string value, List<string> parameters)
        {
            parameters.Add(value);
            return $"@value{parameters.Count}";
        }

        /// <summary>
        /// Walks all nested groups breadth first by appending children to a copy of the top list,
        /// leaving the caller's list unchanged, and stops at the first filter the predicate
        /// accepts.
        /// </summary>
        internal bool RecursiveContains(List<FilterGroup> filterGroup, Func<Filter, bool> containsFunc)
        {
            if (filterGroup == null || filterGroup.Count == 0)
            {
                return false;
            }

            var filterGroups = filterGroup.ToList();
            for (var i = 0; i < filterGroups.Count(); i++)
            {
                var fg = filterGroups[i];
                if (fg.Filters != null && fg.Filters.Any(containsFunc))
                {
                    return true;
                }

                if (fg.FilterGroups != null)
                {
                    filterGroups.AddRange(fg.FilterGroups);
                }
            }

            return false;
        }
    }
}
