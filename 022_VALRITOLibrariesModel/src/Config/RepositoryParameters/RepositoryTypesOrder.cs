/*
 * SortedList keeps the entries in ascending key order, and adding a duplicate key throws.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.RepositoryParameters
{
    public class RepositoryTypesOrder
    {
        public SortedList<int, RepositoryTypes> Order { get; set; }
    }
}
