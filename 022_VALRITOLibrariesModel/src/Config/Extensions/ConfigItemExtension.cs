/*
 * Collects the distinct ids of a set of config items. Items whose GetItemId returns null are
 * skipped.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Extensions
{
    public static class ConfigItemExtension
    {
        public static List<int> GetUniqueItemIds(this IEnumerable<IConfigItem> items)
        {
            // GetItemId runs twice for each item that has an id. Any item type that GetItemId
            // cannot map throws NotImplementedException. An empty input gives an empty list.
            return items.Where(i => i.GetItemId().HasValue)
                        .Select(i => i.GetItemId().Value)
                        .Distinct()
                        .ToList();
        }
    }
}
