/*
 * Reads and writes role permissions stored as a tree, in which each permission may hold child
 * permissions linked through ParentPermissionId. Reads use stored procedures or a full table read,
 * and SetRecursiveChildrenPermissions turns the flat rows back into a tree rooted at a chosen
 * parent id. Writes walk the new tree depth-first. Nodes without an id are inserted and nodes
 * whose data differs from the matching old row are updated, and each child gets its parent's id
 * once the parent is saved. Deletes flatten the old and new trees and hard-delete old ids that are
 * missing from the new set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;

using Dapper;

namespace VALRITO.Libraries.DAL.Config
{
	public class Permissions : DataAccess
	{
		public Permissions(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		public List<Model.Config.Permission> SelectByRoles(List<int> roleIds)
		{
			var parameters = new DynamicParameters();
			// The role ids go to the procedure as a table-valued parameter named roleIds. Query is
			// called with no parent id, so it returns the root permissions with their children
			// attached.
			IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");
			return Query(parameters, "cnfg_Permissions_SelectByRoles");
		}

		public List<Model.Config.Permission> SelectByRolesAndObject(List<int> roleIds, Model.Config.Permissions.PermissionObjectTypes objectType, int objectId)
		{
			// Filtering runs in memory and only on the root permissions; children inside each tree
			// are not tested. A permission with a null ObjectId never matches.
			return SelectByRoles(roleIds).Where(p => p.ObjectType == objectType && p.ObjectId.HasValue && p.ObjectId.Value == objectId).ToList();
		}

		public List<Model.Config.Permission> SelectByRolesAndObjectTypes(List<int> roleIds, List<Model.Config.Permissions.PermissionObjectTypes> objectTypes)
		{
			// Only root permissions are tested, and an empty objectTypes list yields an empty
			// result.
			return SelectByRoles(roleIds).Where(p => objectTypes.Any(o => o == p.ObjectType)).ToList();
		}

		public List<Model.Config.Permission> SelectByObject(Model.Config.Permissions.PermissionObjectTypes objectType, int objectId)
		{
			var allPermission = new List<Model.Config.Permission>();
			using (var sqlConnection = GetSqlConnection())
			{
				// Reads the whole table with no role filter, so the result spans every role.
				allPermission = sqlConnection.Query<Model.Config.Permission>(@"SELECT * FROM [Permissions] WITH (NOLOCK)").ToList();
			}

			// The tree is rooted at a null parent, so only root permissions can match the object.
			return SetRecursiveChildrenPermissions(allPermission, null).Where(p => p.ObjectType == objectType && p.ObjectId.HasValue && p.ObjectId.Value == objectId).ToList();
		}
		
		internal void WithoutTransaction_InsertOrUpdateInRolesInObject(Model.Config.Permissions.PermissionObjectTypes objectType, int objectId, List<Model.Config.Role> roles, List<Model.Config.Role> oldRoles, Guid correlationId)
		{
			if (roles == null)
			{
				roles = new List<Model.Config.Role>();
			}

			if (oldRoles == null)
			{
				oldRoles = new List<Model.Config.Role>();
			}

			foreach (var role in roles)
			{
				// Throws if a role has no RoleId. The id is pushed down to every depth of the
				// role's tree.
				SetRoleId(role.Permissions, role.RoleId.Value);
				foreach (var permission in role.Permissions)
				{
					// Only root permissions take the object type and id; children keep their own
					// values.
					permission.ObjectType = objectType;
					permission.ObjectId = objectId;
				}

				// The matching old role's permissions form the comparison baseline. With no match
				// the baseline is empty, so every permission that already has an id is updated.
				WithoutTransaction_InsertOrUpdate(role.Permissions, oldRoles.Where(or => or.RoleId == role.RoleId).SelectMany(or => or.Permissions).ToList(), correlationId);
			}
		}

		internal List<Model.Config.Permission> WithoutTransaction_InsertOrUpdateInRole(int roleId, List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
		{
			SetRoleId(permissions, roleId);
			return WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
		}

		internal List<Model.Config.Permission> WithoutTransaction_InsertOrUpdate(List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
		{
			if (permissions == null)
			{
				return new List<Model.Config.Permission>();
			}

			if (oldPermissions == null)
			{
				oldPermissions = new List<Model.Config.Permission>();
			}

			// The old tree is flattened so a new node can be matched by id at any depth.
			var oldAllPermissions = GetAllPermissions(oldPermissions);
			return WithoutTransaction_InsertOrUpdateInternal(null, permissions, oldAllPermissions, correlationId);
		}

		internal void SetRoleId(List<Model.Config.Permission> permissions, int? roleId)
		{
			if (permissions == null)
			{
				return;
			}

			foreach (var p in permissions)
			{
				p.RoleId = roleId;
				SetRoleId(p.Permissions, roleId);
			}
		}

		internal void WithoutTransaction_DeleteInRolesInObject(List<Model.Config.Role> roles, List<Model.Config.Role> oldRoles, Guid correlationId)
		{
			foreach (var oldRole in oldRoles)
			{
				// SingleOrDefault throws if roles holds the same RoleId twice. Both lists must be
				// non-null.
				var role = roles.SingleOrDefault(r => r.RoleId == oldRole.RoleId);
				if (role != null)
				{
					WithoutTransaction_Delete(role.Permissions, oldRole.Permissions, correlationId);
				}
				else
				{ // No new roles, delete all permissions
					WithoutTransaction_Delete(null, oldRole.Permissions, correlationId);
				}
			}
		}

		internal void WithoutTransaction_Delete(List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldPermissions, Guid correlationId)
		{
			if (oldPermissions == null || oldPermissions.Count == 0)
			{
				return;
			}

			var allPerms = GetAllPermissions(permissions);
			var oldAllPerms = GetAllPermissions(oldPermissions);
			// Old ids missing from the new flattened set are deleted. For example, old ids {1,2,3}
			// and new ids {1,3} delete only 2.
			foreach (var perm in oldAllPerms.Except(allPerms, new Permission_Id_Comparer()).Cast<Model.Config.Permission>().ToList())
			{
				DeleteHard_Permission(perm, correlationId);
				foreach (var oldChildPerm in oldAllPerms.Where(oap => oap.ParentPermissionId == perm.PermissionId))
				{
					// Children of a deleted row lose their parent link only in the in-memory old
					// list.
					oldChildPerm.ParentPermissionId = null;
				}
			}
		}

		/// <summary>
		/// Clearing ids through the whole tree makes a later InsertOrUpdate insert every node as a
		/// new row.
		/// </summary>
		internal void ClearPermissionIds(List<Model.Config.Permission> permissions)
		{
			if (permissions == null)
			{
				return;
			}

			foreach (var p in permissions)
			{
				p.PermissionId = null;
				ClearPermissionIds(p.Permissions);
			}
		}

		#region Private Methods

		private List<Model.Config.Permission> GetAllPermissions(List<Model.Config.Permission> permissions)
		{
			var allPermissions = new List<Model.Config.Permission>();
			if (permissions == null)
			{
				return allPermissions;
			}

			// Each level's nodes are listed before their descendants.
			allPermissions.AddRange(permissions);
			foreach (var permission in permissions)
			{
				allPermissions.AddRange(GetAllPermissions(permission.Permissions));
			}

			return allPermissions;
		}

		/// <param name="oldAllPermissions">Pass in the old permissions so we can check if they need updating</param>
		private List<Model.Config.Permission> WithoutTransaction_InsertOrUpdateInternal(int? parentPermissionId, List<Model.Config.Permission> permissions, List<Model.Config.Permission> oldAllPermissions, Guid correlationId)
		{
			if (permissions == null)
			{
				return null;
			}

			foreach (var permission in permissions)
			{
				// The parent id comes from the node's position in the tree, so moving a node under
				// another parent is saved on update.
				permission.ParentPermissionId = parentPermissionId;
				if (permission.PermissionId.HasValue)
				{
					var idComparer = new Permission_Id_Comparer();
					var dataComparer = new Permission_Data_Comparer();
					// Throws if two old rows share the same id.
					var oldPermission = oldAllPermissions.SingleOrDefault(oap => idComparer.Equals(oap, permission));
					// An id missing from the old set is still updated, not inserted.
					if (oldPermission == null || !dataComparer.Equals(permission, oldPermission))
					{
						Update(permission, correlationId);
					}
				}
				else
				{
					permission.PermissionId = Insert(permission, correlationId).PermissionId;
				}

				// Recursion must follow the save, because children need this node's id, which an
				// insert has only just assigned.
				permission.Permissions = WithoutTransaction_InsertOrUpdateInternal(permission.PermissionId.Value, permission.Permissions, oldAllPermissions, correlationId);
			}

			return permissions;
		}

		private void DeleteHard_Permission(Model.Config.Permission permission, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			// Requires a PermissionId, because .Value throws on null.
			parameters.Add("@permissionId", permission.PermissionId.Value);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);
			Execute(parameters, "cnfg_Permissions_DeleteHard");
		}

		private Model.Config.Permission Update(Model.Config.Permission permission, Guid correlationId)
		{
			var parameters = CreateDefaultParameters(permission, correlationId);
			parameters.Add("@permissionId", permission.PermissionId.Value);
			// The parent id is passed so that SetRecursiveChildrenPermissions keeps the returned
			// row. Without it, a child row would be filtered out and Single would throw. Single
			// also throws unless exactly one row comes back.
			Query(parameters, "cnfg_Permissions_Update", permission.ParentPermissionId).Single();
			return permission;
		}

		/// <summary>
		/// This will set the permission id for the new permissions and return it
		/// </summary>
		private Model.Config.Permission Insert(Model.Config.Permission permission, Guid correlationId)
		{
			var parameters = CreateDefaultParameters(permission, correlationId);
			var inserted = Query(parameters, "cnfg_Permissions_Insert", permission.ParentPermissionId).Single();
			permission.PermissionId = inserted.PermissionId;
			return permission;
		}

		private DynamicParameters CreateDefaultParameters(Model.Config.Permission permission, Guid correlationId)
		{
			var parameters = new DynamicParameters();
			// A null value is added with DbType.Int32 so the provider has a type to send for NULL.
			if (permission.ParentPermissionId != null)
			{
				parameters.Add("@parentPermissionId", permission.ParentPermissionId);
			}
			else
			{
				parameters.Add("@parentPermissionId", null, DbType.Int32);
			}

			if (permission.RoleId != null)
			{
				parameters.Add("@roleId", permission.RoleId);
			}
			else
			{
				parameters.Add("@roleId", null, DbType.Int32);
			}

			parameters.Add("@objectType", (int)permission.ObjectType, DbType.Int32);
			// An object type whose enum value carries PermissionHasObjectIdAttribute must have an
			// ObjectId; otherwise PermissionMissingObjectIdException is thrown.
			var requiresObjectId = permission.ObjectType.GetAttributeOfType<Model.Config.Permissions.PermissionHasObjectIdAttribute>(false);
			if (permission.ObjectId != null)
			{
				parameters.Add("@objectId", permission.ObjectId);
			}
			else
			{
				if (requiresObjectId != null)
				{
					throw new Model.Config.Permissions.PermissionMissingObjectIdException(
						$"No object id was found for object type {permission.ObjectType}, this object type requires an id");
				}

				parameters.Add("@objectId", null, DbType.Int32);
			}

			parameters.Add("@permitted", permission.Permitted);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);
			return parameters;
		}

		/// <param name="parentPermissionId">To tell which children to set the permissions under, leave default for top level</param>
		private List<Model.Config.Permission> Query(DynamicParameters p, string procedureName, int? parentPermissionId = null)
		{
			var permissions = new List<Model.Config.Permission>();
			using (var sqlConnection = GetSqlConnection())
			{
				permissions = sqlConnection.Query<Model.Config.Permission>(
					procedureName,
					p,
					commandType: CommandType.StoredProcedure
				).ToList();
			}

			// A null parentPermissionId returns the root rows. A given id returns the rows
			// directly under that parent.
			return SetRecursiveChildrenPermissions(permissions, parentPermissionId);
		}

		private List<Model.Config.Permission> SetRecursiveChildrenPermissions(List<Model.Config.Permission> permissions, int? parentPermissionId)
		{
			if (permissions == null)
			{
				return null;
			}

			var topLevelPermissions = new List<Model.Config.Permission>();
			foreach (var group in permissions.Select(p =>
			{
				// Each row's child list is reset first, so leaves end with empty lists and no
				// stale children remain.
				p.Permissions = new List<Model.Config.Permission>();
				return p;
			}).GroupBy(p => p.ParentPermissionId ?? -1))
			{
				if (group.Key != -1) // Ignore top level
				{
					// The parent is looked up only among the fetched rows. If it is absent, the
					// group is attached nowhere and survives only when it matches the requested
					// root.
					var parentPermission = permissions.FirstOrDefault(p => (p.PermissionId ?? -1) == group.Key);
					if (parentPermission != null)
					{
						parentPermission.Permissions = group.ToList();
					}
				}

				// For example, rows 1 (parent null), 2 (parent 1) and 3 (parent 2) with a null
				// request return [1], with 1 holding [2] and 2 holding [3].
				if (group.Key == (parentPermissionId ?? -1))
				{
					topLevelPermissions = group.ToList();
				}
			}

			return topLevelPermissions;
		}

		#endregion
	}
}
