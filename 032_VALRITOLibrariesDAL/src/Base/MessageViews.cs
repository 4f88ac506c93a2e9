/*
 * Data access for message views. It links views to integrations through stored procedures and
 * coordinates role and permission changes through the Roles and Permissions contexts. It maps a
 * view's config item type to a permission object type, and loads views together with their article
 * tags using Dapper multi-mapping. Role and permission methods are static and work only through
 * the contexts they are given.
 */
using Dapper;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Queries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Permissions = VALRITO.Libraries.DAL.Config.Permissions;

namespace VALRITO.Libraries.DAL.Base
{
    public class MessageViews : DataAccess
    {
        public MessageViews(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        { }

        

        

        #region Private methods

        /// <summary>
        /// Calls the insert procedure once per integration and passes that integration's
        /// ArtifactRenaming. A null view id or an empty or null list returns at once. Existing
        /// links are not removed here.
        /// </summary>
        protected void InsertIntegrationsInMessageView(int? messageViewId, List<Integration> integrations, Guid correlationId)
        {
            if (!messageViewId.HasValue || integrations == null || integrations.Count == 0)
            {
                return;
            }

            //insert new MessageViewsInIntegrations, according to the list of selected integrations
            foreach (Integration integration in integrations)
            {
                // Each call gets a fresh parameter set so values never carry over between
                // iterations.
                DynamicParameters p = new DynamicParameters();

                p.Add("@integrationId", integration.IntegrationId);
                p.Add("@messageViewId", messageViewId);
                p.Add("@artifactRenaming", integration.ArtifactRenaming);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_IntegrationsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Inserts links only for ids in the new list that are absent from the old one. Except also
        /// drops duplicate ids. For example, new [1, 2, 3] against old [2] inserts 1 and 3 with a
        /// null artifact renaming. Both lists must be non-null, and integrationId must have a
        /// value.
        /// </summary>
        protected void InsertMessageViewsInIntegration(int? integrationId, List<int> messageViewIds, List<int> oldMessageViewIds, Guid correlationId)
        {
            IEnumerable<int> viewsToAdd = messageViewIds.Except(oldMessageViewIds);
            foreach (int oldView in viewsToAdd)
            {
                DynamicParameters p = new DynamicParameters();

                p.Add("@integrationId", integrationId.Value);
                p.Add("@messageViewId", oldView);
                p.Add("@artifactRenaming", null);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_IntegrationsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Guards the inputs and treats a null oldViews as empty. Views without a MessageViewId are
        /// dropped from both sides before the id-based insert runs.
        /// </summary>
        internal void WithoutTransaction_InsertMessageViewsInIntegration<T>(int? integrationId, List<T> views, List<T> oldViews, Guid correlationId) where T : MessageView
        {
            if (!integrationId.HasValue || views == null || views.Count() == 0)
            {
                return;
            }

            if (oldViews == null)
            {
                oldViews = new List<T>();
            }

            InsertMessageViewsInIntegration(integrationId, views.Where(v => v.MessageViewId.HasValue).Select(v => v.MessageViewId.Value).ToList(), oldViews.Where(v => v.MessageViewId.HasValue).Select(v => v.MessageViewId.Value).ToList(), correlationId);
        }


        /// <summary>
        /// Deletes the integration's view links, keeping the ids in except, which are passed
        /// through AddIntTable under the name "except". A null integration id does nothing.
        /// </summary>
        internal void WithoutTransaction_DeleteIntegrationsInMessageViewsByIntegrationId(int? integrationId, List<int> except, Guid correlationId)
        {
            if (!integrationId.HasValue)
            {
                return;
            }

            DynamicParameters p = new DynamicParameters();

            p.Add("@integrationId", integrationId.Value);

            p.AddIntTable(except, "except");

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_IntegrationsInMessageViews_DeleteByIntegrationId");
        }

        #endregion

        #region Roles & Permissions in MessageViews General Methods

        /// <summary>
        /// Resolves the permission object type first, so an unsupported view type throws before any
        /// query runs. Permissions for the view are loaded once and split by RoleId. A role with no
        /// matching permissions gets an empty list. MessageViewId must have a value.
        /// </summary>
        internal static List<Role> SelectRoles(MessageView messageView, Roles rolesContext, Permissions permissionsContext)
        {
            Model.Config.Permissions.PermissionObjectTypes objType = GetPermissionViewType(messageView);

            List<Role> roles = rolesContext.SelectByMessageViewId(messageView.MessageViewId.Value, true);

            List<Permission> permissions = permissionsContext.SelectByObject(objType, messageView.MessageViewId.Value);
            foreach (Role role in roles)
            {
                role.Permissions = permissions.Where(op => op.RoleId == role.RoleId).ToList();
            }


            return roles;
        }

        /// <summary>
        /// Roles are written before their permissions, and permissions are keyed by the view's
        /// object type and id.
        /// </summary>
        internal static void InsertOrUpdateRolesAndPermissions(MessageView messageView, List<Role> oldRoles, Roles rolesContext, Permissions permissionsContext, Guid correlationId)
        {
            Model.Config.Permissions.PermissionObjectTypes objType = GetPermissionViewType(messageView);

            //insert/update roles
            rolesContext.WithoutTransaction_InsertOrUpdateRolesInMessageView(messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);

            //insert/update permissions associated to the roles
            permissionsContext.WithoutTransaction_InsertOrUpdateInRolesInObject(objType, messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);
        }

        /// <summary>
        /// Unlike insert, this needs no permission object type, so any view type is accepted.
        /// MessageViewId must still have a value.
        /// </summary>
        internal static void DeleteRolesAndPermissions(MessageView messageView, List<Role> oldRoles, Roles rolesContext, Permissions permissionsContext, Guid correlationId)
        {
            //delete roles that are not in the new list
            rolesContext.WithoutTransaction_DeleteRolesInMessageView(messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);

            //delete permissions of the roles deleted
            permissionsContext.WithoutTransaction_DeleteInRolesInObject(messageView.Roles, oldRoles, correlationId);
        }


        public void DeleteRolesInMessageView(MessageView messageView, List<Role> roles)
        {
            throw new NotImplementedException("Unclear why this method exists in the DAL, unfinished");
        }

        public void InsertRolesInMessageView(MessageView messageView, List<Role> roles)
        {
            throw new NotImplementedException("Unclear why this method exists in the DAL, unfinished");
        }

        #endregion



        /// <summary>
        /// Only VirtualView and VirtualViewFromRuleView are mapped. Any other config item type
        /// throws a generic Exception naming that type.
        /// </summary>
        private static Model.Config.Permissions.PermissionObjectTypes GetPermissionViewType(MessageView messageView)
        {
            Model.Config.Permissions.PermissionObjectTypes objType;
            if (messageView.GetConfigItemType() == ConfigItemTypes.VirtualView)
            {
                objType = Model.Config.Permissions.PermissionObjectTypes.VirtualView;
            }
            else if (messageView.GetConfigItemType() == ConfigItemTypes.VirtualViewFromRuleView)
            {
                objType = Model.Config.Permissions.PermissionObjectTypes.VirtualViewFromRuleView;
            }
            else
            {
                throw new Exception($"Unexpected Message View Type: {messageView.GetConfigItemType()}");
            }

            return objType;
        }


        #region Parues comunes per fer un QueryLight de

        /// <summary>
        /// The procedure returns one row per view and tag pair, and Dapper splits each row at the
        /// ArticleTagId column. Consecutive rows with the same MessageViewId fold into one view, so
        /// rows must come grouped by view. For example, rows (1, A), (1, B), (2, no tag) give two
        /// views: the first with tags A and B, the second with an empty tag list.
        /// </summary>
        internal List<T> QueryLightWithTags<T>(DynamicParameters p, string procedureName) where T: MessageView
        {

            T current = default(T);
            List<T> messageViews = new List<T>();
            using (var conn = GetSqlConnection())
            {
                conn.Query<T, ArticleTag, T>(procedureName, (mv, at) =>
                {
                    // A new view starts a fresh Tags list, replacing whatever Dapper mapped into
                    // that property.
                    if (current == null || current.MessageViewId != mv.MessageViewId)
                    {
                        current = mv;
                        current.Tags = new List<ArticleTag>();
                        messageViews.Add(current);
                    }

                    // A row with no tag adds nothing, and a tag id already present on the view is
                    // skipped.
                    if (at != null && !current.Tags.Any(a => a.ArticleTagId == at.ArticleTagId))
                    {
                        current.Tags.Add(at);
                    }


                    // The results Dapper returns are discarded. The method returns the list built
                    // during mapping instead.
                    return current;
                }, p, splitOn: "ArticleTagId",commandType: CommandType.StoredProcedure);
            }

            return messageViews;
        }

        #endregion
    }
}
