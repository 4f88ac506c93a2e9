namespace VALRITO.Libraries.Model.Queries
{
    /// <summary>
    /// Sort order and page of a select. Pages count from 1; without a page size every row is
    /// returned.
    /// </summary>
    public class OrderedPagedResult
    {
        public OrderedPagedResult()
        {
        }

        /// <summary>
        /// Sorts by <paramref name="sortExpression"/>, e.g. "Name" with ascending false gives
        /// "Name DESC". An empty expression leaves the default order.
        /// </summary>
        public OrderedPagedResult(bool ascending, string sortExpression)
        {
            if (!string.IsNullOrWhiteSpace(sortExpression))
            {
                OrderBy = sortExpression.Trim() + (ascending ? " ASC" : " DESC");
            }
        }

        /// <summary>
        /// ORDER BY text, e.g. "Name ASC, Created DESC"; null for the default order.
        /// </summary>
        public string OrderBy { get; set; }

        public int NumberOfItems { get; set; }

        /// <summary>
        /// 1-based page number.
        /// </summary>
        public int Page { get; set; }

        public bool UsePages
        {
            get { return NumberOfItems > 0 && Page > 0; }
        }

        /// <summary>
        /// The row numbers of the page, e.g. page 3 of 20 items gives "BETWEEN 41 AND 60".
        /// </summary>
        public string SqlBetween
        {
            get
            {
                long first = (long)NumberOfItems * (Page - 1) + 1;
                return "BETWEEN " + first + " AND " + (first - 1 + NumberOfItems);
            }
        }
    }
}
