using VALRITO.Libraries.Models.Generic.Mustache.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Common.Mustache
{
    public static class PageViewModelExtensions
    {
        /// <summary>
        /// Generates up to 10 pages.
        /// </summary>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public static List<PageViewModel> GeneratePages(this PaginationViewModel pagination)
        {
            var pages = new List<PageViewModel>();

            // Page is 1-based. The back link gets PageNumber 0 on page 1 and relies on "disabled".
            var currentPage = pagination.Page;
            var numberOfPages = pagination.NumberOfPages;

            //-----------------------------------------------
            // From the beginning up to the last page
            //-----------------------------------------------

            // BACK Page
            pages.Add(new PageViewModel() { PageNumber = (currentPage - 1), DisplayName = "«", ActiveClass = currentPage <= 1 ? "disabled" : "" });

            // The First Page
            pages.Add(new PageViewModel() { PageNumber = 1, DisplayName = "1", ActiveClass = currentPage == 1 ? "active" : "" });


            // Up to 5 pages before current - if They don't happen later than the 2:nd page.
            var lowest = currentPage - 5;
            // Example: page 10 gives lowest 5, so ".." is added and then pages 5 to 10 follow.
            if (lowest > 2)
                pages.Add(new PageViewModel() { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });

            if(lowest <= 0)
            {
                for (int i = 2; i <= currentPage; i++)
                {
                    pages.Add(new PageViewModel() { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
                }
            }
            else
            {
                // When lowest is 1, the loop starts at 2 because page 1 is already in the list.
                // The last page is skipped here and added once at the end.
                for (int i = lowest == 1 ? 2 : lowest; i <= currentPage; i++)
                {
                    if (i != numberOfPages)
                        pages.Add(new PageViewModel() { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
                }
            }

            //-----------------------------------------------
            // From the current page up to the last page
            //-----------------------------------------------

            var highest = currentPage + 5;

            // On the last page nothing follows the current page except the next link.
            if(currentPage != numberOfPages)
            {
                // if higher is outside the number of pages add all.
                if (highest >= numberOfPages)
                {
                    // Example: on page 8 of 10 only page 9 is added here, and 10 is added as the
                    // last page.
                    for (int i = currentPage + 1; i < numberOfPages; i++)
                    {
                        pages.Add(new PageViewModel() { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
                    }
                }
                else // add up to five.
                {
                    // Example: on page 3 of 20, pages 4 to 8 are added. Because 8 < 19, ".." and
                    // then 20 follow.
                    for (int i = currentPage + 1; i <= highest; i++)
                    {
                        pages.Add(new PageViewModel() { PageNumber = i, DisplayName = i.ToString(), ActiveClass = currentPage == i ? "active" : "" });
                    }
                }
            }

            // if the highest is lower than the number of pages but not equal to it then add ... and last page as a link.
            if (highest < numberOfPages - 1)
                pages.Add(new PageViewModel() { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });

            // Last Page
            if (numberOfPages > 1 && pages.FirstOrDefault(p => p.PageNumber == numberOfPages) == null)
                pages.Add(new PageViewModel() { PageNumber = numberOfPages, DisplayName = numberOfPages.ToString(), ActiveClass = currentPage == numberOfPages ? "active" : "" });

            // NEXT Page
            pages.Add(new PageViewModel() { PageNumber = (currentPage + 1), DisplayName = "»", ActiveClass = currentPage >= numberOfPages ? "disabled" : "" });

            // The list is both stored on the model and returned.
            pagination.Pages = pages;

            return pages;
        }
    }
}
