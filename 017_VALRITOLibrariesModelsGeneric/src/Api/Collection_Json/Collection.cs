using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// Collection+JSON body; Version and Href are required, the other parts optional.
	/// </summary>
	public class Collection
    {
        /// <summary>
        /// Parameterless constructor lets the serializer create the object.
        /// </summary>
        public Collection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Collection" /> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="href">The href.</param>
        /// <param name="items">The items.</param>
        /// <param name="links">The links.</param>
        /// <param name="queries">The queries.</param>
        /// <param name="template">The template.</param>
        /// <param name="pagination">The pagination.</param>
        /// <param name="error">The error.</param>
        public Collection(string version, System.Uri href, List<Item> items, List<Link> links, List<dynamic> queries, Template template, Pagination pagination, Error error)
        {
            // Stores every argument as given, nulls included.
            Version = version;
            Href = href;
            Items = items;
            Links = links;
            Queries = queries;
            Template = template;
            Pagination = pagination;
            Error = error;
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [Required]
        public string Version { get; set; }
        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        /// <value>The href.</value>
        [Required]
        public System.Uri Href { get; set; }
        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public List<Item> Items { get; set; }
        /// <summary>
        /// Gets or sets the links.
        /// </summary>
        /// <value>The links.</value>
        public List<Link> Links { get; set; }
        /// <summary>
        /// Gets or sets the queries.
        /// </summary>
        /// <value>The queries.</value>
        public List<dynamic> Queries { get; set; }
        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>The template.</value>
        public Template Template { get; set; }
        /// <summary>
        /// Gets or sets the pagination.
        /// </summary>
        /// <value>The pagination.</value>
        public Pagination Pagination { get; set; }
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public Error Error { get; set; }

    }
}
