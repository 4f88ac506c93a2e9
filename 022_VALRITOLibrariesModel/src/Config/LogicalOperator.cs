/*
 * A serializable lookup entry for a logical operator, with display name, operator text,
 * description and display order. Its id is a non-nullable int, so GetItemId never returns null,
 * and an unset id comes back as 0.
 */
using System;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("LogicalOperatorId")]
    public class LogicalOperator : ConfigCreatedChangedItem
    {
        public int LogicalOperatorId { get; set; }
        public string DisplayName { get; set; }
        public string Operator { get; set; }
        public string Description { get; set; }
        public int DisplayOrder { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogicalOperator;
        }

        public override int? GetItemId()
        {
            return LogicalOperatorId;
        }
    }
}
