/*
 * Turns monitor-search filters and group-by choices into T-SQL fragments for queries over the
 * MonitorEvents table, aliased [ME]. CreateSQLFromFilter looks up the filter's resource detail and
 * operator, then builds one of four shapes depending on markers in the operator template. Values
 * mostly go through Parameterize, which also receives the shared parameters list, but BETWEEN
 * bounds are quoted inline. Columns resolve through FormatEventField to either the [ME] or the [R]
 * alias. AddWhereCauseFilters wraps the combined filters in an AND clause, and the join and table
 * helpers supply the FROM pieces those columns rely on.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MonitorSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.DAL.Log.Helpers
{
    internal class MonitorSearchHelper : BaseLogDatabaseHelper
    {
        /// <summary>
        /// Loads ResourceDetail rows by id, so filter and group-by translation can learn each
        /// field's name and data type.
        /// </summary>
        private readonly ResourceDetails _resourceDetailsContext;
        public MonitorSearchHelper(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _resourceDetailsContext = new ResourceDetails(connectionString, currentUser);
        }

        #region Private Methods
        internal override string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
        {
            string filterSQL = String.Empty;
            // Filters of any other type produce an empty string and add nothing to the query.
            if (filter.FilterType == FilterType.ResourceDetail)
            {
                ResourceDetail resourceDetail = _resourceDetailsContext.SelectById(filter.ResourceDetailId.Value);
                MathematicalOperator mathematicalOperator = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                string sql = string.Empty;
                var knownSearchFieldDataType = resourceDetail.GetKnownSearchFieldDataType();
                // BETWEEN is tested first, so a template that contains both BETWEEN and {FIELD}
                // takes this branch and not the next one.
                if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
                {
                    //split
                    string[] valueArray = filter.Value.Split(new[] { " - " }, StringSplitOptions.None);

                    // Ensures a leading space so the fragment does not run into the preceding SQL.
                    if (!mathematicalOperator.Operator.StartsWith(" "))
                    {
                        sql += " ";
                    }
                    // The start value must parse as a DateTimeOffset or Parse throws. A value
                    // without " - " leaves one element, and the later read of the second element
                    // throws.
                    DateTimeOffset parsedDate = DateTimeOffset.Parse(valueArray[0]);
                    // {FIELD} becomes {2}, so {0} and {1} get the quoted start and end values and
                    // {2} gets the field wrapped in ISNULL. That fallback is one day before the
                    // start, which keeps null fields out of the range. For input "a - b" the
                    // bounds are 'a' and 'b', with any single quotes doubled.
                    sql += string.Format(mathematicalOperator.Operator.Replace("FIELD", "2"),
                                                 "'" + MakeStringSafeForTSql(valueArray[0]) + "'",
                                                 "'" + MakeStringSafeForTSql(valueArray[1]) + "'",
                                                 string.Format("ISNULL({0}, '{1}')", FormatEventField(resourceDetail), MakeStringSafeForTSql((parsedDate.AddDays(-1)).ToString())));
                }
                else if (mathematicalOperator.Operator.IndexOf("{FIELD}") > -1)
                {
                    if (!mathematicalOperator.Operator.StartsWith(" "))
                    {
                        sql += " ";
                    }
                    // Null tests need no value, so {FIELD} becomes {0} and only the field is
                    // supplied.
                    if (mathematicalOperator.Operator.IndexOf("IS NULL") > -1 || mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
                    {
                        sql += string.Format(mathematicalOperator.Operator.Replace("FIELD", "0"), FormatEventField(resourceDetail));
                    }
                    else
                    {
                        // Here {FIELD} becomes {1}: the parameter fills {0} and the field fills
                        // {1}.
                        sql += string.Format(mathematicalOperator.Operator.Replace("FIELD", "1"), Parameterize(filter, mathematicalOperator, parameters),
                                                                                                   FormatEventField(resourceDetail));
                    }
                }
                else if (mathematicalOperator.Operator.IndexOf("{0}") > -1)
                {
                    string escapeSQL = string.Empty;
                    string value;
                    // Both branches take the value from Parameterize. Only the types not listed
                    // here get LIKE escaping.
                    if (knownSearchFieldDataType == KnownSearchFieldDataTypes.Int32
                        || knownSearchFieldDataType == KnownSearchFieldDataTypes.Bit
                        || knownSearchFieldDataType == KnownSearchFieldDataTypes.DateTimeOffset
                        || knownSearchFieldDataType == KnownSearchFieldDataTypes.WideWWNSmallWideID)
                    {
                        //use parameterized value
                        value = Parameterize(filter, mathematicalOperator, parameters);
                    }
                    else
                    {
                        //use string
                        value = Parameterize(filter, mathematicalOperator, parameters);

                        //include escapes if value has a % symbol in it
                        if (value.Contains("%") || value.Contains("_"))
                        {
                            // Marks backslash as the escape character for the LIKE pattern.
                            escapeSQL = " ESCAPE '\\'"; //escape sequence required by SQL server 
                            // Backslashes are doubled first so the escapes added afterwards are
                            // not doubled too. For example, 50%_x becomes 50\%\_x.
                            value = value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\["); //And escape the escape sequence
                        }
                    }
                    string likeString = string.Format(mathematicalOperator.Operator, value);
                    // Resulting shape: a leading space, the field, the formatted operator, then
                    // the optional ESCAPE clause.
                    sql += string.Format(" {0}{1}{2}", FormatEventField(resourceDetail), likeString, escapeSQL);
                }
                else
                {
                    sql += string.Format(" {0}{1}{2}", FormatEventField(resourceDetail), mathematicalOperator.Operator, Parameterize(filter, mathematicalOperator, parameters));
                }
                filterSQL = sql;
            }
            return filterSQL;
        }

        /// <summary>
        /// Appends a clause that drops rows whose group-by column is null. Only resource-detail
        /// group-bys are handled, and any other type throws with the id in the message.
        /// </summary>
        internal string ExcludeNullValues(SearchGroupBy groupBy)
        {
            if (groupBy.Type == FilterType.ResourceDetail)
            {
                ResourceDetail resourceDetail = _resourceDetailsContext.SelectById(groupBy.Id);
                return string.Format(" AND {0} IS NOT NULL", FormatEventField(resourceDetail));
            }
            else
            {
                throw new Exception(string.Format("Bad groupBy type. Id: {0}", groupBy.Id));
            }
        }

        /// <summary>
        /// Resource details with id 1 or 7 are columns of the [ME] alias, and every other detail is
        /// read from the [R] alias. The name is placed inside brackets as it is.
        /// </summary>
        private object FormatEventField(ResourceDetail resourceDetail)
        {
            if (resourceDetail.ResourceDetailId == 1
                || resourceDetail.ResourceDetailId == 7)
            {
                return "[ME].[" + resourceDetail.Name + "]";
            }
            else
            {
                return "[R].[" + resourceDetail.Name + "]";
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a T-SQL literal, e.g. it's becomes
        /// it''s. A null argument throws.
        /// </summary>
        internal static string MakeStringSafeForTSql(string searchValue)
        {
            return searchValue.Replace("'", "''");
        }
        #endregion Private Methods

        #region Internal Methods
        /// <summary>
        /// Every "()" is removed before the whitespace test, so a result made only of empty groups
        /// yields no clause. Otherwise the filters are returned on a new line as AND ( ... ).
        /// </summary>
        internal string AddWhereCauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters)
        {
            string wherefilters = FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters, null);

            if (!string.IsNullOrWhiteSpace(wherefilters.Replace("()", string.Empty)))
            {
                return "\r\nAND (" + wherefilters + ")";
            }
            return string.Empty;
        }

        internal string JoinResources(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            StringBuilder resources = new StringBuilder();

            // The join is the same whatever the arguments. It limits monitor events to the
            // resource ids in the @resources table variable, which the surrounding query must
            // declare.
            resources.Append("\r\n JOIN @resources AS [RT] ON [RT].[ResourceId] = [ME].[ResourceId]");

            return resources.ToString();
        }

        /// <summary>
        /// Supplies the [ME] alias that FormatEventField and JoinResources refer to.
        /// </summary>
        internal string GetIMLogDatabase_MonitorEvents(LogDatabase logDatabase)
        {
            return FormatLogDatabaseString(logDatabase, "[MonitorEvents] AS [ME]");
        }
        #endregion Internal Methods
    }
}
