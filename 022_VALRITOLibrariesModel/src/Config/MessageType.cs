/*
 * Defines a message type record and two equality comparers for it. MessageType starts active and
 * carries retention day counts, lists of related stylesheets, services, search fields and log
 * points, and an event count with first and last seen times. MessageTypeComparer treats records as
 * equal by id, while MessageTypeNameComparer treats them as equal by name ignoring case, so each
 * can deduplicate collections by a different key.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;

using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MessageTypeId")]
    public class MessageType : RepositoryItem
    {
        public MessageType()
            : base()
        {
            this.IsActive = true;
        }

        public int? MessageTypeId { get; set; }
        public int? DaysToKeepEvents { get; set; }
        public int? DaysToKeepBodies { get; set; }
        public int? DaysToKeepContext { get; set; }
        public IList<Stylesheet> Stylesheets { get; set; }
        public IList<Service> Services { get; set; }
        public IList<SearchField> SearchFields { get; set; }
        /// <summary>
        /// True only for id 0; a null id yields false, because a lifted comparison with null is
        /// false.
        /// </summary>
        public bool IsSystemProperty { get { return this.MessageTypeId == 0; } }
        public long? EventCount { get; set; }
        public DateTime? EventFirstSeen { get; set; }
        public DateTime? EventLastSeen { get; set; }
        public List<LogPoint> LogPoints { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MessageType;
        }
    }



    public class MessageTypeComparer : IEqualityComparer<MessageType>
    {
        public bool Equals(MessageType x, MessageType y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // Two records whose ids are both null count as equal here, since comparing two null
            // nullables gives true.
            return x.MessageTypeId == y.MessageTypeId;
        }

        public int GetHashCode(MessageType obj)
        {
            return obj.MessageTypeId.GetHashCode();
        }
    }



    public class MessageTypeNameComparer : IEqualityComparer<MessageType>
    {
        public bool Equals(MessageType x, MessageType y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // The third argument asks for a case-insensitive compare under the current culture, so
            // "Orders" and "ORDERS" match.
            return String.Compare(x.Name, y.Name, true) == 0;
        }

        public int GetHashCode(MessageType obj)
        {
            // Hashes with the same case-insensitive rule as Equals; a null name throws here.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }
}
