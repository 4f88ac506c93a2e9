/*
 * Sends message context bytes to two stored procedures through the base class's Execute helper.
 * Insert adds a context keyed by message GUID with its log time and agent value id. Update
 * replaces the context for a GUID, naming the target log database and server and passing the
 * current user.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using System;

namespace VALRITO.Libraries.DAL.Log
{
    public class MessageContexts : DataAccess
    {
        public MessageContexts(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public void Update(byte[] context, Guid messageGuid, LogDatabase logDatabase)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@messageGuid", messageGuid);
            parameters.Add("@messageContext", context);
            // currentUser is the value given to the constructor and kept by the base class.
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@logDatabaseName", logDatabase.Database);
            parameters.Add("@logServerName", logDatabase.Server);

            Execute(parameters, "Log_MessageContext_Update");
        }

        public void Insert(Guid messageGuid, DateTimeOffset logDateTime, byte[] context, long logAgentValueId)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@messageGuid", messageGuid);
            // The type is declared explicitly so the value is sent with its offset.
            parameters.Add("@logDateTime", logDateTime, dbType: System.Data.DbType.DateTimeOffset);
            parameters.Add("@messageContext", context);
            parameters.Add("@logAgentValueId", logAgentValueId);

            Execute(parameters, "Log_MessageContext_Insert");
        }
    }
}
