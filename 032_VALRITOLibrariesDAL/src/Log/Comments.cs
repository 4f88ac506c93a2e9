/*
 * Inserts comments on log events and reads them back through stored procedures, using Dapper
 * parameters. Each call names the log server and log database, and inserts record the current user
 * as @domainUser. A bulk insert makes one procedure call per target database, sending that
 * database's event ids as a table parameter along with the shared text and correlation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Log;
using Dapper;
using System.Data;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Log
{
	public class Comments : DataAccess
	{
		public object TransactionScopeOptions { get; private set; }

		public Comments(string connectionString, string currentUser) : base(connectionString, currentUser) { }

		public void Insert(Comment comment, string server, string database, Guid correlationId)
		{
			DynamicParameters p = new DynamicParameters();
			p.Add("@eventId", comment.EventId, DbType.Guid);
			p.Add("@text", comment.Text);
			p.Add("@domainUser", currentUser);
			p.Add("@logServerName", server, DbType.String);
			p.Add("@logDatabaseName", database, DbType.String);
			p.Add("@correlationId", correlationId);

			Execute(p, "Log_Comments_Insert");
		}


		public void BulkInsert(BulkComments bulkComments, Guid correlationId)
		{
			// Suppress runs the calls outside any ambient transaction, so each Execute commits on
			// its own. If a later database fails, comments already inserted into earlier databases
			// stay.
			using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
			{
				foreach (DatabaseAndEventIds databaseEventIds in bulkComments.DatabaseEventIds)
				{
					DynamicParameters p = new DynamicParameters();
					p.Add("@logServerName", databaseEventIds.Database.Server);
					p.Add("@logDatabaseName", databaseEventIds.Database.Database);
					p.AddEventsTable(databaseEventIds.EventIds, "eventIds");
					p.Add("@text", bulkComments.Text);
					p.Add("@domainUser", currentUser);
					p.Add("@correlationId", correlationId);

					// This is one call per database entry. For two databases holding five events
					// in total, Log_Comments_BulkInsert runs twice and not five times.
					Execute(p, "Log_Comments_BulkInsert");
				}
				scope.Complete();
			}
		}


		public List<Comment> SelectAllByEventId(Guid eventId, string server, string database)
		{
			DynamicParameters p = new DynamicParameters();
			p.Add("@eventId", eventId);
			p.Add("@logServerName", server, DbType.String);
			p.Add("@logDatabaseName", database, DbType.String);

            using (SqlConnection conn = GetSqlConnection())
			{
				// ToList runs inside the using, so the rows are already in a list before the
				// connection is disposed.
				return conn.Query<Comment>("Log_Comments_SelectByEventId", p, commandType: CommandType.StoredProcedure).ToList();
			}

		}
	}
}
