/*
 * EndPointType is a created-and-changed config item with an integer id, a required name of at most
 * 255 characters, and a description. It reports its id and config item type to the base.
 */
using System;
using System.Data.Services.Common;
using System.ComponentModel.DataAnnotations;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("EndPointTypeId")]
    public class EndPointType : ConfigCreatedChangedItem
    {
        public int EndPointTypeId { get; set; }
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public string Description { get; set; }

        public override int? GetItemId()
        {
            // Never null, since the id is a plain int.
            return EndPointTypeId;
        }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return VALRITO.Libraries.Model.Config.Types.ConfigItemTypes.EndPointType;
        }
    }
}
