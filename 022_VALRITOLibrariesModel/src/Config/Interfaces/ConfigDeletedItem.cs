using System;
using System.ComponentModel;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    [Serializable]
    public abstract class ConfigDeletedItem : ConfigCreatedChangedItem, IConfigDeletedItem
    {
        /// <summary>
        /// Declared abstract again so that every deletable item must supply its own identifier.
        /// </summary>
        public override abstract int? GetItemId();

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(false)]
        public bool IsDeleted { get; set; }
    }
}
