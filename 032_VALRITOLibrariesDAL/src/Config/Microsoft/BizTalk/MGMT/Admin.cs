using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Log;
using log4net;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config.Microsoft.BizTalk.MGMT
{
    public class Admin : DataAccess
    {
        public Admin(string connectionString) : base(connectionString, String.Empty)
        {

        }
        internal static readonly ILog log = LogManager.GetLogger("DAL BizTalk.MGMT.Admin");

        /// <summary>
        /// Retrieves the matching BizTalk Message Types for a given URI and direction 
        /// </summary>
        /// <param name="event">The event holding the endpoint URI and direction.</param>
        /// <param name="logAgentValueId">The key of the log agent value.</param>
        /// <returns>The matching message type name, or null if none matches.</returns>
        public string GetMessageTypeNameFromURI(Event @event, long logAgentValueId)
        {
            try  
            {
                string messageType = null;
                var param = new DynamicParameters();
                param.Add("@endpointUri", @event.EndpointUri);
                param.Add("@endpointDirection", @event.EndpointDirection);
                param.Add("@logAgentValueId", logAgentValueId);
                // Suppress keeps this lookup out of any ambient transaction the caller has, so it
                // neither joins that transaction nor gets rolled back with it.
                using (var ts = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (var oConn = GetSqlConnection())
                    {
                        // If several message types match, only the first row is returned; if none
                        // match, the result is null.
                        messageType = oConn.Query<string>("Log_MGMTGetMessageTypeNameForURI", param, commandType: CommandType.StoredProcedure).FirstOrDefault();
                    }
                    ts.Complete();
                }
                return messageType;
                
            }
            catch (Exception ex)
            {
                log.Error("Failed to retrieve Message Type from BizTalk", ex);
                // The original exception is logged and then wrapped, so callers always see a plain
                // Exception with the cause as its inner exception. The message text is joined with
                // no separator.
                throw new Exception("Failed to retrieve Message Type from BizTalk" + ex.Message, ex);
            }
        }
    }
}
