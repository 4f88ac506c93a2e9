namespace VALRITO.Libraries.Azure.Models.Base
{
    /// <summary>
    /// Interface for Azure Result sets with NextLink
    /// </summary>
    public interface IApiResultNextLink
    {
        /// <summary>
        /// Holds the link to the next page of results; a null or empty value is taken as the end of
        /// the set.
        /// </summary>
        string NextLink { get; set; }
    }
}
