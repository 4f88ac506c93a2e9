/*
 * Parameter subtype for repositories; its overrides report RepositoryParameterId as the item id
 * and RepositoryParameter as the config item type.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    public class RepositoryParameter : Parameter
    {
        public int? RepositoryParameterId { get; set; }

        public override int? GetItemId()
        {
            return this.RepositoryParameterId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.RepositoryParameter;
        }
    }
}
