/*
 * Defines the Role security config item and equality comparers over it. A role starts active and
 * links users, Active Directory groups, permissions and message view ids. The nested ApiSave_Role
 * and Api_Role_Ref shapes swap the member collections for reference types or cut a role down to
 * its id. Role_NameComparer matches roles by name alone, ignoring case, while Role_DataComparer
 * compares name, description and both member collections as sets, so callers choose between
 * matching by name and matching by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores the configuration of a Control Tower role used for security
    /// </summary>
    [Serializable]
    [DataServiceKey("RoleId")]
    public class Role : ConfigActiveDeletedItem
    {
        /// <summary>
        /// New roles are active unless a caller clears IsActive.
        /// </summary>
        public Role()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// The unique ID of the role
        /// </summary>
        public int? RoleId { get; set; }

        /// <summary>
        /// The display name of the role
        /// </summary>            
        [Required]
        public new string Name { get; set; }

        /// <summary>
        /// A description of the role
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The users belonging to the role - note that we no longer expect the JSON to include the Users or ActiveDirectoryGroups list
        /// </summary>
        public virtual ICollection<User> Users { get; set; }

        /// <summary>
        /// The active directory groups belonging to the role - note that we no longer expect the JSON to include the Users or ActiveDirectoryGroups list
        /// </summary>
        public virtual ICollection<ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }
        
        /// <summary>
        /// The permissions defined for this role
        /// </summary>
        public List<Permission> Permissions { get; set; }

        /// <summary>
        /// Hides Users and ActiveDirectoryGroups with new collections of reference types, so this
        /// shape carries member references instead of full objects; being abstract, it can't be
        /// instantiated.
        /// </summary>
        public abstract class ApiSave_Role : Role
        {
            /// <summary>
            /// The users belonging to the role
            /// </summary>
            public new ICollection<User.Api_User_Ref> Users { get; set; }

            /// <summary>
            /// The active directory groups belonging to the role
            /// </summary>
            public new ICollection<ActiveDirectoryGroup.Api_ActiveDirectoryGroup_Ref> ActiveDirectoryGroups { get; set; }
        }

        /// <summary>
        /// Check property used by metadata only
        /// </summary>
        [JsonIgnore]
        public bool IsSystemProperty => RoleId == 0; //For SDK as you cannot JsonIgnore in abstract classes

        public override int? GetItemId()
        {
            return RoleId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Role;
        }

        /// <summary>
        /// The role's assigned messages being monitored actions
        /// </summary>
        public List<int> MessageViewIds { get; set; }

        /// <summary>
        /// Reduces a role to a non-nullable RoleId, so a reference always carries an id value, zero
        /// if unset.
        /// </summary>
        public abstract class Api_Role_Ref
        {
            /// <summary>
            /// The unique ID of the role
            /// </summary>
            public int RoleId { get; set; }
        }
    }

    /// <summary>
    /// The error flag on Obsolete makes any code that still names this class fail to compile; the
    /// class only inherits Role_Id_Comparer and adds nothing.
    /// </summary>
    [Obsolete("Use Role_Id_Comparer instead", true)]
    public class Role_IdComparer : Comparers.Role_Id_Comparer
    {
    }

    public class Role_NameComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Uses a culture-sensitive, case-insensitive compare, so Admin and ADMIN match;
            // GetHashCode applies the same culture and case rule.
            return string.Compare(x.Name, y.Name, true) == 0;
        }

        public int GetHashCode(Role obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }

    /// <summary>
    /// Compares two roles by name, description, users and Active Directory groups; ids, permissions
    /// and message view ids play no part.
    /// </summary>
    public class Role_DataComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Name and description use a case-sensitive, culture-sensitive compare, and two nulls
            // compare equal.
            if (string.Compare(x.Name, y.Name) != 0)
            {
                return false;
            }

            if (string.Compare(x.Description, y.Description) != 0)
            {
                return false;
            }

            if (y.Users is object && x.Users is object)
            {
                var ColComparer = new User_DomainUserNameComparer();

                // Each Except yields the members of one side missing from the other by domain user
                // name and drops duplicates, so two empty results mean both sides hold the same
                // names: users A, A, B against B, A count as equal.
                var ExceptColl1 = x.Users.Except(y.Users, ColComparer);
                var ExceptColl2 = y.Users.Except(x.Users, ColComparer);

                if (ExceptColl1.Count() > 0 || ExceptColl2.Count() > 0)
                {
                    return false;
                }
            }
            else
            {
                // Exactly one null collection makes the roles differ, and an empty list is not
                // treated as null; two null collections match.
                if (x.Users is null && y.Users is object)
                {
                    return false;
                }

                if (y.Users is null && x.Users is object)
                {
                    return false;
                }
            }

            if (y.ActiveDirectoryGroups is object && x.ActiveDirectoryGroups is object)
            {
                var ColComparer = new ActiveDirectoryGroup_DomainGroupNameComparer();

                var ExceptColl1 = x.ActiveDirectoryGroups.Except(y.ActiveDirectoryGroups, ColComparer);
                var ExceptColl2 = y.ActiveDirectoryGroups.Except(x.ActiveDirectoryGroups, ColComparer);

                if (ExceptColl1.Count() > 0 || ExceptColl2.Count() > 0)
                {
                    return false;
                }
            }
            else
            {
                if (x.ActiveDirectoryGroups is null && y.ActiveDirectoryGroups is object)
                {
                    return false;
                }

                if (y.ActiveDirectoryGroups is null && x.ActiveDirectoryGroups is object)
                {
                    return false;
                }
            }
            
            return true;
        }

        public int GetHashCode(Role obj)
        {
            var objCode = new global::System.Text.StringBuilder();
            objCode.Append(obj.Name + (obj.Description ?? string.Empty));

            // Only the users feed the hash; Active Directory groups affect equality but not the
            // hash value.
            if (obj.Users != null && obj.Users.Count > 0)
            {
                var ColComparer = new User_DomainUserNameComparer();
                int usersCode = 0;

                // Duplicate users by domain user name are dropped first, and XOR makes the result
                // independent of order, matching the set-style compare in Equals; without Distinct
                // a doubled user would cancel itself out.
                foreach (User user in obj.Users.Distinct(ColComparer))
                {
                    usersCode ^= ColComparer.GetHashCode(user);
                }

                objCode.Append(usersCode);
            }

            return objCode.ToString().GetHashCode();
        }
    }
}
