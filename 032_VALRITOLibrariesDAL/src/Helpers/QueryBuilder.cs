/*
 * Builds SQL Server statements and Dapper parameters that read, count and soft-delete
 * configuration items, keyed by ConfigItemTypes. Static maps turn each type into a table, an
 * alias, a primary-key column, a column list and join clauses, each a format string whose {0} is
 * the alias. Select, Count and SetIsDelete each append one statement to the shared sql builder.
 * Each of them calls CreateWhere, which walks the IQueryWhere tree through RecursiveWhere into
 * per-type handlers that fill a list of WHERE conditions and a list of JOIN lines. Text filters
 * become numbered @valueN entries in Parameters, while ids and int values are written straight
 * into the SQL text. The caller reads the statement through ToString and runs it with Parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Backend.Tests")]

namespace VALRITO.Libraries.DAL.Helpers
{
    /// <summary>
    /// One instance gathers a single statement's text and its parameters. Every builder call
    /// appends to the same sql and Parameters, and ParametersCount keeps counting across calls, so
    /// parameter names from different calls on one instance never clash.
    /// </summary>
    internal class QueryBuilder
    {
        /// <summary>
        /// Select, Count and SetIsDelete append to this and ToString reads it back. It is internal
        /// so the Backend.Tests assembly named in InternalsVisibleTo can inspect the generated
        /// text.
        /// </summary>
        internal StringBuilder sql = new StringBuilder();
        protected readonly string currentUser;
        /// <summary>
        /// Audit-column template whose {0} is the table alias. GetProperties appends it when
        /// includeCreatedChanged is true, and some ConfigProperties entries embed it directly.
        /// </summary>
        private static readonly string ConfigCreatedChangedProperties = "{0}.[CreatedBy],{0}.[Created],{0}.[ChangedBy],{0}.[Changed],{0}.[Timestamp]";
        private static readonly string ActiveDeletedProperties = "{0}.[IsActive],{0}.[IsDeleted]";
        /// <summary>
        /// Built by concatenation during type initialization, which works because
        /// ActiveDeletedProperties is declared and initialized above it.
        /// </summary>
        private static readonly string StandardProperties = "{0}.[Name],{0}.[Description],{0}.[WebSite]," + ActiveDeletedProperties;

        public DynamicParameters Parameters { get; set; }

        public int ParametersCount { get; set; }

        public QueryBuilder(string currentUser)
        {
            this.currentUser = currentUser;
            Parameters = new DynamicParameters();
            ParametersCount = 0;
        }

        /// <summary>
        /// Formats the ConfigId template with the alias. For example, (Service, "S") gives
        /// "S.[ServiceId]". For Source it returns the bare column without the alias that
        /// GetConvertedId adds in the column list.
        /// </summary>
        internal string GetPrimaryId(ConfigItemTypes type, string shortName)
        {
            if (ConfigId.TryGetValue(type, out string id))
            {
                return string.Format(id, shortName);
            }

            throw new NotImplementedException($"Could not get primary key for {type}");
        }

        /// <summary>
        /// Looks up the type's column template and fills in the alias. For example, (System, "SY")
        /// gives
        /// "SY.[SystemId],SY.[Name],SY.[Description],SY.[WebSite],SY.[IsActive],SY.[IsDeleted]"
        /// followed by the five audit columns. Integration and MessageType have no entry, so they
        /// throw.
        /// </summary>
        internal string GetProperties(ConfigItemTypes type, string shortName, bool includeCreatedChanged = true)
        {
            if (ConfigProperties.TryGetValue(type, out string properties))
            {
                if (includeCreatedChanged)
                {
                    // The suffix is appended before formatting so the single string.Format call
                    // fills {0} in both the type columns and the audit columns.
                    properties += "," + ConfigCreatedChangedProperties;
                }

                return string.Format(properties, shortName);
            }

            throw new NotImplementedException($"Could not get properties for {type}");
        }

        /// <summary>
        /// Returns the fixed alias used for the type everywhere in generated SQL. Select, Count and
        /// SetIsDelete all start from this, so a type missing from ShortNames fails before any text
        /// is appended.
        /// </summary>
        internal string GetShortName(ConfigItemTypes type)
        {
            if (ShortNames.TryGetValue(type, out string name))
            {
                return name;
            }

            throw new NotImplementedException($"Could not get short name for {type}");
        }

        /// <summary>
        /// Fills in the alias in the table template. For example, (System, "SY") gives "[Systems]
        /// AS SY".
        /// </summary>
        internal string GetTable(ConfigItemTypes type, string shortName)
        {
            if (TableNames.TryGetValue(type, out string table))
            {
                return string.Format(table, shortName);
            }

            throw new NotImplementedException($"Could not get table name for {type}");
        }

        /// <summary>
        /// Looks up the join lines for the ordered pair (type1, type2) and formats each one with
        /// {0} = joinType, {1} = type1's alias and {2} = type2's alias. For example, ("LEFT JOIN",
        /// System, Service, "SY") gives "LEFT JOIN [Services] AS S ON S.[SystemId] =
        /// SY.[SystemId]". The pair is ordered, so (Service, System) is a separate entry.
        /// </summary>
        internal List<string> GetJoinTable(string joinType, ConfigItemTypes type1, ConfigItemTypes type2, string type1ShortName)
        {
            if (JoinTableNames.TryGetValue(new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(type1, type2), out List<string> joins))
            {
                // Only type1's alias is passed in. The alias for type2 always comes from
                // ShortNames, and it must match the alias the related columns use in
                // GetProperties.
                var type2ShortName = GetShortName(type2);
                return joins.Select(j => string.Format(j, joinType, type1ShortName, type2ShortName)).ToList();
            }

            throw new NotImplementedException($"Could not get join table name for {type1}, {type2}");
        }

        /// <summary>
        /// Appends one SELECT for the type. Included related types become extra columns with LEFT
        /// JOINs, and queryWhere becomes the WHERE clause. When limitResult asks for pages, the
        /// rows are numbered in a CTE and only the requested row range is returned. Otherwise the
        /// rows are ordered by GetOrderByClause.
        /// </summary>
        internal void Select(ConfigItemTypes type, ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            var shortName = GetShortName(type);
            var join = new List<string>();

            // Paged path. A null limitResult, or one with UsePages false, goes to the plain SELECT
            // below.
            if (limitResult != null && limitResult.UsePages)
            {
                var joinWhere = new List<string>();
                // Filter joins are collected in their own list here because they belong inside the
                // CTE, while the include joins are applied later to the paged rows outside it.
                var where = CreateWhere(type, shortName, queryWhere, joinWhere);

                _ = sql.Append(";WITH");

                // Filter joins can repeat a main row once per matching related row, for example
                // once per tag. So distinct ids are taken first, and pages then count items rather
                // than join rows.
                if (joinWhere.Count > 0)
                {
                    // Opens the [SelectResult] CTE. It yields one [Id] per matching item, using
                    // the primary-key expression, for example "A.[ArticleId] AS [Id]".
                    _ = sql.AppendLine("[SelectResult] AS (SELECT DISTINCT " + GetPrimaryId(type, shortName) + " AS [Id]");
                    _ = sql.AppendLine(" FROM " + GetTable(type, shortName));
                    foreach (var j in joinWhere.Distinct())
                    {
                        _ = sql.AppendLine(j);
                    }
                    _ = sql.AppendLine(where);

                    // Closes [SelectResult]. The comma chains the [PagedResult] CTE that follows
                    // into the same WITH.
                    _ = sql.Append("),");

                    _ = sql.AppendLine(PagedResult(type, limitResult, shortName));
                    // Rejoins the base table on the distinct ids. The table keeps its alias, so
                    // the ROW_NUMBER ordering written with that alias still resolves.
                    _ = sql.AppendLine("FROM [SelectResult] JOIN " + GetTable(type, shortName) + " ON " + GetPrimaryId(type, shortName) + " = [Id]");
                }
                else
                {
                    // With no filter joins, each base row appears once, so the rows are numbered
                    // directly over the filtered table.
                    _ = sql.AppendLine(PagedResult(type, limitResult, shortName));
                    _ = sql.AppendLine(" FROM " + GetTable(type, shortName));
                    _ = sql.AppendLine(where);
                }

                _ = sql.AppendLine(")");

                // The outer query takes the type's columns from [PagedResult]. That CTE is aliased
                // with the type's short name, so the column list written for the base table
                // applies to it unchanged.
                _ = sql.Append("SELECT " + GetProperties(type, shortName));
                // Adds the included types' columns to the SELECT list and their LEFT JOIN lines to
                // the join list. This runs after paging, so extra rows for included items do not
                // change which items fall on a page.
                SelectIncludeJoin(select, shortName, join);

                _ = sql.AppendLine(" FROM [PagedResult] AS [" + shortName + "]");
                foreach (var j in join.Distinct())
                {
                    _ = sql.AppendLine(j);
                }
                // Keeps only the page's row numbers. SqlBetween is appended as it stands after
                // "WHERE [RowNumber] ".
                _ = sql.AppendLine("WHERE [RowNumber] " + limitResult.SqlBetween);
                _ = sql.Append("ORDER BY [RowNumber]");
                // When Article rows include tags, each article repeats once per tag. Adding the
                // tag name as a second sort key keeps one article's tags ordered within its run of
                // rows.
                if ((select.Included != null) && (select.Included.Count > 0) && (type == ConfigItemTypes.Article))
                {
                    if (select.Included.Any(i => i.Type == ConfigItemTypes.ArticleTag))
                    {
                        _ = sql.Append(", " + GetShortName(ConfigItemTypes.ArticleTag) + ".[Name]");
                    }
                }
            }
            else
            {
                // Non-paged path: a single SELECT over the base table, with include and filter
                // joins sharing one list.
                _ = sql.Append("SELECT " + GetProperties(type, shortName));
                // This runs before CreateWhere so the LEFT JOIN lines for included tags are
                // already in the list. ArticleWhere then sees "AS [ATIA]" and "[ArticleTags]" and
                // reuses those joins instead of adding a second alias with the same name.
                SelectIncludeJoin(select, shortName, join);
                var where = CreateWhere(type, shortName, queryWhere, join);

                _ = sql.AppendLine(" FROM " + GetTable(type, shortName));
                // Distinct drops join lines added more than once, for example when several filters
                // need the same related table.
                foreach (var j in join.Distinct())
                {
                    _ = sql.AppendLine(j);
                }
                _ = sql.AppendLine(where);
                // The ORDER BY comes from limitResult.OrderBy when it is set, or from the type's
                // default column.
                _ = sql.AppendLine("ORDER BY " + GetOrderByClause(limitResult, shortName, type));
            }
        }

        /// <summary>
        /// Builds the [PagedResult] CTE head: all base columns plus a 1-based [RowNumber] in the
        /// order from GetOrderByClause. For System with no OrderBy, it gives "[PagedResult] AS
        /// (SELECT [SY].*, ROW_NUMBER() OVER(ORDER BY SY.[Name]) AS [RowNumber]". The caller
        /// appends the FROM and the closing bracket.
        /// </summary>
        private string PagedResult(ConfigItemTypes type, OrderedPagedResult limitResult, string shortName)
        {
            return "[PagedResult] AS (SELECT [" + shortName + "].*, ROW_NUMBER() OVER(ORDER BY " + GetOrderByClause(limitResult, shortName, type) + ") AS [RowNumber]";
        }

        /// <summary>
        /// For each included type, appends a comma and that type's full column list, then adds its
        /// join lines from JoinTableNames using select.Type as the left side. It uses LEFT JOIN so
        /// items with no related rows still appear, with nulls in the included columns. A pair
        /// missing from JoinTableNames throws.
        /// </summary>
        private void SelectIncludeJoin(ItemSelect select, string shortName, List<string> join)
        {
            if (select.Included != null && select.Included.Count > 0)
            {
                foreach (var includedType in select.Included)
                {
                    _ = sql.Append("," + GetProperties(includedType.Type, GetShortName(includedType.Type)));
                    join.AddRange(GetJoinTable("LEFT JOIN", select.Type, includedType.Type, shortName));
                }
            }
        }

        /// <summary>
        /// Picks the ORDER BY expression. A non-blank limitResult.OrderBy wins and is used
        /// verbatim. Otherwise Article sorts by Title, SourceConfigurationBackup by Created and
        /// every other type by Name, each prefixed with the alias, for example "SY.[Name]".
        /// </summary>
        private string GetOrderByClause(OrderedPagedResult limitResult, string shortName, ConfigItemTypes defaultType)
        {
            if ((limitResult is object) && (!string.IsNullOrWhiteSpace(limitResult.OrderBy)))
            {
                return limitResult.OrderBy;
            }

            if (defaultType == ConfigItemTypes.Article)
            {
                return shortName + ".[Title]";
            }

            if (defaultType == ConfigItemTypes.SourceConfigurationBackup)
            {
                return shortName + ".[Created]";
            }

            return shortName + ".[Name]";
        }

        /// <summary>
        /// Appends a count of the items that match queryWhere, with the same filters and joins a
        /// Select would use.
        /// </summary>
        internal void Count(ConfigItemTypes type, List<IQueryWhere> queryWhere)
        {
            var shortName = GetShortName(type);
            var join = new List<string>();
            var where = CreateWhere(type, shortName, queryWhere, join);

            // Filter joins can repeat an item, so distinct primary keys are counted. Without joins
            // each row is one item, so COUNT(1) is enough.
            if (join.Count > 0)
            {
                _ = sql.AppendLine("SELECT COUNT(DISTINCT " + GetPrimaryId(type, shortName) + ") FROM " + GetTable(type, shortName));
                foreach (var j in join.Distinct())
                {
                    _ = sql.AppendLine(j);
                }
            }
            else
            {
                _ = sql.AppendLine("SELECT COUNT(1) FROM " + GetTable(type, shortName));
            }
            // The WHERE text may be empty when there are no filters, and then the count covers the
            // whole table.
            _ = sql.AppendLine(where);
        }

        /// <summary>
        /// Appends an UPDATE that sets IsDeleted to value on matching rows and stamps ChangedBy and
        /// Changed. Types without ImplementsIsDeletedAttribute are rejected before anything is
        /// appended.
        /// </summary>
        internal void SetIsDelete(ConfigItemTypes type, List<IQueryWhere> queryWhere, bool value)
        {
            // The check reads an attribute on the enum member itself, so it happens before any SQL
            // is written.
            if (type.GetAttributeOfType<ImplementsIsDeletedAttribute>() is null)
            {
                throw new NotImplementedException($"The type {type} is not implementing IsDeleted");
            }

            var shortName = GetShortName(type);
            var join = new List<string>();
            var where = CreateWhere(type, shortName, queryWhere, join);

            // For example, (System, value true) gives "UPDATE SY SET SY.[IsDeleted] = 1,
            // SY.[ChangedBy] = @currentUser, SY.[Changed] = SYSUTCDATETIME() FROM [Systems] AS
            // SY". UPDATE then names the alias, so the joins that follow can narrow the rows.
            _ = sql.AppendLine("UPDATE " + shortName + " SET " + shortName + ".[IsDeleted] = " + BitValue(value) + ", " + shortName + ".[ChangedBy] = @currentUser, " + shortName + ".[Changed] = SYSUTCDATETIME() FROM " + GetTable(type, shortName) + " ");
            if (join.Count > 0)
            {
                foreach (var j in join.Distinct())
                {
                    _ = sql.AppendLine(j);
                }
            }
            _ = sql.AppendLine(where);
            // CreateWhere returns "" when there are no conditions, so the statement needs its own
            // WHERE. Otherwise the existing clause, which ends with a line break, is extended with
            // AND.
            if (string.IsNullOrEmpty(where))
            {
                _ = sql.AppendLine("WHERE");
            }
            else
            {
                _ = sql.Append("AND ");
            }
            // Only rows whose flag actually changes are touched. Rows already in the target state
            // keep their ChangedBy and Changed values and are not counted as affected.
            _ = sql.AppendLine(shortName + ".[IsDeleted] <> " + BitValue(value));

            // Registers the @currentUser parameter that the SET clause above refers to.
            Parameters.Add("currentUser", currentUser);
        }

        /// <summary>
        /// Writes the flag as a SQL bit literal: true gives "1" and false gives "0".
        /// </summary>
        private string BitValue(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Primary-key column template per type. MonitorView and LogView share MessageViewId
        /// because both live in [MessageViews]. ConfigProperties reads this map while it is being
        /// initialized, so it must stay declared above it.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ConfigId = new Dictionary<ConfigItemTypes, string>()
        {
            { ConfigItemTypes.Integration, "{0}.[IntegrationId]" },
            { ConfigItemTypes.System, "{0}.[SystemId]" },
            { ConfigItemTypes.Service, "{0}.[ServiceId]" },
            { ConfigItemTypes.Contract, "{0}.[ContractId]" },
            { ConfigItemTypes.MessageType, "{0}.[MessageTypeId]" },
            { ConfigItemTypes.EndPoint, "{0}.[EndPointId]" },
            { ConfigItemTypes.LogPoint, "{0}.[LogPointId]" },
            { ConfigItemTypes.Article, "{0}.[ArticleId]" },
            { ConfigItemTypes.ArticleTag, "{0}.[ArticleTagId]" },
            { ConfigItemTypes.MonitorView, "{0}.[MessageViewId]" },
            { ConfigItemTypes.LogView, "{0}.[MessageViewId]" },
            { ConfigItemTypes.Role, "{0}.[RoleId]" },
            { ConfigItemTypes.Source, "{0}.[SourceId]" },
            { ConfigItemTypes.SourceConfigurationBackup, "{0}.[SourceConfigurationBackupId]" }
        };
        /// <summary>
        /// Returns the key column with an output alias for the types whose result column is named
        /// differently. For example, Source gives "{0}.[SourceId] AS [MonitorAgentId]", and other
        /// types get the plain ConfigId template.
        /// </summary>
        private static string GetConvertedId(ConfigItemTypes configItemTypes)
        {
            string tagName = string.Empty;
            if (configItemTypes == ConfigItemTypes.Source)
            {
                tagName = " AS [MonitorAgentId]";
            }
            else if (configItemTypes == ConfigItemTypes.SourceConfigurationBackup)
            {
                tagName = " AS [MonitorAgentConfigurationBackupId]";
            }
            // Throws KeyNotFoundException for a type missing from ConfigId, and this runs while
            // the class's static fields are initialized.
            return ConfigId[configItemTypes] + tagName;
        }
        /// <summary>
        /// Column list per type, each starting with the primary key and using {0} for the alias.
        /// Some columns are renamed with AS to match result property names, for example Direction
        /// read twice as DirectionId and DirectionValue. Static initializers run in declaration
        /// order, so ConfigId and the template strings above are already set when this runs.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ConfigProperties = new Dictionary<ConfigItemTypes, string>()
        {
            { ConfigItemTypes.Service, ConfigId[ConfigItemTypes.Service] + ",{0}.[Direction] AS [DirectionValue]," + StandardProperties },
            { ConfigItemTypes.System, ConfigId[ConfigItemTypes.System] + "," + StandardProperties },
            { ConfigItemTypes.Contract, ConfigId[ConfigItemTypes.Contract] + "," + StandardProperties },
            { ConfigItemTypes.EndPoint, ConfigId[ConfigItemTypes.EndPoint] + ",{0}.[URI],{0}.[DynamicURI],{0}.[LogText],{0}.[Direction] AS [DirectionId],{0}.[Direction] AS [DirectionValue],{0}.[EndPointTypeId],{0}.[LogAgentSourceId],{0}.[DefaultMessageTypeId]," + StandardProperties },
            { ConfigItemTypes.LogPoint, ConfigId[ConfigItemTypes.LogPoint] + ",{0}.[Count],{0}.[FirstSeen],{0}.[LastSeen],{0}.[OverrideDaysToKeep],{0}.[DaysToKeepEvents],{0}.[DaysToKeepMessages] AS [DaysToKeepBodies],{0}.[DaysToKeepContext]," + ConfigCreatedChangedProperties },
            { ConfigItemTypes.Article, ConfigId[ConfigItemTypes.Article] + ",{0}.[Title],{0}.[ContentType]," + ActiveDeletedProperties },
            { ConfigItemTypes.ArticleTag, ConfigId[ConfigItemTypes.ArticleTag] + ",{0}.[Name]," + ActiveDeletedProperties },
            { ConfigItemTypes.MonitorView, ConfigId[ConfigItemTypes.MonitorView] + ",{0}.[ShowCustomizedColumns],{0}.[MessageViewType]," + StandardProperties },
            { ConfigItemTypes.LogView, ConfigId[ConfigItemTypes.LogView] + ",{0}.[ShowLogText],{0}.[ShowIntegrations],{0}.[ShowSystems],{0}.[ShowServices],{0}.[ShowEndpoints],{0}.[ShowLogAgentSources] AS [ShowLogAgents],{0}.[ShowSearchFields],{0}.[ShowRestrictedSearchFields],{0}.[ShowMessageTypes],{0}.[ShowSeqNo],{0}.[ShowCustomizedColumns],{0}.[DisplaySearchFieldsCollapsed],{0}.[SearchByProcessingStateAllowed],{0}.[SearchByLogStatusAllowed],{0}.[SearchByLocalInterchangeIdAllowed],{0}.[AutoStartSearch],{0}.[MessageViewType],{0}.[LockGroupOnDefaultSearchField] AS [LockGroupByFields],{0}.[GroupByLazyLoading],{0}.[GroupDisplayCollapsed],{0}.[GroupDisplaySummary]," + StandardProperties },
            { ConfigItemTypes.Role, ConfigId[ConfigItemTypes.Role] + ",{0}.[Name],{0}.[Description]," + ActiveDeletedProperties },
             { ConfigItemTypes.Source, GetConvertedId(ConfigItemTypes.Source) + ",{0}.[LastPing],{0}.[PollingInterval],{0}.[Timeout],{0}.[RetryCount],{0}.[RetryInterval],{0}.[Server],{0}.[Environment],{0}.[Version],{0}.[AgentType],{0}.[IsSupportingMetrics],{0}.[IsSupportingDynamicValues],{0}.[LogText]," + ConfigCreatedChangedProperties },
             { ConfigItemTypes.SourceConfigurationBackup, GetConvertedId(ConfigItemTypes.SourceConfigurationBackup) + ",{0}.[Hash],{0}.[Size],{0}.[Version],{0}.[Pinned],{0}.[Comment]," + ConfigCreatedChangedProperties }
        };

        /// <summary>
        /// Join lines per ordered (from, to) pair, with {0} = join keyword, {1} = from-alias and
        /// {2} = to-alias. Article to ArticleTag needs two lines through the [ATIA] bridge table,
        /// and that pair's tag join also drops deleted tags.
        /// </summary>
        private static readonly Dictionary<KeyValuePair<ConfigItemTypes, ConfigItemTypes>, List<string>> JoinTableNames = new Dictionary<KeyValuePair<ConfigItemTypes, ConfigItemTypes>, List<string>>()
        {
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.System, ConfigItemTypes.Service), new List<string>(){ "{0} [Services] AS {2} ON {2}.[SystemId] = {1}.[SystemId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.System, ConfigItemTypes.Contract), new List<string>(){ "{0} [Contracts] AS {2} ON {2}.[SystemId] = {1}.[SystemId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Service, ConfigItemTypes.System), new List<string>(){ "{0} [Systems] AS {2} ON {2}.[SystemId] = {1}.[SystemId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Service, ConfigItemTypes.Contract), new List<string>(){ "{0} [Contracts] AS {2} ON {2}.[ServiceId] = {1}.[ServiceId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Contract, ConfigItemTypes.System), new List<string>(){ "{0} [Systems] AS {2} ON {2}.[SystemId] = {1}.[SystemId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Contract, ConfigItemTypes.Service), new List<string>(){ "{0} [Services] AS {2} ON {2}.[ServiceId] = {1}.[ServiceId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Article, ConfigItemTypes.ArticleTag), new List<string>(){ "{0} [ArticleTagsInArticles] AS [ATIA] ON [ATIA].[ArticleId] = {1}.[ArticleId]", "{0} [ArticleTags] {2} ON {2}.[ArticleTagId] = [ATIA].[ArticleTagId] AND {2}.IsDeleted=0" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.SourceConfigurationBackup, ConfigItemTypes.Source), new List<string>(){ "{0} [Sources] AS {2} ON {2}.[SourceId] = {1}.[SourceId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.LogPoint, ConfigItemTypes.EndPoint), new List<string>(){ "{0} [EndPoints] AS {2} ON {2}.[EndPointId] = {1}.[EndPointId]" } },
            { new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.LogPoint, ConfigItemTypes.MessageType), new List<string>(){ "{0} [MessageTypes] AS {2} ON {2}.[MessageTypeId] = {1}.[MessageTypeId]" } }
        };

        /// <summary>
        /// Table with alias per type. MonitorView and LogView map to the same [MessageViews] table,
        /// and CreateWhere separates them by MessageViewType.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> TableNames = new Dictionary<ConfigItemTypes, string>()
        {
            { ConfigItemTypes.Integration, "[Integrations] AS {0}" },
            { ConfigItemTypes.System, "[Systems] AS {0}" },
            { ConfigItemTypes.Service, "[Services] AS {0}" },
            { ConfigItemTypes.Contract, "[Contracts] AS {0}" },
            { ConfigItemTypes.MessageType, "[MessageTypes] AS {0}" },
            { ConfigItemTypes.EndPoint, "[EndPoints] AS {0}" },
            { ConfigItemTypes.LogPoint, "[LogPoints] AS {0}" },
            { ConfigItemTypes.Article, "[Articles] AS {0}" },
            { ConfigItemTypes.ArticleTag, "[ArticleTags] AS {0}" },
            { ConfigItemTypes.MonitorView, "[MessageViews] AS {0}" },
            { ConfigItemTypes.LogView, "[MessageViews] AS {0}" },
            { ConfigItemTypes.Role, "[Roles] AS {0}" },
            { ConfigItemTypes.Source, "[Sources] AS {0}" },
            { ConfigItemTypes.SourceConfigurationBackup, "[SourceConfigurationBackups] AS {0}" }
        };

        /// <summary>
        /// Fixed aliases per type. The generated SQL uses them unbracketed in column references and
        /// bracketed as "[SY]" in the paged query, and GetJoinTable relies on them matching.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ShortNames = new Dictionary<ConfigItemTypes, string>()
        {
            { ConfigItemTypes.Integration, "I" },
            { ConfigItemTypes.System, "SY" },
            { ConfigItemTypes.Service, "S" },
            { ConfigItemTypes.Contract, "C" },
            { ConfigItemTypes.MessageType, "MT" },
            { ConfigItemTypes.EndPoint, "EP" },
            { ConfigItemTypes.LogPoint, "LP" },
            { ConfigItemTypes.Article, "A" },
            { ConfigItemTypes.ArticleTag, "AT" },
            { ConfigItemTypes.MonitorView, "MV" },
            { ConfigItemTypes.LogView, "LV" },
            { ConfigItemTypes.Role, "R" },
            { ConfigItemTypes.Source, "MA" },
            { ConfigItemTypes.SourceConfigurationBackup, "MACB" }
        };

        /// <summary>
        /// Builds the full WHERE text, ending in a line break, or returns "" when no condition
        /// applies. Join lines that the filters need are added to the caller's join list.
        /// </summary>
        private string CreateWhere(ConfigItemTypes type, string shortName, List<IQueryWhere> queryWhere, List<string> join)
        {
            var whereClauses = new List<string>();
            // MonitorView and LogView share one table, so each is limited to its own rows:
            // MessageViewType 2 for monitor views and below 2 for log views.
            if (type.Equals(ConfigItemTypes.MonitorView))
            {
                whereClauses.Add(shortName + ".[MessageViewType] = 2");
            }
            else if(type.Equals(ConfigItemTypes.LogView))
            {
                whereClauses.Add(shortName + ".[MessageViewType] < 2");
            }

            RecursiveWhere(type, shortName, queryWhere, whereClauses, join);

            var where = new StringBuilder();
            // Aggregate throws on an empty sequence, so the clause is built only when at least one
            // condition exists.
            if (whereClauses.Count > 0)
            {
                _ = where.AppendLine("WHERE");
                // Distinct drops repeated conditions, such as the MessageViewType check that
                // MonitorViewWhere adds again. The remaining conditions are joined with AND. For
                // example, ["SY.[SystemId] = 4", "SY.[Name] LIKE @value1 ESCAPE '\'"] becomes
                // "SY.[SystemId] = 4 AND SY.[Name] LIKE @value1 ESCAPE '\'".
                _ = where.AppendLine(whereClauses.Distinct().Aggregate((c, n) => c + " AND " + n));
            }

            return where.ToString();
        }

        /// <summary>
        /// Walks one level of filters for the given type, then recurses into each item's Joins with
        /// the item's own type and alias as the new base. A null or empty list adds nothing, so the
        /// recursion stops at leaves.
        /// </summary>
        private void RecursiveWhere(ConfigItemTypes type, string shortName, List<IQueryWhere> queryWhere, List<string> where, List<string> join)
        {
            if (queryWhere is object)
            {
                // Groups are keyed on each item's runtime class, for example ItemWhere or
                // ItemIdWhere. The per-type handlers branch on that key and cast the whole group
                // to it.
                foreach (var group in queryWhere.GroupBy(qw => qw.GetType()))
                {
                    foreach (var item in group)
                    {
                        // IncludeDeletedWhere is handled for any base type. When it targets a
                        // related type, that type's table is joined in with an inner JOIN so its
                        // alias exists for the condition.
                        if (group.Key.Equals(typeof(IncludeDeletedWhere)))
                        {
                            if (type == item.Type)
                            {
                                where.IncludeDeleted(shortName, item);
                            }
                            else
                            {
                                where.IncludeDeleted(GetShortName(item.Type), item);
                                join.AddRange(GetJoinTable("JOIN", type, item.Type, shortName));
                            }
                        }
                        else if (type.Equals(ConfigItemTypes.Article))
                        {
                            // Each handler receives the whole group, not just the current item,
                            // and it runs once for every item in the group. The Distinct calls on
                            // the where and join lists collapse the repeated conditions and joins.
                            ArticleWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.MonitorView))
                        {
                            MonitorViewWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.SourceConfigurationBackup))
                        {
                            MonitorAgentConfigurationBackupWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.LogPoint))
                        {
                            LogPointWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.Contract))
                        {
                            ContractWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.Service))
                        {
                            ServiceWhere(shortName, where, join, group);
                        }
                        else if (type.Equals(ConfigItemTypes.System))
                        {
                            SystemWhere(shortName, where, join, group);
                        }
                        else
                        {
                            // Base types without a handler, such as Role or EndPoint, cannot be
                            // filtered except through IncludeDeletedWhere.
                            throw new NotImplementedException($"Could not check where for {type}");
                        }

                        // Nested filters are evaluated against the item's type. For example, an
                        // ItemWhere of type Service nested under a System filter is handled by
                        // ServiceWhere with alias "S".
                        RecursiveWhere(item.Type, GetShortName(item.Type), item.Joins, where, join);
                    }
                }
            }
        }

        /// <summary>
        /// Filters for System queries. ItemWhere can target System itself or join Service or
        /// Contract to match on their ids and names. ItemIdWhere supports only Contract.
        /// IntItemPropertyWhere compares System's own int columns.
        /// </summary>
        private void SystemWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                // Grouping by target type lets one group's ids merge into a single IN list. For
                // example, three ItemWhere values for Service with ids 1, 2 and 3 give
                // "S.[ServiceId] IN (1,2,3)".
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.System))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Service))
                    {
                        // Related-type filters need that type's table joined first, because the
                        // condition is written against its alias ("S" here), not against "SY".
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.System, innerGroup.Key, shortName));
                        var serviceShortName = GetShortName(ConfigItemTypes.Service);
                        CreateItemWhere(serviceShortName, where, innerGroup, "ServiceId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.System, innerGroup.Key, shortName));
                        var contractShortName = GetShortName(ConfigItemTypes.Contract);
                        CreateItemWhere(contractShortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                // ItemIdWhere for Contract compares "SY.[ContractId]", which is the alias passed
                // in here, and no join is added.
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if(innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(IntItemPropertyWhere)))
            {
                // Grouping on both type and property name gives one condition per column. For
                // example, values 3 and 5 for Status give "SY.[Status] IN (3,5)".
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList().GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    // Groups for other types have no else branch, so they are skipped without
                    // error, unlike the other filter kinds.
                    if (innerGroup.Key.Type.Equals(ConfigItemTypes.System))
                    {
                        CreateItemIntWhere(shortName, where, innerGroup, innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                // Any other filter class, such as ItemTitleWhere, throws for System.
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for Service queries, shaped like SystemWhere. ItemWhere can target Service
        /// itself, or System and Contract through their join lines. ItemIdWhere supports only
        /// Contract. IntItemPropertyWhere is limited to Service's own columns.
        /// </summary>
        private void ServiceWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.Service))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ServiceId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.System))
                    {
                        // Uses the (Service, System) join entry, which links on SystemId, so the
                        // filter is then written against the "SY" alias.
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Service, innerGroup.Key, shortName));
                        var systemShortName = GetShortName(ConfigItemTypes.System);
                        CreateItemWhere(systemShortName, where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Service, innerGroup.Key, shortName));
                        var contractShortName = GetShortName(ConfigItemTypes.Contract);
                        CreateItemWhere(contractShortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if(innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(IntItemPropertyWhere)))
            {
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList().GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    if (innerGroup.Key.Type.Equals(ConfigItemTypes.Service))
                    {
                        CreateItemIntWhere(shortName, where, innerGroup, innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for Contract queries. System and Service filters compare Contract's own SystemId
        /// and ServiceId columns, so unlike SystemWhere and ServiceWhere no join is ever added
        /// here.
        /// </summary>
        private void ContractWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.System))
                    {
                        // The Contract alias is passed, so a System filter gives "C.[SystemId] =
                        // …". Any Name or Description text in these items is matched against the
                        // contract's own columns too.
                        CreateItemWhere(shortName, where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Service))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ServiceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if(innerGroup.Key.Equals(ConfigItemTypes.Contract))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(IntItemPropertyWhere)))
            {
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList().GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    if (innerGroup.Key.Type.Equals(ConfigItemTypes.Contract))
                    {
                        CreateItemIntWhere(shortName, where, innerGroup, innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for LogPoint queries, which accept only id filters on the log point's own
        /// columns. Any ItemWhere throws as soon as its first group is reached.
        /// </summary>
        private void LogPointWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.LogPoint))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "LogPointId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.MessageType))
                    {
                        // The MessageType id is matched on LogPoint's own MessageTypeId column, so
                        // no join is needed.
                        CreateItemIdWhere(shortName, where, innerGroup, "MessageTypeId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for SourceConfigurationBackup queries. A backup matches on its own id, or on its
        /// Source through a join that is built here rather than taken from JoinTableNames.
        /// </summary>
        private void MonitorAgentConfigurationBackupWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.SourceConfigurationBackup))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "SourceConfigurationBackupId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Source))
                    {
                        var sourceShortName = GetShortName(ConfigItemTypes.Source);
                        var sourceTable = GetTable(ConfigItemTypes.Source, sourceShortName);
                        // For example, the result is "JOIN [Sources] AS MA ON MA.[SourceId] =
                        // MACB.[SourceId]". This also lets the Name and Description conditions
                        // that follow be written against "MA".
                        join.Add("JOIN " + sourceTable + " ON " + sourceShortName + ".[SourceId] = " + shortName + ".[SourceId]");
                        CreateItemWhere(sourceShortName, where, innerGroup, "SourceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.SourceConfigurationBackup))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "SourceConfigurationBackupId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Source))
                    {
                        var sourceShortName = GetShortName(ConfigItemTypes.Source);
                        var sourceTable = GetTable(ConfigItemTypes.Source, sourceShortName);
                        join.Add("JOIN " + sourceTable + " ON " + sourceShortName + ".[SourceId] = " + shortName + ".[SourceId]");
                        CreateItemIdWhere(sourceShortName, where, innerGroup, "SourceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for MonitorView queries. Integration and Role filters go through the view's
        /// bridge tables.
        /// </summary>
        private void MonitorViewWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            where.Add(shortName + ".[MessageViewType] = 2");

            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.MonitorView))
                    {
                        CreateItemWhere(shortName, where, innerGroup, "MessageViewId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Integration))
                    {
                        // Name and Description matching needs the Integrations table itself, so
                        // both the bridge [IIMV] and the table are joined, and the conditions use
                        // the "I" alias.
                        join.Add("JOIN [IntegrationsInMessageViews] AS [IIMV] ON IIMV.[MessageViewId] = " + shortName + ".[MessageViewId]");
                        var integrationShortName = GetShortName(ConfigItemTypes.Integration);
                        var integrationTable = GetTable(ConfigItemTypes.Integration, integrationShortName);
                        join.Add("JOIN " + integrationTable + " ON " + integrationShortName + ".[IntegrationId] = IIMV.[IntegrationId]");
                        CreateItemWhere(integrationShortName, where, innerGroup, "IntegrationId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Role))
                    {
                        join.Add("JOIN [RolesInMessageViews] AS [RIMV] ON RIMV.[MessageViewId] = " + shortName + ".[MessageViewId]");
                        var roleShortName = GetShortName(ConfigItemTypes.Role);
                        var roleTable = GetTable(ConfigItemTypes.Role, roleShortName);
                        join.Add("JOIN " + roleTable + " ON " + roleShortName + ".[RoleId] = RIMV.[RoleId]");
                        CreateItemWhere(roleShortName, where, innerGroup, "RoleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.MonitorView))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "MessageViewId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Integration))
                    {
                        join.Add("JOIN [IntegrationsInMessageViews] AS [IIMV] ON IIMV.[MessageViewId] = " + shortName + ".[MessageViewId]");
                        // A bare id filter can be checked on the bridge's IntegrationId column, so
                        // the Integrations table is not joined here.
                        CreateItemIdWhere("IIMV", where, innerGroup, "IntegrationId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.Role))
                    {
                        join.Add("JOIN [RolesInMessageViews] AS [RIMV] ON RIMV.[MessageViewId] = " + shortName + ".[MessageViewId]");
                        // Same approach as the integration id filter: the role id is checked on
                        // the [RIMV] bridge without joining [Roles].
                        CreateItemIdWhere("RIMV", where, innerGroup, "RoleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Filters for Article queries. Tag filters go through the [ATIA] bridge table, and Title
        /// text comes from ItemTitleWhere.
        /// </summary>
        private void ArticleWhere(string shortName, List<string> where, List<string> join, IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key.Equals(typeof(ItemWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.ArticleTag))
                    {
                        var articleTagShortName = GetShortName(ConfigItemTypes.ArticleTag);
                        // The substring checks stop a second [ATIA] or [ArticleTags] join from
                        // being added when the include joins or an earlier tag filter already put
                        // one in the list. Two joins with the same alias would make the statement
                        // fail.
                        if (!join.Any(j => j.Contains("AS [ATIA]")))
                        {
                            join.Add("JOIN [ArticleTagsInArticles] AS [ATIA] ON ATIA.[ArticleId] = " + shortName + ".[ArticleId]");
                        }
                        // "[ArticleTags]" with its closing bracket does not match
                        // "[ArticleTagsInArticles]", so this test looks only for the tag table
                        // join.
                        if (!join.Any(j => j.Contains("[ArticleTags]")))
                        {
                            var articleTagTable = GetTable(ConfigItemTypes.ArticleTag, articleTagShortName);
                            join.Add("JOIN " + articleTagTable + " ON " + articleTagShortName + ".[ArticleTagId] = ATIA.[ArticleTagId]");
                        }
                        CreateItemWhere(articleTagShortName, where, innerGroup, "ArticleTagId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemTitleWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemTitleWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.Article))
                    {
                        // Uses the ItemTitleWhere overload, so Article ids become an ArticleId
                        // condition and the Title text becomes a LIKE.
                        CreateItemWhere(shortName, where, innerGroup, "ArticleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key.Equals(typeof(ItemIdWhere)))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key.Equals(ConfigItemTypes.Article))
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ArticleId");
                    }
                    else if (innerGroup.Key.Equals(ConfigItemTypes.ArticleTag))
                    {
                        if (!join.Any(j => j.Contains("AS [ATIA]")))
                        {
                            join.Add("JOIN [ArticleTagsInArticles] AS [ATIA] ON ATIA.[ArticleId] = " + shortName + ".[ArticleId]");
                        }
                        // A tag id filter needs only the bridge, and it compares
                        // [ATIA].[ArticleTagId].
                        CreateItemIdWhere("ATIA", where, innerGroup, "ArticleTagId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Writes an equality or IN condition with the int values as literals in the text. The
        /// groups passed in come from GroupBy and are never empty, so Single gets exactly one item
        /// when the count is not above 1.
        /// </summary>
        private void CreateItemIntWhere(string shortName, List<string> where, IEnumerable<IntItemPropertyWhere> items, string propertyName)
        {
            if (items.Count() > 1)
            {
                // For example, values 3, 5 and 5 give "3,5,5". Duplicates are kept.
                var items2 = items.Select(i => $"{i.Value}").Aggregate((c, n) => c + "," + n);
                where.Add($"{shortName}.[{propertyName}] IN ({items2})");
            }
            else
            {
                where.Add($"{shortName}.[{propertyName}] = {items.Single().Value}");
            }
        }

        /// <summary>
        /// Adds one condition for the items that carry an id, written as a literal. It adds nothing
        /// when every Id is null. ItemWhere and ItemTitleWhere groups also reach this method
        /// through IGrouping's covariance, so their ids are handled here too.
        /// </summary>
        private void CreateItemIdWhere(string shortName, List<string> where, IGrouping<ConfigItemTypes, ItemIdWhere> innerGroup, string propertyName)
        {
            // Deferred LINQ query. Each Count, Select and Single call below runs it again over the
            // group.
            var validGroup = innerGroup.Where(i => i.Id.HasValue);
            if (validGroup.Count() > 0)
            {
                if (validGroup.Count() > 1)
                {
                    // For example, ids 4, null and 9 give "S.[ServiceId] IN (4,9)". One id gives
                    // "S.[ServiceId] = 4".
                    var items = validGroup.Select(i => $"{i.Id}").Aggregate((c, n) => c + "," + n);
                    where.Add($"{shortName}.[{propertyName}] IN ({items})");
                }
                else
                {
                    where.Add($"{shortName}.[{propertyName}] = {validGroup.Single().Id}");
                }
            }
        }

        /// <summary>
        /// Adds the id condition first, then one or two LIKE conditions per item from Name and
        /// Description. Every LIKE gets a new parameter.
        /// </summary>
        private void CreateItemWhere(string shortName, List<string> where, IGrouping<ConfigItemTypes, ItemWhere> innerGroup, string propertyName)
        {
            CreateItemIdWhere(shortName, where, innerGroup, propertyName);

            foreach (var item in innerGroup)
            {
                // Article tags are matched on Name only, and any Description is ignored.
                if (innerGroup.Key.Equals(ConfigItemTypes.ArticleTag))
                {
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        where.Add(CreateLikeEscaped(shortName + ".[Name] {0}", item.Name));
                    }
                }
                else
                {
                    // When Name and Description are both set and Strings.Compare returns true for
                    // them, a single parameter is matched against either column with OR. The
                    // bracket keeps the OR from mixing with the surrounding ANDs.
                    if ((!string.IsNullOrEmpty(item.Name)) && (!string.IsNullOrEmpty(item.Description)) && Strings.Compare(item.Name, item.Description))
                    {
                        where.Add(CreateLikeEscaped("(" + shortName + ".[Name] {0} OR " + shortName + ".[Description] {0})", item.Name));
                    }
                    else
                    {
                        // Otherwise each non-empty value gets its own LIKE, and because all
                        // conditions are ANDed the item must match both columns.
                        if (!string.IsNullOrEmpty(item.Name))
                        {
                            where.Add(CreateLikeEscaped(shortName + ".[Name] {0}", item.Name));
                        }

                        if (!string.IsNullOrEmpty(item.Description))
                        {
                            where.Add(CreateLikeEscaped(shortName + ".[Description] {0}", item.Description));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Title variant for Article: the id condition first, then a contains-match on Title for
        /// each item with a non-empty Title.
        /// </summary>
        private void CreateItemWhere(string shortName, List<string> where, IGrouping<ConfigItemTypes, ItemTitleWhere> innerGroup, string propertyName)
        {
            CreateItemIdWhere(shortName, where, innerGroup, propertyName);

            foreach (var item in innerGroup)
            {
                if (!string.IsNullOrEmpty(item.Title))
                {
                    where.Add(CreateLikeEscaped(shortName + ".[Title] {0}", item.Title));
                }
            }
        }

        internal string CreateLikeEscaped(string format, string value)
        {
            // The pre-increment makes numbering start at @value1, and every call gets a new name,
            // even for a value already added.
            var parameterName = $"@value{++ParametersCount}";
            Parameters.Add(parameterName, "%" + value + "%", DbType.String);
            // The returned text goes into the where list. The parameter is already in Parameters,
            // so the two stay paired.
            return string.Format(format, "LIKE " + parameterName + " ESCAPE '\\'");
        }

        /// <summary>
        /// Returns everything appended so far. The text is meant to run with Parameters.
        /// </summary>
        public override string ToString()
        {
            return sql.ToString();
        }
    }
}
