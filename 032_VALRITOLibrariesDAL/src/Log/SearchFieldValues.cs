/*
 * Calls the stored procedures that delete, bulk insert and read the search field values of one log
 * event, identified by its event id together with the log server and database names. Insert turns
 * the dictionary into a table-valued parameter and reaches the database only when that table has
 * rows.
 */
using Dapper;
using VALRITO.Libraries.Common.Data;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using System;
using System.Collections.Generic;
using System.Data;

namespace VALRITO.Libraries.DAL.Log
{
    public class SearchFieldValues : DataAccess
    {
        #region Constructors

        public SearchFieldValues(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        { }
        #endregion

        #region Stored Procedures

        /// <summary>
        /// Removes the event's values in the named log database; the returned number comes from
        /// ExecuteAndCount.
        /// </summary>
        public int Delete(EventToProcess messageToProcess)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@eventId", messageToProcess.EventId, dbType: DbType.Guid);
            dynamicParameters.Add("@logServerName", messageToProcess.LogDatabase.Server, dbType: DbType.String);
            dynamicParameters.Add("@logDatabaseName", messageToProcess.LogDatabase.Database, dbType: DbType.String);

            return this.ExecuteAndCount(dynamicParameters, "Log_SearchFieldValues_Delete");
        }


        /// <summary>
        /// The table is built from the event id and the dictionary by
        /// SearchFieldValuesTableType.Create; when DataTable.HasData finds no rows, no procedure is
        /// called and 0 is returned, so an empty dictionary costs no round trip.
        /// </summary>
        public virtual int Insert(Model.Log.MessageProcessing.EventToProcess messageToProcess, Dictionary<int, HashSet<string>> searchFieldValuesToInsert)
        {
            var dataTable = SearchFieldValuesTableType.Create(messageToProcess.EventId, searchFieldValuesToInsert);

            if (Common.Data.DataTable.HasData(dataTable))
            {
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@data", dataTable, dbType: DbType.Object);
                dynamicParameters.Add("@logServerName", messageToProcess.LogDatabase.Server, dbType: DbType.String);
                dynamicParameters.Add("@logdatabaseName", messageToProcess.LogDatabase.Database, dbType: DbType.String);

                return this.ExecuteAndCount(dynamicParameters, "Log_SearchFieldValues_BulkInsert");
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Dapper's Query buffers its results by default, so all rows are read before the using
        /// declaration disposes the connection on return.
        /// </summary>
        public virtual IEnumerable<Model.Log.SearchFieldValue> SelectAllByMessageKey(Guid eventId, string server, string database)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@eventId", eventId);
            dynamicParameters.Add("@logServerName", server);
            dynamicParameters.Add("@logDatabaseName", database);

            using var x = this.GetSqlConnection();
            return x.Query<Model.Log.SearchFieldValue>("Log_SearchFieldValues_SelectAllForMessageByKey", dynamicParameters, commandType: CommandType.StoredProcedure);
        }

        #endregion
    }
}
