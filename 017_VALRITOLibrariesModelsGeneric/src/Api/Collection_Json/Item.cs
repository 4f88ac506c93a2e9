using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// One resource; Data holds the payload that ToObject maps onto T.
	/// </summary>
	public class Item
    {
        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        /// <value>The href.</value>
        [Required]
        public System.Uri Href { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public dynamic Data { get; set; }
        /// <summary>
        /// Gets or sets the links.
        /// </summary>
        /// <value>The links.</value>
        public List<Link> Links { get; set; }
    }
}
