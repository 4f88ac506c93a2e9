/*
 * Describes a message encoding entry in configuration: a required plugin GUID and name, plus
 * optional description, web site and version, with active and deleted flags from its base. Its two
 * overrides report MessageEncodingId as the item id and MessageEncoding as the config item type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MessageEncodingId")]
    public class MessageEncoding : ConfigActiveDeletedItem
    {
        public int? MessageEncodingId { get; set; }

        /// <summary>
        /// Required and StringLength are data-annotation metadata and take effect only where a
        /// validator reads them.
        /// </summary>
        [Required]
        public Guid? PluginGUID { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        public string Description { get; set; }

        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }

        public string Version { get; set; }

        public override int? GetItemId()
        {
            return this.MessageEncodingId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MessageEncoding;
        }
    }
}
