/*
 * Pagination data for templates. It adds to the base pagination values a list of page links, which
 * both constructors create empty, and two derived counts. NumberOfPages divides the item total by
 * the page size and rounds up, never going below 1. ShowingNumberOfItems uses it to give the
 * current page's item count: a full page before the last page, the remainder on the last page, and
 * 0 past the end.
 */
using System;
using System.Collections.Generic;


namespace VALRITO.Libraries.Models.Generic.Mustache.ViewModels
{
    public class PaginationViewModel : Api.Collection_Json.Pagination
    {
        public PaginationViewModel() : base ()
        {
            this.Pages = new List<PageViewModel>();
        }

        public PaginationViewModel(long totalNumberOfItemsAvailable, int page, int numberOfItems) :base(totalNumberOfItemsAvailable, page, numberOfItems)
        {
            this.Pages = new List<PageViewModel>();
        }

        /// <summary>
        /// Gets number of items showing as part of a paginated request
        /// </summary>
        public int ShowingNumberOfItems
        {
            get
            {
                // With no items at all, every page shows 0, whatever the page size.
                if (this.TotalNumberOfItemsAvailable == 0)
                {
                    return 0;
                }

                // A page past the last one is empty. For example, 23 items at 10 per page make 3
                // pages, so page 4 shows 0.
                if (this.Page > this.NumberOfPages)
                {
                    return 0;
                }

                // Pages before the last are always full. With 23 items at 10 per page, pages 1 and
                // 2 show 10.
                if (this.Page < this.NumberOfPages)
                {
                    return this.NumberOfItems;
                }

                // A page size of 0 puts every item on the one page.
                if (this.NumberOfItems == 0)
                {
                    return (int)TotalNumberOfItemsAvailable;
                }

                // The last page shows the remainder. 23 items at 10 per page leave 3. With 20
                // items the remainder is 0, which means the last page is full, so it shows 10.
                var itemsOnLastPage = (int)TotalNumberOfItemsAvailable % this.NumberOfItems;

                return itemsOnLastPage != 0 ? itemsOnLastPage : this.NumberOfItems;
            }
        }

        /// <summary>
        /// Gets total number of pages available with current pagination settings
        /// </summary>
        public int NumberOfPages
        {
            get
            {
                // A page size of 0 is treated as a single page holding everything.
                if (this.NumberOfItems == 0)
                {
                    return 1;
                }

                // The division is done in double so it can round up: 23 / 10 = 2.3 becomes 3. A
                // total of 0 gives 0 pages, which is raised to 1.
                var numPages = (int)Math.Ceiling((double)TotalNumberOfItemsAvailable / NumberOfItems);
                return numPages != 0 ? numPages : 1;
            }
        }

        public List<PageViewModel> Pages { get; set; }
    }
}
