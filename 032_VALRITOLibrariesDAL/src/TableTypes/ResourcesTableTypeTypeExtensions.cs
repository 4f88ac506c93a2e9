/*
 * Adds a list of resources to Dapper parameters as a table-valued parameter, named @resources by
 * default. A null or empty list sends an empty table instead, so the parameter is always supplied.
 */
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Dapper;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.DAL.TableTypes
{
	public static class ResourcesTableTypeTypeExtensions
	{
		public static void AddResourcesTable(this DynamicParameters p, List<Resource> list, string name = "resources")
		{
			if (list != null && list.Count() > 0)
				p.Add("@" + name, ResourcesTableType.Create(list), DbType.Object);
			else
				p.Add("@" + name, ResourcesTableType.CreateEmpty(), DbType.Object);
		}
	}
}
