/*
 * Reads and writes stylesheet records and their links to message types through stored procedures,
 * using Dapper for most calls and plain SqlCommand objects for the link table. Every read that can
 * return message types goes through the shared Query method, which folds the joined rows into one
 * Stylesheet per id with its MessageTypes list filled in. Insert and Update wrap the main row and
 * the link rows in one TransactionScope: Insert writes the row first and then its links, while
 * Update first removes every existing link, inserts the current ones and only then updates the
 * row. The WithoutTransaction_ methods change links for one message type and open no scope of
 * their own.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class Stylesheets : DataAccess
    {
        public Stylesheets(string connectionString, string currentUser)
          : base(connectionString, currentUser)
        {
        }

        public IList<Stylesheet> SelectAll(bool includeDeleted)
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_Stylesheets_SelectAll").ToList<Stylesheet>();
        }

        /// <summary>
        /// The paged overload calls the same procedure as the unpaged one and adds paging values.
        /// The filter is skipped only when null or empty, so a filter of spaces is still sent,
        /// while an orderBy of spaces is left out.
        /// </summary>
        public IList<Stylesheet> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_Stylesheets_SelectAll").ToList<Stylesheet>();
        }

        /// <summary>
        /// Sends the filter under the same rule as the paged SelectAll, so both calls pass the same
        /// filter parameter for the same input.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "")
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Count(p, "cnfg_Stylesheets_CountAll");
        }

        public virtual IList<Stylesheet> SelectAllForMessageTypeByKey(int messageTypeId)
        {
            var p = new DynamicParameters();

            p.Add("@messageTypeId", messageTypeId);

            return Query(p, "cnfg_StyleSheets_SelectAllForMessageTypeByKey").ToList<Stylesheet>();
        }

        public virtual IList<Stylesheet> SelectAllForMessageTypeByKeyNoXslt(int messageTypeId)
        {
            var p = new DynamicParameters();

            p.Add("@messageTypeId", messageTypeId);

            return Query(p, "cnfg_StyleSheets_SelectAllForMessageTypeByKey_NoXslt").ToList<Stylesheet>();
        }

        /// <summary>
        /// Uses QueryLight from the base class rather than the local Query, so the result does not
        /// pass through the message type grouping done there.
        /// </summary>
        public virtual IList<Stylesheet> SelectLightByMessageType(int messageTypeId)
        {
            var p = new DynamicParameters();

            p.Add("@messageTypeId", messageTypeId);

            return QueryLight<Stylesheet>(p, "cnfg_StyleSheets_SelectLightByMessageType").ToList();
        }

        /// <summary>
        /// Because the attribute's error flag is true, any call to this method fails to compile; it
        /// only forwards to SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public virtual Stylesheet SelectByKey(int stylesheetId)
        {
            return SelectById(stylesheetId);
        }

        public Stylesheet SelectById(int stylesheetId)
        {
            var p = new DynamicParameters();

            p.Add("@stylesheetId", stylesheetId);

            // FirstOrDefault returns null when no stylesheet has the given id.
            return Query(p, "cnfg_StyleSheets_SelectByKey").FirstOrDefault<Stylesheet>();
        }

        public virtual Stylesheet SelectByName(string name)
        {
            var p = new DynamicParameters();

            p.Add("@stylesheetName", name);

            return Query(p, "cnfg_Stylesheets_SelectByName").FirstOrDefault<Stylesheet>();
        }

        public virtual void Delete(Stylesheet stylesheet, Guid correlationId)
        {
            using (SqlConnection conn = GetSqlConnection())
            {
                var p = new DynamicParameters();
                p.Add("@stylesheetId", stylesheet.StylesheetId);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);
                conn.Execute("cnfg_Stylesheets_Delete", (object)p, commandType: new CommandType?(CommandType.StoredProcedure));
            }
        }

        /// <summary>
        /// Returns the stylesheet re-read after the insert, not the object passed in, so the result
        /// carries the values set by the database and the links as stored.
        /// </summary>
        public Stylesheet Insert(Stylesheet stylesheet, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@name", stylesheet.Name);
            p.Add("@description", stylesheet.Description);
            p.Add("@template", stylesheet.Template);
            p.Add("@templateType", stylesheet.TemplateType);
            p.Add("@renderAsHTML", stylesheet.RenderAsHTML);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // TransactionScopeOption.Required joins a transaction the caller already has or starts
            // a new one, so the row and its links are kept or dropped together; without Complete
            // the work is rolled back when the scope is disposed.
            using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required))
            {
                Stylesheet item = Query(p, "cnfg_Stylesheets_Insert").FirstOrDefault<Stylesheet>();

                if (stylesheet.MessageTypes != null && stylesheet.MessageTypes.Count > 0)
                {
                    // The caller's object gets the new id here, because
                    // InsertMessageTypeInStylesheet reads StylesheetId from the stylesheet it is
                    // given and would otherwise link to the id it had before the insert.
                    stylesheet.StylesheetId = item.StylesheetId;
                    InsertMessageTypesInStylesheet(stylesheet, correlationId);
                }

                var p2 = new DynamicParameters();
                p2.Add("@stylesheetId", item.StylesheetId);

                // Re-reads by the new id after the links are written, so the returned MessageTypes
                // list reflects what the join procedure now returns.
                stylesheet = Query(p2, "cnfg_Stylesheets_SelectByKey").FirstOrDefault<Stylesheet>();
                tranScope.Complete();
            }

            return stylesheet;
        }

        /// <summary>
        /// Replaces the full set of links. A null or empty MessageTypes list leaves the stylesheet
        /// with no links after the delete step.
        /// </summary>
        public Stylesheet Update(Stylesheet stylesheet, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@stylesheetId", stylesheet.StylesheetId);
            p.Add("@name", stylesheet.Name);
            p.Add("@description", stylesheet.Description);
            p.Add("@template", stylesheet.Template);
            p.Add("@templateType", stylesheet.TemplateType);
            p.Add("@renderAsHTML", stylesheet.RenderAsHTML);
            p.Add("@isActive", ((ConfigActiveDeletedItem)stylesheet).IsActive);
            p.Add("@isDeleted", ((ConfigDeletedItem)stylesheet).IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Every existing link is removed before the current list is written, so message
                // types missing from the list are unlinked and none are written twice.
                DeleteMessageTypesFromStylesheet(stylesheet, correlationId);
                if (stylesheet.MessageTypes != null && stylesheet.MessageTypes.Count > 0)
                {
                    InsertMessageTypesInStylesheet(stylesheet, correlationId);
                }
                // The row update runs after the links change, so the stylesheet it returns,
                // grouped by Query, already shows the new links.
                stylesheet = Query(p, "cnfg_Stylesheets_Update").FirstOrDefault<Stylesheet>();
                tranScope.Complete();
            }

            return stylesheet;
        }

        #region Styleheet Message Type Link

        /// <summary>
        /// Removes every link row for the stylesheet's id in one procedure call, tagged with the
        /// current user and correlation id.
        /// </summary>
        protected virtual void DeleteMessageTypesFromStylesheet(Stylesheet stylesheet, Guid correlationId)
        {
            var p1 = new SqlParameter("@stylesheetId", SqlDbType.Int) { Value = stylesheet.StylesheetId };
            var p2 = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };
            var p3 = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

            using (SqlConnection conn = GetSqlConnection())
            {
                using (SqlCommand cmd = GetSqlCommand(conn, "cnfg_StyleSheetsInMessageTypes_DeleteByStylesheetKey",
                  new List<SqlParameter>() { p1, p2, p3 }))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes one link per message type, each through its own call to
        /// InsertMessageTypeInStylesheet; callers check that MessageTypes is not null first.
        /// </summary>
        protected virtual void InsertMessageTypesInStylesheet(Stylesheet stylesheet, Guid correlationId)
        {
            foreach (MessageType messageType in stylesheet.MessageTypes)
            {
                InsertMessageTypeInStylesheet(stylesheet, (int)messageType.MessageTypeId, correlationId);
            }
        }

        protected virtual void InsertMessageTypeInStylesheet(Stylesheet stylesheet, int messageTypeId, Guid correlationId)
        {
            var parameterList = new List<SqlParameter>();
            var p1 = new SqlParameter("@stylesheetId", SqlDbType.Int) { Value = stylesheet.StylesheetId };
            var p2 = new SqlParameter("@messageTypeId", SqlDbType.Int) { Value = messageTypeId };
            var p3 = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };
            var p4 = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId };

            parameterList.Clear();
            parameterList.Add(p1);
            parameterList.Add(p2);
            parameterList.Add(p3);
            parameterList.Add(p4);
            using (SqlConnection conn = GetSqlConnection())
            {
                using (SqlCommand cmd = GetSqlCommand(conn, "cnfg_StyleSheetsInMessageTypes_Insert", parameterList))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Links each stylesheet in the message type's list to that message type. It returns at
        /// once when the message type has no id, and does nothing when its list is null.
        /// </summary>
        public void WithoutTransaction_AddStylesheetsToMessageType(MessageType messageType, Guid correlationId)
        {
            if (messageType.MessageTypeId == null)
                return;
            if (messageType.Stylesheets != null)
            {
                foreach (Stylesheet stylesheet in messageType.Stylesheets)
                {
                    InsertMessageTypeInStylesheet(stylesheet, (int)messageType.MessageTypeId, correlationId);
                }
            }
        }

        /// <summary>
        /// Removes every link for one message type. It skips the call when the message type has no
        /// id.
        /// </summary>
        public void WithoutTransaction_DeleteStylesheetsForMessageType(MessageType messageType, Guid correlationId)
        {
            if (messageType.MessageTypeId == null)
                return;

            var p1 = new SqlParameter("@messageTypeId", SqlDbType.Int);
            var p2 = new SqlParameter("@domainUser", SqlDbType.VarChar);
            var p3 = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier);
            p1.Value = (object)messageType.MessageTypeId;
            p2.Value = (object)this.currentUser;
            p3.Value = (object)correlationId;

            using (SqlConnection connection = this.GetSqlConnection())
            {
                using (SqlCommand sqlCommand = this.GetSqlCommand(connection, "cnfg_StyleSheetsInMessageTypes_DeleteByMessageTypeId", new List<SqlParameter>()
                {
                    p1,
                    p2,
                    p3
                }))
                    sqlCommand.ExecuteNonQuery();
            }
        }

        #endregion Styleheet Message Type Link

        /// <summary>
        /// Groups rows by stylesheet: a row starts a new entry only when its StylesheetId differs
        /// from the row just before it, so the procedure must return the rows of one stylesheet
        /// next to each other. For rows (1, A), (1, B), (2, none) the list holds stylesheet 1 with
        /// A and B, and stylesheet 2 with an empty list.
        /// </summary>
        protected IEnumerable<Stylesheet> Query(DynamicParameters p, string procedureName)
        {
            Stylesheet current = null;

            List<Stylesheet> list = new List<Stylesheet>(); // Needed for properly adding all MessageTypes.
            using (SqlConnection conn = GetSqlConnection())
            {
                // splitOn MessageTypeId makes Dapper map the columns before that name to the
                // Stylesheet and the columns from it onward to the MessageType.
                conn.Query<Stylesheet, MessageType, Stylesheet>(
                    procedureName,
                    (s, mt) =>
                    {
                        if (current == null || current.StylesheetId != s.StylesheetId)
                        {
                            s.MessageTypes = new List<MessageType>();
                            list.Add(s);
                            current = s;
                        }

                        // mt is null for a stylesheet row without a linked message type, which
                        // leaves that stylesheet with an empty list rather than a null entry.
                        if (mt != null)
                        {
                            current.MessageTypes.Add(mt);
                        }

                        return current;
                    }, p, null, buffered: true, splitOn: "MessageTypeId", commandTimeout: null, commandType: CommandType.StoredProcedure
                );
            }
            // Returns the grouped list rather than the Dapper result, which holds one item per row
            // and would repeat a stylesheet once for each of its links.
            return list;
        }
    }
}
