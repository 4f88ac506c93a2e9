using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// Same fields as StandardItem, but without the deleted and active flags. Name is not virtual
    /// here.
    /// </summary>
    public abstract class StandardNoneIsDeletedItem : ConfigCreatedChangedItem, IStandardNoneIsDeletedItem
    {

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        [StringLength(256)]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the web site.
        /// </summary>
        /// <value>
        /// The web site.
        /// </value>
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }
    }
}
