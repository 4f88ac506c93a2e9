/*
 * A query condition node for one ConfigItemTypes kind, with further nodes in Joins, forming a
 * tree.
 */
using VALRITO.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Queries.Interfaces
{
    public interface IQueryWhere
    {
        ConfigItemTypes Type { get; set; }

        List<IQueryWhere> Joins { get; set; }
    }
}
