/*
 * Counts, lists, looks up, inserts, updates and deletes message encoding records, each through a
 * named stored procedure called with Dapper. Reads build a DynamicParameters set and pass it to
 * the private Query helper; single-record lookups keep its first row or null. Insert and Update
 * share one parameter builder that stamps the current user and a caller-supplied correlation id.
 * Insert, Update and Delete run inside a required TransactionScope that is completed only if the
 * call returns without an exception.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class MessageEncodings : DataAccess
    {

        public MessageEncodings(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{ }
        
        public int CountAll(bool includeDeleted, string filter = "")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);
            // Both null and an empty string leave @filter off the call; the count itself comes
            // from the base Count method.
            if (!String.IsNullOrEmpty(filter)) { parameters.Add("@filter", filter); }

            return this.Count(parameters, "cnfg_MessageEncodings_CountAll");
        }

        public List<MessageEncoding> SelectAll(
            bool includeDeleted, 
            int numberOfItems, 
            int page, 
            string filter = "", 
            string orderBy = "")
        {
            var parameters = new DynamicParameters();

            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);

            if (!String.IsNullOrEmpty(filter)) { parameters.Add("@filter", filter); }
            // orderBy uses a whitespace check while filter uses an empty check, so an orderBy of
            // only spaces is dropped but a filter of only spaces is still sent.
            if (!string.IsNullOrWhiteSpace(orderBy)) { parameters.Add("@orderBy", orderBy); }

            return this.Query(parameters, "cnfg_MessageEncodings_SelectAll");
        }

        public MessageEncoding SelectById(
            int messageEncodingId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@messageEncodingId", messageEncodingId);

            // Returns null when no row matches; if several rows come back, only the first is kept.
            return this.Query(parameters, "cnfg_MessageEncodings_SelectById").FirstOrDefault();
        }

        public MessageEncoding SelectByName(string name)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", name);

            return this.Query(parameters, "cnfg_MessageEncodings_SelectByName").FirstOrDefault();
        }

        public MessageEncoding SelectByPluginGUID(Guid pluginGUID)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@pluginGUID", pluginGUID);

            return this.Query(parameters, "cnfg_MessageEncodings_SelectByPluginGUID").FirstOrDefault();
        }

        /// <summary>
        /// Returns the row produced by the insert procedure rather than the argument, so values set
        /// by the database reach the caller. First throws if no row comes back; the scope is then
        /// disposed without Complete, which rolls back the ambient transaction.
        /// </summary>
        public virtual MessageEncoding Insert(MessageEncoding messageEncoding, Guid correlationId)
        {
            using (var conn = GetSqlConnection())
            {
                var parameters = this.CreateDefaultInsertUpdateParameters(messageEncoding, correlationId);
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    messageEncoding = conn.Query<MessageEncoding>(
                        "cnfg_MessageEncodings_Insert",
                        parameters,
                        commandType: CommandType.StoredProcedure)
                        .First();


                    scope.Complete();
                }

            }

            return messageEncoding;
        }

        public MessageEncoding Update(MessageEncoding messageEncoding, Guid correlationId)
        {
            var parameters = this.CreateDefaultInsertUpdateParameters(messageEncoding, correlationId);
            // The id and the active and deleted flags are sent only on update, on top of the
            // shared insert parameters.
            parameters.Add("@messageEncodingId", messageEncoding.MessageEncodingId);
            parameters.Add("@isActive", messageEncoding.IsActive);
            parameters.Add("@isDeleted", messageEncoding.IsDeleted);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Query gets its connection inside the scope; if the procedure returns no row, the
                // caller receives null instead of the passed object.
                messageEncoding = this.Query(
                    parameters,
                    "cnfg_MessageEncodings_Update")
                    .FirstOrDefault();

                scope.Complete();
            }

            return messageEncoding;
        }

        public void Delete(MessageEncoding messageEncoding)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@messageEncodingId", messageEncoding.MessageEncodingId);
            // Only the id and the current user are sent; the rest of the record is ignored.
            parameters.Add("@domainUser", currentUser);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(parameters, "cnfg_MessageEncodings_Delete");
                scope.Complete();
            }
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(MessageEncoding messageEncoding, Guid correlationId)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@pluginGUID", messageEncoding.PluginGUID);
            parameters.Add("@name", messageEncoding.Name);
            parameters.Add("@description", messageEncoding.Description);
            parameters.Add("@webSite", messageEncoding.WebSite);
            parameters.Add("@version", messageEncoding.Version);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            return parameters;
        }

        private List<MessageEncoding> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = GetSqlConnection())
            {
                // buffered: true together with ToList reads every row before the using block
                // disposes the connection.
                return conn.Query<MessageEncoding>(procedureName, p, commandType: CommandType.StoredProcedure, buffered: true).ToList();

            }
        }
    }
}
