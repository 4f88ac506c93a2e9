/*
 * Represents a system-level Parameter config item. GetItemId returns its nullable
 * SystemParameterId, and it reports the SystemParameter kind.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    public class SystemParameter : VALRITO.Libraries.Model.Config.Interfaces.Parameter
    {
        public int? SystemParameterId { get; set; }

       
        public override int? GetItemId()
        {
            return SystemParameterId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.SystemParameter;
        }
    }
}
