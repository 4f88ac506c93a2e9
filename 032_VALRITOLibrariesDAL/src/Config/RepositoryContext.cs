/*
 * Reads the tree of repository items below the given item ids, down a set number of levels, from
 * one stored procedure that may return several result sets. Every result set is read as TreeItem
 * rows and flattened into one list in the order the sets arrive.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    public class RepositoryContext : DataAccess
    {
        public RepositoryContext(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        public List<TreeItem> SelectTreeDescending(List<int> itemIds, RepositoryTypes repositoryType, int recursions = 2, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();
            // itemIds is attached through IdArrayTableType under the name itemIds, and
            // repositoryType is sent as its integer value. By default two levels are read and
            // deleted items are left out.
            IdArrayTableType.AddIdTable(p, itemIds, "itemIds");
            p.Add("@repositoryType", (int)repositoryType);
            p.Add("@recursions", recursions);
            p.Add("@includeDeleted", includeDeleted);

            return QueryMultiSelect(p, "cnfg_Repository_SelectTreeDescending");
        }

        private List<TreeItem> QueryMultiSelect(DynamicParameters p, string procedureName)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                SqlMapper.GridReader grid = conn.QueryMultiple(procedureName, p, commandType: CommandType.StoredProcedure);
                List<TreeItem> curatedTreeList = new List<TreeItem>();
                // Reads result sets until the grid reports none left, so any number of sets is
                // appended in order. For example, sets of 3 and 5 rows give a list of 8.
                while (!grid.IsConsumed)
                {
                    List<TreeItem> curatedTree = grid.Read<TreeItem>().ToList();
                    curatedTreeList.AddRange(curatedTree);
                }
                return curatedTreeList;
            }
        }

        /// <summary>
        /// Dapper maps result columns to these properties by name.
        /// </summary>
        public class TreeItem
        {
            public int ItemId { get; set; }
            public string Name { get; set; }
            public int RepositoryType { get; set; }
            public int ParentId { get; set; }
            public int ParentRepositoryType { get; set; }
        }
    }
}
