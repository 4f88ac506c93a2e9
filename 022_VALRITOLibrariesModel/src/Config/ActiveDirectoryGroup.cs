/*
 * Models an Active Directory group as a config item keyed by ActiveDirectoryGroupId, with two
 * equality comparers over it. The group's full name can come from the separate Domain and Name
 * fields or from one backslash-joined DomainGroupName string. GroupName and DomainName split that
 * stored string, and the DomainGroupName getter rebuilds it from them, so all three properties
 * read one private field. The comparers differ in what counts as equal: one matches
 * DomainGroupName ignoring case, the other matches Name, Description and the set of role names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("ActiveDirectoryGroupId")]
    public class ActiveDirectoryGroup : ConfigActiveDeletedItem 
    {
        public ActiveDirectoryGroup()
        {
            // New groups start active; callers must clear IsActive themselves.
            IsActive = true;
        }

        /// <summary>
        /// Nullable so an unsaved group has no id; GetItemId passes it through unchanged.
        /// </summary>
        public int? ActiveDirectoryGroupId { get; set; }

        [Required]
        [StringLength(256)]
        public string Domain { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        public string Description { get; set; }

        public virtual ICollection<Role> Roles { get; set; }

        public virtual string GroupName { get
            {
                // Accepts a backslash at any position, including the first: "\Grp" gives "Grp",
                // and "DOM\Grp\X" gives only the second segment, "Grp".
                if (!string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') >= 0)
                    return domainGroupName.Split('\\')[1];
                return null;
            }
        }

        public virtual string DomainName {
            get {
                // Needs at least one character before the backslash, unlike GroupName: "\Grp"
                // gives null here because nothing precedes the separator.
                if (!string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') > 0)
                    return domainGroupName.Split('\\')[0];
                return null;
            }
        }

        /// <summary>
        /// With no value set this is built from Domain and Name, e.g. "DOM" and "Grp" give
        /// "DOM\Grp". Once set with a backslash, it is rebuilt from the split parts, so "DOM\Grp\X"
        /// reads back as "DOM\Grp"; a value without a backslash is returned as set.
        /// </summary>
        [Required]
        public virtual string DomainGroupName
        {
            get
            {
                if (string.IsNullOrEmpty(domainGroupName))
                {
                    // Falls back to the Domain and Name fields; if both are null the result is
                    // just "\".
                    return Domain + '\\' + Name;
                }
                if (domainGroupName.IndexOf('\\') < 0)
                    return domainGroupName;
                // Reached only when the stored value holds a backslash; for "\Grp" DomainName is
                // null, so this yields "\Grp" again.
                return DomainName + '\\' + GroupName;
            }
            set
            {
                // Only the private field changes; Domain and Name keep their values, so after a
                // set the getter no longer reflects them.
                domainGroupName = value;
            }
        }

        /// <summary>
        /// Backing store read by DomainGroupName, GroupName and DomainName; when it is null or
        /// empty, only DomainGroupName derives a value, while the other two return null.
        /// </summary>
        private string domainGroupName;


        public override int? GetItemId()
        {
            return ActiveDirectoryGroupId;
        }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.ActiveDirectoryGroup;
        }

        //For Api 
        public abstract class ApiSave_ActiveDirectoryGroup : ActiveDirectoryGroup
        {
            /// <summary>
            /// Re-declares Roles as role references, so code working through this type sees
            /// Api_Role_Ref items instead of the base Role collection.
            /// </summary>
            public ICollection<Role.Api_Role_Ref> Roles { get; set; }

            private new string GroupName { get; }
            private new string DomainName { get; }
        }

        public class Api_ActiveDirectoryGroup_Ref
        {
            public int ActiveDirectoryGroupId { get; set; }
        }
    }

    /// <summary>
    /// Passing true to Obsolete makes any use of this type a compile error, which points callers to
    /// the base comparer.
    /// </summary>
    [Obsolete("Use ActiveDirectoryGroup_Id_Comparer instead", true)]
    public class ActiveDirectoryGroup_IdComparer : ActiveDirectoryGroup_Id_Comparer
    {
        
    }

    

    public class ActiveDirectoryGroup_DomainGroupNameComparer : global::System.Collections.Generic.IEqualityComparer<ActiveDirectoryGroup>
    {
        public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
        {
            // The same instance, or two nulls, counts as equal before any property is read.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Uses the current culture and ignores case, the same rule as GetHashCode, so equal
            // groups hash alike.
            return string.Compare(x.DomainGroupName, y.DomainGroupName, true) == 0;
        }

        public int GetHashCode(ActiveDirectoryGroup activeDirectoryGroup) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(activeDirectoryGroup.DomainGroupName);
    }

    public class ActiveDirectoryGroup_DataComparer : global::System.Collections.Generic.IEqualityComparer<ActiveDirectoryGroup>
    {
        /// <summary>
        /// Domain and DomainGroupName are not compared, so groups that differ only in domain are
        /// equal here.
        /// </summary>
        public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
        {
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the objects' properties are equal.
            if (string.Compare(x.Name, y.Name, false) != 0)
                return false;
            if (string.Compare(x.Description, y.Description, false) != 0)
                return false;
            // Roles compare as distinct sets under Role_NameComparer: Except drops duplicates, so
            // {A, A, B} equals {B, A}. Checking both directions catches extra roles on either
            // side.
            if (y.Roles != null && x.Roles != null)
            { 
                Role_NameComparer roleComparer = new Role_NameComparer();

                var except1 = x.Roles.Except(y.Roles, roleComparer);
                var except2 = y.Roles.Except(x.Roles, roleComparer);

                if (except1.Count() > 0 || except2.Count() > 0)
                    return false;
            }
            else
            {
                // A null collection never equals a non-null one, even an empty one; two null
                // collections are equal.
                if (x.Roles == null && y.Roles != null)
                    return false;
                if (y.Roles == null && x.Roles != null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The hash joins Name and Description, the fields Equals compares exactly; roles are left
        /// out since Equals ignores their order and duplicates. Null values add nothing.
        /// </summary>
        public int GetHashCode(ActiveDirectoryGroup obj)
        {
            string hCode = obj.Name + obj.Description;

            return hCode.GetHashCode();
        }
    }

}
