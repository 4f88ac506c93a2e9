using System;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// Base for every configuration item that carries audit fields. Each subclass must say how it
    /// is identified and what config type it is.
    /// </summary>
    [Serializable]
    public abstract class ConfigCreatedChangedItem : IConfigCreatedChangedItem
    {
        /// <summary>
        /// Gets or sets the name of the created by.
        /// </summary>
        /// <value>
        /// The name of the created by.
        /// </value>
        public string CreatedBy { get; set; }
        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public DateTime Created { get; set; }
        /// <summary>
        /// Gets or sets the name of the changed by.
        /// </summary>
        /// <value>
        /// The name of the changed by.
        /// </value>
        public string ChangedBy { get; set; }
        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        /// <value>
        /// The changed.
        /// </value>
        public DateTime Changed { get; set; }
        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public byte[] Timestamp { get; set; }

        /// <summary>
        /// Null means the item has no identifier yet.
        /// </summary>
        public abstract int? GetItemId();
        public abstract ConfigItemTypes GetConfigItemType();
    }
}
