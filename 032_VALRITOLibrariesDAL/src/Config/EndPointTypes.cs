using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Data access for EndPointTypes
    /// </summary>
    public class EndPointTypes : DataAccess
    {
        /// <summary>
        /// Connection string and acting user are handed to the DataAccess base; currentUser is what
        /// write procedures receive as the domain user.
        /// </summary>
        public EndPointTypes(string connectionString, string currentUser)
            : base(connectionString, currentUser) { }

        #region SelectMethods
        /// <summary>
        /// Loads all end point types.
        /// </summary>
        /// <returns>List of all end point types</returns>
        public IEnumerable<EndPointType> SelectAll()
        {
            return Query(null, "cnfg_EndPointTypes_SelectAll");
        }
        /// <summary>
        /// Loads end point type by id.
        /// </summary>
        /// <returns>End point type data</returns>
        public EndPointType SelectById(int endPointTypeId)
        {
            // A missing id yields null, because FirstOrDefault is taken over an empty result.
            var p = new DynamicParameters();

            p.Add("@endPointTypeId", endPointTypeId);

            return Query(p, "cnfg_EndPointTypes_SelectById").FirstOrDefault();
        }
        /// <summary>
        /// Loads all end point types.
        /// </summary>
        /// <param name="numberOfItems">Number Of Items Per Page</param>
        /// <param name="page">Current Page Index</param>
        /// <param name="filter">searches for title or description</param>
        /// <returns>List of all end point types</returns>
        public IEnumerable<EndPointType> SelectAll(int numberOfItems, int page, string filter = "")
        {
            // Paging values are passed to the procedure exactly as given; this method neither
            // checks nor adjusts them.
            var p = new DynamicParameters();

            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // A null, empty or whitespace filter leaves @filter off entirely, so the procedure
            // uses its own default rather than receiving an empty string.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            return Query(p, "cnfg_EndPointTypes_SelectAll");
        }
        /// <summary>
        /// Loads all end point types with their corresponding endpoints
        /// </summary>
        /// <param name="numberOfItems">Number Of Items Per Page</param>
        /// <param name="page">Current Page Index</param>
        /// <param name="filter">searches for title or description</param>
        /// <returns>List of all end point types</returns>
        public IEnumerable<EndPointType> SelectAllWithEndPoints(bool includeDeleted, int numberOfItems, int page, string filter = "")
        {
            // Calls the same procedure as the paged SelectAll, with an added
            // @includeDeletedEndPoints flag; the procedure must accept that parameter.
            var p = new DynamicParameters();

            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeletedEndPoints", includeDeleted);
            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            return Query(p, "cnfg_EndPointTypes_SelectAll");
        }
        /// <summary>
        /// Counts the rows
        /// </summary>
        /// <param name="filter">searches the titles or description for this value</param>
        /// <returns>integer</returns>
        public int CountAll(string filter = "")
        {
            // The filter rule here matches SelectAll, so counts and pages agree for the same
            // filter.
            DynamicParameters p = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }
            return this.Count(p, "cnfg_EndPointTypes_CountAll");
        }
        /// <summary>
        /// Counts the rows
        /// </summary>
        /// <param name="filter">searches the titles or description for this value</param>
        /// <returns>integer</returns>
        public int CountAllWithEndPoints(bool includeDeleted, string filter = "")
        {
            // Uses the same count procedure as CountAll, with the deleted flag added to match
            // SelectAllWithEndPoints.
            DynamicParameters p = new DynamicParameters();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }
            p.Add("@includeDeletedEndPoints", includeDeleted);

            return Count(p, "cnfg_EndPointTypes_CountAll");
        }
        #endregion

        #region helperMethods
        /// <summary>
        /// General Purpose Query Method
        /// </summary>
        /// <param name="p">dynamic parameters</param>
        /// <param name="procedureName">stored procedure name</param>
        /// <returns>IENumerable<EndPointType></returns>
        private IEnumerable<EndPointType> Query(DynamicParameters p, string procedureName)
        {
            // Dapper's Query buffers all rows by default, so the result is complete before the
            // connection is disposed.
            using (SqlConnection conn = this.GetSqlConnection())
            {
                var result = conn.Query<EndPointType>(procedureName, p, commandType: CommandType.StoredProcedure);
                return result;
            }
        }
        #endregion
    }
}
