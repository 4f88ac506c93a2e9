/*
 * Models a role's permission on an object type, optionally for one object, with nested child
 * permissions, and decides access over such a tree. Allowed global and child object types come
 * from attributes looked up for ObjectType. IsPermitted searches every level: a matching denial
 * anywhere wins, otherwise a matching grant allows, and no match denies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Permissions;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Helpers;

namespace VALRITO.Libraries.Model.Config 
{
	public class Permission : ConfigCreatedChangedItem
	{
		public Permission() {}

		public int? PermissionId { get; set; }

		[JsonIgnore]
		public int? ParentPermissionId { get; set; }

		public int? RoleId { get; set; }

		public PermissionObjectTypes ObjectType { get; set; }

		public int? ObjectId { get; set; }

		public object Object { get; set; }

		public bool CanHaveGlobalPermission
		{
			get { return this.GlobalPermissions.Count > 0; }
		}

		[JsonIgnore]
		public List<PermissionObjectTypes> GlobalPermissions
		{
			get
			{
				// Builds a new list on each read from the PermissionCanHaveGlobal attribute that
				// Enums.GetAttributeOfType returns for ObjectType, or an empty list when none is
				// found.
				var attribute = Enums.GetAttributeOfType<PermissionCanHaveGlobal>(this.ObjectType, false);
				if (attribute != null && attribute.GlobalObjectTypes.Length > 0)
					return attribute.GlobalObjectTypes.ToList();
				return new List<PermissionObjectTypes>();
			}
		}

		public bool CanHaveChildPermission
		{
			get { return this.ChildPermissions.Count > 0; }
		}

		[JsonIgnore]
		public List<PermissionObjectTypes> ChildPermissions
		{
			get
			{
				// Same pattern as GlobalPermissions, using the PermissionChildren attribute.
				var attribute = Enums.GetAttributeOfType<PermissionChildren>(this.ObjectType, false);
				if (attribute != null && attribute.ChildrenObjectTypes.Length > 0)
					return attribute.ChildrenObjectTypes.ToList();
				return new List<PermissionObjectTypes>();
			}
		}

		public List<Permission> Permissions { get; set; }

		public Boolean Permitted { get; set; }

		public override int? GetItemId()
		{
			return this.PermissionId;
		}

		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.Permission;
		}

		public static Boolean IsPermitted(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null)
		{
			if (permissions != null)
			{
				var allowed = IsPermittedRecursive(permissions, objectType, objectId);
				// A null result means no entry matched at any depth, which is treated as not
				// permitted.
				if (allowed.HasValue)
					return allowed.Value;
			}

			return false;
		}

		private static Boolean? IsPermittedRecursive(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId)
		{
			Boolean? result = null;

			if (permissions != null)
			{
				Permission requestedPermission = null;
				if (objectId != null)
				{
					// An entry with a null ObjectId covers every object of its type; ordering by
					// Permitted puts false first, so a denial is picked over a grant at the same
					// level.
					requestedPermission = permissions
									.Where(p => (p.ObjectType == objectType) && (p.ObjectId == objectId || p.ObjectId == null))
									.OrderBy(p => p.Permitted)
									.FirstOrDefault();
				}
				else
				{
					// With no object id requested, entries of the type match whatever their
					// ObjectId.
					requestedPermission = permissions
									.Where(p => p.ObjectType == objectType)
									.OrderBy(p => p.Permitted)
									.FirstOrDefault();
				}

				if (requestedPermission != null)
					result = requestedPermission.Permitted;

				if (result.HasValue && !result.Value)
					return false;

				// Every entry's children are searched whether or not the entry matched. Example:
				// the top level grants the type for all objects but a child denies object 5, so
				// checking object 5 returns false.
				foreach (var permission in permissions)
				{
					var subPermissionResult = IsPermittedRecursive(permission.Permissions, objectType, objectId);
					if (subPermissionResult.HasValue)
					{
						if (subPermissionResult.HasValue && !subPermissionResult.Value)
							return false;

						// A child grant replaces the current result; null child results leave it
						// unchanged.
						result = subPermissionResult;
					}
				}
			}

			return result;
		}
	}
}
