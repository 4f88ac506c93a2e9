using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    /// <summary>
    /// Data access for EventDetails
    /// </summary>
    public class EventDetails : DataAccess
    {
        public EventDetails(string connectionString, string currentUser)
            : base(connectionString, currentUser) { }

        /// <summary>
        /// The true argument turns any call to this member into a compile error, so callers must
        /// move to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public EventDetail SelectByKey(int eventDetailId)
        {
            return SelectById(eventDetailId);
        }

        /// <summary>
        /// Calls the ByKey procedure under the newer method name; returns null if no row matches.
        /// </summary>
        public EventDetail SelectById(int eventDetailId)
        {
            var p = new DynamicParameters();

            p.Add("@eventDetailId", eventDetailId);

            return this.Query(p, "cnfg_EventDetails_SelectByKey").FirstOrDefault();
        }
        /// <summary>
        /// Loads an event detail by its name
        /// </summary>
        /// <param name="name">Unique name of event detail</param>
        /// <returns>Complete event detail data</returns>
        public EventDetail SelectByName(string name)
        {
            // Returns the first matching row, or null if none; if the procedure returns more than
            // one row, the rest are ignored.
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);

            return Query(p, "cnfg_EventDetails_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// General Purpose Query Method
        /// </summary>
        /// <param name="p">dynamic parameters</param>
        /// <param name="procedureName">stored procedure name</param>
        /// <returns>IEnumerable<EventDetails/></returns>
        private IEnumerable<EventDetail> Query(DynamicParameters p, string procedureName)
        {
            // Buffered Dapper results stay readable after the using block closes the connection.
            using (SqlConnection conn = this.GetSqlConnection())
            {
                var result = conn.Query<EventDetail>(procedureName, p, commandType: CommandType.StoredProcedure);
                return result;
            }
        }
    }
}
