using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// Item template for writes.
	/// </summary>
	public class Template
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [Required]
        public List<dynamic> data { get; set; } // Must be in camelCase!! plus to methods gets confused if not camelCase
    }
}
