/*
 * Domain is a repository item that starts active and is keyed by a nullable DomainId, which it
 * exposes as its item id. DomainComparer matches domains by that id alone, so two domains with the
 * same id are equal whatever their other values.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a domain
    /// </summary>
    [Serializable]
    [DataServiceKey("DomainId")]
    public class Domain : RepositoryItem
    {

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Domain()
            : base()
        {
            // A new domain is active until changed.
            IsActive = true;
        }

        #endregion

        #region Public Properties

        public int? DomainId { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the config item type
        /// </summary>
        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.Domain;
        }

        public override int? GetItemId()
        {
            return DomainId;
        }

        #endregion

    }

    /// <summary>
    /// Comparer for the Domain class
    /// </summary>
    public class DomainComparer : IEqualityComparer<Domain>
    {
        #region IEqualityComparer Implementation

        public bool Equals(Domain x, Domain y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Two domains without an id compare equal, because int? equality treats null as equal
            // to null.
            return (x.DomainId == y.DomainId);
        }

        public int GetHashCode(Domain obj)
        {
            // Matches Equals: a null id hashes to 0.
            return obj.DomainId.GetHashCode();
        }
        #endregion
    }

}
