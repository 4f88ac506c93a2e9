/*
 * Pins the SQL text that QueryBuilder produces for selects, counts and soft deletes of
 * configuration items, comparing after Sql has collapsed whitespace. Filters arrive as IQueryWhere
 * objects. A filter on a related type adds a join, text filters become LIKE parameters named
 * @value1, @value2 and so on, and combinations the builder does not support throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VALRITO.Libraries.DAL.Helpers;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using Xunit;

namespace Backend.Tests.Dal
{
    public class QueryBuilderTests
    {
        /// <summary>
        /// Layout whitespace is not part of the contract, so every run of it is reduced to one
        /// space before comparing.
        /// </summary>
        private static string Sql(QueryBuilder qb) => Regex.Replace(qb.ToString(), @"\s+", " ").Trim();

        private static List<IQueryWhere> Where(params IQueryWhere[] w) => new List<IQueryWhere>(w);

        [Fact]
        public void Select_FiltersByNameThroughLikeParameter()
        {
            var qb = new QueryBuilder("me");
            qb.Select(ConfigItemTypes.System, new ItemSelect(ConfigItemTypes.System), Where(new ItemWhere { Type = ConfigItemTypes.System, Name = "erp" }), null);

            Assert.Equal("SELECT SY.[SystemId],SY.[Name],SY.[Description],SY.[WebSite],SY.[IsActive],SY.[IsDeleted],SY.[CreatedBy],SY.[Created],SY.[ChangedBy],SY.[Changed],SY.[Timestamp]"
                + " FROM [Systems] AS SY WHERE SY.[Name] LIKE @value1 ESCAPE '\\' ORDER BY SY.[Name]", Sql(qb));
            // The name is wrapped in % on both sides, so the filter matches it anywhere in the
            // column.
            Assert.Equal("%erp%", qb.Parameters.Get<string>("@value1"));
        }

        [Fact]
        public void Select_PagedWithJoinFiltersIdsFirst()
        {
            var qb = new QueryBuilder("me");
            // Page 2 of 10 items selects row numbers (2 - 1) * 10 + 1 = 11 through 2 * 10 = 20,
            // and the false flag gives the DESC order.
            qb.Select(ConfigItemTypes.MonitorView, new ItemSelect(ConfigItemTypes.MonitorView), Where(new ItemIdWhere(ConfigItemTypes.Integration, 5)),
                new OrderedPagedResult(false, "MV.[Name]") { NumberOfItems = 10, Page = 2 });

            var sql = Sql(qb);
            // Distinct ids are found first so the join to the link table cannot repeat a view.
            // Only then is each id joined back for ROW_NUMBER.
            Assert.StartsWith(";WITH[SelectResult] AS (SELECT DISTINCT MV.[MessageViewId] AS [Id] FROM [MessageViews] AS MV"
                + " JOIN [IntegrationsInMessageViews] AS [IIMV] ON IIMV.[MessageViewId] = MV.[MessageViewId]"
                + " WHERE MV.[MessageViewType] = 2 AND IIMV.[IntegrationId] = 5 ),"
                + "[PagedResult] AS (SELECT [MV].*, ROW_NUMBER() OVER(ORDER BY MV.[Name] DESC) AS [RowNumber]"
                + " FROM [SelectResult] JOIN [MessageViews] AS MV ON MV.[MessageViewId] = [Id] ) SELECT MV.[MessageViewId],", sql);
            Assert.EndsWith(" FROM [PagedResult] AS [MV] WHERE [RowNumber] BETWEEN 11 AND 20 ORDER BY [RowNumber]", sql);
        }

        [Fact]
        public void Select_SystemsFilteredByServiceName_JoinsServices()
        {
            var qb = new QueryBuilder("me");
            // A filter typed as Service on a System select compares the service name, so Services
            // is joined on SystemId.
            qb.Select(ConfigItemTypes.System, new ItemSelect(ConfigItemTypes.System), Where(new ItemWhere { Type = ConfigItemTypes.Service, Name = "billing" }), null);

            Assert.EndsWith(" FROM [Systems] AS SY JOIN [Services] AS S ON S.[SystemId] = SY.[SystemId] WHERE S.[Name] LIKE @value1 ESCAPE '\\' ORDER BY SY.[Name]", Sql(qb));
        }

        [Fact]
        public void Select_ArticlesWithTagsFilteredByTagName_JoinsTagsOnce()
        {
            var qb = new QueryBuilder("me");
            qb.Select(ConfigItemTypes.Article, new ItemSelect(ConfigItemTypes.Article) { Included = new List<ItemSelect> { new ItemSelect(ConfigItemTypes.ArticleTag) } },
                Where(new ItemWhere { Type = ConfigItemTypes.ArticleTag, Name = "sap" }), null);

            var sql = Sql(qb);
            // Including tags and filtering by tag name both need the tag link table. Its alias
            // must appear once, so the two needs share a single join.
            Assert.Single(Regex.Matches(sql, @"AS \[ATIA\]"));
            Assert.Contains("WHERE AT.[Name] LIKE @value1", sql);
        }

        [Theory]
        [InlineData("erp", "erp", "(SY.[Name] LIKE @value1 ESCAPE '\\' OR SY.[Description] LIKE @value1 ESCAPE '\\')", 1)]
        [InlineData("erp", "crm", "SY.[Name] LIKE @value1 ESCAPE '\\' AND SY.[Description] LIKE @value2 ESCAPE '\\'", 2)]
        public void Select_NameAndDescription_SharesOneParameterOnlyWhenEqual(string name, string description, string expectedWhere, int parameters)
        {
            var qb = new QueryBuilder("me");
            qb.Select(ConfigItemTypes.System, new ItemSelect(ConfigItemTypes.System), Where(new ItemWhere { Type = ConfigItemTypes.System, Name = name, Description = description }), null);

            // Equal name and description share @value1 in an OR, while different ones get their
            // own parameters joined with AND.
            Assert.Contains("WHERE " + expectedWhere + " ORDER BY", Sql(qb));
            Assert.Equal(parameters, qb.ParametersCount);
        }

        [Theory]
        [InlineData(false, " WHERE R.[IsDeleted] = 0")]
        [InlineData(true, "")]
        public void Select_IncludeDeletedWhere_LeavesOutDeletedUnlessAsked(bool includeDeleted, string expectedWhere)
        {
            var qb = new QueryBuilder("me");
            qb.Select(ConfigItemTypes.Role, new ItemSelect(ConfigItemTypes.Role), Where(new IncludeDeletedWhere { Type = ConfigItemTypes.Role, Value = includeDeleted }), null);

            Assert.EndsWith("FROM [Roles] AS R" + expectedWhere + " ORDER BY R.[Name]", Sql(qb));
        }

        [Fact]
        public void Count_DistinctOverJoinsElseCountOne()
        {
            var joined = new QueryBuilder("me");
            // IncludeDeletedWhere left at its default Value adds the IsDeleted = 0 filter, here on
            // Services. That filter forces the join and so the DISTINCT count.
            joined.Count(ConfigItemTypes.System, Where(new IncludeDeletedWhere { Type = ConfigItemTypes.Service }));
            var plain = new QueryBuilder("me");
            plain.Count(ConfigItemTypes.Role, null);

            Assert.Equal("SELECT COUNT(DISTINCT SY.[SystemId]) FROM [Systems] AS SY JOIN [Services] AS S ON S.[SystemId] = SY.[SystemId] WHERE S.[IsDeleted] = 0", Sql(joined));
            Assert.Equal("SELECT COUNT(1) FROM [Roles] AS R", Sql(plain));
        }

        [Fact]
        public void SetIsDelete_UpdatesOnlyRowsNotYetInThatState()
        {
            var qb = new QueryBuilder("me");
            qb.SetIsDelete(ConfigItemTypes.Article, Where(new ItemIdWhere(ConfigItemTypes.Article, 7), new ItemIdWhere(ConfigItemTypes.Article, 9)), true);
            var all = new QueryBuilder("me");
            all.SetIsDelete(ConfigItemTypes.Role, null, false);

            // The ids become an IN list, and rows already in the target state are skipped by the
            // <> test. ChangedBy takes the user given to the constructor through @currentUser.
            Assert.Equal("UPDATE A SET A.[IsDeleted] = 1, A.[ChangedBy] = @currentUser, A.[Changed] = SYSUTCDATETIME() FROM [Articles] AS A WHERE A.[ArticleId] IN (7,9) AND A.[IsDeleted] <> 1", Sql(qb));
            Assert.Equal("me", qb.Parameters.Get<string>("currentUser"));
            // With no filters, every row of the table not yet in that state is updated.
            Assert.EndsWith("FROM [Roles] AS R WHERE R.[IsDeleted] <> 0", Sql(all));
        }

        [Fact]
        public void UnsupportedTypesAndFilters_Throw()
        {
            // A soft delete of log points, an id filter on roles and a count of domains are all
            // outside what the builder supports.
            Assert.Throws<NotImplementedException>(() => new QueryBuilder("me").SetIsDelete(ConfigItemTypes.LogPoint, null, true));
            Assert.Throws<NotImplementedException>(() => new QueryBuilder("me").Select(ConfigItemTypes.Role, new ItemSelect(ConfigItemTypes.Role), Where(new ItemIdWhere(ConfigItemTypes.Role, 1)), null));
            Assert.Throws<NotImplementedException>(() => new QueryBuilder("me").Count(ConfigItemTypes.Domain, null));
        }
    }
}
