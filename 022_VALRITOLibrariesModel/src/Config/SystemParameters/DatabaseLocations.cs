/*
 * List of database configurations plus the last deployed order number.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public class DatabaseLocations
    {
        public List<DatabaseConfiguration> Configurations { get; set; }
        public int LastOrderDeployed { get; set; }

    }
}
