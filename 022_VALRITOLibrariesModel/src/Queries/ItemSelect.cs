using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Queries
{
    /// <summary>
    /// The configuration item kind to select, with the joined kinds to fetch along with it.
    /// </summary>
    public class ItemSelect
    {
        public ItemSelect(ConfigItemTypes type)
        {
            Type = type;
        }

        public ConfigItemTypes Type { get; set; }

        public List<ItemSelect> Included { get; set; }
    }
}
