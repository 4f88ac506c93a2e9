/*
 * Reads and writes Active Directory group records and their role links through stored procedures,
 * using Dapper. Every read goes through the private Query helper, which folds joined
 * group-and-role rows into one group object per id, each with its Roles collection. Insert and
 * Update write the group row and then reconcile its role links inside one TransactionScope. Both
 * finish by re-reading through SelectById, so callers get the stored state with DomainGroupName
 * filled in.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
	public class ActiveDirectoryGroups : DataAccess
	{
		public ActiveDirectoryGroups(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);

			var activeDirectoryGroups = Query("cnfg_ActiveDirectoryGroups_SelectAll", p);

			return activeDirectoryGroups;
		}

		/// <summary>
		/// Paged overload of the same procedure. The filter is sent only when non-empty and orderBy
		/// only when not blank, so otherwise the procedure's own defaults apply.
		/// </summary>
		public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "",
			string orderBy = "")
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			p.Add("@numberOfItems", numberOfItems);
			p.Add("@page", page);

			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@filter", filter);
			}

			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				p.Add("@orderBy", orderBy);
			}

			var activeDirectoryGroups = Query("cnfg_ActiveDirectoryGroups_SelectAll", p);

			return activeDirectoryGroups;
		}

		public int CountAll(bool includeDeleted, string filter)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@filter", filter);
			}

			return Count(p, "cnfg_ActiveDirectoryGroups_CountAll");
		}

		public List<ActiveDirectoryGroup> SelectByRoleId(int roleId, bool includeDeleted)
		{
			var p = new DynamicParameters();
			p.Add("@roleId", roleId);
			p.Add("@includeDeleted", includeDeleted);

			List<ActiveDirectoryGroup> activeDirectoryGroups = Query("cnfg_ActiveDirectoryGroups_SelectByRoleId", p);
			return activeDirectoryGroups;
		}

		public virtual ActiveDirectoryGroup Insert(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@domain", activeDirectoryGroup.DomainName);
			p.Add("@name", activeDirectoryGroup.GroupName);
			p.Add("@description", activeDirectoryGroup.Description);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			ActiveDirectoryGroup res;
			using (var connection = GetSqlConnection())
			{
				using (var transactionScope = new TransactionScope())
				{
					// First throws if the insert procedure returns no row; the returned group
					// carries the new id that the role links need.
					res = Query("cnfg_ActiveDirectoryGroups_Insert", p).First();

					// Roles
					res.Roles = activeDirectoryGroup.Roles;
					// The inserted row brings no roles from the request, so the requested roles
					// are copied over. oldRoles is null because a new group has no links yet, so
					// every requested role is inserted.
					InsertOrUpdateRolesInActiveDirectoryGroup(res, null, correlationId);

					// Complete runs only after the group and all its links are written; an
					// exception before it leaves the scope uncompleted, and the ambient
					// transaction rolls back.
					transactionScope.Complete();
				}
			}

			// Re-read after the scope closes so the result shows the stored roles and has
			// DomainGroupName built.
			return SelectById(res.ActiveDirectoryGroupId.Value);
		}

		public virtual ActiveDirectoryGroup Update(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
			p.Add("@domain", activeDirectoryGroup.DomainName);
			p.Add("@name", activeDirectoryGroup.GroupName);
			p.Add("@description", activeDirectoryGroup.Description);
			p.Add("@isActive", activeDirectoryGroup.IsActive);
			p.Add("@isDeleted", activeDirectoryGroup.IsDeleted);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			using (var transactionScope = new TransactionScope())
			{
				// Update Active Directory Group
				Query("cnfg_ActiveDirectoryGroups_Update", p).SingleOrDefault();

				// Get all roles that belong to the group
				var rolesBll = new Roles(connectionString, currentUser);
				// Current links are read including deleted ones, and they are the baseline both
				// reconcile steps compare against.
				var oldRoles = rolesBll.SelectByActiveDirectoryGroupId(activeDirectoryGroup.ActiveDirectoryGroupId.Value, true).ToList();

				// Roles
				DeleteRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);
				// Example: stored roles {1,2,3} and requested {2,4}. The delete step removes 1 and
				// 3, this step inserts 4, and 2 is left alone. With Roles null or empty, every
				// stored link is removed and none is inserted.
				InsertOrUpdateRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);

				transactionScope.Complete();
			}

			return SelectById(activeDirectoryGroup.ActiveDirectoryGroupId.Value);
		}

		private void DeleteRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
		{
			// When Roles is null, the whole old list is deleted; otherwise only old roles absent
			// from Roles, matched with Role_Id_Comparer, are deleted.
			var toDelete = activeDirectoryGroup.Roles != null
				? oldRoles.Except(activeDirectoryGroup.Roles, new Role_Id_Comparer()).ToList()
				: oldRoles;

			// Delete done inside a loop to support auditing (helps to retrieve active audit and to create DataAuditEvent).
			foreach (var role in toDelete)
			{
				var dynamicParameters = new DynamicParameters();
				dynamicParameters.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
				dynamicParameters.Add("@roleId", role.RoleId.Value);
				dynamicParameters.Add("@domainUser", currentUser);
				dynamicParameters.Add("@correlationId", correlationId);

				Execute(dynamicParameters, "cnfg_ActiveDirectoryGroupsInRoles_Delete");
			}
		}

		private void InsertOrUpdateRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
		{
			// Nothing is added for a null or empty list; removals happen only in
			// DeleteRolesInActiveDirectoryGroup.
			if (activeDirectoryGroup.Roles == null || activeDirectoryGroup.Roles.Count == 0)
			{
				return;
			}

			if (oldRoles == null)
			{
				oldRoles = new List<Role>();
			}

			// Only roles not already in oldRoles are inserted, so an existing link causes no
			// write.
			foreach (var adg in activeDirectoryGroup.Roles)
			{
				// If not found, insert
				if (!oldRoles.Contains(adg, new Role_Id_Comparer()))
				{
					var p = new DynamicParameters();
					p.Add("@roleId", adg.RoleId);
					p.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId);
					p.Add("@domainUser", currentUser);
					p.Add("@correlationId", correlationId);

					Execute(p, "cnfg_ActiveDirectoryGroupsInRoles_Insert");
				}
			}
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call to it fails to compile.
		/// </summary>
		[Obsolete("Use SelectById", true)]
		public virtual ActiveDirectoryGroup SelectByKey(int? activeDirectoryGroupId)
		{
			return SelectById(activeDirectoryGroupId.Value);
		}

		public ActiveDirectoryGroup SelectById(int activeDirectoryGroupId)
		{
			var adGroup = new ActiveDirectoryGroup();

			var p = new DynamicParameters();
			p.Add("@activeDirectoryGroupId", activeDirectoryGroupId);

			// The empty object made above is replaced by the query result, which is null when no
			// row matches.
			adGroup = Query("cnfg_ActiveDirectoryGroups_SelectByKey", p).FirstOrDefault();

			// Example: Domain CORP and Name Admins give DomainGroupName CORP\Admins.
			if (adGroup != null)
				adGroup.DomainGroupName = adGroup.Domain + "\\" + adGroup.Name;

			return adGroup;
		}

		public virtual ActiveDirectoryGroup SelectByFullName(string groupName, string domain)
		{
			var p = new DynamicParameters();
			p.Add("@name", groupName);
			p.Add("@domain", domain);

			// Unlike SelectById, this does not build DomainGroupName; it returns null when no
			// group matches.
			return Query("cnfg_ActiveDirectoryGroups_SelectByDomainAndName", p).FirstOrDefault();
		}

		public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup, Guid correlationId)
		{
			var sqlParamActiveDirectoryGroupID = new SqlParameter("@activeDirectoryGroupId", SqlDbType.Int)
			{
				Value = activeDirectoryGroup.ActiveDirectoryGroupId
			};

			var sqlParamUser = new SqlParameter("@domainUser", SqlDbType.VarChar)
			{
				Value = currentUser
			};

			var sqlParamCorrelationId = new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier)
			{
				Value = correlationId
			};

			using (var sqlConnection = GetSqlConnection())
			using (var sqlCommand =
				GetSqlCommand(sqlConnection,
					"cnfg_ActiveDirectoryGroups_Delete",
					new List<SqlParameter> { sqlParamActiveDirectoryGroupID, sqlParamUser, sqlParamCorrelationId }))
				sqlCommand.ExecuteNonQuery();
		}

		#region private sql3

		/// <summary>
		/// Maps each row into a group and a role, with columns from RoleId onward going to the
		/// Role. Rows for one group must arrive consecutively, because a new group object starts
		/// whenever the id differs from the previous row's. Example: rows (1,A), (1,B), (2,no role)
		/// give group 1 with roles A and B, and group 2 with none.
		/// </summary>
		private List<ActiveDirectoryGroup> Query(string procedureName, DynamicParameters p)
		{
			ActiveDirectoryGroup current = null;

			var activeDirectoryGroups = new List<ActiveDirectoryGroup>();

			using (var con = GetSqlConnection())
			{
				con.Query<ActiveDirectoryGroup, Role, ActiveDirectoryGroup>
					(procedureName,
						(adg, r) =>
						{
							if (current == null || current.ActiveDirectoryGroupId != adg.ActiveDirectoryGroupId)
							{
								adg.Roles = new System.Collections.ObjectModel.Collection<Role>();
								activeDirectoryGroups.Add(adg);
								current = adg;
							}

							if (r != null)
							{
								// Remember that when we add a row to a query and return empty then the object would be null
								current.Roles.Add(r);
							}

							// The mapper's return value is discarded; results come only from
							// activeDirectoryGroups.
							return current;
						},
						p
						, null, true, "RoleId", null, CommandType.StoredProcedure);
			}
			return activeDirectoryGroups;
		}
		#endregion
	}
}
