/*
 * Appends an IsDeleted = 0 condition for the given table alias unless the query, cast to
 * IncludeDeletedWhere, asks to include deleted rows.
 */
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Libraries.DAL.Helpers
{
  internal static class QueryBuilderExtensions
  {
    internal static void IncludeDeleted(this List<string> where, string shortName, IQueryWhere query)
    {
      if (!((IncludeDeletedWhere)query).Value)
        where.Add($"{shortName}.[IsDeleted] = 0");
    }
  }
}
