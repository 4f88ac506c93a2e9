/*
 * Models an article as a config item with content, start, end and review dates, tags, related
 * resources, applications and categories, and custom metadata. Name reads and writes Title, so the
 * article can be handled by name. Description and WebSite exist but reject every access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("ArticleId")]
    public class Article: ConfigActiveDeletedItem, ICustomMetaDataItem
    {
        public int? ArticleId { get; set; }
        [Required]
        [StringLength(256)]
        public string Title { get; set; }
        public string Content { get; set; }
        public ArticleContentType ContentType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? ReviewDate { get; set; }
        
        public List<ArticleTag> ArticleTags { get; set; }
        #region Related Items
        public List<Resource> Resources { get; set; }
        public List<Application> Applications { get; set; }
        public List<Category> Categories { get; set; }
        public bool? IsRelatedByResource { get; set; }
        public bool? IsRelatedByCategory { get; set; }
        public bool? IsRelatedByApplication { get; set; }
        #endregion
        public List<CustomMetaData> CustomMetaDatas { get; set; }


        /// <summary>
        /// Setting Name changes Title; JsonIgnore keeps the same value from being serialized twice.
        /// </summary>
        [JsonIgnore]
        public string Name { get => Title; set => Title = value; }
        /// <summary>
        /// Both getter and setter throw NotSupportedException; JsonIgnore keeps Json.NET from
        /// touching the property, but any other caller gets the exception.
        /// </summary>
        [JsonIgnore]
        public string Description { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// Same as Description: any read or write throws.
        /// </summary>
        [JsonIgnore]
        public string WebSite { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }


        public override int? GetItemId()
        {
            return ArticleId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Article;
        }

        /// <summary>
        /// Reports the Articles repository type for this item's custom metadata.
        /// </summary>
        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
        {
            return CustomMetaDataRepositoryTypes.Articles;
        }
    }
}
