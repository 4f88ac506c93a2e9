using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// Hypermedia link; Href and Rel are required.
	/// </summary>
	public class Link
    {
        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        /// <value>The href.</value>
        [Required]
        public System.Uri Href { get; set; }
        /// <summary>
        /// Gets or sets the rel.
        /// </summary>
        /// <value>The rel.</value>
        [Required]
        public string Rel { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }
}
