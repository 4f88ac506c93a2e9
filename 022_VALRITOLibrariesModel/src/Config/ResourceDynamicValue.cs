/*
 * Holds one Resource Dynamic Value configuration item: a required name, a description, and three
 * lists that tie it to resources, categories and applications. It derives from
 * ConfigActiveDeletedItem and overrides the two lookups that base type asks for, so generic config
 * code can read this item's id and kind without knowing the concrete class. None of the lists is
 * created here, so each stays null until a caller sets it.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.ControlDynamicValues;
using VALRITO.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores the configuration of a Control Tower Resource Dynamic Value item
    /// </summary>
    [Serializable]
    [DataServiceKey("ResourceDynamicValueId")]
    public class ResourceDynamicValue : ConfigActiveDeletedItem
    {
        /// <summary>
        /// The unique ID of the Resource Dynamic Value
        /// </summary>
        public int? ResourceDynamicValueId { get; set; }

        /// <summary>
        /// The display name of the Resource Dynamic Value
        /// </summary>
        [Required]
        public new string Name { get; set; }

        /// <summary>
        /// A description of the Resource Dynamic Value
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Resources
        /// </summary>
        public List<ControlDynamicValueResource> Resources { get; set; }

        /// <summary>
        /// Categories
        /// </summary>
        public List<ControlDynamicValueCategory> Categories { get; set; }

        /// <summary>
        /// Applications
        /// </summary>
        public List<ControlDynamicValueApplication> Applications { get; set; }

        /// <summary>
        /// The Unique Identifier of the Resource Dynamic Value
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // The nullable id is passed through unchanged, so an item that has no id yet reports
            // null.
            return this.ResourceDynamicValueId;
        }

        /// <summary>
        /// The type of this Config Item; in this case, a Resource Dynamic Value
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Always returns the ResourceDynamicValue tag, whatever the item holds.
            return ConfigItemTypes.ResourceDynamicValue;
        }
    }
}
