/*
 * Abstract bases for log items. Each item supplies a nullable GUID id and a log item type, and
 * carries creation details plus a byte-array timestamp. The derived base adds who changed the item
 * and when.
 */
using System;

namespace VALRITO.Libraries.Model.Log.Interfaces
{
    [Serializable]
    public abstract class LogCreatedItem : ILogCreatedItem
    {
        public abstract Guid? GetItemId();

        public abstract Types.LogItemTypes GetLogItemType();

        public string CreatedBy { get; set; }
        public DateTimeOffset Created { get; set; }

        public byte[] Timestamp { get; set; }
    }

    [Serializable]
    public abstract class LogCreatedChangedItem : LogCreatedItem, ILogCreatedChangedItem
    {
        public string ChangedBy { get; set; }
        public DateTimeOffset Changed { get; set; }
        
    }
}
