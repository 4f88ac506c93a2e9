/*
 * Defines a BPM repository item that stores its data as a JSON string, plus a comparer that
 * matches items by id alone.
 */
using System;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config
{

    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("BPMId")]
    public class BPM : RepositoryItem
    {
        public BPM() {
            // New BPM items start active.
            IsActive = true;
        }
        public int? BPMId { get; set; }
        public string JsonData { get; set; }


        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.BPM;
        }

        public override int? GetItemId()
        {
            return BPMId;
        }
    }

    public class BPMComparer : global::System.Collections.Generic.IEqualityComparer<BPM>
    {
        /// <summary>
        /// Two unsaved items with null BPMId compare equal, because the lifted == on two null int?
        /// values is true; content is never compared.
        /// </summary>
        public bool Equals(BPM x, BPM y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether the objects' properties are equal.
            return (x.BPMId == y.BPMId);
        }

        /// <summary>
        /// A null id hashes to 0, which fits with null ids being equal.
        /// </summary>
        public int GetHashCode(BPM obj) => obj.BPMId.GetHashCode();
    }
}
