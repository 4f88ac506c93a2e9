/*
 * A serializable lookup entry for a mathematical operator, tied to a search field data type
 * through SearchFieldDataTypeId and carrying an IsPostGroup flag. Its id is a non-nullable int, so
 * GetItemId always returns a value, 0 when unset.
 */
using System;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("MathematicalOperatorId")]
    public class MathematicalOperator : ConfigCreatedChangedItem
    {
        public int MathematicalOperatorId { get; set; }
        public string DisplayName { get; set; }
        public string Operator { get; set; }
        public string Description { get; set; }
        public int SearchFieldDataTypeId { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsPostGroup { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MathematicalOperator;
        }

        public override int? GetItemId()
        {
            return MathematicalOperatorId;
        }
    }
}
