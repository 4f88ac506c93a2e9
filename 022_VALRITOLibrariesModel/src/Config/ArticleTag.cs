/*
 * A named tag for articles, stored as a config item keyed by ArticleTagId; Name is required and
 * has no length limit here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("ArticleTagId")]
    public class ArticleTag : ConfigActiveDeletedItem
    {
        public int? ArticleTagId { get; set; }
        [Required]
        public string Name { get; set; }
        public override int? GetItemId()
        {
            return ArticleTagId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.ArticleTag;
        }
    }
}
