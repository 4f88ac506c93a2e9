/*
 * Links a search field, by its integer SearchFieldId, at an Order position, and is itself a config
 * item with a nullable id. GetItemId and GetConfigItemType report that id and the SearchFieldLink
 * kind to StandardItem.
 */
using System;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("SearchFieldLinkId")]
    public class SearchFieldLink : Interfaces.StandardItem
    {
        public int? SearchFieldLinkId { get; set; }
        public int SearchFieldId { get; set; }
        public int Order { get; set; }

        public override int? GetItemId()
        {
            return SearchFieldLinkId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.SearchFieldLink;
        }
    }
}
