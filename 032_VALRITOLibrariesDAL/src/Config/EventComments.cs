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
    /// Data access for EventComments
    /// </summary>
    public class EventComments : DataAccess
    {
        public EventComments(string connectionString, string currentUser)
            : base(connectionString, currentUser) { }

        /// <summary>
        /// The true argument turns any call to this member into a compile error, so callers must
        /// move to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public EventComment SelectByKey(int eventCommentId)
        {
            return SelectById(eventCommentId);
        }

        /// <summary>
        /// Calls the ByKey procedure under the newer method name; returns null if no row matches.
        /// </summary>
        public EventComment SelectById(int eventCommentId)
        {
            var p = new DynamicParameters();

            p.Add("@eventCommentId", eventCommentId);

            return this.Query(p, "cnfg_EventComments_SelectByKey").FirstOrDefault();
        }
        /// <summary>
        /// Loads an event comment by its name
        /// </summary>
        /// <param name="name">Unique name of event comment</param>
        /// <returns>Complete event comment data</returns>
        public EventComment SelectByName(string name)
        {
            // Returns the first matching row, or null if none; if the procedure returns more than
            // one row, the rest are ignored.
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);

            return Query(p, "cnfg_EventComments_SelectByName").FirstOrDefault();
        }

        /// <summary>
        /// General Purpose Query Method
        /// </summary>
        /// <param name="p">dynamic parameters</param>
        /// <param name="procedureName">stored procedure name</param>
        /// <returns>IEnumerable<EventComments/></returns>
        private IEnumerable<EventComment> Query(DynamicParameters p, string procedureName)
        {
            // Buffered Dapper results stay readable after the using block closes the connection.
            using (SqlConnection conn = this.GetSqlConnection())
            {
                var result = conn.Query<EventComment>(procedureName, p, commandType: CommandType.StoredProcedure);
                return result;
            }
        }
    }
}
