/*
 * Adds a soft-delete filter to a list of SQL WHERE fragments unless the query asks for deleted
 * rows.
 */
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Libraries.DAL.Helpers
{
    internal static class QueryBuilderExtentions
    {
        internal static void IncludeDeleted(List<string> where, string shortName, IQueryWhere query)
        {
            // The cast throws unless query is an IncludeDeletedWhere; when Value is false and
            // shortName is "u", this adds "u.[IsDeleted] = 0".
            if (!((IncludeDeletedWhere)query).Value)
            {
                where.Add($"{shortName}.[IsDeleted] = 0");
            }
        }
    }
}
