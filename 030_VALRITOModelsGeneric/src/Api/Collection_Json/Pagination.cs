/*
 * Paging figures for a collection: total items available, the page number and the number of items.
 */
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  /// <summary>
  /// https://developer.atlassian.com/cloud/stash/rest/api-group-pagination.
  /// </summary>
  public class Pagination
  {
    public Pagination() { }

    /// <summary>
    /// Stores the values without checks; the parameterless constructor leaves all three at 0.
    /// </summary>
    public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
    {
      this.TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
      this.Page = page;
      this.NumberOfItems = numberOfItems;
    }

    [Required]
    public long TotalNumberOfItemsAvailable { get; set; }

    [Required]
    public int Page { get; set; }

    [Required]
    public int NumberOfItems { get; set; }
  }
}
