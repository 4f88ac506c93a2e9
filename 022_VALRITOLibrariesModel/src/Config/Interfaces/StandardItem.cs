using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// Named, described item with the active and deleted flags.
    /// </summary>
    public abstract class StandardItem : ConfigActiveDeletedItem, IStandardItem
    {

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        [StringLength(256)]
        public virtual string Name { get; set; }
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
