/*
 * Describes a kind of search field expression, with a settings schema, an assembly reference, and
 * active, deleted and audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class SearchFieldExpressionType
    {
        /// <summary>
        /// Starts active with a fresh Assembly object, so the required Assembly property isn't null
        /// on a new instance unless a caller replaces it.
        /// </summary>
        public SearchFieldExpressionType()
        {
            IsActive = true;
            Assembly = new SearchFieldExpressionTypeAssembly();
        }

        public int? SearchFieldExpressionTypeId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public string SettingsSchema { get; set; }

        [Required]
        public SearchFieldExpressionTypeAssembly Assembly { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }
    }
}
