/*
 * Models a user config item with a required domain and name, a mail address and roles. Its
 * DomainUserName is either stored or built as Domain\Name, and UserName and DomainName split only
 * the stored value. Two comparers follow. One matches users by DomainUserName ignoring case. The
 * other compares name, description, mail address and the role set, and leaves out Domain and
 * UserId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using System.Linq;
using System.Text;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("UserId")]
    public class User : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Raw backing value for DomainUserName; UserName and DomainName parse this, not Domain and
        /// Name.
        /// </summary>
        private string domainUserName;

        #region [ Constructors ]

        public User()
        {
            IsActive = true;
        }

        #endregion

        #region [ Properties (getter and setter) ]

        public int? UserId { get; set; }

        [Required]
        [StringLength(255)]
        public string Domain { get; set; }

        [Required]
        [StringLength(20)]
        public string Name { get; set; }

        public string Description { get; set; }

        public string MailAddress { get; set; }

        public virtual ICollection<Role> Roles { get; set; }

        /// <summary>
        /// Text after the first backslash, up to any second one: "corp\bob" and "\bob" both give
        /// "bob". With nothing stored, or no backslash, it returns null even when Name is set.
        /// </summary>
        public virtual string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(domainUserName) == false && domainUserName.IndexOf('\\') >= 0)
                {
                    return domainUserName.Split(new[] { '\\' })[1];
                }
                return null;
            }
        }

        /// <summary>
        /// Needs a backslash that is not the first character, so "\bob" gives null while "corp\bob"
        /// gives "corp".
        /// </summary>
        public virtual string DomainName
        {
            get
            {
                if (string.IsNullOrEmpty(domainUserName) == false && domainUserName.IndexOf('\\') > 0)
                {
                    return domainUserName.Split(new[] { '\\' })[0];
                }
                return null;
            }
        }

        [Required]
        public virtual string DomainUserName
        {
            // With nothing stored it falls back to Domain and Name, and a stored value without a
            // backslash comes back unchanged. Otherwise the value is rebuilt, so "corp\bob\x"
            // reads back as "corp\bob".
            get
            {
                if (string.IsNullOrEmpty(domainUserName))
                {
                    return Domain + "\\" + Name;
                }
                if (domainUserName.IndexOf('\\') < 0)
                {
                    return domainUserName;
                }
                // When the value has been set with a backslash, it is rebuilt from the parsed parts, so "\bob"
                // becomes "\bob" again with an empty domain.
                return DomainName + "\\" + UserName;
            }
            set { domainUserName = value; }
        }

        #endregion

        #region [ Public methods ]

        public override int? GetItemId()
        {
            return UserId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.User;
        }

        #endregion

        #region [ Trimmed down classes ]

        /// <summary>
        /// Hides Roles with a collection of role references; code holding a User-typed reference
        /// still sees the base Roles.
        /// </summary>
        public abstract class ApiSave_User : User
        {
            public new ICollection<Role.Api_Role_Ref> Roles { get; set; }

        }
        /// <summary>
        /// Reference shape that carries only a non-nullable UserId.
        /// </summary>
        public abstract class Api_User_Ref
        {
            public int UserId { get; set; }
        }

        #endregion
    }

    /// <summary>
    /// Because error is set to true, any use of this alias is a compile error.
    /// </summary>
    [Obsolete("Use User_Id_Comparer instead", true)]
    public class User_IdComparer : User_Id_Comparer { }

    /// <summary>
    /// Matches users by DomainUserName ignoring case, so "CORP\Bob" equals "corp\bob". Equals and
    /// GetHashCode both use current-culture case-insensitive rules, so equal users hash alike.
    /// </summary>
    public class User_DomainUserNameComparer : IEqualityComparer<User>
    {
        public bool Equals(User x, User y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return string.Compare(x.DomainUserName, y.DomainUserName, true) == 0;
        }

        public int GetHashCode(User user)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(user.DomainUserName);
        }
    }

    /// <summary>
    /// Compares Name, Description and MailAddress case-sensitively, then roles as sets by name;
    /// Domain, DomainUserName and UserId are not compared.
    /// </summary>
    public class User_DataComparer : IEqualityComparer<User>
    {
        public bool Equals(User x, User y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;

            if (string.Compare(x.Name, y.Name, false) != 0)
                return false;
            if (string.Compare(x.Description, y.Description, false) != 0)
                return false;
            if (string.Compare(x.MailAddress, y.MailAddress, false) != 0)
                return false;

            // The set difference is taken both ways by role name, so order and duplicates do not
            // matter: {Admin, Reader} equals {Reader, Admin, Admin}.
            if (y.Roles != null && x.Roles != null)
            {
                var roleNameComparer = new Role_NameComparer();

                var xToyDiff = x.Roles.Except(y.Roles, roleNameComparer);
                var yTOxDiff = y.Roles.Except(x.Roles, roleNameComparer);

                if (xToyDiff.Count() > 0 || yTOxDiff.Count() > 0)
                    return false;
            }
            else
            {
                // A null role collection equals only another null one, so null against an empty
                // collection is unequal.
                if (x.Roles == null && y.Roles != null)
                    return false;
                if (y.Roles == null && x.Roles != null)
                    return false;
            }

            return true;
        }

        public int GetHashCode(User obj)
        {
            StringBuilder sb = new StringBuilder();

            // The hash uses Name without Domain, as Equals does.
            sb.Append(obj.Name + (obj.Description ?? string.Empty) + (obj.MailAddress ?? string.Empty));

            int rolesHash = 0;
            if (obj.Roles != null && obj.Roles.Count > 0)
            {
                var roleNameComparer = new Role_NameComparer();
                // Distinct drops duplicate names first, so a repeated role cannot cancel itself
                // out in the XOR.
                foreach (var role in obj.Roles.Distinct(roleNameComparer))
                {
                    // Roles are combined so that their order does not change the hash, as in Equals.
                    rolesHash ^= roleNameComparer.GetHashCode(role);
                }
            }

            // Both parts are built only from the fields Equals compares, so equal users get equal
            // hashes; a null Name adds nothing to the text.
            return sb.ToString().GetHashCode() ^ rolesHash;
        }
    }
}
