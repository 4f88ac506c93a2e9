/*
 * Exposes database administration reports. Each method is a one-line pass-through to the method of
 * the same name on an AdminReports context created in the constructor. Every report takes a server
 * name and a database name and returns dynamic rows, so callers read columns by name with no
 * compile-time checking. The class does not derive from BaseManager, so it has no cache and no
 * correlation id handling.
 */
using VALRITO.Libraries.DAL.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class AdminReportsManager
    {
        #region Declaration Section

        /// <summary>
        /// The only collaborator; created once per manager and shared by all report calls.
        /// </summary>
        private readonly AdminReports _adminReportContext;

        #endregion Declaration Section

        #region Constructors

        public AdminReportsManager(string connectionString, string domainUser)
        {
            this._adminReportContext = new AdminReports(connectionString, domainUser);
        }

        #endregion Constructors

        #region Selects

        /// <summary>
        /// The row shape of each report comes from the context, not from this class.
        /// </summary>
        public IEnumerable<dynamic> Indexes_Not_In_Index_FileGroup(string server, string database)
        {
            return this._adminReportContext.Indexes_Not_In_Index_FileGroup(server, database);
        }

        public IEnumerable<dynamic> Indexes_With_Fragmentation_Gt_10(string server, string database)
        {
            return this._adminReportContext.Indexes_With_Fragmentation_Gt_10(server, database);
        }

        public IEnumerable<dynamic> Last_Backup_Taken(string server, string database)
        {
            return this._adminReportContext.Last_Backup_Taken(server, database);
        }

        public IEnumerable<dynamic> Most_Blocked_Queries(string server, string database)
        {
            return this._adminReportContext.Most_Blocked_Queries(server, database);
        }

        public IEnumerable<dynamic> Most_Expensive_Queries(string server, string database)
        {
            return this._adminReportContext.Most_Expensive_Queries(server, database);
        }

        public IEnumerable<dynamic> Server_Resources(string server, string database)
        {
            return this._adminReportContext.Server_Resources(server, database);
        }

        public IEnumerable<dynamic> Unused_Indexes(string server, string database)
        {
            return this._adminReportContext.Unused_Indexes(server, database);
        }

        public IEnumerable<dynamic> System_Properties(string server, string database)
        {
            return this._adminReportContext.System_Properties(server, database);
        }
        #endregion Selects
    }
}
