using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// Paging details of a response; all counters default to zero.
	/// </summary>
	public class Pagination
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pagination" /> class.
        /// </summary>
        public Pagination()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Pagination" /> class.
        /// </summary>
        /// <param name="totalNumberOfItemsAvailable">The total number of items available.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">The number of items.</param>
        public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
        {
            // Values are stored as given without range checks.
            TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
            Page = page;
            NumberOfItems = numberOfItems;
        }

        /// <summary>
        /// Gets or sets the total number of items available.
        /// </summary>
        /// <value>The total number of items available.</value>
        [Required]
        public long TotalNumberOfItemsAvailable { get; set; } = 0;
        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>The page.</value>
        [Required]
        public int Page { get; set; } = 0;
        /// <summary>
        /// Gets or sets the number of items.
        /// </summary>
        /// <value>The number of items.</value>
        [Required]
        public int NumberOfItems { get; set; } = 0;
    }
}
