/*
 * Runs the stored procedure Log_Admin_CleanUpAndShrinkAllLogDatabases once over a connection from
 * the base class, and rethrows any failure with the configured database and server names added to
 * the message.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using VALRITO.Libraries.DAL.Base;
using Dapper;
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.DAL.Log
{
	public class Admin : DataAccess
	{
		public Admin(string connectionString, string currentUser) : base(connectionString, currentUser) { }

		public virtual void PurgeAllLogDatabases()
		{
			try
			{
                using (SqlConnection conn = GetSqlConnection())
				{
                    // The cast picks the GetSqlCommand overload that takes a single SqlParameter,
                    // because a bare null would not choose between overloads.
                    using (SqlCommand cmd = GetSqlCommand(conn, "Log_Admin_CleanUpAndShrinkAllLogDatabases", (SqlParameter)null))
					{
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				// The caught exception becomes the inner exception, so its type and stack trace
				// stay available.
				throw new Exception("Failed to purge log databases using config database '" + DatabaseName + " on database server '" + DatabaseServerName + "'. \r\nException details: " + ex.Message, ex);
			}
		}

	}
}
